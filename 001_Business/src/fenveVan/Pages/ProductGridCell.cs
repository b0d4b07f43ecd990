/*
 * Builds a list cell for one product that shows its image, name, manufacturer, price, star rating
 * and "new" tape, plus two tappable icons that add the product to or remove it from the shopping
 * cart and the wishlist. The constructor lays out a six-row grid and binds it to a
 * ProductOverviewMobileModel. OnBindingContextChanged, which OnAppearing also calls, sets the
 * rating and each icon's filled or outlined image by checking the static item lists on
 * ProductsPage. The tap handlers treat the icon's current file name as its state, call
 * WebApiServices to add or delete, and on success reload both static lists. EnumWrapper pairs a
 * sorting enum value with display text.
 */
namespace fenveVan.Pages
{
    using FFImageLoading.Forms;
    using fenveVan.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    class ProductGridCell : ViewCell
    {
        /// <summary>
        /// Kept as fields because OnBindingContextChanged and the tap handlers change these views
        /// after construction.
        /// </summary>
        readonly Label ratingLabel;
        readonly RatingBar ratingBar;
        readonly CachedImage addToCartIcon;
        readonly CachedImage addToWishlistIcon;

        /// <summary>
        /// Re-running the binding sync each time the cell appears recomputes the icon images from
        /// the current static lists, not only when the bound item changes.
        /// </summary>
        protected override void OnAppearing()
        {
            OnBindingContextChanged();
        }

        public ProductGridCell()
        {
            #region View's Components
            
            // A hidden label that holds the product Id as text. The tap handlers find it with
            // grid.Children.First() and parse it with int.Parse, so it must stay the first child
            // added.
            var id = new Label();
            id.SetBinding(Label.TextProperty, "Id");
            id.IsVisible = false;

            var cell = new Grid();
            cell.Padding = 0;
            // Negative spacing makes adjacent rows overlap by 2 units.
            cell.RowSpacing = -2;

            // Row heights are 30 for the name, 60 for the cart icon, 60 for the wishlist icon,
            // screenWidth-130 for the rest of the image, 25 for the ratings and 20 for
            // manufacturer and price. The image spans rows 1–3. For a screenWidth of 400 that is
            // 60+60+270 = 390 less the two 2-unit overlaps, which roughly matches the 390-wide
            // column, so the image area is close to square.
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth - 130) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth - 10) });
            cell.Margin = 5;

            var productName = new Label();
            var manufacturer = new Label();
            var price = new Label();

            productName.SetBinding(Label.TextProperty, "Name");
            manufacturer.SetBinding(Label.TextProperty, "Manufacturer");
            price.SetBinding(Label.TextProperty, "ProductPrice.Price");
            var image = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30)
            };

            image.HorizontalOptions = LayoutOptions.Fill;
            image.VerticalOptions = LayoutOptions.Fill;
            // A failed image load is not retried.
            image.RetryCount = 0;
            image.SetBinding(CachedImage.SourceProperty, "DefaultPictureModel.FullSizeImageUrl");

            productName.FontSize = 18;
            productName.HorizontalOptions = LayoutOptions.Center;
            productName.VerticalOptions = LayoutOptions.Start;
            productName.TextColor = Color.Black;
            productName.LineBreakMode = LineBreakMode.TailTruncation;

            manufacturer.FontSize = 14;
            manufacturer.HorizontalOptions = LayoutOptions.Start;
            manufacturer.VerticalOptions = LayoutOptions.Start;
            manufacturer.TextColor = Color.Black;
            manufacturer.LineBreakMode = LineBreakMode.TailTruncation;

            price.FontSize = 18;
            price.HorizontalOptions = LayoutOptions.End;
            price.VerticalOptions = LayoutOptions.Start;
            price.TextColor = Color.Black;
            price.FontAttributes = FontAttributes.Bold;

            var ac = new CustomizedActivityIndicator();

            // The spinner runs and is visible only while the item is a placeholder.
            ac.SetBinding(ActivityIndicator.IsRunningProperty, "IsPlaceHolder");
            ac.SetBinding(VisualElement.IsVisibleProperty, "IsPlaceHolder");

            ac.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ac.VerticalOptions = LayoutOptions.CenterAndExpand;
            ac.HeightRequest = 50;
            ac.WidthRequest = 50;

            /* Catalog ratings */

            ratingLabel = new Label();
            // OnBindingContextChanged also writes this label's Text directly, in the form "(n)".
            ratingLabel.SetBinding(Label.TextProperty, "ReviewOverviewModel.TotalReviews");
            ratingLabel.TextColor = Color.Gray;

            ratingBar = new RatingBar();
            ratingBar.FillColor = Color.FromHex("#f0ad4e");
            ratingBar.MaxRating = 5;
            ratingBar.HeightRequest = 20;

            // On Android the bar keeps its default images at width 100. Other platforms get the
            // large star images, a width of 130, and both the bar and its label are shifted 12
            // units left. The zero-duration TranslateTo applies that shift at once and is not
            // awaited.
            if (Device.RuntimePlatform == "Android")
                ratingBar.WidthRequest = 100;
            else
            {
                ratingBar.WidthRequest = 130;
                ratingBar.Image = "star_outline_big.png";
                ratingBar.FilledImage = "star_big.png";
                ratingBar.TranslateTo(-12, 0, 0);
                ratingLabel.TranslateTo(-12, 0, 0);
            }

            ratingBar.HorizontalOptions = LayoutOptions.Start;

            ratingBar.SetBinding(RatingBar.RatingProperty, "ReviewOverviewModel.RatingSum");
            // Used to pin the bar's value back to the model's RatingSum whenever Rating changes.
            ratingBar.PropertyChanged += RatingBar_PropertyChanged;

            StackLayout stackLayout;
            stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { ratingBar, ratingLabel }
            };

            /* Add to cart icon */

            addToCartIcon = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 50,
                WidthRequest = 50,
                Source = "addToCartCircleBorder.png",
                HorizontalOptions = LayoutOptions.End,
                Margin = 5
            };
            var addToCartIconTapped = new TapGestureRecognizer();
            addToCartIconTapped.Tapped += AddToCartIconTapped_Tapped;
            addToCartIcon.GestureRecognizers.Add(addToCartIconTapped);
            // The cart icon is visible only when the item's DisplayAddToCart is true.
            addToCartIcon.SetBinding(VisualElement.IsVisibleProperty, "DisplayAddToCart");

            /* Add to wish list icon */

            addToWishlistIcon = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 50,
                WidthRequest = 50,
                Source = "addToWishlistCircleBorder.png",
                HorizontalOptions = LayoutOptions.End,
                Margin = 5
            };

            var addToWishlistIconTapped = new TapGestureRecognizer();
            addToWishlistIconTapped.Tapped += AddToWishlistIconTapped_Tapped;
            addToWishlistIcon.GestureRecognizers.Add(addToWishlistIconTapped);
            addToWishlistIcon.SetBinding(VisualElement.IsVisibleProperty, "DisplayAddToWishlist");

            /* MarketAsNew Tape */

            var markAsNewLabel = new Label
            {
                Text = strings.get("xamarin.new"),
                FontSize = 12,
                TextColor = Color.White
            };
            var newMarkAsNewFrame = new Frame
            {
                BackgroundColor = Color.Red,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = 2,
                Padding = 2,
                Content = markAsNewLabel
            };

            // The red tape is shown only for items whose MarkAsNew is true.
            newMarkAsNewFrame.SetBinding(VisualElement.IsVisibleProperty, "MarkAsNew");

            #endregion

            // Children.Add takes left, right, top and bottom, with the right and bottom ends
            // exclusive. The id, name and tape share row 0. The image spans rows 1–3, and the cart
            // and wishlist icons sit on top of it in rows 1 and 2. Manufacturer and price share
            // row 5 and are separated only by Start and End alignment. The spinner covers rows
            // 0–4. The tap handlers rely on this order: index 0 is the id label and index 3 is
            // productName.
            cell.Children.Add(id, 0, 1, 0, 1);
            cell.Children.Add(image, 0, 1, 1, 4);
            cell.Children.Add(stackLayout, 0, 1, 4, 5);
            cell.Children.Add(productName, 0, 1, 0, 1);
            cell.Children.Add(manufacturer, 0, 1, 5, 6);
            cell.Children.Add(price, 0, 1, 5, 6);
            cell.Children.Add(addToCartIcon, 0, 1, 1, 2);
            cell.Children.Add(addToWishlistIcon, 0, 1, 2, 3);
            cell.Children.Add(newMarkAsNewFrame, 0, 1, 0, 1);
            cell.Children.Add(ac, 0, 1, 0, 5);

            this.View = cell;
        }

        /// <summary>
        /// When the bar's Rating changes, this raises a "Rating" change on the cell and, if the
        /// model has a review overview, assigns RatingSum back to the bar. A change made on the bar
        /// therefore does not stay.
        /// </summary>
        private void RatingBar_PropertyChanged
            (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rating")
            {
                OnPropertyChanged("Rating");
                var product = this.BindingContext as ProductOverviewMobileModel;
                if (product?.ReviewOverviewModel != null)
                    ratingBar.Rating = product.ReviewOverviewModel.RatingSum;
            }
        }

        /// <summary>
        /// Returns early when the context is not a ProductOverviewMobileModel, which includes null.
        /// Rating views are hidden for placeholders. An icon uses its filled image when any entry
        /// in the matching static list has a ProductId equal to item.Id, and the outlined image
        /// otherwise.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var item = this.BindingContext as ProductOverviewMobileModel;
            if (item == null)
                return;

            ratingBar.IsVisible = ratingLabel.IsVisible = !item.IsPlaceHolder;

            if (item.ReviewOverviewModel != null)
            {
                ratingBar.Rating = item.ReviewOverviewModel.RatingSum;
                ratingLabel.Text = "(" + item.ReviewOverviewModel.TotalReviews.ToString() + ")";
            }

            // These Where queries are deferred, so Any() below reads the lists as they are at that
            // moment.
            var cart =
                ProductsPage.shoppingCartItems.Where
                (x => x.ProductId == item.Id);

            var wish =
                ProductsPage.wishlistItems.Where
                (x => x.ProductId == item.Id);

            if (cart.Any())
                addToCartIcon.Source = "addToCartCircleBorderFilled.png";
            else
                addToCartIcon.Source = "addToCartCircleBorder.png";

            if (wish.Any())
                addToWishlistIcon.Source = "addToWishlistCircleBorderFilled.png";
            else
                addToWishlistIcon.Source = "addToWishlistCircleBorder.png";
        }

        /// <summary>
        /// The icon's file name is the toggle state. The cast to FileImageSource holds because
        /// Source is always assigned from a file-name string. If the name matches neither image,
        /// the tap does nothing.
        /// </summary>
        private void AddToWishlistIconTapped_Tapped(object sender, EventArgs e)
        {
            if (((FileImageSource)(addToWishlistIcon.Source)).File
                == "addToWishlistCircleBorder.png")
            {
                // The filled image is shown before the server call and reverted if the call
                // reports -1.
                addToWishlistIcon.Source = "addToWishlistCircleBorderFilled.png";
                // The icon was added directly to the grid, so its Parent is that grid and its
                // children keep the constructor's order.
                var grid = (Grid)addToWishlistIcon.Parent;
                var idHolder = (Label)grid.Children.First();
                var name = ((Label)grid.Children.ElementAt(3)).Text;
                // Requests a wishlist entry with quantity "1", no gift card and an empty attribute
                // list.
                var addProductToWishlist =
                    WebApiServices.addToCart(
                        ShoppingCartTypeModel.Wishlist,
                        new ProductDetailsMobileModel
                        {
                            Id = int.Parse(idHolder.Text),
                            GiftCard = new GiftCardModel { IsGiftCard = false },
                        }, "1",
                        new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(),
                        "", "", "", "", "", null, null);

                // An Item2 of -1 means the product was not added here. The icon is reset, and on
                // the main thread the product page is opened through waitForProductPageToPop for
                // this Id and name. When that returns true, the products page is refreshed.
                if (addProductToWishlist.Item2 == -1)
                {
                    addToWishlistIcon.Source = "addToWishlistCircleBorder.png";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var reviewAdded = await ProductsPage.waitForProductPageToPop(
                            new ProductOverviewMobileModel
                            {
                                Id = int.Parse(idHolder.Text),
                                Name = name
                            });

                        if (reviewAdded)
                            ProductsPage.page.refresh();
                    });
                }
                else
                {
                    // On success, this updates the cart and wishlist indicators and reloads both
                    // static lists, so the next binding sync of any cell sees the new state.
                    WebApiServices.setIcons(ProductsPage.cart,
                        ProductsPage.wishlist);
                    ProductsPage.shoppingCartItems =
                        WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems =
                        WebApiServices.getWishlistItems().Items;
                }
            }
            else if (((FileImageSource)(addToWishlistIcon.Source)).File
                == "addToWishlistCircleBorderFilled.png")
            {
                // Removal: the outlined image is shown first. Every wishlist entry whose
                // ProductId, as a string, equals the hidden label's text is then deleted one by
                // one.
                addToWishlistIcon.Source = "addToWishlistCircleBorder.png";
                var grid = (Grid)addToWishlistIcon.Parent;
                var idHolder = (Label)grid.Children.First();
                var relevantItems =
                    ProductsPage.wishlistItems.Where
                    (x => x.ProductId.ToString() == idHolder.Text).ToList();

                // Any non-empty string returned by a delete counts as a failure. With no matching
                // entries the result stays true and the lists are simply reloaded.
                var removalResult = true;
                foreach (var item in relevantItems)
                {
                    var tmp = WebApiServices.deleteItemFromShoppingCart(item.Id.ToString());
                    if (!String.IsNullOrEmpty(tmp))
                        removalResult = false;
                }

                // If any delete failed, the filled image is restored and the static lists are left
                // unchanged, even if some deletes succeeded.
                if (!removalResult)
                    addToWishlistIcon.Source = "addToWishlistCircleBorderFilled.png";
                else
                {
                    WebApiServices.setIcons(ProductsPage.cart,
                        ProductsPage.wishlist);
                    ProductsPage.shoppingCartItems =
                        WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems =
                        WebApiServices.getWishlistItems().Items;
                }
            }
        }

        /// <summary>
        /// Mirrors the wishlist handler, but uses ShoppingCartTypeModel.ShoppingCart, the cart icon
        /// images and ProductsPage.shoppingCartItems.
        /// </summary>
        private void AddToCartIconTapped_Tapped(object sender, EventArgs e)
        {

            if (((FileImageSource)(addToCartIcon.Source)).File
                == "addToCartCircleBorder.png")
            {
                addToCartIcon.Source = "addToCartCircleBorderFilled.png";
                var grid = (Grid) addToCartIcon.Parent;
                var idHolder = (Label)grid.Children.First();
                var name = ((Label)grid.Children.ElementAt(3)).Text;
                var addProductToCart =
                    WebApiServices.addToCart(
                        ShoppingCartTypeModel.ShoppingCart,
                        new ProductDetailsMobileModel
                        {
                            Id = int.Parse(idHolder.Text),
                            GiftCard = new GiftCardModel { IsGiftCard = false },
                        },
                        "1",
                        new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(),
                        "", "", "", "", "", null, null);

                // An Item2 of -1 resets the cart icon and opens the product page for this Id and
                // name, refreshing the products page if the awaited call returns true.
                if (addProductToCart.Item2 == -1)
                {
                    addToCartIcon.Source = "addToCartCircleBorder.png";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var reviewAdded = await ProductsPage.waitForProductPageToPop(
                            new ProductOverviewMobileModel
                            {
                                Id = int.Parse(idHolder.Text),
                                Name = name
                            });

                        if (reviewAdded)
                            ProductsPage.page.refresh();
                    });
                }
                else
                {
                    WebApiServices.setIcons(ProductsPage.cart,
                        ProductsPage.wishlist);

                    ProductsPage.shoppingCartItems =
                        WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems =
                        WebApiServices.getWishlistItems().Items;
                }
            }
            else if (((FileImageSource)(addToCartIcon.Source)).File
                == "addToCartCircleBorderFilled.png")
            { //remove
                // Every shopping cart entry for this product Id is deleted. One failure restores
                // the filled icon and skips reloading the lists.
                addToCartIcon.Source = "addToCartCircleBorder.png";
                var grid = (Grid) addToCartIcon.Parent;
                var idHolder = (Label) grid.Children.First();
                var relevantItems =
                    ProductsPage.shoppingCartItems.Where
                    (x => x.ProductId.ToString() == idHolder.Text).ToList();

                var removalResult = true;
                foreach (var item in relevantItems)
                {
                    var tmp = WebApiServices.deleteItemFromShoppingCart(item.Id.ToString());
                    if (!String.IsNullOrEmpty(tmp))
                        removalResult = false;
                }

                if (!removalResult)
                    addToCartIcon.Source = "addToCartCircleBorderFilled.png";
                else
                {
                    // After a fully successful removal, the indicators are updated and both static
                    // lists are fetched again.
                    WebApiServices.setIcons(ProductsPage.cart,
                        ProductsPage.wishlist);

                    ProductsPage.shoppingCartItems =
                        WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems =
                        WebApiServices.getWishlistItems().Items;
                }
            }   
        }
    }

    /// <summary>
    /// Pairs a ProductSortingEnum value with its display text. ToString returns that text, so any
    /// control that renders items through ToString shows the translation rather than the enum name.
    /// </summary>
    class EnumWrapper
    {
        public ProductSortingEnum _enum { get; set; }
        public string translation { get; set; }

        public EnumWrapper(ProductSortingEnum _e, string t)
        {
            _enum = _e;
            translation = t;
        }

        public override string ToString()
        {
            return translation;
        }
    }
}
