/*
 * A Xamarin.Forms list cell that shows one product overview (image, name, manufacturer, star
 * rating, review count, price) in a four-row grid inside a white frame, with tappable cart and
 * wishlist icons. Most content comes from bindings to the item's properties.
 * OnBindingContextChanged fills in what bindings don't: rating, review count, and whether each
 * icon is drawn filled, which it decides by checking the static cart and wishlist lists on
 * ProductsPage. The tap handlers use the icon's current image file name as the on/off state, call
 * WebApiServices synchronously, and restore the icon if the call fails. On success they refresh
 * the page icons and reload both static lists.
 */
using FFImageLoading.Forms;
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class ProductListCell : ViewCell
    {
        /// <summary>
        /// Kept as fields because OnBindingContextChanged sets their visibility, rating and text
        /// for each item, outside the bindings.
        /// </summary>
        RatingBar ratingBar;
        Label ratingLabel;
        /// <summary>
        /// Both the binding-context handler and the tap handlers swap these icons' Source, and the
        /// exact file name in Source is the only record of whether the product is in the list.
        /// </summary>
        CachedImage addToWishlistIcon;
        CachedImage addToCartIcon;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        public ProductListCell()
        {
            // Must stay the first child added to the grid: the tap handlers read
            // grid.Children.First() and int.Parse its Text to get the product id.
            Label idHolder = new Label()
            {
                IsVisible = false
            };
            idHolder.SetBinding(Label.TextProperty, "Id");

            Grid grid = new Grid()
            {
                Padding = 0,
                Margin = 5,
                RowSpacing = 0
            };

            // Each row is a twelfth of the screen width and the first column a third, so the image
            // spanning all four rows gets a square cell. For example, a width of 360 gives 30-unit
            // rows (120 tall) and a 120-wide column.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(IniProperties.screenWidth / 12) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(IniProperties.screenWidth / 12) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(IniProperties.screenWidth / 12) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(IniProperties.screenWidth / 12) });

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(IniProperties.screenWidth / 3) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // The two fixed 30-unit columns fit the 30x30 wishlist and cart icons in the bottom
            // row.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });

            // This label is the third child added to the grid (index 2, after idHolder and image).
            // The tap handlers read ElementAt(2) as the product name, so adding children in a
            // different order breaks that lookup.
            Label Name = new Label();
            Name.SetBinding(Label.TextProperty, "Name");

            Label ProductPrice = new Label();
            ProductPrice.SetBinding(Label.TextProperty, "ProductPrice.Price");

            Label Manufacturer = new Label();
            Manufacturer.SetBinding(Label.TextProperty, "Manufacturer");

            // Cached for 30 days. With RetryCount 0, a failed load is not retried.
            CachedImage image = new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0
            };
            image.SetBinding(CachedImage.SourceProperty, "DefaultPictureModel.ImageUrl");

            Name.FontSize = 18;
            Name.HorizontalOptions = LayoutOptions.Start;
            Name.VerticalOptions = LayoutOptions.Start;
            Name.TextColor = Color.Black;
            Name.LineBreakMode = LineBreakMode.TailTruncation;

            Manufacturer.FontSize = 14;
            Manufacturer.HorizontalOptions = LayoutOptions.Fill;
            Manufacturer.VerticalOptions = LayoutOptions.Center;
            Manufacturer.TextColor = Color.Black;

            ProductPrice.FontSize = 18;
            ProductPrice.HorizontalOptions = LayoutOptions.Fill;
            ProductPrice.VerticalOptions = LayoutOptions.End;
            ProductPrice.TextColor = Color.Black;

            // Bound to IsPlaceHolder for both running and visibility, so only placeholder items
            // show the spinner.
            CustomizedActivityIndicator arrowIndicator = new CustomizedActivityIndicator();
            arrowIndicator.SetBinding(CustomizedActivityIndicator.IsRunningProperty, "IsPlaceHolder");
            arrowIndicator.SetBinding(CustomizedActivityIndicator.IsVisibleProperty, "IsPlaceHolder");
            arrowIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            arrowIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
            arrowIndicator.HeightRequest = 50;
            arrowIndicator.WidthRequest = 50;

            // These file names must match the strings compared in the tap handlers and set in
            // OnBindingContextChanged, or the toggle falls into neither branch.
            addToCartIcon = new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 30,
                WidthRequest = 30,
                Source = "cartDark.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };

            // Each tap runs AddToCartIconTapped_Tapped, which toggles based on the icon's current
            // file.
            TapGestureRecognizer addToCartIconSingleTapGestureRecognizer = new TapGestureRecognizer();
            addToCartIconSingleTapGestureRecognizer.Tapped += AddToCartIconTapped_Tapped;
            addToCartIcon.GestureRecognizers.Add(addToCartIconSingleTapGestureRecognizer);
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

            TapGestureRecognizer addToWishlistIconSingleTapGestureRecognizer = new TapGestureRecognizer();
            addToWishlistIconSingleTapGestureRecognizer.Tapped += AddToWishlistIconTapped_Tapped;
            addToWishlistIcon.GestureRecognizers.Add(addToWishlistIconSingleTapGestureRecognizer);
            addToWishlistIcon.SetBinding(CachedImage.IsVisibleProperty, "DisplayAddToWishlist");

            //markAsNew 
            Label markAsNew = new Label()
            {
                Text = strings.get("xamarin.new"),
                FontSize = 12,
                TextColor = Color.White
            };

            // Red badge in the top-left cell, over the image, shown only when MarkAsNew is true.
            Frame markAsNewFrame = new Frame()
            {
                BackgroundColor = Color.Red,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = 2,
                Padding = 2,
                CornerRadius = 2,
                Content = markAsNew
            };
            markAsNewFrame.SetBinding(Frame.IsVisibleProperty, "MarkAsNew");

            //Rating 
            ratingLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                FontSize = 13
            };

            ratingBar = new RatingBar()
            {
                Margin = 0,
                FillColor = Color.FromHex("#f0ad4e"),
                MaxRating = 5,
                HeightRequest = 15
            };

            // On Android only the width is set. Elsewhere the bar gets explicit star images and a
            // wider request, and the bar and its label are shifted left by 12 and 16 units with an
            // animated translation.
            if (Device.RuntimePlatform == Device.Android)
            {
                ratingBar.WidthRequest = 80;
            }
            else
            {
                ratingBar.WidthRequest = 100;
                ratingBar.Image = "star_outline.png";
                ratingBar.FilledImage = "star.png";
                ratingBar.TranslateTo(-12, 0);
                ratingLabel.TranslateTo(-16, 0);
            }

            ratingBar.HorizontalOptions = LayoutOptions.Start;
            ratingBar.VerticalOptions = LayoutOptions.Center;
            // Disabled so the stars only display. The PropertyChanged hook reacts to rating
            // changes.
            ratingBar.IsEnabled = false;
            ratingBar.PropertyChanged += RatingBar_PropertyChanged;

            StackLayout ratingStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        ratingBar,
                        ratingLabel
                    }
            };

            // Grid.Children.Add takes left, right, top, bottom with the right and bottom bounds
            // exclusive, so (0, 1, 0, 1) is the single top-left cell.
            grid.Children.Add(idHolder, 0, 1, 0, 1);

            // The image spans column 0 over all four rows. Name, manufacturer and rating each span
            // columns 1 to 3 in rows 0, 1 and 2.
            grid.Children.Add(image, 0, 1, 0, 4);
            grid.Children.Add(Name, 1, 4, 0, 1);
            grid.Children.Add(Manufacturer, 1, 4, 1, 2);
            grid.Children.Add(ratingStackLayout, 1, 4, 2, 3);

            // Bottom row: price in column 1, wishlist icon in column 2, cart icon in column 3.
            grid.Children.Add(ProductPrice, 1, 2, 3, 4);
            grid.Children.Add(addToWishlistIcon, 2, 3, 3, 4);
            grid.Children.Add(addToCartIcon, 3, 4, 3, 4);
            grid.Children.Add(markAsNewFrame, 0, 1, 0, 1);

            // Added last so the spinner sits above the image and text in columns 0 to 2.
            grid.Children.Add(arrowIndicator, 0, 3, 0, 4);
            Frame wrapFrame = new Frame()
            {
                BackgroundColor = Color.White,
                Content = grid,
                Padding = 0,
                Margin = 5
            };

            View = wrapFrame;
        }

        /// <summary>
        /// When the bar's Rating changes, raises the cell's own "Rating" notification and sets the
        /// bar back to the item's RatingSum, so the shown value follows the model.
        /// </summary>
        private void RatingBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rating")
            {
                OnPropertyChanged("Rating");
                ProductOverviewMobileModel item = BindingContext as ProductOverviewMobileModel;
                if (item.ReviewOverviewModel != null)
                {
                    ratingBar.Rating = item.ReviewOverviewModel.RatingSum;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Anything other than a ProductOverviewMobileModel, including null, leaves the cell
            // unchanged.
            var item = BindingContext as ProductOverviewMobileModel;
            if (item == null)
                return;

            // listView activity indicator
            ratingBar.IsVisible = !item.IsPlaceHolder;
            ratingLabel.IsVisible = !item.IsPlaceHolder;

            // Without a ReviewOverviewModel, the bar and label keep whatever they showed before. A
            // TotalReviews of 7 gives the text "(7)".
            if (item.ReviewOverviewModel != null)
            {
                ratingBar.Rating = item.ReviewOverviewModel.RatingSum;
                ratingLabel.Text = "(" + item.ReviewOverviewModel.TotalReviews.ToString() + ")";
            }

            // Matches the static ProductsPage lists by ProductId against the item's Id. Those
            // lists are reloaded by the tap handlers after each successful change.
            var addedToCart = ProductsPage.shoppingCartItems.Where(x => x.ProductId == item.Id);
            var addedToWishlist = ProductsPage.wishlistItems.Where(x => x.ProductId == item.Id);

            // The filled or empty icon chosen here is read back by the tap handlers as the current
            // state.
            if (addedToCart.Any())
            {
                addToCartIcon.Source = "cartDarkFilled.png";
            }
            else
            {
                addToCartIcon.Source = "cartDark.png";
            }

            if (addedToWishlist.Any())
            {
                addToWishlistIcon.Source = "heartDarkFilled.png";
            }
            else
            {
                addToWishlistIcon.Source = "heartDark.png";
            }
        }

        /// <summary>
        /// Toggles the product in the wishlist. The icon is flipped before the server call and
        /// flipped back if the call fails.
        /// </summary>
        private void AddToWishlistIconTapped_Tapped(object sender, EventArgs e)
        {
            // Source was assigned from a plain file-name string, which Xamarin.Forms turns into a
            // FileImageSource, so the cast and the File comparison work.
            if (((FileImageSource)addToWishlistIcon.Source).File == "heartDark.png")
            {
                addToWishlistIcon.Source = "heartDarkFilled.png";

                // The icon's parent is the cell grid. The product id and name are read from its
                // first and third children.
                Grid grid = (Grid)addToWishlistIcon.Parent;
                Label idHolder = (Label)grid.Children.First();
                string productName = ((Label)grid.Children.ElementAt(2)).Text;

                // Adds quantity "1" with no attributes, empty extra strings and a non-gift-card
                // product. The call returns a tuple whose Item2 is checked next.
                Tuple<string, int> response = WebApiServices.addToCart(ShoppingCartTypeModel.Wishlist, new ProductDetailsMobileModel() { Id = int.Parse(idHolder.Text), GiftCard = new GiftCardModel() { IsGiftCard = false } }, "1", new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(), "", "", "", "", "");

                // An Item2 of -1 restores the empty heart. It then awaits
                // ProductsPage.waitForProductPageToPop on the main thread with this product's id
                // and name, and refreshes the page if that returns true.
                if (response.Item2 == -1)
                {
                    addToWishlistIcon.Source = "heartDark.png";

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var reviewAdded = await ProductsPage.waitForProductPageToPop(new ProductOverviewMobileModel() { Id = int.Parse(idHolder.Text), Name = productName });

                        if (reviewAdded)
                        {
                            ProductsPage.page.refresh();
                        }
                    });
                }
                else
                {
                    // On success the page icons are updated and both lists reloaded, so cells
                    // bound later show the current state.
                    WebApiServices.setIcons(ProductsPage.cart, ProductsPage.wishlist);

                    ProductsPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems = WebApiServices.getWishlistItems().Items;
                }
            }
            else if (((FileImageSource)addToWishlistIcon.Source).File == "heartDarkFilled.png")
            {
                // Removal flips the icon first, then deletes every wishlist entry whose ProductId
                // string equals the id text, each by its own entry Id.
                addToWishlistIcon.Source = "heartDark.png";

                Grid grid = (Grid)addToWishlistIcon.Parent;
                Label idHolder = (Label)grid.Children.First();

                var items = ProductsPage.wishlistItems.Where(x => x.ProductId.ToString() == idHolder.Text).ToList();
                bool success = true;
                foreach (var item in items)
                {
                    var response = WebApiServices.deleteItemFromShoppingCart(item.Id.ToString());
                    // A non-empty response string counts as a failure. One failure restores the
                    // filled heart, even if other entries were deleted. With no matching entries,
                    // success stays true and the lists are reloaded.
                    if (!String.IsNullOrEmpty(response))
                    {
                        //something wrong
                        success = false;
                    }
                }

                if (!success)
                {
                    addToWishlistIcon.Source = "heartDarkFilled.png";
                }
                else
                {
                    WebApiServices.setIcons(ProductsPage.cart, ProductsPage.wishlist);

                    ProductsPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems = WebApiServices.getWishlistItems().Items;
                }
            }
        }

        /// <summary>
        /// Same flow as the wishlist handler, but uses the ShoppingCart type and the
        /// shoppingCartItems list with the cart icon files.
        /// </summary>
        private void AddToCartIconTapped_Tapped(object sender, EventArgs e)
        {
            if (((FileImageSource)addToCartIcon.Source).File == "cartDark.png")
            {
                addToCartIcon.Source = "cartDarkFilled.png";

                Grid grid = (Grid)addToCartIcon.Parent;
                Label idHolder = (Label)grid.Children.First();
                // The name is read before the server call because the -1 branch passes it, along
                // with the id, to waitForProductPageToPop.
                string productName = ((Label)grid.Children.ElementAt(2)).Text;

                // Only the cart type differs from the wishlist call.
                Tuple<string, int> response = WebApiServices.addToCart(ShoppingCartTypeModel.ShoppingCart, new ProductDetailsMobileModel() { Id = int.Parse(idHolder.Text), GiftCard = new GiftCardModel() { IsGiftCard = false } }, "1", new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>(), "", "", "", "", "");

                // An Item2 of -1 puts back the empty cart icon and awaits the product page flow,
                // refreshing the page if it reports true.
                if (response.Item2 == -1)
                {
                    addToCartIcon.Source = "cartDark.png";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var reviewAdded = await ProductsPage.waitForProductPageToPop(new ProductOverviewMobileModel() { Id = int.Parse(idHolder.Text), Name = productName });

                        if (reviewAdded)
                        {
                            ProductsPage.page.refresh();
                        }
                    });
                }
                else
                {
                    // Reloads both lists after a successful add, so OnBindingContextChanged
                    // matches the server state.
                    WebApiServices.setIcons(ProductsPage.cart, ProductsPage.wishlist);
                    ProductsPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems = WebApiServices.getWishlistItems().Items;
                }
            }
            else if (((FileImageSource)addToCartIcon.Source).File == "cartDarkFilled.png")
            {
                addToCartIcon.Source = "cartDark.png";

                Grid grid = (Grid)addToCartIcon.Parent;
                Label idHolder = (Label)grid.Children.First();

                // Cart entries are removed through the same deleteItemFromShoppingCart call as
                // wishlist entries, one per matching entry Id.
                var items = ProductsPage.shoppingCartItems.Where(x => x.ProductId.ToString() == idHolder.Text).ToList();
                bool success = true;
                foreach (var item in items)
                {
                    var response = WebApiServices.deleteItemFromShoppingCart(item.Id.ToString());
                    if (!String.IsNullOrEmpty(response))
                    {
                        //something wrong
                        success = false;
                    }
                }

                // Any failed deletion restores the filled cart icon, and the static lists are not
                // reloaded.
                if (!success)
                {
                    addToCartIcon.Source = "cartDarkFilled.png";
                }
                else
                {
                    // After every matching entry is deleted, the icons and both lists are
                    // refreshed.
                    WebApiServices.setIcons(ProductsPage.cart, ProductsPage.wishlist);

                    ProductsPage.shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
                    ProductsPage.wishlistItems = WebApiServices.getWishlistItems().Items;
                }
            }
        }
    }
}
