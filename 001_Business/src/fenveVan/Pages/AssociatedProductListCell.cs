/*
 * Builds Xamarin.Forms views for product screens: a full-width carousel slide that opens a picture
 * page when tapped, two template selectors that each return a single fixed template, and a list
 * cell that shows a product's image, name, manufacturer, rating, price and wishlist and cart
 * icons. The cell picks filled or outline icons by looking up the product id in ProductPage's
 * static shoppingCartItems and wishlistItems whenever its binding context changes or it appears.
 * Its tap handlers read the product id from a hidden label that must stay the grid's first child.
 * They then either open an attributes popup or add the product through WebApiServices, and
 * afterwards reload those static lists so later cells show the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
namespace fenveVan.Pages
{
    /// <summary>
    /// A carousel slide whose image binds to FullSizeImageUrl on the slide's binding context;
    /// CarouselDataTemplate3 creates one of these for each item.
    /// </summary>
    class ImageSlider3 : ContentView
    {
        
        public ImageSlider3()
        {
            var stacklayout = new StackLayout();
            // RetryCount of 0 means a failed download is not retried, while successful loads stay
            // cached for 30 days.
            var image = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 0,
            };
            image.SetBinding(CachedImage.SourceProperty, "FullSizeImageUrl");
            // Height equals the screen width, so the slide is as tall as the device is wide.
            image.HeightRequest = IniProperties.screenWidth;
            image.HorizontalOptions =  LayoutOptions.FillAndExpand;
            image.VerticalOptions = LayoutOptions.FillAndExpand;
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => Tgr_Tapped(s,e);
            // The recognizer is attached to the ContentView itself, so the sender in Tgr_Tapped is
            // this ImageSlider3, which is what makes its cast succeed.
            GestureRecognizers.Add(tgr);
            stacklayout.Children.Add(image);
            Content = stacklayout;
        }

        /// <summary>
        /// Assumes the slide's direct parent is a CarouselViewControl; any other parent type makes
        /// the cast throw InvalidCastException. The carousel's ItemsSource and current Position go
        /// to PicturePage so it opens on the tapped picture; if ItemsSource is not an
        /// IList&lt;PictureModel&gt;, the `as` cast passes null.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            var sliderImage = (ImageSlider3)sender;
            var sliderElement = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)sliderImage.Parent;
            // The push is not awaited, and false turns off the modal animation.
            Navigation.PushModalAsync(new PicturePage(sliderElement.ItemsSource as IList<PictureModel>, sliderElement.Position), false);
        }
        
    }

    /// <summary>
    /// Ignores the item and always returns the one template built in the constructor.
    /// </summary>
    class CarouselDataTemplate3 : DataTemplateSelector
    {
        readonly DataTemplate templateOne;
        public CarouselDataTemplate3()
        {
            templateOne = new DataTemplate(typeof(ImageSlider3));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }
    }
    /// <summary>
    /// A ViewCell whose constructor builds the whole layout once, with per-item state applied in
    /// OnBindingContextChanged so that reused cells refresh correctly.
    /// </summary>
    class AssociatedProductsListCell : ViewCell
    {
        /// <summary>
        /// Kept as fields because OnBindingContextChanged and the tap handlers change them after
        /// construction.
        /// </summary>
        RatingBar ratingBar;
        Label ratingLabel;
        CachedImage addToWishlistIcon;
        CachedImage addToCartIcon;

        /// <summary>
        /// Re-runs the binding-context logic so the cart and wishlist icons reflect the static
        /// lists' current contents each time the cell reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            OnBindingContextChanged();
        }
        public AssociatedProductsListCell()
        {
            // The invisible Id label is the lookup key for both tap handlers, which fetch it with
            // grid.Children.First(), so it must be the first child added to the grid.
            var idLabel = new Label();
            idLabel.SetBinding(Label.TextProperty, "Id");
            idLabel.IsVisible = false;
            var layout = new Grid()
            {
                Padding = 0,
                RowSpacing = 0
            };
            layout.Margin = new Thickness(5, 5, 5, 5);
            // Four rows, each one twelfth of the screen width. For example, a 360-wide screen
            // gives rows of 30 each (120 total), and the first column of 360/3 = 120 makes the
            // product image a 120 by 120 square.
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth / 12) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth / 12) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth / 12) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth / 12) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth / 3) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Two fixed 30-wide columns hold the wishlist and cart icons, matching their 30 by 30
            // size.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            var name = new Label();
            var price = new Label();
            var manufacturer = new Label();

            var image = new CachedImage
            {

                CacheDuration = TimeSpan.FromDays(30),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
            };
            image.SetBinding(CachedImage.SourceProperty, "DefaultPictureModel.ImageUrl");
            name.SetBinding(Label.TextProperty, "Name");
            price.SetBinding(Label.TextProperty, "ProductPrice.Price");
            manufacturer.SetBinding(Label.TextProperty, "Manufacturer");

            image.HorizontalOptions = LayoutOptions.Fill;
            image.VerticalOptions = LayoutOptions.Fill;
            name.FontSize = 18;
            name.HorizontalOptions = LayoutOptions.Start;
            name.VerticalOptions = LayoutOptions.Start;
            name.TextColor = Color.Black;
            name.LineBreakMode = LineBreakMode.TailTruncation;
            manufacturer.FontSize = 14;
            manufacturer.HorizontalOptions = LayoutOptions.Fill;
            manufacturer.VerticalOptions = LayoutOptions.Center;
            manufacturer.TextColor = Color.Black;
            price.FontSize = 18;
            price.HorizontalOptions = LayoutOptions.Fill;
            price.VerticalOptions = LayoutOptions.End;
            price.TextColor = Color.Black;
            
            // Shown and spinning only while the bound item's IsPlaceHolder is true.
            var activity = new CustomizedActivityIndicator();
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsPlaceHolder");
            activity.SetBinding(ActivityIndicator.IsVisibleProperty, "IsPlaceHolder");
            activity.HorizontalOptions = LayoutOptions.CenterAndExpand;
            activity.VerticalOptions = LayoutOptions.CenterAndExpand;
            activity.HeightRequest = 50;
            activity.WidthRequest = 50;
            addToCartIcon=new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 30,
                WidthRequest = 30,
                Source="cartDark.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End

            };
            var addToCartGesture = new TapGestureRecognizer();
            addToCartGesture.Tapped += AddToCartIconTapped_Tapped;
            addToCartIcon.GestureRecognizers.Add(addToCartGesture);
            // Visibility comes from the binding; the image source is swapped in
            // OnBindingContextChanged to show whether the product is already in the cart.
            addToCartIcon.SetBinding(CachedImage.IsVisibleProperty, "DisplayAddToCart");
            addToWishlistIcon = new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 30,
                WidthRequest = 30,
                Source = "heartDark.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            var addToWishlistGesture = new TapGestureRecognizer();
            addToWishlistGesture.Tapped += AddToWishlistIconTapped_Tapped;
            addToWishlistIcon.GestureRecognizers.Add(addToWishlistGesture);
            addToWishlistIcon.SetBinding(CachedImage.IsVisibleProperty, "DisplayAddToWishlist");
            var markAsNew = new Label();
            // The badge text is fetched by key through strings.get, and the badge's visibility is
            // bound to MarkAsNew.
            markAsNew.Text = strings.get("xamarin.new");
            markAsNew.FontSize = 12;
            markAsNew.TextColor = Color.White;
            var markAsNewLayout = new StackLayout();
            markAsNewLayout.BackgroundColor = Color.Red;
            markAsNewLayout.VerticalOptions = LayoutOptions.Start;
            markAsNewLayout.HorizontalOptions = LayoutOptions.Start;
            markAsNewLayout.Margin = 2;
            markAsNewLayout.Padding = 2;
            markAsNewLayout.Children.Add(markAsNew);
            markAsNewLayout.SetBinding(StackLayout.IsVisibleProperty, "MarkAsNew");
            ratingLabel = new Label();
            ratingLabel.VerticalOptions = LayoutOptions.Center;
            ratingLabel.TextColor = Color.Gray;
            ratingLabel.FontSize = 13;
            ratingBar = new RatingBar
            {
                Margin = 0
            };
            ratingBar.FillColor = Color.FromHex("#f0ad4e");
            ratingBar.MaxRating = 5;
            ratingBar.HeightRequest = 20;
            // Both branches use a width of 100. Only non-Android platforms get explicit star
            // images and are shifted left by 12 (bar) and 16 (label) through zero-duration
            // TranslateTo calls.
            if (Device.RuntimePlatform == "Android") {
                ratingBar.WidthRequest = 100;
            } else {
                ratingBar.WidthRequest = 100;
                ratingBar.Image = "star_outline.png";
                ratingBar.FilledImage = "star.png";
                ratingBar.TranslateTo(-12, 0, 0);
                ratingLabel.TranslateTo(-16, 0, 0);
            }
            ratingBar.HorizontalOptions = LayoutOptions.Start;
            ratingBar.VerticalOptions = LayoutOptions.Center;
            // Disabled so the bar only displays the rating and does not take user input.
            ratingBar.IsEnabled = false;
            ratingBar.PropertyChanged += RatingBar_PropertyChanged;

            var ratingContainer = new StackLayout() { Orientation = StackOrientation.Horizontal };
            ratingContainer.Children.Add(ratingBar);
            ratingContainer.Children.Add(ratingLabel);
            // Arguments are left column, right column, top row, bottom row, with the right and
            // bottom values exclusive; the order of adds also sets the drawing order.
            layout.Children.Add(idLabel, 0, 1, 0, 1);
            // The image spans column 0 across all four rows.
            layout.Children.Add(image, 0, 1, 0, 4);
            layout.Children.Add(name, 1, 4, 0, 1);
            layout.Children.Add(manufacturer,1, 4, 1, 2);
            layout.Children.Add(ratingContainer, 1, 4, 2, 3);
            layout.Children.Add(price, 1, 2, 3, 4);
            layout.Children.Add(addToWishlistIcon, 2, 3, 3, 4);
            layout.Children.Add(addToCartIcon, 3, 4, 3, 4);
            // Added after the image in the same top-left cell, so the "new" badge draws over the
            // image's corner.
            layout.Children.Add(markAsNewLayout, 0, 1, 0, 1);

            // Added last, so the loading indicator covers columns 0 to 2 over every row, leaving
            // only the cart column uncovered.
            layout.Children.Add(activity, 0, 3, 0, 4);
            var frame = new Frame();
            frame.BackgroundColor = Color.White;
            frame.Content = layout;
            frame.Padding = 0;
            frame.Margin = 5;
            View = frame;
        }

        /// <summary>
        /// When the bar's Rating changes, the cell raises Rating and resets the bar to the model's
        /// RatingSum. Setting the same value again does not raise another change, so the handler
        /// does not loop.
        /// </summary>
        private void RatingBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName=="Rating")
            {
                OnPropertyChanged("Rating");
                var item = this.BindingContext as ProductOverviewMobileModel;
                if (item.ReviewOverviewModel != null)
                {
                    ratingBar.Rating = item.ReviewOverviewModel.RatingSum;
                }
            }
        }

        /// <summary>
        /// Cells are recycled across items, so every value set here in code must be set again for
        /// each new context; a null or non-ProductOverviewMobileModel context leaves the cell
        /// unchanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var item = this.BindingContext as ProductOverviewMobileModel;
            if (item == null)
                return;
            // Rating widgets are hidden for placeholder items, which instead show the activity
            // indicator.
            ratingBar.IsVisible = !item.IsPlaceHolder;
            ratingLabel.IsVisible = !item.IsPlaceHolder;
            if (item.ReviewOverviewModel != null)
            {
                ratingBar.Rating = item.ReviewOverviewModel.RatingSum;
                // Shows the review count in parentheses, e.g. 12 reviews gives "(12)".
                ratingLabel.Text = "(" + item.ReviewOverviewModel.TotalReviews + ")";
            }
            // Matches on ProductId against the static lists, which the tap handlers reload after
            // every add.
            var inCartItems = ProductPage.shoppingCartItems.Where(x => x.ProductId == item.Id);
            var inWishItems = ProductPage.wishlistItems.Where(x => x.ProductId == item.Id);
            if (inCartItems.Any()) {
                addToCartIcon.Source = "cartDarkFilled.png";
            } else {
                addToCartIcon.Source = "cartDark.png";
            }
            if (inWishItems.Any()) {
                addToWishlistIcon.Source = "heartDarkFilled.png";
            } else {
                addToWishlistIcon.Source = "heartDark.png";
            }
        }
        /// <summary>
        /// The wishlist and cart handlers are identical except for the ShoppingCartTypeModel value
        /// passed and the toast text.
        /// </summary>
        async void AddToWishlistIconTapped_Tapped(object sender, EventArgs e)
        {
            // The icon's parent is the layout grid, whose first child is the hidden Id label.
            var grid = (Grid)addToWishlistIcon.Parent;
            var idHolder = (Label)grid.Children.First();
            var product = WebApiServices.getProductById(idHolder.Text);
            // Products with attributes, gift-card details or rental terms need extra input, so a
            // popup collects it. All others are added directly with quantity "1", an empty
            // attribute list and empty strings.
            if (product.ProductAttributes.Count > 0 || product.GiftCard.IsGiftCard || product.IsRental)
            {
                await ProductPage.page.Navigation.PushPopupAsync(new ProductAttributesPopupPage(ShoppingCartTypeModel.Wishlist, product, ProductPage.cart, ProductPage.wishlist));

            }
            else
            {
                var result=WebApiServices.addToCart(ShoppingCartTypeModel.Wishlist, new ProductDetailsMobileModel() { Id = int.Parse(idHolder.Text), GiftCard = new GiftCardModel { IsGiftCard = false } }, "1", new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(), "", "","","","");
                // Item2 of -1 means failure: Item1 holds comma-separated messages, shown one per
                // line. An Item2 of 0 shows a success toast, and any other value shows nothing.
                if (result.Item2 == -1)
                {
                    await ProductPage.page.DisplayAlert(strings.get("xamarin.pleasecorrectfollowingmistakes") + ":", result.Item1.Replace(',', '\n'), strings.get("xamarin.ok"));
                }
                else if(result.Item2==0)
                {
                    Toast.ShowInfo(product.Name + " " + strings.get("xamarin.producthasbeenaddedtowishlist"));

                }
            }
            // Runs after either branch: it updates the page's cart and wishlist icons and reloads
            // the static item lists that OnBindingContextChanged checks.
            WebApiServices.setIcons(ProductPage.cart, ProductPage.wishlist);
            ProductPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
            ProductPage.wishlistItems = WebApiServices.getWishlistItems().Items;
        }
        /// <summary>
        /// Same flow as the wishlist handler, but uses ShoppingCartTypeModel.ShoppingCart and the
        /// "added to cart" toast.
        /// </summary>
        async void AddToCartIconTapped_Tapped(object sender, EventArgs e)
        {
            var grid = (Grid)addToCartIcon.Parent;
            var idHolder = (Label)grid.Children.First();
            var product = WebApiServices.getProductById(idHolder.Text);
            if (product.ProductAttributes.Count > 0 || product.GiftCard.IsGiftCard || product.IsRental)
            {

                await ProductPage.page.Navigation.PushPopupAsync(new ProductAttributesPopupPage(ShoppingCartTypeModel.ShoppingCart, product, ProductPage.cart,ProductPage.wishlist));

            }
            else
            {
                // Builds a minimal details model with only the Id and a non-gift-card flag, since
                // this branch is reached only for products with no attributes, gift card or
                // rental.
                var result=WebApiServices.addToCart(ShoppingCartTypeModel.ShoppingCart, new ProductDetailsMobileModel() { Id = int.Parse(idHolder.Text), GiftCard = new GiftCardModel { IsGiftCard=false} }, "1", new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(), "", "", "","","");
                if (result.Item2 == -1)
                {
                    await ProductPage.page.DisplayAlert(strings.get("xamarin.pleasecorrectfollowingmistakes") + ":", result.Item1.Replace(',', '\n'), strings.get("xamarin.ok"));
                }
                else if(result.Item2==0)
                {
                    Toast.ShowInfo(product.Name + " " + strings.get("xamarin.producthasbeenaddedtocart"));

                }
            }
            // Refreshes the icons and reloads both static lists, so the filled cart icon appears
            // the next time this or any other cell rebinds or appears.
            WebApiServices.setIcons(ProductPage.cart, ProductPage.wishlist);
            ProductPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
            ProductPage.wishlistItems = WebApiServices.getWishlistItems().Items;
        }
    }

    /// <summary>
    /// Gives every carousel item a ProductsCarouselCell, whatever the item is.
    /// </summary>
    class ProductsCarouselDataTemplate : DataTemplateSelector
    {
        readonly DataTemplate templateOne;
        public ProductsCarouselDataTemplate()
        {
            templateOne = new DataTemplate(typeof(ProductsCarouselCell));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }  
    }
}
