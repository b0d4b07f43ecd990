/*
 * Lists wishlist items fetched from WebApiServices as one framed grid per item and offers toolbar
 * actions to select all, move the checked items to the cart, or delete them. The handlers read
 * data by position in each cell grid: children 0 to 2 are hidden labels holding the product id,
 * product name and item id, and the last child is the checkbox, so createWishlistItemCell must
 * keep that order. framesList and wishlistModel are shared between the constructor and the
 * handlers. Deleted frames are hidden rather than removed, and the move and delete handlers skip
 * hidden frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using fenveVan.Models;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class WishlistPage : ContentPage
    {
        /// <summary>
        /// One frame per wishlist item, in the order of wishlistModel.Items; frames are hidden but
        /// never removed.
        /// </summary>
        List<Frame> framesList;
        /// <summary>
        /// Replaced with a fresh copy each time a quantity change succeeds.
        /// </summary>
        WishlistModel wishlistModel;
        /// <summary>
        /// Shown instead of the list when there are no items or when every visible item has been
        /// deleted.
        /// </summary>
        Label emptyWishlistLabel;
        public WishlistPage()
        {
            Title = strings.get("xamarin.wishlist");
            BackgroundColor = Color.FromHex("#e6e6e6");
            Content = new CustomizedActivityIndicator();
            framesList = new List<Frame>();
            var wishlistIsEnabled = true;
            // Kept as the model if the fetch below throws.
            wishlistModel = new WishlistModel();
            try
            {
                wishlistModel = WebApiServices.getWishlistItems();
            }
            catch (Exception e)
            {
                // Any exception from the fetch is taken to mean the wishlist is disabled, which
                // changes the text shown in the empty label.
                wishlistIsEnabled = false;
            }
            var wrapper = new StackLayout();
            var scrollView = new ScrollView();
            var topSL = new StackLayout()
            {
                Padding = 5,
                VerticalOptions = LayoutOptions.Start
            };
            // Each item becomes a white frame whose content is the grid built by
            // createWishlistItemCell.
            foreach (var item in wishlistModel.Items)
            {
                var frame = new Frame
                {
                    Padding = 5,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Fill,
                    Content = createWishlistItemCell(item)
                };
                topSL.Children.Add(frame);
                framesList.Add(frame);

            }
            emptyWishlistLabel = new Label
            {
                TextColor = Color.Black,
                Text = (wishlistIsEnabled ? strings.get("xamarin.yourwishlistisempty") : strings.get("xamarin.wishlistisdisabled")),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            scrollView.Content = topSL;
            // The scroll view is shown only when there is at least one item; otherwise the empty
            // or disabled message is shown.
            if (wishlistModel.Items.Count > 0)
            {
                wrapper.Children.Add(scrollView);
            }
            else
            {
                wrapper.Children.Add(emptyWishlistLabel);
            }
            // Replaces the busy indicator on the main thread.
            Device.BeginInvokeOnMainThread(() => Content = wrapper);
            var toolbarItem_Delete = new ToolbarItem();
            toolbarItem_Delete.IconImageSource = ImageSource.FromFile("deleteLight.png");
            toolbarItem_Delete.Clicked += Delete_Clicked;
            var toolbarItem_Cart = new ToolbarItem();
            toolbarItem_Cart.IconImageSource = ImageSource.FromFile("cartLightOld.png");
            toolbarItem_Cart.Clicked += MoveToCart_Clicked;
            var toolbarItem_Check = new ToolbarItem();
            toolbarItem_Check.IconImageSource = ImageSource.FromFile("checkboxUnchecked.png");
            toolbarItem_Check.Clicked += CheckAll_Clicked;
            // The toolbar order is select-all, move to cart, delete.
            ToolbarItems.Add(toolbarItem_Check);
            ToolbarItems.Add(toolbarItem_Cart);
            ToolbarItems.Add(toolbarItem_Delete);
        }
        /// <summary>
        /// Works in two passes. The first checks whether any visible frame is checked and shows an
        /// alert if none is. The second calls moveToCart for each visible checked item, then swaps
        /// this page for CartPage.
        /// </summary>
        private void MoveToCart_Clicked(object sender, EventArgs e)
        {
            bool toCart = false;
            foreach (var frame in framesList)
            {
                var grid = (Grid)frame.Content;
                if (frame.IsVisible && ((CheckboxWrapper)grid.Children.Last()).IsChecked)
                {
                    toCart = true;
                }
            }
            if (toCart)
            {
                if (wishlistModel.Items.Count > 0)
                {
                    foreach (var frame in framesList)
                    {
                        var grid = (Grid)frame.Content;
                        if (frame.IsVisible && ((CheckboxWrapper)grid.Children.Last()).IsChecked)
                        {
                            // Child 2 is the hidden label holding the item id, because the
                            // initializer added productId, productName and itemId in that order.
                            WebApiServices.moveToCart(((Label)grid.Children.ElementAt(2)).Text);
                        }
                    }
                }
                // Popping and then pushing replaces the wishlist page with the cart page on the
                // navigation stack.
                Navigation.PopAsync();
                Navigation.PushAsync(new CartPage());
            }
            else
            {
                DisplayAlert("", strings.get("xamarin.pleaseselectatleastoneitem"), strings.get("xamarin.ok"));
            }
        }
        /// <summary>
        /// Toggles all checkboxes: if any frame is unchecked, every box is checked, otherwise every
        /// box is cleared. Example: with three frames and two checked, the first click checks all
        /// three and the next click clears them. Hidden frames are toggled too.
        /// </summary>
        private void CheckAll_Clicked(object sender, EventArgs e)
        {
            if (wishlistModel.Items.Count > 0)
            {
                var check = framesList.Any(f => !((CheckboxWrapper)((Grid)f.Content).Children.Last()).IsChecked);
                foreach (var frame in framesList)
                {
                    var grid = (Grid)frame.Content;
                    {
                        ((CheckboxWrapper)grid.Children.Last()).IsChecked = check;
                    }
                }
            }
        }
        /// <summary>
        /// After confirmation, deletes each visible checked item by its item id and hides its
        /// frame. count starts at the number of visible frames and drops by one per deletion.
        /// Example: three visible frames, all checked, ends at 0, and the empty label is shown.
        /// </summary>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (wishlistModel.Items.Count > 0)
            {
                var count = framesList.Count(f => f.IsVisible);
                var sure = await DisplayAlert("", strings.get("xamarin.areyousureyouwanttodeleteselecteditems"), strings.get("xamarin.yes"), strings.get("xamarin.no"));
                if (sure)
                {
                    foreach (var frame in framesList)
                    {
                        var grid = (Grid)frame.Content;
                        if (frame.IsVisible && ((CheckboxWrapper)grid.Children.Last()).IsChecked)
                        {
                            WebApiServices.deleteItemFromShoppingCart(((Label)grid.Children.ElementAt(2)).Text);
                            frame.IsVisible = false;
                            count--;
                        }
                    }
                    if (count == 0)
                    {
                        // Replaces the whole page content, not just the list.
                        Content = emptyWishlistLabel;
                    }
                }
            }
        }
        /// <summary>
        /// Builds one item cell with three columns: the image takes a third of the screen width,
        /// the details take the remaining width, and the checkbox takes 30 units. It starts with
        /// four auto rows and adds one more each for attributes and warnings when they are present.
        /// </summary>
        private Grid createWishlistItemCell(ShoppingCartModel.ShoppingCartItemModel wishlistItemModel)
        {
            // The hidden labels must stay the first three children; Tgr_Tapped, MoveToCart_Clicked
            // and Delete_Clicked read them by index.
            var productId = new Label { Text = wishlistItemModel.ProductId.ToString(), IsVisible = false };
            var productName = new Label { Text = wishlistItemModel.ProductName, IsVisible = false };
            var itemId = new Label { Text = wishlistItemModel.Id.ToString(), IsVisible = false };
            var c = new Grid
            {
                Children = { productId, productName, itemId },
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(IniProperties.screenWidth / 3)},
                    new ColumnDefinition {},
                    new ColumnDefinition {Width = new GridLength(30) }
                }
            };
            var productNameL = new Label
            {
                Margin = 2
            };
            var unitPriceLabel = new Label
            {
                Margin = 2
            };
            var totalPriceLabel = new Label
            {
                Margin = 2
            };
            var attribut = new Label
            {
                Margin = 2
            };
            var quantityName = new Label
            {
                Margin = 2
            };
            productNameL.Text = wishlistItemModel.ProductName;
            unitPriceLabel.Text = strings.get("xamarin.unitprice") + ": " + wishlistItemModel.UnitPrice;
            totalPriceLabel.Text = strings.get("xamarin.totalprice") + ": " + wishlistItemModel.SubTotal;
            quantityName.Text = strings.get("xamarin.quantity") + ": ";
            // Cached for 30 days, with no retries on failure.
            var image = new FFImageLoading.Forms.CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
                Source = wishlistItemModel.Picture.FullSizeImageUrl
            };
            productNameL.FontSize = 15;
            productNameL.HorizontalOptions = LayoutOptions.Fill;
            productNameL.VerticalOptions = LayoutOptions.Fill;
            productNameL.TextColor = Color.Black;
            unitPriceLabel.FontSize = 12;
            unitPriceLabel.HorizontalOptions = LayoutOptions.Fill;
            unitPriceLabel.VerticalOptions = LayoutOptions.Fill;
            unitPriceLabel.TextColor = Color.Black;
            totalPriceLabel.FontSize = 12;
            totalPriceLabel.HorizontalOptions = LayoutOptions.Fill;
            totalPriceLabel.VerticalOptions = LayoutOptions.Fill;
            totalPriceLabel.TextColor = Color.Black;
            totalPriceLabel.FontAttributes = FontAttributes.Bold;
            // HTML line breaks become newlines before the text is decoded; the attribute text
            // fills row 2 across the details and checkbox columns.
            if (!String.IsNullOrEmpty(wishlistItemModel.AttributeInfo))
            {
                attribut.FontSize = 10;
                attribut.HorizontalOptions = LayoutOptions.Fill;
                attribut.VerticalOptions = LayoutOptions.Fill;
                attribut.TextColor = Color.Black;
                attribut.Text = System.Net.WebUtility.HtmlDecode(wishlistItemModel.AttributeInfo.Replace("<br />", "\n"));
                c.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                c.Children.Add(attribut, 1, 3, 2, 3);
            }

            var quantityTable = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            quantityName.FontSize = 12;
            quantityName.VerticalOptions = LayoutOptions.Center;
            quantityName.TextColor = Color.Black;
            var quantityPicker = new Picker
            {
                VerticalOptions = LayoutOptions.Center,
                Title = strings.get("xamarin.selectquantity"),
                WidthRequest = 35
            };
            var quantity = new List<fenveVan.NameId>();
            // Server-supplied allowed quantities are used when present; otherwise a window of ten
            // positive numbers around the current quantity is built.
            if (wishlistItemModel.AllowedQuantities.Count > 0)
            {
                foreach (var item in wishlistItemModel.AllowedQuantities)
                {
                    quantity.Add(new NameId(item.Text, item.Value));
                }
            }
            else
            {
                // Candidates run from Quantity-4 upward, and each value that is not positive
                // raises QuantityMax, so the list always ends up with ten positive entries.
                // Example: Quantity 7 gives 3 to 12. Quantity 2 skips -2, -1 and 0, then gives 1
                // to 10.
                var QuantityMax = 10;
                for (int i = 1; i <= QuantityMax; i++)
                {
                    if (wishlistItemModel.Quantity - (5 - i) > 0)
                    {
                        quantity.Add(new NameId((wishlistItemModel.Quantity - (5 - i)) + "", (wishlistItemModel.Quantity - (5 - i)) + ""));
                    }
                    else
                    {
                        QuantityMax++;
                    }
                }
            }
            quantityPicker.ItemsSource = quantity;
            // Selects the entry whose id equals the current quantity and falls back to the first
            // entry; if the list is empty, nothing is selected.
            quantityPicker.SelectedItem = quantity.Where(x => x.id == wishlistItemModel.Quantity.ToString()).FirstOrDefault();
            if(quantityPicker.SelectedItem == null)
            {
                quantityPicker.SelectedItem = quantity.FirstOrDefault();
            }
            // The handler captures this item's id and the total label it must update.
            quantityPicker.SelectedIndexChanged += (s, e) => QuantityPicker_SelectedIndexChanged(s, e, wishlistItemModel.Id.ToString(), totalPriceLabel);

            quantityTable.Children.Add(quantityName);
            quantityTable.Children.Add(quantityPicker);

            var ch = new CheckboxWrapper
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };

            var warning = new Label
            {
                FontSize = 16
            };
            // Each warning is followed by a newline; the label goes into the grid only if there is
            // at least one warning.
            foreach (var w in wishlistItemModel.Warnings)
            {
                warning.Text += w + "\n";
            }
            warning.TextColor = Color.Red;

            if (wishlistItemModel.Warnings.Count > 0)
            {
                c.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Warnings take row 1 across the details and checkbox columns.
                c.Children.Add(warning, 1, 3, 1, 2);
            }
            // The image spans rows 0 to 5 of the first column.
            c.Children.Add(image, 0, 1, 0, 6);
            c.Children.Add(productNameL, 1, 2, 0, 1);
            c.Children.Add(unitPriceLabel, 1, 3, 3, 4);
            c.Children.Add(quantityTable, 1, 3, 4, 5);
            c.Children.Add(totalPriceLabel, 1, 3, 5, 6);
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            c.GestureRecognizers.Add(tgr);
            // Added last so that Children.Last() in the handlers returns the checkbox.
            c.Children.Add(ch, 2, 3, 0, 1);
            return c;
        }
        /// <summary>
        /// A non-empty result from updateCartQuantity is treated as an error and shown in an alert.
        /// On an empty result, the wishlist is fetched again and this item's SubTotal is written to
        /// its total label; First() throws if the item is no longer in the list.
        /// </summary>
        private void QuantityPicker_SelectedIndexChanged(object sender, EventArgs e, string id, Label subTotalLabel)
        {
            var businessResult = WebApiServices.updateCartQuantity(id,Convert.ToInt32(((NameId)((Picker)sender).SelectedItem).id));
            if (!String.IsNullOrEmpty(businessResult))
                DisplayAlert("", businessResult, strings.get("xamarin.ok"));
            else
            {
                wishlistModel = WebApiServices.getWishlistItems();
                subTotalLabel.Text = strings.get("xamarin.totalprice") + ": " + wishlistModel.Items.Where(x => x.Id.ToString() == id).First().SubTotal;
            }
        }
        /// <summary>
        /// Reads the product id and name from hidden labels 0 and 1 of the tapped grid and opens
        /// ProductPage; int.Parse expects the id label to hold a number.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            var s = (Grid)sender;
            var productId = ((Label)s.Children.First()).Text;
            var productName = ((Label)s.Children.ElementAt(1)).Text;
            Navigation.PushAsync(new ProductPage(new ProductOverviewMobileModel
            {
                Name = productName,
                Id = int.Parse(productId)
            }, null));
        }
    }
}
