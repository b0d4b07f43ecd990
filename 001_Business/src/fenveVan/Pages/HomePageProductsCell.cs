/*
 * Builds the home page's item views in code: two ViewCells that draw a product or manufacturer
 * tile, two ContentView cards for the product and category carousels, and three
 * DataTemplateSelectors that each return one fixed template. Each view binds to item properties by
 * path (Id, Name, image URL, IsPlaceHolder), so any item type with matching property names can be
 * shown. While an item's IsPlaceHolder is true, a running spinner is shown over the tile. Taps
 * push a product or product-list page. The ViewCells rebuild the item from their own label text,
 * while the carousel cards look up the item at the carousel's current position through static
 * members of HomePage.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;
using fenveVan;

namespace fenveVan.Pages
{
    /// <summary>
    /// List cell for one product tile: a framed grid with one 260-wide column, an image row above a
    /// text row, and the whole frame rotated.
    /// </summary>
    class HomePageProductsCell : ViewCell
    {
        public HomePageProductsCell()
        {
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            // This hidden label carries the bound Id so the tap handler can read it back from the
            // grid. It must stay the grid's first child.
            Label lblId = new Label();
            lblId.SetBinding(Label.TextProperty, "Id");
            lblId.IsVisible = false;

            Frame frameCategory = new Frame
            {
                Content = grid
            };

            // Row 0 (220 high) holds the image. Row 1 (40 high) holds both the name and the price,
            // which share it through their vertical options below.
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(220)});
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(40)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(260)});

            Label lblName = new Label();
            Label lblUnitPrice = new Label();

            lblName.SetBinding(Label.TextProperty, "Name");
            // The path walks into the item's nested ProductPrice object.
            lblUnitPrice.SetBinding(Label.TextProperty, "ProductPrice.Price");

            // Downloaded images stay cached for 30 days, and RetryCount 0 means a failed download
            // is not attempted again.
            var cacheImage = new FFImageLoading.Forms.CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
            };

            cacheImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "DefaultPictureModel.FullSizeImageUrl");

            lblName.FontSize = 16;
            lblName.HorizontalOptions = LayoutOptions.Center;
            // The name is pinned to the top of row 1 and the price to its bottom, so both fit in
            // the same 40-high row.
            lblName.VerticalOptions = LayoutOptions.Start;
            lblName.TextColor = Color.Black;
            lblName.LineBreakMode = LineBreakMode.WordWrap;

            lblUnitPrice.FontSize = 14;
            lblUnitPrice.HorizontalOptions = LayoutOptions.Center;
            lblUnitPrice.VerticalOptions = LayoutOptions.End;
            lblUnitPrice.TextColor = Color.Black;
            lblUnitPrice.FontAttributes = FontAttributes.Bold;

            CustomizedActivityIndicator placeHolderVisual = new CustomizedActivityIndicator
            {
                HeightRequest = 50,
                WidthRequest = 50,
                IsRunning = true,
            };

            StackLayout stLayout = new StackLayout();
            stLayout.Children.Add(placeHolderVisual);
            stLayout.HorizontalOptions = LayoutOptions.Center;
            stLayout.VerticalOptions = LayoutOptions.Center;

            // The spinner is visible only while the bound item's IsPlaceHolder is true, and it
            // spans both rows so it covers image and text alike.
            stLayout.SetBinding(StackLayout.IsVisibleProperty, "IsPlaceHolder");

            // Child order matters: Tgr_Tapped reads index 0 as the Id label and index 2 as the
            // name label. Inserting or reordering children here changes what the handler reads,
            // and a non-Label at those indexes makes its casts throw.
            grid.Children.Add(lblId);
            grid.Children.Add(cacheImage, 0, 1, 0, 1);
            grid.Children.Add(lblName, 0, 1, 1, 2);
            grid.Children.Add(lblUnitPrice, 0, 1, 1, 2);
            grid.Children.Add(stLayout, 0, 1, 0, 2);

            StackLayout stLayout2 = new StackLayout();
            stLayout2.Children.Add(frameCategory);
            frameCategory.Margin = 10;
            frameCategory.Padding = 10;

            // The recognizer is attached to the grid, which makes the handler's sender that grid
            // and not the cell.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            grid.GestureRecognizers.Add(tgr);

            // Rotates the whole framed tile by 90 degrees about its centre.
            stLayout2.Rotation = 90;

            View = stLayout2;            
        }

        /// <summary>
        /// Builds a minimal product from the label texts; for example, Id text "42" and name "Lamp"
        /// open a ProductPage with a model of Id 42 and Name "Lamp". int.Parse throws if the Id
        /// text is null or not an integer.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            string id = ((Label)((Grid)sender).Children.First()).Text;
            string name = ((Label)((Grid)sender).Children.ElementAt(2)).Text;
            // Navigation goes through the static HomePage.page, and PushAsync is not awaited, so
            // the handler returns before the push completes.
            HomePage.page.Navigation.PushAsync(new ProductPage(new Models.ProductOverviewMobileModel { Id = int.Parse(id), Name = name}));
        }

    }

    /// <summary>
    /// Same tile layout for a manufacturer, but without a price label; row 1 holds only the
    /// vertically centred name.
    /// </summary>
    class HomePageManufacturersCell : ViewCell
    {
        public HomePageManufacturersCell()
        {
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            Label lblId = new Label();
            lblId.SetBinding(Label.TextProperty, "Id");
            lblId.IsVisible = false;

            Frame frameCategory = new Frame
            {
                Content = grid
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(220) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });

            Label lblName = new Label();

            lblName.SetBinding(Label.TextProperty, "Name");

            var cacheImage = new FFImageLoading.Forms.CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
            };

            cacheImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "FullSizeImageUrl");

            lblName.FontSize = 16;
            lblName.HorizontalOptions = LayoutOptions.Center;
            lblName.VerticalOptions = LayoutOptions.Center;
            lblName.TextColor = Color.Black;
            lblName.LineBreakMode = LineBreakMode.WordWrap;

            CustomizedActivityIndicator placeHolderVisual = new CustomizedActivityIndicator
            {
                HeightRequest = 50,
                WidthRequest = 50,
                IsRunning = true,
            };

            StackLayout stLayout = new StackLayout();
            stLayout.Children.Add(placeHolderVisual);
            stLayout.HorizontalOptions = LayoutOptions.Center;
            stLayout.VerticalOptions = LayoutOptions.Center;

            stLayout.SetBinding(StackLayout.IsVisibleProperty, "IsPlaceHolder");

            // Children are again added as Id label, image, name and spinner, so the tap handler's
            // indexes 0 and 2 still point to the Id and name labels.
            grid.Children.Add(lblId);
            grid.Children.Add(cacheImage, 0, 1, 0, 1);
            grid.Children.Add(lblName, 0, 1, 1, 2);
            grid.Children.Add(stLayout, 0, 1, 0, 2);

            StackLayout stLayout2 = new StackLayout();
            stLayout2.Children.Add(frameCategory);
            frameCategory.Margin = 10;
            frameCategory.Padding = 10;

            stLayout2.Rotation = 90;

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            grid.GestureRecognizers.Add(tgr);

            View = stLayout2;
        }

        /// <summary>
        /// Opens a product list for the tapped manufacturer. The Category carries only the name,
        /// and the parsed Id goes as the fifth argument, where the category carousel passes 0.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            string id = ((Label)((Grid)sender).Children.First()).Text;
            string name = ((Label)((Grid)sender).Children.ElementAt(2)).Text;
            HomePage.page.Navigation.PushAsync(new ProductsPage(new Models.Category { Name = name }, 20, 0, "", int.Parse(id), false, false));
        }
    }

    /// <summary>
    /// Ignores the item and always returns the same template. The DataTemplate is built once per
    /// selector and creates a new HomePageProductsCarouselCell each time it is used.
    /// </summary>
    class HomePageProductsCarouselDataTemplate : DataTemplateSelector
    {
        readonly DataTemplate templateOne;

        public HomePageProductsCarouselDataTemplate()
        {
            templateOne = new DataTemplate(typeof(HomePageProductsCarouselCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }
    }
    /// <summary>
    /// Same single-template selector, producing HomePageCategoriesCarouselCell for every item.
    /// </summary>
    class HomePageCategoriesCarouselDataTemplate : DataTemplateSelector
    {
        readonly DataTemplate templateOne;

        public HomePageCategoriesCarouselDataTemplate()
        {
            templateOne = new DataTemplate(typeof(HomePageCategoriesCarouselCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }
    }

    /// <summary>
    /// Same single-template selector, producing HomePageManufacturersCarouselCell for every item.
    /// </summary>
    class HomePageManufacturersCarouselDataTemplate : DataTemplateSelector
    {
        readonly DataTemplate templateOne;

        public HomePageManufacturersCarouselDataTemplate()
        {
            templateOne = new DataTemplate(typeof(HomePageManufacturersCarouselCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }
    }

    /// <summary>
    /// Carousel card for a featured product, sized from IniProperties.screenWidth rather than fixed
    /// numbers, and with no rotation.
    /// </summary>
    class HomePageProductsCarouselCell : ContentView
    {
        public HomePageProductsCarouselCell()
        {
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            Frame frameCategory = new Frame
            {
                Content = grid
            };

            // For a screen width of 400, the column is 360, the image row 310 and the text row 50.
            // The two rows together equal the column width, so the grid is square inside the
            // frame's margin and padding.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth - 40 - 50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth - 40) });

            Label lblName = new Label();
            Label lblUnitPrice = new Label();

            lblName.SetBinding(Label.TextProperty, "Name");
            lblUnitPrice.SetBinding(Label.TextProperty, "ProductPrice.Price");

            var cacheImage = new FFImageLoading.Forms.CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
            };

            cacheImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "DefaultPictureModel.FullSizeImageUrl");

            lblName.FontSize = 16;
            lblName.HorizontalOptions = LayoutOptions.Center;
            lblName.VerticalOptions = LayoutOptions.Start;
            lblName.TextColor = Color.Black;
            lblName.LineBreakMode = LineBreakMode.WordWrap;

            lblUnitPrice.FontSize = 14;
            lblUnitPrice.HorizontalOptions = LayoutOptions.Center;
            lblUnitPrice.VerticalOptions = LayoutOptions.End;
            lblUnitPrice.TextColor = Color.Black;
            lblUnitPrice.FontAttributes = FontAttributes.Bold;

            CustomizedActivityIndicator placeHolderVisual = new CustomizedActivityIndicator
            {
                HeightRequest = 50,
                WidthRequest = 50,
                IsRunning = true,
            };

            // Loading text comes from the localized strings table and shows under the spinner
            // while the item is a placeholder.
            Label placeHolderText = new Label
            {
                Text = strings.get("xamarin.loadingfeaturedproducts"),
                FontSize = 10,
            };

            StackLayout stLayout = new StackLayout();
            stLayout.Children.Add(placeHolderVisual);
            stLayout.Children.Add(placeHolderText);
            stLayout.HorizontalOptions = LayoutOptions.Center;
            stLayout.VerticalOptions = LayoutOptions.Center;

            stLayout.SetBinding(StackLayout.IsVisibleProperty, "IsPlaceHolder");

            // There is no hidden Id label here, because the tap handler finds the item through the
            // carousel position instead of reading child views.
            grid.Children.Add(cacheImage, 0, 1, 0, 1);
            grid.Children.Add(lblName, 0, 1, 1, 2);
            grid.Children.Add(lblUnitPrice, 0, 1, 1, 2);
            grid.Children.Add(stLayout, 0, 1, 0, 2);

            StackLayout stLayout2 = new StackLayout();
            stLayout2.Children.Add(frameCategory);
            frameCategory.Margin = 10;
            frameCategory.Padding = 10;

            var tgr = new TapGestureRecognizer();

            tgr.Tapped += Tgr_Tapped;

            // The recognizer sits on the ContentView itself, so the handler's sender is this cell,
            // whose Parent is expected to be the carousel control.
            GestureRecognizers.Add(tgr);

            Content = stLayout2;
        }

        /// <summary>
        /// Takes the item at the carousel's current Position from
        /// HomePage.homePageProductsCarousel's ItemsSource, not from this cell's BindingContext, so
        /// the product opened is the one the carousel is showing.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            HomePageProductsCarouselCell cell = (HomePageProductsCarouselCell)sender;
            // The cast throws InvalidCastException if this cell is hosted by anything other than a
            // CarouselViewControl.
            var carouselView = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)cell.Parent;
            int pos = carouselView.Position;
            var product = (Models.ProductOverviewMobileModel)(HomePage.homePageProductsCarousel.ItemsSource.GetItem(pos));
            // Tapping a loading placeholder card does nothing.
            if (product.IsPlaceHolder)
                return;
            // The full product model from the item source is passed on, unlike the list cell,
            // which passes only Id and Name.
            Navigation.PushAsync(new ProductPage(product));
        }
    }

    /// <summary>
    /// Carousel card for a featured category, with the same screen-width sizing as the product card
    /// and a name row in place of name and price.
    /// </summary>
    class HomePageCategoriesCarouselCell : ContentView
    {
        public HomePageCategoriesCarouselCell()
        {
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            Frame frameCategory = new Frame
            {
                Content = grid
            };

            // For a screen width of 400, the column is 360, the image row 310 and the text row 50.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth - 40 - 50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth - 40) });

            Label lblName = new Label();
            
            lblName.SetBinding(Label.TextProperty, "Name");
            
            var cacheImage = new FFImageLoading.Forms.CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
            };

            cacheImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "FullSizeImageUrl");

            lblName.FontSize = 16;
            lblName.HorizontalOptions = LayoutOptions.Center;
            lblName.VerticalOptions = LayoutOptions.Center;
            lblName.TextColor = Color.Black;
            lblName.LineBreakMode = LineBreakMode.WordWrap;

            CustomizedActivityIndicator placeHolderVisual = new CustomizedActivityIndicator
            {
                HeightRequest = 50,
                WidthRequest = 50,
                IsRunning = true,
            };

            Label placeHolderText = new Label
            {
                Text = strings.get("xamarin.loadingfeaturedcategories"),
                FontSize = 10,
            };

            StackLayout stLayout = new StackLayout();
            stLayout.Children.Add(placeHolderVisual);
            stLayout.Children.Add(placeHolderText);
            stLayout.HorizontalOptions = LayoutOptions.Center;
            stLayout.VerticalOptions = LayoutOptions.Center;

            stLayout.SetBinding(StackLayout.IsVisibleProperty, "IsPlaceHolder");

            grid.Children.Add(cacheImage, 0, 1, 0, 1);
            grid.Children.Add(lblName, 0, 1, 1, 2);
            grid.Children.Add(stLayout, 0, 1, 0, 2);

            StackLayout stLayout2 = new StackLayout();
            stLayout2.Children.Add(frameCategory);
            frameCategory.Margin = 10;
            frameCategory.Padding = 10;

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            GestureRecognizers.Add(tgr);

            Content = stLayout2;
        }

        /// <summary>
        /// Uses the same lookup as the product card, but reads HomePage.homePageCategoriesCarousel
        /// at the current Position and skips placeholder items.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            HomePageCategoriesCarouselCell cell = (HomePageCategoriesCarouselCell)sender;
            var carouselView = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)cell.Parent;
            int pos = carouselView.Position;
            Models.Category c = (Models.Category)(HomePage.homePageCategoriesCarousel.ItemsSource.GetItem(pos));
            if (c.IsPlaceHolder)
                return;
            // A category with children opens a further CategoriesPage from its name and Id, pushed
            // without animation. A category without children opens its product list, passing the
            // category itself and 0 where HomePageManufacturersCell passes its parsed Id.
            if (c.HasChildren)
            {
                Navigation.PushAsync(new CategoriesPage(c.Name, c.Id), false);
            }
            else
            {
                Navigation.PushAsync(new ProductsPage(c, 20, 0, "", 0, false, false));
            }
        }
    }
}
