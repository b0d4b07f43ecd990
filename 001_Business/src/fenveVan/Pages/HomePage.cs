/*
 * Builds the home screen of featured categories, products and manufacturers: on phones as a web
 * view above three carousels, on tablets as three list views rotated to scroll sideways. The
 * constructor creates the controls once, gives each one placeholder items so a loading state
 * shows, and keeps them in static fields. OnAppearing passes those controls to WebApiServices on
 * every appearance to load the real data. On the first tablet appearance it also moves the rotated
 * lists and their labels up to close the gaps left by the rotation. HomePageCategoriesCell draws
 * one tablet category tile; a tap reads hidden labels and opens either subcategories or products.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using fenveVan.Models;

namespace fenveVan.Pages
{
    public class HomePage : ContentPage
    {
        /// <summary>
        /// Vertical stack that holds the top web view and every section; it becomes the
        /// ScrollView's content at the end of the constructor.
        /// </summary>
        private StackLayout wrapper;
        /// <summary>
        /// Set to the newest HomePage in its constructor, so if several are created the last one
        /// wins; HomePageCategoriesCell pushes its pages through this reference.
        /// </summary>
        public static Page page;
        /// <summary>
        /// Stays true until the first tablet OnAppearing has applied the translations, so those
        /// offsets are set only once per page instance.
        /// </summary>
        private bool firstLaunch;

        /// <summary>
        /// Only the controls for the current idiom are created: on phones the list views stay null,
        /// and on tablets the carousels stay null. The title labels are created in both branches.
        /// </summary>
        public static ListView homePageProductsListView, homePageCategoriesListView, homePageManufacturersListView;
        public static CarouselViewControl homePageCategoriesCarousel, homePageProductsCarousel, homePageManufacturersCarousel;
        public static Label homePageCategoriesTitleLabel, homePageProductsTitleLabel, homePageManufacturersTitleLabel;

        /// <summary>
        /// Web view at the top of the page; only the phone branch of OnAppearing loads content into
        /// it.
        /// </summary>
        HomePageWebView topic;

        public HomePage()
        {
            page = this;
            firstLaunch = true;
            Title = strings.get("xamarin.home");
            BackgroundColor = Color.FromHex("#e6e6e6");
            IconImageSource = ImageSource.FromFile("house.png");

            ScrollView scrlView = new ScrollView();

            wrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            wrapper.Spacing = 0;

            topic = new HomePageWebView();

            // The negative margin lets the view reach 8 units past the stack's edges on each side,
            // and it starts only 10 units tall.
            topic.Margin = -8;
            topic.HeightRequest = 10;

            // On iOS the empty web view gets a blank page with the same grey as the page
            // background, so it blends in before any content arrives.
            if (Device.RuntimePlatform == Device.iOS)
            {
                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                htmlSource.Html = @"<html><body style=""background-color:#e6e6e6;""></body></html>";
                topic.Source = htmlSource;
            }

            wrapper.Children.Add(topic);

            // Each phone section is a title label over a carousel. They are built in the order
            // products, categories, manufacturers but added in the order categories, products,
            // manufacturers.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // products
                StackLayout productSectionWrapper = new StackLayout { Spacing = 0 };
                homePageProductsTitleLabel = new Label();
                homePageProductsTitleLabel.Text = strings.get("xamarin.featuredproducts") + ":";
                homePageProductsTitleLabel.TextColor = Color.Black;
                homePageProductsTitleLabel.FontSize = 18;
                homePageProductsTitleLabel.Margin = 10;

                // carousel
                homePageProductsCarousel = new CarouselViewControl();
                // A single item marked IsPlaceHolder with a blank Name gives the carousel one page
                // to render before real data is loaded.
                homePageProductsCarousel.ItemsSource = new ObservableCollection<ProductOverviewMobileModel>()
                {
                    new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " " }
                };
                homePageProductsCarousel.ItemTemplate = new HomePageProductsCarouselDataTemplate();
                homePageProductsCarousel.ShowIndicators = true;
                // The height is the screen width plus 30, so a screen width of 375 gives a height
                // of 405.
                homePageProductsCarousel.HeightRequest = IniProperties.screenWidth + 30; 

                productSectionWrapper.Children.Add(homePageProductsTitleLabel);
                productSectionWrapper.Children.Add(homePageProductsCarousel);

                // categories
                StackLayout categorySectionWrapper = new StackLayout { Spacing = 0 };
                homePageCategoriesTitleLabel = new Label();
                homePageCategoriesTitleLabel.Text = strings.get("xamarin.featuredcategories") + ":";
                homePageCategoriesTitleLabel.TextColor = Color.Black;
                homePageCategoriesTitleLabel.FontSize = 18;
                homePageCategoriesTitleLabel.Margin = 10;

                // carousel
                homePageCategoriesCarousel = new CarouselViewControl();
                homePageCategoriesCarousel.ItemsSource = new ObservableCollection<Category>()
                {
                    new Category { IsPlaceHolder = true, Name = " "}
                };
                homePageCategoriesCarousel.ItemTemplate = new HomePageCategoriesCarouselDataTemplate();
                homePageCategoriesCarousel.ShowIndicators = true;
                homePageCategoriesCarousel.HeightRequest = IniProperties.screenWidth + 30;

                categorySectionWrapper.Children.Add(homePageCategoriesTitleLabel);
                categorySectionWrapper.Children.Add(homePageCategoriesCarousel);

                // manufacturer
                StackLayout manufacturerSectionWrapper = new StackLayout { Spacing = 0 };
                homePageManufacturersTitleLabel = new Label();
                homePageManufacturersTitleLabel.Text = strings.get("xamarin.featuredmanufacturers") + ":";
                homePageManufacturersTitleLabel.TextColor = Color.Black;
                homePageManufacturersTitleLabel.FontSize = 18;
                homePageManufacturersTitleLabel.Margin = 10;

                // carousel
                homePageManufacturersCarousel = new CarouselViewControl();
                homePageManufacturersCarousel.ItemsSource = new ObservableCollection<ManufacturerModel>()
                {
                    new ManufacturerModel { IsPlaceHolder = true, Name = " "}
                };
                homePageManufacturersCarousel.ItemTemplate = new HomePageManufacturersCarouselDataTemplate();
                homePageManufacturersCarousel.ShowIndicators = true;
                homePageManufacturersCarousel.HeightRequest = IniProperties.screenWidth + 30; 

                manufacturerSectionWrapper.Children.Add(homePageManufacturersTitleLabel);
                manufacturerSectionWrapper.Children.Add(homePageManufacturersCarousel);

                wrapper.Children.Add(categorySectionWrapper);
                wrapper.Children.Add(productSectionWrapper);
                wrapper.Children.Add(manufacturerSectionWrapper);
            }

            // ListView only scrolls vertically, so each strip is a list 300 wide and screen-width
            // tall, rotated 270 degrees so that it shows as a horizontal row 300 high.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // setting up listview components

                homePageCategoriesListView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    BackgroundColor = Color.FromHex("#e6e6e6"),
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    homePageCategoriesListView.Footer = "";
                }

                // Four placeholders fill the row with loading tiles; HomePageCategoriesCell shows
                // its spinner while IsPlaceHolder is true.
                homePageCategoriesListView.ItemsSource = new ObservableCollection<Category>()
                {
                    new Category { IsPlaceHolder = true, Name = " "},
                    new Category { IsPlaceHolder = true, Name = " "},
                    new Category { IsPlaceHolder = true, Name = " "},
                    new Category { IsPlaceHolder = true, Name = " "}
                };
                homePageCategoriesListView.ItemTemplate = new DataTemplate(typeof(HomePageCategoriesCell));
                // RowHeight 300 becomes the width of each tile after rotation, and it matches the
                // cell's 260 grid plus its 10 padding and 10 margin on each side.
                homePageCategoriesListView.RowHeight = 300;
                homePageCategoriesListView.HeightRequest = IniProperties.screenWidth;
                homePageCategoriesListView.WidthRequest = 300;
                // Rotation turns the view around its centre but leaves its layout box alone, so
                // the stack still reserves the full screen width of height for this list.
                homePageCategoriesListView.Rotation = 270;
                homePageCategoriesListView.SeparatorVisibility = SeparatorVisibility.None;
                homePageCategoriesListView.HorizontalOptions = LayoutOptions.CenterAndExpand;

                
                homePageProductsListView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    BackgroundColor = Color.FromHex("#e6e6e6"),
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    homePageProductsListView.Footer = "";
                }

                homePageProductsListView.ItemsSource = new ObservableCollection<ProductOverviewMobileModel>()
                {
                    new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " "},
                    new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " "},
                    new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " "},
                    new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " "}
                };
                homePageProductsListView.ItemTemplate = new DataTemplate(typeof(HomePageProductsCell));
                homePageProductsListView.RowHeight = 300;
                homePageProductsListView.HeightRequest = IniProperties.screenWidth;
                homePageProductsListView.WidthRequest = 300;
                homePageProductsListView.Rotation = 270;
                homePageProductsListView.SeparatorVisibility = SeparatorVisibility.None;
                homePageProductsListView.HorizontalOptions = LayoutOptions.CenterAndExpand;

              
                homePageManufacturersListView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    BackgroundColor = Color.FromHex("#e6e6e6"),
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    homePageManufacturersListView.Footer = "";
                }

                homePageManufacturersListView.ItemsSource = new ObservableCollection<ManufacturerModel>()
                {
                    new ManufacturerModel { IsPlaceHolder = true, Name = " "},
                    new ManufacturerModel { IsPlaceHolder = true, Name = " "},
                    new ManufacturerModel { IsPlaceHolder = true, Name = " "},
                    new ManufacturerModel { IsPlaceHolder = true, Name = " "}
                };
                homePageManufacturersListView.ItemTemplate = new DataTemplate(typeof(HomePageManufacturersCell));
                homePageManufacturersListView.RowHeight = 300;
                homePageManufacturersListView.HeightRequest = IniProperties.screenWidth;
                homePageManufacturersListView.WidthRequest = 300;
                homePageManufacturersListView.Rotation = 270;
                homePageManufacturersListView.SeparatorVisibility = SeparatorVisibility.None;
                homePageManufacturersListView.HorizontalOptions = LayoutOptions.CenterAndExpand;

                // setting up labels

                homePageCategoriesTitleLabel = new Label();
                homePageCategoriesTitleLabel.FontSize = 16;
                homePageCategoriesTitleLabel.TextColor = Color.Black;
                homePageCategoriesTitleLabel.Text = strings.get("xamarin.featuredcategories") + ":";
                homePageCategoriesTitleLabel.Margin = 10;

                homePageProductsTitleLabel = new Label();
                homePageProductsTitleLabel.FontSize = 16;
                homePageProductsTitleLabel.TextColor = Color.Black;
                homePageProductsTitleLabel.Text = strings.get("xamarin.featuredproducts") + ":";
                homePageProductsTitleLabel.Margin = 10;

                homePageManufacturersTitleLabel = new Label();
                homePageManufacturersTitleLabel.FontSize = 16;
                homePageManufacturersTitleLabel.TextColor = Color.Black;
                homePageManufacturersTitleLabel.Text = strings.get("xamarin.featuredmanufacturers") + ":";
                homePageManufacturersTitleLabel.Margin = 10;


                // Labels and lists alternate. Each rotated list still takes up screen-width height
                // in the stack but draws only a 300-high band in its middle, which leaves gaps
                // that OnAppearing closes on tablets.
                wrapper.Children.Add(homePageCategoriesTitleLabel);
                wrapper.Children.Add(homePageCategoriesListView);
                wrapper.Children.Add(homePageProductsTitleLabel);
                wrapper.Children.Add(homePageProductsListView);
                wrapper.Children.Add(homePageManufacturersTitleLabel);
                wrapper.Children.Add(homePageManufacturersListView);

            }

            // The ScrollView lets the sections scroll when the stack is taller than the screen.
            scrlView.Content = wrapper;
            Content = scrlView;
        }

        /// <summary>
        /// Runs on every appearance, so the data is requested again each time the page is shown.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // The topic is awaited first, so the three carousel requests begin only after it
                // finishes. The carousel and tablet calls that follow are not awaited and run side
                // by side.
                await WebApiServices.getHomePageTopic(topic);
                WebApiServices.getHomePageCategoriesC(homePageCategoriesCarousel);
                WebApiServices.getHomePageProductsC(homePageProductsCarousel);
                WebApiServices.getHomePageManufacturersC(homePageManufacturersCarousel);
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                WebApiServices.getHomePageCategoriesL(homePageCategoriesListView);
                WebApiServices.getHomePageProductsL(homePageProductsListView);
                WebApiServices.getHomePageManufacturersL(homePageManufacturersListView);
                
            }

            // The translations are absolute and only fix the layout of the rotated tablet lists,
            // so they are applied on the first tablet appearance only.
            if (firstLaunch && Device.Idiom == TargetIdiom.Tablet)
            {
                firstLaunch = false;

                // orientation : to the left
                await homePageCategoriesListView.TranslateTo(0, 150 - IniProperties.screenWidth / 2, 0);
                // Also moves up by W−300, the empty space the categories list leaves below its
                // band; with W = 800 that is −250 − 500 = −750.
                await homePageProductsListView.TranslateTo(0, 150 - IniProperties.screenWidth / 2 - (IniProperties.screenWidth - 300), 0);
                // Closes two such gaps, the ones left by the categories and products lists; with W
                // = 800 that is −250 − 1000 = −1250.
                await homePageManufacturersListView.TranslateTo(0, 150 - IniProperties.screenWidth / 2 - (IniProperties.screenWidth - 300) - (IniProperties.screenWidth - 300), 0);

                // The categories label stays put, while the products label moves up by one gap
                // (−500 when W = 800) so it sits right above its list's band.
                await homePageProductsTitleLabel.TranslateTo(0, -(IniProperties.screenWidth - 300), 0);
                // The manufacturers label moves up by two gaps, giving −1000 when W = 800.
                await homePageManufacturersTitleLabel.TranslateTo(0, -(IniProperties.screenWidth - 300 + (IniProperties.screenWidth - 300)), 0);
            }
        }
    }

    /// <summary>
    /// Tablet category tile. Its wrapper is rotated 90 degrees, which undoes the list's 270-degree
    /// rotation so the tile shows upright.
    /// </summary>
    class HomePageCategoriesCell : ViewCell
    {
        /// <summary>
        /// Reads the tile's data back from the grid's children by position: index 0 is the hidden
        /// Id label, 1 is HasChildren and 3 is the name label, since index 2 is the thumbnail.
        /// Changing the Add order in the constructor changes these indices.
        /// </summary>
        async void Tgr_Tapped(object sender, EventArgs e)
        {
            var id = ((Label)((Grid)sender).Children.First()).Text;
            var temp = ((Label)((Grid)sender).Children.ElementAt(1)).Text;
            var name = ((Label)((Grid)sender).Children.ElementAt(3)).Text;
            // HasChildren reaches the label as text, so a true value shows up here as the string
            // "True".
            var hasChildren = temp == "True" ? true : false;

            if (hasChildren)
            {
                // Categories that have children open CategoriesPage for that id; the second
                // PushAsync argument turns off the push animation.
                await HomePage.page.Navigation.PushAsync(new CategoriesPage(name, int.Parse(id), false), false);

            }

            else
            {
                // Leaf categories open ProductsPage with a Category built only from the tile's
                // Name and Id.
                await HomePage.page.Navigation.PushAsync(new ProductsPage(new Category { Name = name, Id = int.Parse(id) }, 20, 0, "", 0, false, false));
            }
        }

        public HomePageCategoriesCell()
        {
            Grid grid = new Grid { HorizontalOptions = LayoutOptions.Center};

            // These two labels are never shown. They only carry Id and HasChildren so that the tap
            // handler can read them from the grid.
            var idLabel = new Label { IsVisible = false };
            idLabel.SetBinding(Label.TextProperty, "Id");

            var hasChildrenLabel = new Label { IsVisible = false };
            hasChildrenLabel.SetBinding(Label.TextProperty, "HasChildren");

            var frameCategory = new Frame { Content = grid };

            // The grid has a 220 image row, a 40 name row and a 260 column. Adding padding 10 and
            // margin 10 on each side makes the tile 300 by 300.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(220) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });

            var ItemName = new Label();
            ItemName.SetBinding(Label.TextProperty, "Name");

            // Thumbnails are cached for 30 days, and RetryCount 0 means a failed load is not
            // retried.
            var ItemThumb = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 0
            };

            ItemThumb.SetBinding(CachedImage.SourceProperty, "FullSizeImageUrl");

            ItemName.FontSize = 16;
            ItemName.HorizontalOptions = LayoutOptions.Center;
            ItemName.VerticalOptions = LayoutOptions.Center;
            ItemName.TextColor = Color.Black;
            ItemName.LineBreakMode = LineBreakMode.TailTruncation;

            CustomizedActivityIndicator thumbnailActivityIndicator = new CustomizedActivityIndicator { HeightRequest = 50, WidthRequest = 50 };
            thumbnailActivityIndicator.IsRunning = true;

            StackLayout activityIndicatorWrapper = new StackLayout();
            activityIndicatorWrapper.Children.Add(thumbnailActivityIndicator);
            activityIndicatorWrapper.HorizontalOptions = LayoutOptions.Center;
            activityIndicatorWrapper.VerticalOptions = LayoutOptions.Center;

            // The spinner is visible only while the bound item is a placeholder, and it spans both
            // rows so it covers the whole tile.
            activityIndicatorWrapper.SetBinding(StackLayout.IsVisibleProperty, "IsPlaceHolder");

            // The two hidden labels have no position, so they sit in cell 0,0; their place in the
            // children list is what matters to Tgr_Tapped.
            grid.Children.Add(idLabel);
            grid.Children.Add(hasChildrenLabel);
            grid.Children.Add(ItemThumb, 0, 1, 0, 1);
            grid.Children.Add(ItemName, 0, 1, 1, 2);
            grid.Children.Add(activityIndicatorWrapper, 0, 1, 0, 2);

            var tgr = new TapGestureRecognizer();

            // The recognizer is attached to the grid, so the handler's sender is that grid.
            tgr.Tapped += Tgr_Tapped;
            grid.GestureRecognizers.Add(tgr);

            var wrapper = new StackLayout();
            wrapper.Children.Add(frameCategory);
            frameCategory.Margin = 10;
            frameCategory.Padding = 10;
            wrapper.Rotation = 90;

            View = wrapper;
        }
    }
}
