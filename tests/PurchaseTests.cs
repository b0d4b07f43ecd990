/*
 * Covers shopping: adding to cart and wishlist with product attributes, reviews, the cart,
 * checkout, the wishlist and barcode scanning. Each test drives the app's pages and then checks
 * the state of the in-memory store. Navigation helpers reach a product through the home carousel,
 * the category tree or a product list, waiting with `Until` wherever the app loads data
 * asynchronously. `Put` seeds cart and wishlist lines directly in the store before the app opens
 * them. `Line` and `Box` locate a product's row and its checkbox on the cart and wishlist pages.
 * The `Frame` helper turns a generated barcode into a luminance buffer that is fed to the scanner
 * page.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using fenveVan.Models;
using fenveVan.Pages;
using Rg.Plugins.Popup.Services;
using StoreApi;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace fenveVan.Tests
{
    /// <summary>
    /// In the store, cart lines with `Type` 1 are cart items and those with `Type` 2 are wishlist
    /// items. Both kinds live in the same `Cart` list of the customer.
    /// </summary>
    public class PurchaseTests : AppTest
    {
        /// <summary>
        /// This is re-read on every access from the app's current token, so after a login it
        /// follows the newly logged-in customer.
        /// </summary>
        Store.Customer Me => Store.CustomerByToken(WebApiServices.Token);

        /// <summary>
        /// This overload takes the file name of a toolbar item's icon. The cart and wishlist icons
        /// encode their item count in that name, as in "cartLight1.png".
        /// </summary>
        static string Icon(ToolbarItem t) => File(t.IconImageSource);
        /// <summary>
        /// Casts a non-generic items source and returns the first element whose name matches.
        /// `First` throws `InvalidOperationException` when nothing matches.
        /// </summary>
        static T Named<T>(IEnumerable items, Func<T, string> name, string value) => items.Cast<T>().First(x => name(x) == value);

        // Home tab: the featured product's carousel page tapped.
        static ProductPage OpenFeatured(string name)
        {
            var c = HomePage.homePageProductsCarousel;
            // The carousel fills asynchronously, so the test waits for the product before
            // computing its index.
            Until(() => c.ItemsSource.Cast<ProductOverviewMobileModel>().Any(p => p.Name == name), "featured " + name);
            // Setting `Position` first moves the carousel to the product, and then the view at
            // that same index is tapped.
            c.Position = c.ItemsSource.Cast<ProductOverviewMobileModel>().ToList().FindIndex(p => p.Name == name);
            Tap(c.GetViews()[c.Position]);
            // Both the page type and its title are checked, because a `ProductPage` for another
            // product could still be on top.
            Until(() => Top is ProductPage && Top.Title == name, "product page " + name);
            return Loaded((ProductPage)Top);
        }

        // Categories tab, then a category at each level, ending on its product list.
        static ProductsPage OpenCategory(params string[] path)
        {
            // Switches the main tabbed page to the categories tab, so the first level is searched
            // on that tab rather than on a pushed page.
            Main.CurrentPage = IniProperties.categoriesPage;
            foreach (var name in path)
            {
                // While `Top` is still the main page, the list comes from the categories tab.
                // After a selection has pushed a subcategory page, the list comes from that page.
                var lv = Find<ListView>(Top is MainPage ? IniProperties.categoriesPage : Top);
                Until(() => lv.ItemsSource.Cast<Category>().Any(x => x.Name == name), "category " + name);
                // Selecting a category navigates, either to the next level or to its product list.
                lv.SelectedItem = Named<Category>(lv.ItemsSource, x => x.Name, name);
            }
            // After the last name in the path, the app must have opened a product list.
            Until(() => Top is ProductsPage, "product list");
            return (ProductsPage)Top;
        }

        static ProductPage OpenFromList(ProductsPage list, string name)
        {
            var lv = Find<ListView>(list);
            Until(() => lv.ItemsSource.Cast<ProductOverviewMobileModel>().Any(p => p.Name == name), "listed " + name);
            lv.SelectedItem = Named<ProductOverviewMobileModel>(lv.ItemsSource, p => p.Name, name);
            Until(() => Top is ProductPage, "product page " + name);
            return Loaded((ProductPage)Top);
        }

        // lines the store already holds for the app's customer
        void Put(int productId, int qty, int type = 1) => Me.Cart.Add(new Store.CartItem { Id = 100 + Me.Cart.Count, ProductId = productId, Quantity = qty, Type = type });

        static CartPage OpenCart()
        {
            // Toolbar item 2 on the main page opens the cart.
            Main.ToolbarItems[2].Activate();
            // The cart page shows an activity indicator as its content while it loads. The wait
            // ends only once real content has replaced it.
            Until(() => Top is CartPage && !(((CartPage)Top).Content is CustomizedActivityIndicator), "cart");
            return (CartPage)Top;
        }

        /// <summary>
        /// Each cart or wishlist row is a grid holding a hidden label with the product name, so a
        /// row is found by that label.
        /// </summary>
        static Grid Line(Page page, string product) => Find<Grid>(page, g => g.Children.OfType<Label>().Any(l => !l.IsVisible && l.Text == product));
        /// <summary>
        /// The checkbox is the row grid's last child, so adding a child after it would break this
        /// lookup.
        /// </summary>
        static CheckboxWrapper Box(Grid line) => (CheckboxWrapper)line.Children.Last();

        // ----- 10 Add to cart / wishlist -----

        [Fact]
        public void Simple_product_added_to_cart_and_wishlist_from_product_page()
        {
            Launch();
            var page = OpenFeatured("Smartphone X");
            // Both icons are tapped on the same page. The two toasts must arrive in order, and the
            // store must hold product 1 once as a cart line and once as a wishlist line.
            Tap(Icon(page, "addToCartCircleBorderGreen.png"));
            Tap(Icon(page, "addToWishlistCircleBorder.png"));
            Assert.Equal(new[] { "Smartphone X " + Text("xamarin.producthasbeenaddedtocart"), "Smartphone X " + Text("xamarin.producthasbeenaddedtowishlist") }, UserDialogs.Toasts);
            // The "1" in the icon names reflects one item in each list.
            Assert.Equal("cartLight1.png", Icon(ProductPage.cart));
            Assert.Equal("heartLight1.png", Icon(ProductPage.wishlist));
            Assert.Equal(new[] { (1, 1, 1), (1, 2, 1) }, Me.Cart.Select(i => (i.ProductId, i.Type, i.Quantity)));
        }

        [Fact]
        public void Attributes_popup_sends_every_control_and_shows_the_stores_errors()
        {
            Launch();
            var page = OpenFeatured("Custom T-Shirt");
            Tap(Icon(page, "addToCartCircleBorderGreen.png"));
            var popup = TopPopup<ProductAttributesPopupPage>();
            var add = Button(popup, Text("xamarin.addtocart"));
            // Pressing add with nothing chosen lets the store report its required attributes,
            // Print and Colour, in a single dialog, and nothing reaches the cart.
            add.SendClicked();
            Assert.Equal(Text("xamarin.pleasecorrectfollowingmistakes") + ":\nPlease select Print\nPlease select Colour", LastDialog.Message);
            Assert.Empty(Me.Cart);

            var size = Find<Picker>(popup);
            size.SelectedItem = Named<ProductAttributeValueModelWrapper>(size.ItemsSource, v => v.Name, "L");
            // Checking Back after Front must uncheck Front, so the Print boxes act as a single
            // choice.
            Box(popup, "Front").IsChecked = true;
            Box(popup, "Back").IsChecked = true;
            Assert.False(Box(popup, "Front").IsChecked);
            // The gift wrap option is turned on by tapping its label rather than its checkbox.
            Tap(Find<Label>(popup, l => l.Text?.StartsWith("Gift wrap") == true));
            // The text and numeric entries are told apart by their keyboard type, because the
            // popup has no other marker for them.
            Find<Entry>(popup, e => e.Keyboard == Keyboard.Text).Text = "Ann";
            Find<Editor>(popup).Text = "Fold it";
            var colour = Find<ListView>(popup);
            colour.SelectedItem = Named<ProductAttributeValueModelWrapper>(colour.ItemsSource, v => v.Name, "Blue");
            Find<Entry>(popup, e => e.Keyboard == Keyboard.Numeric).Text = "2";
            add.SendClicked();

            // A successful add closes the popup.
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
            Assert.Equal("Custom T-Shirt " + Text("xamarin.producthasbeenaddedtocart"), UserDialogs.Toasts.Last());
            Assert.Equal("cartLight2.png", Icon(ProductPage.cart));
            var cart = OpenCart();
            // The attribute summary is the row's label with font size 10. Its order follows the
            // popup's attribute order, and each priced value carries its surcharge.
            Assert.Equal("Size: L [+$2.00]\nPrint: Back [+$3.00]\nExtras: Gift wrap [+$1.50]\nName on shirt: Ann\nNotes: Fold it\nColour: Blue",
                Find<Label>(Line(cart, "Custom T-Shirt"), l => l.FontSize == 10).Text);
            Assert.Contains(Line(cart, "Custom T-Shirt").Children, v => v is Label l && l.Text == Text("xamarin.totalprice") + ": $53.00");
        }

        /// <summary>
        /// Finds a two-child stack of a checkbox and a label whose text starts with the value,
        /// since the label may carry more text, such as a surcharge.
        /// </summary>
        static CheckboxWrapper Box(Page popup, string value) =>
            (CheckboxWrapper)Find<StackLayout>(popup, s => s.Children.Count == 2 && s.Children[0] is CheckboxWrapper && s.Children[1] is Label l && l.Text.StartsWith(value)).Children[0];

        [Fact]
        public void Gift_card_and_rental_fields_reach_the_cart()
        {
            Launch();
            var list = OpenCategory("Gifts & Rentals");
            var gift = OpenFromList(list, "Gift Card $25");
            Tap(Icon(gift, "addToCartCircleBorderGreen.png"));
            var popup = TopPopup<ProductAttributesPopupPage>();
            Entry E(string key) => Find<Entry>(popup, e => e.Placeholder == Text(key));
            // Sending the gift card with its fields empty gets the general "fill all fields" text
            // inside the store's error list.
            Button(popup, Text("xamarin.addtocart")).SendClicked();
            Assert.Equal(Text("xamarin.pleasecorrectfollowingmistakes") + ":\n" + Text("xamarin.pleasefillallfields"), LastDialog.Message);
            E("xamarin.recipientsname").Text = "Ann";
            E("xamarin.recipientsemail").Text = "ann@example.com";
            E("xamarin.sendersname").Text = "Bob";
            E("xamarin.sendersemail").Text = "bob@example.com";
            Find<Editor>(popup).Text = "Happy birthday";
            Button(popup, Text("xamarin.addtocart")).SendClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // The gift card must be the only line in the store, and it must carry all five typed
            // values.
            var g = Me.Cart.Single();
            Assert.Equal(("Ann", "ann@example.com", "Bob", "bob@example.com", "Happy birthday"), (g.RecipientName, g.RecipientEmail, g.SenderName, g.SenderEmail, g.Message));

            // The test waits for the pop to finish so that `OpenFromList` searches the product
            // list again, not the gift card page.
            Nav.PopAsync().Wait();
            var tent = OpenFromList(list, "Camping Tent");
            Tap(Icon(tent, "addToWishlistCircleBorder.png"));
            popup = TopPopup<ProductAttributesPopupPage>();
            // The first date picker is the rental start and the second the rental end. Start is
            // set to two days ahead and end to five days ahead.
            var dates = All(popup).OfType<DatePicker>().ToList();
            dates[0].Date = DateTime.Today.AddDays(2);
            dates[1].Date = DateTime.Today.AddDays(5);
            Button(popup, Text("xamarin.addtowishlist")).SendClicked();
            Assert.Equal("Camping Tent " + Text("xamarin.producthasbeenaddedtowishlist"), UserDialogs.Toasts.Last());
            // The tent is added to the wishlist (`Type` 2), and its rental dates must reach the
            // store unchanged.
            var t = Me.Cart.Single(i => i.Type == 2);
            Assert.Equal((DateTime.Today.AddDays(2), DateTime.Today.AddDays(5)), (t.RentalStart.Value, t.RentalEnd.Value));
            Assert.Equal("heartLight1.png", Icon(ProductPage.wishlist));
        }

        [Fact]
        public void Associated_product_cells_of_a_grouped_product_add_to_cart_and_wishlist()
        {
            Launch();
            var page = OpenFeatured("Book Bundle");
            // A grouped product's page has no add-to-cart icon of its own, so looking for it must
            // throw.
            Assert.Throws<InvalidOperationException>(() => Icon(page, "addToCartCircleBorderGreen.png"));
            var cells = Find<ListView>(page).GetCells().Cast<ViewCell>().ToList();
            Assert.Equal(new[] { "Novel A", "Novel B" }, cells.Select(c => ((ProductOverviewMobileModel)c.BindingContext).Name));
            // Each associated product's cell has its own cart and heart icons. The store then
            // holds product 8 as a cart line and product 9 as a wishlist line.
            Tap(Icon(cells[0], "cartDark.png"));
            Tap(Icon(cells[1], "heartDark.png"));
            Assert.Equal(new[] { "Novel A " + Text("xamarin.producthasbeenaddedtocart"), "Novel B " + Text("xamarin.producthasbeenaddedtowishlist") }, UserDialogs.Toasts);
            Assert.Equal(new[] { (8, 1), (9, 2) }, Me.Cart.Select(i => (i.ProductId, i.Type)));
            Assert.Equal("cartLight1.png", Icon(ProductPage.cart));
            Assert.Equal("heartLight1.png", Icon(ProductPage.wishlist));
        }

        // ----- 11 Review -----

        [Fact]
        public void Review_added_refreshes_reviews_rating_and_the_product_list()
        {
            Launch();
            var list = OpenCategory("Electronics", "Phones");
            // The current product list view is kept so the test can later detect when the list has
            // been rebuilt after the review.
            var before = Find<ListView>(list);
            var page = OpenFromList(list, "Smartphone X");
            Tap(Icon(page, "plus.png"));
            var popup = TopPopup<AddReviewPopupPage>();
            // Sending an empty review is refused by the app with "fill all fields".
            Button(popup, Text("xamarin.send")).SendClicked();
            Assert.Equal(Text("xamarin.pleasefillallfields"), LastDialog.Message);
            Find<Entry>(popup).Text = "Broke";
            Find<Editor>(popup).Text = "Screen cracked on day one.";
            // Picker index 0 gives a rating of 1, as the store record below confirms.
            Find<Picker>(popup).SelectedIndex = 0;
            Button(popup, Text("xamarin.send")).SendClicked();

            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(Text("xamarin.productreviewadded"), UserDialogs.Toasts.Last());
            var r = Store.Reviews.Last();
            Assert.Equal((1, "Broke", 1), (r.ProductId, r.Title, r.Rating));
            // Smartphone X had two reviews, and the new one makes the count "(3)". The rating bar
            // must show 3.
            Label(page, "(3)");
            Assert.Equal(3, Find<RatingBar>(page).Rating);
            Tap(Label(page, Text("xamarin.reviews")));
            Label(page, "Screen cracked on day one.");
            // The product list page rebuilds its list view after a review, so the test waits for a
            // new instance. It then reads the updated total there.
            Until(() => Find<ListView>(list) != before, "product list refreshed");
            Assert.Equal(3, Named<ProductOverviewMobileModel>(Find<ListView>(list).ItemsSource, p => p.Name, "Smartphone X").ReviewOverviewModel.TotalReviews);
        }

        [Fact]
        public void Review_refused_by_the_store_or_cancelled_changes_nothing()
        {
            // With anonymous reviews off, a guest's review is refused by the store. The popup
            // stays open with the store's message.
            Store.Settings.AllowAnonymousReviews = false;
            Launch();
            var page = OpenFeatured("Smartphone X");
            Tap(Icon(page, "plus.png"));
            var popup = TopPopup<AddReviewPopupPage>();
            Find<Entry>(popup).Text = "Nice";
            Find<Editor>(popup).Text = "Works.";
            Button(popup, Text("xamarin.send")).SendClicked();
            Assert.Equal(Text("xamarin.pleasecorrectfollowingmistakes") + ":\nOnly registered customers can write reviews", LastDialog.Message);
            Assert.Same(popup, TopPopup<AddReviewPopupPage>());
            // Cancel closes the popup without a toast. The store keeps its three reviews, and the
            // product still shows "(2)".
            Button(popup, Text("xamarin.cancel")).SendClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Empty(UserDialogs.Toasts);
            Assert.Equal(3, Store.Reviews.Count);
            Label(page, "(2)");
        }

        // ----- 13 Cart -----

        [Fact]
        public void Cart_shows_lines_and_totals_changes_quantity_and_deletes()
        {
            Launch();
            // The phone costs $299.00 and the USB cable $5.00, so $304.00 less a 10% discount of
            // $30.40 gives $273.60.
            Put(1, 1); Put(10, 1);
            var cart = OpenCart();
            var phone = Line(cart, "Smartphone X");
            // The image URL is built from the test server's host and port.
            Assert.Equal("http://" + new Uri(Server.Url).Authority + "/images/smartphone-x-1.png", ((UriImageSource)Find<CachedImage>(phone).Source).Uri.ToString());
            Assert.Contains(phone.Children, v => v is Label l && l.Text == Text("xamarin.unitprice") + ": $299.00");
            Label(cart, "$273.60");
            Label(cart, Text("xamarin.discount") + ": -$30.40");

            var qty = Find<Picker>(phone);
            // At quantity 2 the phone line totals $578.00. With the cable, the cart comes to
            // $583.00, less $58.30, which is $524.70.
            qty.SelectedItem = Named<NameId>(qty.ItemsSource, n => n.id, "2");
            Assert.Equal(2, Me.Cart[0].Quantity);
            Assert.Contains(phone.Children, v => v is Label l && l.Text == Text("xamarin.totalprice") + ": $578.00");
            Label(cart, "$524.70");
            Label(cart, Text("xamarin.discount") + ": -$58.30");

            // Toolbar item 0 selects every row. The phone is then unchecked, so toolbar item 1
            // deletes only the cable after the confirmation dialog.
            cart.ToolbarItems[0].Activate();
            Assert.True(Box(Line(cart, "USB Cable")).IsChecked);
            Box(phone).IsChecked = false;
            cart.ToolbarItems[1].Activate();
            Assert.Equal(Text("xamarin.areyousureyouwanttodeleteselecteditems"), LastDialog.Message);
            Assert.Equal(new[] { 1 }, Me.Cart.Select(i => i.ProductId));
            Assert.False(((Frame)Line(cart, "USB Cable").Parent).IsVisible);
            // After the cable is removed, $578.00 less 10% ($57.80) leaves $520.20.
            Label(cart, "$520.20");

            Box(phone).IsChecked = true;
            cart.ToolbarItems[1].Activate();
            // Deleting the last line replaces the whole cart content with the "empty cart" label,
            // and reopening the cart shows the same text.
            Assert.Empty(Me.Cart);
            Assert.Equal(Text("xamarin.yourshoppingcartisempty"), ((Label)cart.Content).Text);
            Nav.PopAsync().Wait();
            Label(OpenCart(), Text("xamarin.yourshoppingcartisempty"));
        }

        [Fact]
        public void Cart_with_a_stock_warning_disables_checkout()
        {
            Launch();
            // Six USB cables exceed the stock of 5, so the store's warning is shown and checkout
            // is disabled until that line is deleted.
            Put(10, 6); Put(3, 1);
            var cart = OpenCart();
            Label(cart, "Your quantity exceeds stock on hand. The maximum quantity that can be added is 5.\n");
            Assert.False(Button(cart, Text("xamarin.checkout")).IsEnabled);
            Box(Line(cart, "USB Cable")).IsChecked = true;
            cart.ToolbarItems[1].Activate();
            Assert.True(Button(cart, Text("xamarin.checkout")).IsEnabled);
        }

        [Fact]
        public void Checkout_goes_by_the_guest_choice_the_store_setting_and_login()
        {
            Launch();
            Put(1, 1);
            var cart = OpenCart();
            // For a guest, checkout shows an action sheet with three choices. Each answer must
            // lead to its page: the checkout page, the login page, or the register form on a login
            // page.
            foreach (var (answer, page) in new[] { ("xamarin.checkoutasguest", typeof(CheckoutPage)), ("xamarin.login", typeof(LoginPage)), ("xamarin.register", typeof(LoginPage)) })
            {
                Dialogs.Answer = d => Text(answer);
                Button(cart, Text("xamarin.checkout")).SendClicked();
                Assert.True(LastDialog.IsActionSheet);
                Assert.Equal(new[] { Text("xamarin.checkoutasguest"), Text("xamarin.login"), Text("xamarin.register") }, LastDialog.Buttons);
                Assert.IsType(page, Top);
                if (answer == "xamarin.register") Assert.Equal(Text("xamarin.register"), Top.Title);
                Nav.PopAsync().Wait();
                // After each pop the cart is reloaded before the next checkout press.
                Loaded(cart);
            }
            // Any other answer, here "back", leaves the user on the cart.
            Dialogs.Answer = d => Text("xamarin.back");
            Button(cart, Text("xamarin.checkout")).SendClicked();
            Assert.Same(cart, Top);

            // When the store forbids anonymous checkout, the app sends the user straight to login
            // with no action sheet, so the count of shown dialogs stays the same.
            Store.AnonymousCheckoutAllowed = false;
            var shown = Dialogs.Shown.Count;
            Button(cart, Text("xamarin.checkout")).SendClicked();
            Assert.Equal(shown, Dialogs.Shown.Count);
            Assert.IsType<LoginPage>(Top);
            Nav.PopToRootAsync().Wait();
            // Once logged in, checkout skips both the sheet and the login page.
            LogIn();
            cart = OpenCart();
            Button(cart, Text("xamarin.checkout")).SendClicked();
            Assert.IsType<CheckoutPage>(Top);
        }

        // ----- 14 Checkout -----

        [Fact]
        public void Checkout_makes_the_order_opens_order_completed_and_lists_it_in_my_orders()
        {
            Launch();
            LogIn();
            Tap(Icon(OpenFeatured("Laptop Pro 15"), "addToCartCircleBorderGreen.png"));
            Nav.PopAsync().Wait();
            Button(OpenCart(), Text("xamarin.checkout")).SendClicked();
            var checkout = (CheckoutPage)Top;
            var web = Find<CheckoutWebView>(checkout);
            var url = ((UrlWebViewSource)web.Source).Url;
            Assert.Equal(Server.Url + "/checkout", url);
            // The web view's cookie container must carry the store's customer cookie for the
            // logged-in customer, so the checkout page opens in that customer's session.
            Assert.Equal(Store.Customers.First(c => c.Email == "john@shop.example"), Store.CustomerByCookie(web.Cookies.GetCookies(new Uri(url))[".Nop.Customer"].Value));

            // Automatic redirects are turned off so the test can read where the checkout redirects
            // with the web view's own cookies.
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = web.Cookies, AllowAutoRedirect = false });
            var res = http.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.Redirect, res.StatusCode);
            // Navigating to any other checkout URL keeps the checkout page open.
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, Server.Url + "/checkout/other", WebNavigationResult.Success));
            Assert.Same(checkout, Top);
            // Only navigation to the URL from the checkout's redirect opens the completed page.
            // The seeded order 1 exists, so the new order is number 2.
            var done = Server.Url + res.Headers.Location.OriginalString;
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = done }, done, WebNavigationResult.Success));
            Label(Assert.IsType<OrderCompletedPage>(Top), Text("xamarin.ordernumber") + ": 2");
            // The checkout page is removed from the stack rather than left under the completed
            // page.
            Assert.DoesNotContain(Nav.Navigation.NavigationStack, p => p is CheckoutPage);

            Nav.PopToRootAsync().Wait();
            Tap(HamburgerPage.myOrdersLabel);
            Until(() => Top is OrdersPage && Find<ListView>(Top).ItemsSource != null, "my orders");
            // My orders must list the new order first and then order 1.
            Assert.Equal(new[] { "2", "1" }, Find<ListView>(Top).ItemsSource.Cast<GetOrdersModel.OrderDetailsModel>().Select(o => o.CustomOrderNumber));
        }

        // ----- 15 Wishlist -----

        [Fact]
        public void Wishlist_changes_quantity_deletes_and_moves_to_cart()
        {
            Launch();
            // Products 1, 2 and 10 are seeded as wishlist lines (`Type` 2).
            Put(1, 1, 2); Put(2, 1, 2); Put(10, 1, 2);
            Main.ToolbarItems[1].Activate();
            var wl = (WishlistPage)Top;
            Label(wl, "Smartphone Mini");
            // Acting on the wishlist with nothing selected must ask the user to select at least
            // one item.
            wl.ToolbarItems[1].Activate();
            Assert.Equal(Text("xamarin.pleaseselectatleastoneitem"), LastDialog.Message);

            var qty = Find<Picker>(Line(wl, "USB Cable"));
            // Three cables at $5.00 each give a line total of $15.00, and the quantity is written
            // to the store.
            qty.SelectedItem = Named<NameId>(qty.ItemsSource, n => n.id, "3");
            Assert.Equal(3, Me.Cart.Single(i => i.ProductId == 10).Quantity);
            Label(Line(wl, "USB Cable"), Text("xamarin.totalprice") + ": $15.00");

            Box(Line(wl, "Smartphone Mini")).IsChecked = true;
            // Toolbar item 2 deletes the selected Smartphone Mini, leaving products 1 and 10.
            wl.ToolbarItems[2].Activate();
            Assert.Equal(new[] { 1, 10 }, Me.Cart.Select(i => i.ProductId));

            // Everything is selected and then the phone is unchecked, so toolbar item 1 moves only
            // the cable to the cart. The phone stays a wishlist line.
            wl.ToolbarItems[0].Activate();
            Assert.True(Box(Line(wl, "Smartphone X")).IsChecked);
            Box(Line(wl, "Smartphone X")).IsChecked = false;
            wl.ToolbarItems[1].Activate();
            Assert.Equal(new[] { (1, 2), (10, 1) }, Me.Cart.Select(i => (i.ProductId, i.Type)));
            var cart = Loaded((CartPage)Top);
            // Moving items replaces the wishlist with the cart page, leaving only the main page
            // and the cart on the stack.
            Assert.Equal(2, Nav.Navigation.NavigationStack.Count);
            Line(cart, "USB Cable");
        }

        // ----- 26 Scan -----

        static byte[] Frame(string text, BarcodeFormat format, out int w, out int h)
        {
            // `BarcodeWriterPixelData` returns RGBA pixels, four bytes per pixel, for a 300×120
            // target with a 10-pixel margin. The actual size is read back from the result.
            var px = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = 300, Height = 120, Margin = 10 } }.Write(text);
            (w, h) = (px.Width, px.Height);
            // The image is black and white, so the first channel byte of each pixel serves as its
            // luminance. This gives a `w * h` buffer with one byte per pixel.
            return Enumerable.Range(0, w * h).Select(i => px.Pixels[i * 4]).ToArray();
        }

        [Fact]
        public void Scanned_barcode_opens_the_product_and_leaves_the_scanner()
        {
            Launch();
            Main.ToolbarItems[3].Activate();
            var scanner = (ZXingScannerPage)Top;
            // This EAN-13 code matches Smartphone X in the store. The scanner must open its
            // product page and leave the stack as main page plus product page.
            var lum = Frame("4006381333931", BarcodeFormat.EAN_13, out var w, out var h);
            scanner.SendFrame(lum, w, h);
            Assert.Equal("Smartphone X", Top.Title);
            Assert.IsType<ProductPage>(Top);
            Assert.Equal(new[] { typeof(MainPage), typeof(ProductPage) }, Nav.Navigation.NavigationStack.Select(p => p.GetType()));
        }

        [Fact]
        public void Scanned_unknown_sku_shows_alert_and_keeps_scanning()
        {
            Launch();
            Main.ToolbarItems[3].Activate();
            var scanner = (ZXingScannerPage)Top;
            // A Code 128 text that matches no product shows the alert keyed "xamarin.scanner", and
            // the scanner page stays on top.
            var lum = Frame("NO-SUCH-SKU", BarcodeFormat.CODE_128, out var w, out var h);
            scanner.SendFrame(lum, w, h);
            Assert.Equal(Text("xamarin.scanner"), LastDialog.Message);
            Assert.Same(scanner, Top);
        }
    }
}
