/*
 * Shows the shopping cart as a list of item cards with a totals footer and a checkout button, and
 * lets the user change quantities, select items for deletion and open a product. OnAppearing
 * fetches the cart on a background task, builds one Frame per item through
 * createShoppingCartItemCell and swaps the finished layout in on the main thread. Each card is a
 * Grid whose child order is relied on later: hidden labels at positions 0 to 2 carry the product
 * id, product name and cart item id, and the last child is the checkbox. Quantity changes and
 * deletions call the web API and then refresh the footer labels through updateOrderTotals.
 */
using FFImageLoading.Forms;
using fenveVan.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class CartPage : ContentPage
    {
        /// <summary>
        /// One Frame per cart item, in cart order; Delete_Clicked hides frames instead of removing
        /// them, so visibility tells which items are still shown.
        /// </summary>
        List<Frame> framesList;
        /// <summary>
        /// Set by createShoppingCartItemCell when an item carries warnings; OnAppearing resets it
        /// before building cells and reads it afterwards to disable checkout.
        /// </summary>
        bool warningsExists;
        /// <summary>
        /// Created in OnAppearing only when the cart has items, together with discountLabel;
        /// updateOrderTotals writes to both.
        /// </summary>
        Label priceTotalLabel;
        Label discountLabel;

        /// <summary>
        /// Last cart fetched; replaced after each successful quantity change so item subtotals can
        /// be looked up by id.
        /// </summary>
        ShoppingCartModel shoppingCartModel;
        /// <summary>
        /// Shown instead of the list when the cart is empty or the fetch failed, and swapped in by
        /// Delete_Clicked once every item is hidden.
        /// </summary>
        Label emptyCartLabel;

        BorderButton checkoutButton;
        /// <summary>
        /// Adds two toolbar items: a select-all toggle and a delete action that acts on the checked
        /// items.
        /// </summary>
        public CartPage()
        {
            Title = strings.get("xamarin.cart");
            BackgroundColor = Color.FromHex("#e6e6e6");

            ToolbarItem delete = new ToolbarItem();
            delete.IconImageSource = ImageSource.FromFile("deleteLight.png");
            delete.Clicked += Delete_Clicked;

            ToolbarItem checkAll = new ToolbarItem();
            checkAll.IconImageSource = ImageSource.FromFile("checkboxUnchecked.png");
            checkAll.Clicked += CheckAll_Clicked;

            ToolbarItems.Add(checkAll);
            ToolbarItems.Add(delete);
        }

        /// <summary>
        /// Rebuilds the whole page each time it appears, so quantities and totals are read fresh
        /// from the server. A spinner covers the page while the work runs on a background task.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = new CustomizedActivityIndicator();

            Task.Run(() =>
            {
                // Reset on every build, because each appearance appends new frames and
                // warningsExists must reflect only the items fetched now.
                framesList = new List<Frame>();
                warningsExists = false;

                bool enabled = true;
                shoppingCartModel = new ShoppingCartModel();
                // A failed fetch keeps the newly created model in place and marks the cart as
                // disabled, which changes the text of the empty-cart label.
                try
                {
                    shoppingCartModel = WebApiServices.getShoppingCartItems();
                }
                catch (Exception)
                {
                    enabled = false;
                }

                StackLayout wrapper = new StackLayout();
                wrapper.Spacing = 0;

                ScrollView scrollView = new ScrollView();
                StackLayout items = new StackLayout();
                items.Padding = 5;

                items.VerticalOptions = LayoutOptions.Start;

                // Each item card is wrapped in a white Frame and also kept in framesList for the
                // toolbar handlers.
                foreach (var item in shoppingCartModel.Items)
                {
                    Frame frame = new Frame();
                    frame.Padding = 5;
                    frame.BackgroundColor = Color.White;
                    frame.HorizontalOptions = LayoutOptions.Fill;
                    frame.Content = createShoppingCartItemCell(item);
                    items.Children.Add(frame);
                    framesList.Add(frame);
                }

                //footer
                Grid footerLayout = new Grid();
                footerLayout.BackgroundColor = Color.FromHex("#f9f9f9");

                // The footer has a flexible column for the totals and a 150-unit column for the
                // checkout button, in one 70-unit row.
                footerLayout.ColumnDefinitions.Add(new ColumnDefinition());
                footerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                footerLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });

                footerLayout.HorizontalOptions = LayoutOptions.Fill;
                footerLayout.VerticalOptions = LayoutOptions.EndAndExpand;

                checkoutButton = new BorderButton();
                checkoutButton.Text = strings.get("xamarin.checkout");

                checkoutButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
                checkoutButton.Clicked += CheckoutButton_Clicked;
                checkoutButton.VerticalOptions = LayoutOptions.CenterAndExpand;

                // warningsExists is only known after every cell has been built, so this check must
                // follow the loop.
                if (warningsExists)
                    checkoutButton.IsEnabled = false;

                scrollView.Content = items;

                emptyCartLabel = new Label();
                emptyCartLabel.TextColor = Color.Black;
                // The same label serves an empty cart and a failed fetch; only its text differs.
                emptyCartLabel.Text = enabled ? strings.get("xamarin.yourshoppingcartisempty") : strings.get("xamarin.cartisdisabled");
                emptyCartLabel.FontSize = 18;
                emptyCartLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                emptyCartLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                // Totals are fetched only for a non-empty cart; the order total is preferred and
                // the subtotal is used when the order total is empty.
                if (shoppingCartModel.Items.Count > 0)
                {
                    OrderTotalsMobileModel orderTotalsMobileModel = WebApiServices.getOrderTotals();

                    priceTotalLabel = new Label();
                    if (!String.IsNullOrEmpty(orderTotalsMobileModel.OrderTotal))
                        priceTotalLabel.Text = orderTotalsMobileModel.OrderTotal;
                    else
                        priceTotalLabel.Text = orderTotalsMobileModel.SubTotal;

                    priceTotalLabel.FontSize = 20;
                    priceTotalLabel.TextColor = Color.Black;
                    priceTotalLabel.FontAttributes = FontAttributes.Bold;


                    string discount = orderTotalsMobileModel.Discount;
                    discountLabel = new Label();
                    discountLabel.Text = strings.get("xamarin.discount") + ": " + discount;
                    discountLabel.FontSize = 14;
                    discountLabel.TextColor = Color.Black;
                    discountLabel.FontAttributes = FontAttributes.Bold;

                    StackLayout priceWrapper = new StackLayout();
                    priceWrapper.Margin = 0;
                    priceWrapper.Padding = 0;
                    priceWrapper.Spacing = 0;
                    priceWrapper.Children.Add(priceTotalLabel);
                    // Hidden when there is no discount to show.
                    discountLabel.IsVisible = !String.IsNullOrEmpty(discount);
                    priceWrapper.Children.Add(discountLabel);
                    priceWrapper.HorizontalOptions = LayoutOptions.End;
                    priceWrapper.VerticalOptions = LayoutOptions.Center;
                    // Grid Add takes left, right, top and bottom: the price goes in column 0 and
                    // the button in column 1, both in row 0.
                    footerLayout.Children.Add(priceWrapper, 0, 1, 0, 1);
                    footerLayout.Children.Add(checkoutButton, 1, 2, 0, 1);

                    wrapper.Children.Add(scrollView);
                    wrapper.Children.Add(footerLayout);
                }
                else
                {
                    wrapper.Children.Add(emptyCartLabel);
                    checkoutButton.IsEnabled = false;
                }
                // The views were built off the UI thread, so assigning Content is queued onto the
                // main thread.
                Device.BeginInvokeOnMainThread(() => Content = wrapper);
            });
        }

        /// <summary>
        /// Logged-in users go straight to checkout. Users who are not logged in see an action sheet
        /// only when guest checkout is enabled; otherwise they are sent to the login page. The
        /// chosen option is matched against the same localized strings used to build the sheet, so
        /// the back option matches none and nothing happens.
        /// </summary>
        private async void CheckoutButton_Clicked(object sender, EventArgs e)
        {
            if (!WebApiServices.loggedIn)
            { 
                bool ischeckout = WebApiServices.isCheckoutAsGuestEnabled();

                if (ischeckout)
                {
                    string result = await DisplayActionSheet(strings.get("xamarin.youarenotloggedin"),strings.get("xamarin.back"),
                        null,strings.get("xamarin.checkoutasguest"),strings.get("xamarin.login"), strings.get("xamarin.register"));

                    if (result == strings.get("xamarin.checkoutasguest"))
                        await Navigation.PushAsync(new CheckoutPage());
                    else if (result == strings.get("xamarin.login"))
                        await Navigation.PushAsync(new LoginPage(true));
                    else if (result == strings.get("xamarin.register"))
                        await Navigation.PushAsync(new LoginPage(false));
                }
                else
                    await Navigation.PushAsync(new LoginPage(true));
            }
            else
                await Navigation.PushAsync(new CheckoutPage());
        }

        /// <summary>
        /// Works as a toggle: if any item is unchecked, all get checked; if every item is already
        /// checked, all get unchecked. The checkbox is found as the last child of each card's Grid.
        /// </summary>
        private void CheckAll_Clicked(object sender, EventArgs e)
        {
            bool check = framesList.Any(f => !((CheckboxWrapper)((Grid)f.Content).Children.Last()).IsChecked);
            if (shoppingCartModel.Items.Count > 0)
                foreach (Frame frame in framesList)
                {
                    Grid grid = (Grid) frame.Content;
                    ((CheckboxWrapper)grid.Children.Last()).IsChecked = check;
                }
        }

        /// <summary>
        /// After confirmation, deletes checked items that are still visible, using the cart item id
        /// from the hidden label at position 2 of each Grid, and hides their frames. count starts
        /// as the number of visible frames; for example, 3 visible with 2 checked leaves 1, and
        /// reaching 0 replaces the page with the empty-cart label.
        /// </summary>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (shoppingCartModel.Items.Count > 0)
            {
                int count = framesList.Count(f => f.IsVisible);
                bool sure = await DisplayAlert("", strings.get("xamarin.areyousureyouwanttodeleteselecteditems"), strings.get("xamarin.yes"), strings.get("xamarin.no"));
                if (sure)
                {

                    foreach (Frame frame in framesList)
                    {
                        Grid grid = (Grid)frame.Content;

                        if (frame.IsVisible && ((CheckboxWrapper)grid.Children.Last()).IsChecked)
                        {
                            WebApiServices.deleteItemFromShoppingCart(((Label)grid.Children.ElementAt(2)).Text);
                            frame.IsVisible=false;
                            count--;
                        }
                    }
                    updateOrderTotals();

                    // Re-fetches the cart and re-enables checkout once no remaining item carries
                    // warnings.
                    if (!WebApiServices.getShoppingCartItems().Items.Where(x => x.Warnings.Any()).Any())
                        Device.BeginInvokeOnMainThread(() => checkoutButton.IsEnabled = true);

                    if(count==0)
                        Content = emptyCartLabel;
                }
            }
        }

        /// <summary>
        /// Builds one item card. The three hidden labels are added first and the checkbox last on
        /// purpose: Tgr_Tapped reads children 0 and 1, Delete_Clicked reads child 2, and the
        /// checkbox handlers read the last child.
        /// </summary>
        private Grid createShoppingCartItemCell(ShoppingCartModel.ShoppingCartItemModel shoppingCartItemModel)
        {
            Label productIdLabel = new Label();
            productIdLabel.Text = shoppingCartItemModel.ProductId.ToString();
            productIdLabel.IsVisible = false;

            Label productNameSbuLabel = new Label();
            productNameSbuLabel.Text = shoppingCartItemModel.ProductName;
            productNameSbuLabel.IsVisible = false;

            Label idSubLabel = new Label();
            idSubLabel.Text = shoppingCartItemModel.Id.ToString();
            idSubLabel.IsVisible = false;

            Grid grid = new Grid();
            grid.Children.Add(productIdLabel);
            grid.Children.Add(productNameSbuLabel);
            grid.Children.Add(idSubLabel);
            grid.RowSpacing = 0;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Columns: the picture at a third of the screen width, a flexible text column, and a
            // 30-unit column for the checkbox.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth / 3)});
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            Label productNameLabel = new Label { Margin = 2 };
            Label unitPriceLabel = new Label { Margin = 2 };
            Label totalPriceLabel = new Label { Margin = 2 };
            Label attributesLabel = new Label { Margin = 2 };
            Label quantityLabel = new Label{ Margin = 2 };

            productNameLabel.Text = shoppingCartItemModel.ProductName;
            unitPriceLabel.Text = strings.get("xamarin.unitprice")+": " + shoppingCartItemModel.UnitPrice;
            totalPriceLabel.Text = strings.get("xamarin.totalprice")+": " + shoppingCartItemModel.SubTotal;
            quantityLabel.Text = strings.get("xamarin.quantity")+": ";
            quantityLabel.FontSize = 12;
            quantityLabel.VerticalOptions = LayoutOptions.Center;
            quantityLabel.TextColor = Color.Black;

            // The image is cached for 30 days and is not retried when loading fails.
            CachedImage picture = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
                Source = shoppingCartItemModel.Picture.FullSizeImageUrl
            };
            productNameLabel.FontSize = 15;
            productNameLabel.HorizontalOptions = LayoutOptions.Fill;
            productNameLabel.VerticalOptions = LayoutOptions.Fill;
            productNameLabel.TextColor = Color.Black;

            unitPriceLabel.FontSize = 12;
            unitPriceLabel.HorizontalOptions = LayoutOptions.Fill;
            unitPriceLabel.VerticalOptions = LayoutOptions.Fill;
            unitPriceLabel.TextColor = Color.Black;

            totalPriceLabel.FontSize = 14;
            totalPriceLabel.HorizontalOptions = LayoutOptions.Fill;
            totalPriceLabel.VerticalOptions = LayoutOptions.Fill;
            totalPriceLabel.TextColor = Color.Black;
            totalPriceLabel.FontAttributes = FontAttributes.Bold;

            // Attribute text arrives with HTML line breaks; they become newlines before HTML
            // entities are decoded. The label takes row 2 across the text and checkbox columns.
            if (!string.IsNullOrEmpty(shoppingCartItemModel.AttributeInfo))
            {
                attributesLabel.FontSize = 10;
                attributesLabel.HorizontalOptions = LayoutOptions.Fill;
                attributesLabel.VerticalOptions = LayoutOptions.Fill;
                attributesLabel.TextColor = Color.Black;
                attributesLabel.Text = System.Net.WebUtility.HtmlDecode(shoppingCartItemModel.AttributeInfo.Replace("<br />", "\n").Replace("<br>", "\n"));

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(attributesLabel, 1, 3, 2, 3);
            }

            StackLayout quantityWrapper = new StackLayout();

            quantityWrapper.Orientation = StackOrientation.Horizontal;

            Picker quantityPicker = new Picker();
            quantityPicker.VerticalOptions = LayoutOptions.Center;
            quantityPicker.Title = strings.get("xamarin.selectquantity");
            quantityPicker.WidthRequest = 35;

            List<NameId> nameIds = new List<NameId>();

            // Uses the server's allowed quantities when given; otherwise offers 1 up to the
            // current quantity plus 9, so a quantity of 3 gives options 1 to 12.
            if (shoppingCartItemModel.AllowedQuantities.Count > 0)
            {
                foreach (fenveVan.Models.SelectListItem selectListItem in shoppingCartItemModel.AllowedQuantities)
                    nameIds.Add(new NameId(selectListItem.Text, selectListItem.Value));
            }
            else
            {
                for (int i = 1; i <= (shoppingCartItemModel.Quantity + 9); i++)
                    nameIds.Add(new NameId(i.ToString(), i.ToString()));
            }

            quantityPicker.ItemsSource = nameIds;

            // Preselects the current quantity and falls back to the first option when it is not
            // among them.
            quantityPicker.SelectedItem = nameIds.Where(x => x.id == shoppingCartItemModel.Quantity.ToString()).FirstOrDefault();
            if (quantityPicker.SelectedItem == null)
                quantityPicker.SelectedItem = nameIds.FirstOrDefault();

            // Subscribed after the initial selection, so setting SelectedItem above does not send
            // an update to the server.
            quantityPicker.SelectedIndexChanged += (s, e) => QuantityPicker_SelectedIndexChanged(s, e, shoppingCartItemModel.Id.ToString(), totalPriceLabel);

            quantityWrapper.Children.Add(quantityLabel);
            quantityWrapper.Children.Add(quantityPicker);

            CheckboxWrapper checkboxWrapper = new CheckboxWrapper();
            checkboxWrapper.HorizontalOptions = LayoutOptions.End;
            checkboxWrapper.VerticalOptions = LayoutOptions.Start;

            Label warningsLabelGrid = new Label();
            warningsLabelGrid.FontSize = 16;

            foreach (string warning in shoppingCartItemModel.Warnings)
                warningsLabelGrid.Text += warning + "\n";

            warningsLabelGrid.TextColor = Color.Red;

            // Any warning marks the page so checkout starts disabled; the warnings take row 1
            // across the text and checkbox columns.
            if (shoppingCartItemModel.Warnings.Count > 0)
            {
                warningsExists = true;

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(warningsLabelGrid, 1, 3, 1, 2);
            }

            // The picture spans rows 0 to 5 in column 0; the name sits in row 0 and the price,
            // quantity and total rows below it.
            grid.Children.Add(picture, 0, 1, 0, 6);
            grid.Children.Add(productNameLabel, 1, 2, 0, 1);
            grid.Children.Add(unitPriceLabel, 1, 3, 3, 4);
            grid.Children.Add(quantityWrapper, 1, 3, 4, 5);
            grid.Children.Add(totalPriceLabel, 1, 3, 5, 6);
            // This must stay the last child added, since CheckAll_Clicked and Delete_Clicked read
            // it with Last().
            grid.Children.Add(checkboxWrapper, 2, 3, 0, 1);
            //tgr
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            grid.GestureRecognizers.Add(tgr);

            return grid;
        }

        /// <summary>
        /// A non-empty response from the update call is shown as a message and nothing is
        /// refreshed. Otherwise the cart is re-fetched, the footer totals are refreshed and this
        /// card's total label gets the subtotal of the item with the matching id.
        /// </summary>
        void QuantityPicker_SelectedIndexChanged(object sender, EventArgs e, string id, Label subTotalLabel)
        {
            string updateCartResponse = WebApiServices.updateCartQuantity(id, Convert.ToInt32(((NameId)((Picker)sender).SelectedItem).id));

            if (!String.IsNullOrEmpty(updateCartResponse))
                DisplayAlert("", updateCartResponse, strings.get("xamarin.ok"));
            else
            {
                shoppingCartModel = WebApiServices.getShoppingCartItems();

                updateOrderTotals();
                subTotalLabel.Text = strings.get("xamarin.totalprice") + ": " + shoppingCartModel.Items.Where(x => x.Id.ToString() == id).First().SubTotal;
            }
        }

        /// <summary>
        /// Refreshes the footer with the same rules OnAppearing uses: the order total is preferred
        /// over the subtotal, and the discount is hidden when empty.
        /// </summary>
        void updateOrderTotals()
        {
            OrderTotalsMobileModel orderTotalsMobileModel = WebApiServices.getOrderTotals();
            priceTotalLabel.Text = !String.IsNullOrEmpty(orderTotalsMobileModel.OrderTotal) ? orderTotalsMobileModel.OrderTotal : orderTotalsMobileModel.SubTotal;
            discountLabel.Text = strings.get("xamarin.discount") + ": " + orderTotalsMobileModel.Discount;
            discountLabel.IsVisible = !String.IsNullOrEmpty(orderTotalsMobileModel.Discount);
        }

        /// <summary>
        /// Opens the product page using the product id and name kept in the card's first two hidden
        /// labels.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            Grid grid = (Grid)sender;
            string productId = ((Label)grid.Children.First()).Text;
            string productName = ((Label)grid.Children.ElementAt(1)).Text;

            Navigation.PushAsync(new ProductPage(new ProductOverviewMobileModel { Name = productName,Id=Int32.Parse(productId) }));
        }
    }
}
