/*
 * Exercises the app shell end to end: start-up when online, offline, with the store unreachable or
 * asking for an update; the home carousels and tablet lists; the news tab; the contact link; token
 * recovery; the Android web view renderers; saved resource strings; and URL slug lookup. Each test
 * launches the app, then drives it by taps, tab switches and simulated web view events. Data
 * arrives asynchronously, so tests poll with Until until lists show the expected names from the
 * test store. Back pops one page and expects the tab page on top again, so every opened page must
 * be pushed straight onto it.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CarouselView.FormsPlugin.Abstractions;
using fenveVan.Droid.CustomRenderers;
using fenveVan.Models;
using fenveVan.Pages;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace fenveVan.Tests
{
    public class ShellTests : AppTest
    {
        /// <summary>
        /// Reads each item's Name property by reflection, so one helper serves categories, products
        /// and manufacturers alike; an item type without a public Name property makes GetProperty
        /// return null and the call throw.
        /// </summary>
        static string[] Names(IEnumerable items) => items.Cast<object>().Select(x => (string)x.GetType().GetProperty("Name").GetValue(x)).ToArray();
        /// <summary>
        /// Reaches the page's private ListView through the field named "listView", so the test
        /// breaks if that field is renamed.
        /// </summary>
        static string[] Listed(ProductsPage p) => Names(Field<ListView>(p, "listView").ItemsSource);
        static string[] Listed(CategoriesPage p) => Names(Field<ListView>(p, "listView").ItemsSource);
        /// <summary>
        /// Takes the first visible Label in the cell's element tree as the name label, so the cell
        /// layout must keep the name first among visible labels.
        /// </summary>
        static Label NameLabel(Element cell) => All(cell).OfType<Label>().First(l => l.IsVisible);

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port; stopping the listener right away leaves
        /// an address with nothing listening, so requests to it are expected to fail to connect.
        /// </summary>
        static string ClosedUrl()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Waits until the top page has both the given type and exactly this title, then returns it
        /// typed.
        /// </summary>
        static T Opened<T>(string title) where T : Page
        {
            Until(() => Top is T && Top.Title == title, typeof(T).Name + " " + title);
            return (T)Top;
        }

        /// <summary>
        /// Blocks on the pop and then requires MainPage on top, which fails if the page just popped
        /// was not pushed directly onto the tab page.
        /// </summary>
        static void Back()
        {
            Nav.PopAsync().Wait();
            Assert.IsType<MainPage>(Top);
        }

        [Fact]
        public void Start_online_shows_menu_and_tabs()
        {
            Launch();
            Assert.Same(App.masterDetailPage, Application.Current.MainPage);
            Assert.IsType<HamburgerPage>(App.masterDetailPage.Master);
            Assert.Equal(new[] { "News", "Home", "Categories", "Brands" }, Main.Children.Select(p => p.Title));
            Assert.Same(IniProperties.homePage, Main.CurrentPage);
            Assert.Equal(4, Main.ToolbarItems.Count);
            Assert.Equal("Guest", HamburgerPage.usernameLabel.Text);
            Assert.True(HamburgerPage.loginButton.IsVisible);
            // Start-up must have saved a token in the application properties that the test store
            // knows as a customer.
            Assert.NotNull(Store.CustomerByToken((string)Application.Current.Properties["Token"]));
        }

        [Fact]
        public void Start_offline_shows_NoInternetPage_and_try_again_opens_menu()
        {
            CrossConnectivity.Current.IsConnected = false;
            Launch();
            var page = Assert.IsType<NoInternetPage>(Application.Current.MainPage);
            // The first retry happens while still offline; after loading finishes the same page
            // stays as MainPage and still shows its button.
            Button(page, "Try again").SendClicked();
            Button(Loaded(page), "Try again");
            Assert.Same(page, Application.Current.MainPage);

            CrossConnectivity.Current.IsConnected = true;
            Button(page, "Try again").SendClicked();
            // Once connected, a retry replaces the offline page with the master-detail menu, and
            // home data then loads.
            Until(() => Application.Current.MainPage == App.masterDetailPage, "menu");
            Assert.Equal(new[] { "News", "Home", "Categories", "Brands" }, Main.Children.Select(p => p.Title));
            Until(() => Names(HomePage.homePageCategoriesCarousel.ItemsSource).Contains("Electronics"), "home page");
        }

        [Fact]
        public void Start_with_store_down_or_other_version()
        {
            // Pointing the API at a closed port makes start-up show the offline page with the
            // store-unavailable text rather than the no-connection one.
            IniProperties.Api_URL = ClosedUrl();
            Launch();
            var page = Assert.IsType<NoInternetPage>(Application.Current.MainPage);
            Label(page, Text("xamarin.storeunavailable"));
            Button(page, "Try again").SendClicked();
            Button(Loaded(page), "Try again");

            IniProperties.Api_URL = Server.Url;
            // A store version the app does not match sends the retry to UpdateMePage, and a fresh
            // launch goes there directly.
            Store.Version = "9.99";
            Button(page, "Try again").SendClicked();
            Until(() => Application.Current.MainPage is UpdateMePage, "update page");

            Launch();
            Assert.IsType<UpdateMePage>(Application.Current.MainPage);
        }

        [Fact]
        public void Home_phone_carousels_show_featured_items_and_open_their_pages()
        {
            Launch();
            var topic = Find<HomePageWebView>(IniProperties.homePage);
            Until(() => ((HtmlWebViewSource)topic.Source).Html.Contains("Welcome to our store"), "home topic");
            var cats = HomePage.homePageCategoriesCarousel;
            var products = HomePage.homePageProductsCarousel;
            var mans = HomePage.homePageManufacturersCarousel;
            // Waits for the two manufacturers before reading all three carousels.
            Until(() => Names(mans.ItemsSource).Length == 2, "featured items");
            Assert.Equal(new[] { "Electronics", "Apparel", "Gifts & Rentals" }, cats.GetViews().Select(v => NameLabel(v).Text));
            Assert.Equal(new[] { "Smartphone X", "Laptop Pro 15", "Custom T-Shirt", "Book Bundle" }, products.GetViews().Select(v => NameLabel(v).Text));
            Assert.Equal(new[] { "Acme", "Globex" }, mans.GetViews().Select(v => NameLabel(v).Text));

            Tap(NameLabel(cats.GetViews()[0]));
            // Electronics has subcategories, so its tap opens a CategoriesPage; Gifts & Rentals
            // below has none, so its tap opens a ProductsPage listing its products instead.
            Until(() => Listed(Opened<CategoriesPage>("Electronics")).SequenceEqual(new[] { "Phones", "Computers" }), "subcategories");
            Back();
            // Each tap is preceded by moving the carousel's Position to the index of the view
            // being tapped.
            cats.Position = 2;
            Tap(NameLabel(cats.GetViews()[2]));
            Until(() => Listed(Opened<ProductsPage>("Gifts & Rentals")).SequenceEqual(new[] { "Gift Card $25", "Camping Tent" }), "category products");
            Back();
            products.Position = 1;
            Tap(NameLabel(products.GetViews()[1]));
            Opened<ProductPage>("Laptop Pro 15");
            Back();
            mans.Position = 1;
            Tap(NameLabel(mans.GetViews()[1]));
            Until(() => Listed(Opened<ProductsPage>("Globex")).SequenceEqual(new[] { "Smartphone Mini", "Camping Tent", "USB Cable" }), "brand products");
            Back();

            // items still loading (the placeholders) open nothing
            cats.ItemsSource = new ObservableCollection<Category> { new Category { IsPlaceHolder = true, Name = " " } };
            products.ItemsSource = new ObservableCollection<ProductOverviewMobileModel> { new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " " } };
            mans.ItemsSource = new ObservableCollection<ManufacturerModel> { new ManufacturerModel { IsPlaceHolder = true, Name = " " } };
            foreach (var carousel in new[] { cats, products, mans })
            {
                // Tapping a placeholder must push nothing, so MainPage stays on top after all
                // three taps.
                carousel.Position = 0;
                Tap(carousel.GetViews()[0]);
            }
            Assert.IsType<MainPage>(Top);
        }

        [Fact]
        public void Home_tablet_lists_show_featured_items_and_open_their_pages()
        {
            // The tablet idiom makes the home page use ListViews in place of carousels.
            Device.Idiom = TargetIdiom.Tablet;
            Launch();
            var cats = HomePage.homePageCategoriesListView;
            var products = HomePage.homePageProductsListView;
            var mans = HomePage.homePageManufacturersListView;
            // Products are waited for too, because manufacturers having loaded does not alone
            // guarantee that the products list has filled.
            Until(() => Names(mans.ItemsSource).Length == 2 && Names(products.ItemsSource).Length == 4, "featured items");
            Assert.Equal(new[] { "Electronics", "Apparel", "Gifts & Rentals" }, cats.GetCells().Select(c => NameLabel(c).Text));
            Assert.Equal(new[] { "Smartphone X", "Laptop Pro 15", "Custom T-Shirt", "Book Bundle" }, products.GetCells().Select(c => NameLabel(c).Text));
            Assert.Equal(new[] { "Acme", "Globex" }, mans.GetCells().Select(c => NameLabel(c).Text));

            Tap(NameLabel(cats.GetCells()[1]));
            Until(() => Listed(Opened<CategoriesPage>("Apparel")).SequenceEqual(new[] { "Shirts" }), "subcategories");
            Back();
            Tap(NameLabel(products.GetCells()[0]));
            Opened<ProductPage>("Smartphone X");
            Back();
            Tap(NameLabel(mans.GetCells()[0]));
            Until(() => Listed(Opened<ProductsPage>("Acme")).SequenceEqual(new[] { "Smartphone X", "Laptop Pro 15" }), "brand products");
        }

        [Fact]
        public void News_tab_shows_news_topic()
        {
            Launch();
            // Selecting the news tab is what makes its topic load.
            Main.CurrentPage = IniProperties.topicPage;
            var web = Find<NewsPageWebView>(IniProperties.topicPage);
            Until(() => web.Source is HtmlWebViewSource h && h.Html.Contains("Our new phones have arrived"), "news topic");
        }

        [Fact]
        public void Contact_us_opens_mail_with_subject()
        {
            Launch();
            App.masterDetailPage.IsPresented = true;
            Tap(HamburgerPage.contactUsLabel);
            // Exactly one URI must have been opened: a mailto with the configured address and
            // subject.
            Assert.Equal("mailto:" + IniProperties.contactMail + "?subject=" + IniProperties.contactSubject, Device.OpenedUris.Single().ToString());
            // The tap also closes the slide-out menu.
            Assert.False(App.masterDetailPage.IsPresented);
        }

        [Fact]
        public void Forgotten_token_gets_new_guest_token_and_app_goes_on()
        {
            Launch();
            Until(() => Names(HomePage.homePageManufacturersCarousel.ItemsSource).Length == 2, "home page");
            Assert.Equal("Logged in!", WebApiServices.login("john@shop.example", "secret1"));
            Assert.Equal("John Smith", HamburgerPage.usernameLabel.Text);
            // Removing the token from the store makes the server reject it on the next request.
            Store.Tokens.Remove(WebApiServices.Token);

            Main.CurrentPage = IniProperties.categoriesPage;
            // Switching tabs triggers a request; the app recovers by getting a new guest token,
            // saving it in the properties and dropping the logged-in state.
            Until(() => !WebApiServices.loggedIn, "recovery");
            var token = WebApiServices.Token;
            Assert.Equal(token, Application.Current.Properties["Token"]);
            Assert.False(Store.CustomerByToken(token).Registered);
            Assert.Equal("Guest", HamburgerPage.usernameLabel.Text);

            var categories = (CategoriesPage)IniProperties.categoriesPage;
            // A pull-to-refresh afterwards must load categories with the recovered token, which
            // must not be replaced again.
            Field<ListView>(categories, "listView").SendRefreshing();
            Until(() => Listed(categories).SequenceEqual(new[] { "Electronics", "Apparel", "Gifts & Rentals", "Books" }), "categories");
            Assert.Equal(token, WebApiServices.Token);
        }

        [Fact]
        public void Android_web_views_follow_page_height_and_links()
        {
            Launch();
            Main.CurrentPage = IniProperties.topicPage;
            var news = Find<NewsPageWebView>(IniProperties.topicPage);
            // Renderers are built with the Android context so their native web view can be driven
            // directly.
            var newsRenderer = Assert.IsType<NewsPageWebViewRenderer>(Platform.CreateRendererWithContext(news, Forms.Context));
            Until(() => newsRenderer.Control.Data.Contains("Our new phones have arrived"), "news html");
            Follow(news, newsRenderer);

            newsRenderer.Control.SendUrl("http://myNavigation;Product;1;Smartphone%20X");
            var product = Loaded(Opened<ProductPage>("Smartphone X"));
            var description = Find<ProductPageWebView>(product);
            var descriptionRenderer = Assert.IsType<ProductPageWebViewRenderer>(Platform.CreateRendererWithContext(description, Forms.Context));
            // The product page is popped first because Follow ends each step with Back, which
            // expects MainPage on top.
            Back();
            Follow(description, descriptionRenderer);
        }

        static void Follow(WebView element, WebViewRenderer renderer)
        {
            var web = renderer.Control;
            // A finished page load copies the native content height, here 640, into the element's
            // HeightRequest.
            web.ContentHeight = 640;
            web.SendPageFinished("about:blank");
            Assert.Equal(640, element.HeightRequest);

            // Each entity type maps to a page: Product opens a ProductPage, ProductList and
            // Manufacturer open a ProductsPage of that category or brand, and Category opens a
            // CategoriesPage of its subcategories.
            web.SendUrl("http://myNavigation;Product;2;Smartphone%20Mini");
            Opened<ProductPage>("Smartphone Mini");
            Back();
            web.SendUrl("http://myNavigation;ProductList;2;Phones");
            Until(() => Listed(Opened<ProductsPage>("Phones")).SequenceEqual(new[] { "Smartphone X", "Smartphone Mini" }), "category products");
            Back();
            web.SendUrl("http://myNavigation;Category;4;Apparel");
            Until(() => Listed(Opened<CategoriesPage>("Apparel")).SequenceEqual(new[] { "Shirts" }), "subcategories");
            Back();
            web.SendUrl("http://myNavigation;Manufacturer;2;Globex");
            Until(() => Listed(Opened<ProductsPage>("Globex")).SequenceEqual(new[] { "Smartphone Mini", "Camping Tent", "USB Cable" }), "brand products");
            Back();
            // A URL outside the myNavigation scheme loads in the web view itself and pushes no
            // page.
            web.SendUrl("http://shop.example/about");
            Assert.Equal("http://shop.example/about", web.Url);
            Assert.IsType<MainPage>(Top);
        }

        [Fact]
        public void Strings_come_from_embedded_defaults_then_from_the_saved_store_strings()
        {
            CrossConnectivity.Current.IsConnected = false;
            Launch();
            var offline = (NoInternetPage)Application.Current.MainPage;
            // Offline on a first launch, the texts come from the embedded defaults.
            Label(offline, "The store is unavailable. Please check your internet connection and try again.");
            Button(offline, "Try again");

            CrossConnectivity.Current.IsConnected = true;
            Launch();
            Tap(HamburgerPage.settingsLabel);
            // Choosing the second picker entry fetches that set of store strings and saves it to
            // ResourceStrings.txt under the local application data folder.
            Find<Picker>(Opened<SettingsPage>("Settings")).SelectedIndex = 1;
            var saved = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ResourceStrings", "ResourceStrings.txt");
            Assert.Contains("Erneut versuchen", System.IO.File.ReadAllText(saved));

            // Clearing the in-memory strings makes the next launch read the saved file, so the
            // offline page now shows the saved text, not the default.
            strings.resourceStrings = null;
            CrossConnectivity.Current.IsConnected = false;
            Launch();
            Button((NoInternetPage)Application.Current.MainPage, "Erneut versuchen");
        }

        [Fact]
        public void Url_slugs_give_entity_id_name_and_type()
        {
            // "phones" resolves to category 2 named Phones, while an unknown slug gives id 0 and a
            // null name and type.
            foreach (var (slug, id, name, type) in new[] { ("phones", 2, "Phones", "Category"), ("no-such-page", 0, null, null) })
            {
                var u = WebApiServices.getUrlType(slug);
                Assert.Equal((id, name, type), (u.EntityId, u.EntityName, u.EntityType));
            }
        }
    }
}
