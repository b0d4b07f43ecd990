/*
 * These tests drive the app's catalog screens against the per-test store from AppTest: categories
 * and brands, product lists, sort and filter popups, cart and wishlist icons, search, the product
 * page, grouped products and sharing. The helpers Browse, Open and OpenProduct move through the
 * app the way a user does, by setting a list's SelectedItem, and each step lands on whatever page
 * the app pushed. Assertions read the live element tree through All and Find, and the store's own
 * records through Me. Browse and OpenProduct call Launch themselves, so a test that browses a
 * second time launches the app again first.
 */
using System.Collections.Generic;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using fenveVan.Models;
using fenveVan.Pages;
using Rg.Plugins.Popup.Services;
using StoreApi;
using Xamarin.Forms;
using Xunit;

namespace fenveVan.Tests
{
    public class CatalogTests : AppTest
    {
        /// <summary>
        /// All walks depth first, so this is the first ListView in the tree; on a products page
        /// that is the product list.
        /// </summary>
        static ListView List(Element p) => Find<ListView>(p);
        /// <summary>
        /// Reads the bound items rather than the rendered cells, and gives an empty list when the
        /// page holds no ListView at all, as after a filter that matches nothing.
        /// </summary>
        static List<string> Names(ProductsPage p) => All(p).OfType<ListView>().SelectMany(l => (IEnumerable<ProductOverviewMobileModel>)l.ItemsSource).Select(x => x.Name).ToList();
        /// <summary>
        /// Exact match on a whole label, so "$299.00" must be a label's entire text and not part of
        /// a longer one.
        /// </summary>
        static bool Has(Element root, string text) => All(root).OfType<Label>().Any(l => l.Text == text);

        // Launch, Categories tab, then a row by name on each page.
        Page Browse(params string[] path)
        {
            Launch();
            Main.CurrentPage = IniProperties.categoriesPage;
            foreach (var name in path)
            {
                // At the first step the top of the stack is the MainPage tabs, whose categories
                // tab holds the list; each later step uses the page the previous selection pushed.
                var lv = List(Top is MainPage ? IniProperties.categoriesPage : Top);
                // Rows load in the background, so the list has no ItemsSource until they arrive.
                Until(() => lv.ItemsSource != null, "rows");
                // Stands for the user's tap on the row; First throws if the name is not among the
                // rows.
                lv.SelectedItem = lv.ItemsSource.Cast<Category>().First(x => x.Name == name);
            }
            // A category with subcategories leads to a CategoriesPage, as with "Electronics"; a
            // category without them leads to a ProductsPage, as with "Books".
            return Top;
        }

        /// <summary>
        /// Throws if no product of that name is in the list.
        /// </summary>
        static void Open(ProductsPage page, string name) => List(page).SelectedItem = ((IEnumerable<ProductOverviewMobileModel>)List(page).ItemsSource).First(x => x.Name == name);

        ProductPage OpenProduct(string name, params string[] path)
        {
            Open((ProductsPage)Browse(path), name);
            // The product page is pushed at once with its indicator, so the content is waited for.
            return Loaded((ProductPage)Top);
        }

        /// <summary>
        /// The store's customer record for the app's current token; cart and wishlist checks read
        /// it on the store side.
        /// </summary>
        Store.Customer Me => Store.CustomerByToken(WebApiServices.Token);

        [Fact]
        public void Browse_categories()
        {
            Launch();
            Main.CurrentPage = IniProperties.categoriesPage;
            var lv = List(IniProperties.categoriesPage);
            Until(() => lv.ItemsSource != null, "categories");
            var cells = lv.GetCells().Cast<CategoryCell>().ToList();
            Assert.Equal(new[] { "Electronics", "Apparel", "Gifts & Rentals", "Books" }, cells.Select(c => Find<Label>(c).Text));
            // Category images are addressed under the store's own URL, which AppTest puts on a
            // free port.
            Assert.Equal(Server.Url + "/images/electronics.png", ((UriImageSource)Find<CachedImage>(cells[0]).Source).Uri.ToString());

            // Selecting Electronics pushes a CategoriesPage of its subcategories, titled with its
            // name.
            lv.SelectedItem = cells[0].BindingContext;
            var sub = Assert.IsType<CategoriesPage>(Top);
            Assert.Equal("Electronics", sub.Title);
            var subList = List(sub);
            Assert.Equal(new[] { "Phones", "Computers" }, subList.ItemsSource.Cast<Category>().Select(c => c.Name));

            // A category added after the page loaded shows only after a pull to refresh; the
            // assertions right after SendRefreshing need the reload finished by the time it
            // returns.
            Store.Categories.Add(new Store.Category { Id = 8, ParentId = 1, Name = "Cameras", SeName = "cameras" });
            subList.SendRefreshing();
            Assert.Equal(new[] { "Phones", "Computers", "Cameras" }, subList.ItemsSource.Cast<Category>().Select(c => c.Name));
            Assert.False(subList.IsRefreshing);

            subList.SelectedItem = subList.ItemsSource.Cast<Category>().First();
            var products = Assert.IsType<ProductsPage>(Top);
            Assert.Equal("Phones", products.Title);
            Assert.Equal(new[] { "Smartphone X", "Smartphone Mini" }, Names(products));
        }

        [Fact]
        public void Browse_brands()
        {
            Launch();
            Main.CurrentPage = IniProperties.manufacturersPage;
            var lv = List(IniProperties.manufacturersPage);
            Until(() => lv.ItemsSource != null, "brands");
            Assert.Equal(new[] { "Acme", "Globex", "Initech" }, lv.GetCells().Select(c => Find<Label>(c).Text));
            lv.SelectedItem = lv.ItemsSource.Cast<ManufacturerMobileModel>().First(m => m.Name == "Globex");
            var page = Assert.IsType<ProductsPage>(Top);
            Assert.Equal("Globex", page.Title);
            Assert.Equal(new[] { "Smartphone Mini", "Camping Tent", "USB Cable" }, Names(page));
        }

        [Fact]
        public void Product_list_grid_refresh_and_tap()
        {
            var page = (ProductsPage)Browse("Electronics", "Computers");
            var lv = List(page);
            Assert.Equal(new[] { "Laptop Pro 15", "USB Cable" }, Names(page));
            // Setting BindingContext to null afterwards checks that the cell copes with being
            // emptied.
            var row = (ProductListCell)lv.GetCells()[0];
            Assert.True(Has(row, "Laptop Pro 15") && Has(row, "Acme") && Has(row, "$1,200.00"));
            row.BindingContext = null; // the list recycles the row

            // The square icon switches the list to grid cells; the ListView is replaced, so it is
            // found again.
            Tap(Icon(page, "square.png"));
            lv = List(page);
            Assert.IsType<ProductGridCell>(lv.GetCells()[1]).BindingContext = null;
            Assert.Equal(new[] { "Laptop Pro 15", "USB Cable" }, Names(page));
            Tap(Icon(page, "list.png"));
            Assert.IsType<ProductListCell>(List(page).GetCells()[0]);

            // Category 3 is Computers here, since the new product shows in that list; it appears
            // last only after a refresh.
            Store.Products.Add(new Store.Product { Id = 50, Name = "Mouse", SeName = "mouse", Price = 9, CategoryIds = { 3 } });
            lv = List(page);
            lv.SendRefreshing();
            Assert.Equal(new[] { "Laptop Pro 15", "USB Cable", "Mouse" }, Names(page));
            Assert.False(lv.IsRefreshing);

            Open(page, "USB Cable");
            var product = Loaded(Assert.IsType<ProductPage>(Top));
            Assert.True(Has(product, "USB Cable") && Has(product, "5 in stock"));
        }

        [Fact]
        public void Product_list_next_page_loads_at_the_checked_item()
        {
            // Two seeded Computers products plus 23 cables make 25: the first page holds 20
            // (Laptop Pro 15, USB Cable, Cable 01 to Cable 18), the second the remaining 5, Cable
            // 19 to Cable 23.
            for (int i = 1; i <= 23; i++)
                Store.Products.Add(new Store.Product { Id = 100 + i, Name = $"Cable {i:00}", SeName = $"cable-{i}", Price = i, CategoryIds = { 3 } });
            var page = (ProductsPage)Browse("Electronics", "Computers");
            var lv = List(page);
            var items = (IList<ProductOverviewMobileModel>)lv.ItemsSource;
            Assert.Equal(20, items.Count);

            // Only the item at index 10 starts the next page; index 11, further down, does not, so
            // the trigger is that one item rather than a threshold.
            lv.SendItemAppearing(items[11]);
            Assert.Equal(20, items.Count);
            lv.SendItemAppearing(items[10]);
            Assert.Equal(25, items.Count);
            Assert.Equal(new[] { "Cable 19", "Cable 20", "Cable 21", "Cable 22", "Cable 23" }, items.Skip(20).Select(p => p.Name));
            Assert.DoesNotContain(items, p => p.IsPlaceHolder);
            // The end-of-list flag is set in the background, so it is waited for rather than
            // asserted.
            Until(() => ProductsPage.downloadedAll, "end of list known");
        }

        [Fact]
        public void Sort_and_filter_popups_reach_the_search_and_Reset_clears_them()
        {
            var page = (ProductsPage)Browse("Electronics", "Phones");
            Tap(Icon(page, "sort.png"));
            var sort = TopPopup<SelectSortingTypePopupPage>();
            var options = List(sort);
            // Six sorting options; picking one closes the popup and reloads the list.
            Assert.Equal(6, options.GetCells().Count);
            options.SelectedItem = options.ItemsSource.Cast<EnumWrapper>().First(w => w.translation == Text("xamarin.priceasc"));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(new[] { "Smartphone Mini", "Smartphone X" }, Names(page));

            Tap(Icon(page, "filter.png"));
            var filters = TopPopup<FiltersPopupPage>();
            // The filter popup lists each specification name followed by its options; untranslated
            // keys and the popup's own button labels are left out.
            Assert.Equal(new[] { "Color:", "Blue", "Black", "Memory:", "64 GB", "128 GB" }, All(filters).OfType<Label>().Select(l => l.Text).Where(t => !t.StartsWith("xamarin") && t != Text("xamarin.filter") && t != Text("xamarin.cancel")));
            // Tapping an option's label toggles the checkbox beside it.
            Tap(Label(filters, "Blue"));
            Button(filters, Text("xamarin.filter")).SendClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(new[] { "Smartphone Mini" }, Names(page));

            Tap(Icon(page, "filter.png"));
            filters = TopPopup<FiltersPopupPage>();
            // Reopening the popup shows the filter chosen before.
            Assert.True(Find<CheckBox>(Label(filters, "Blue").Parent).IsChecked);
            Tap(Label(filters, "Black"));
            // Options within one specification exclude each other: checking Black unchecks Blue.
            Assert.False(Find<CheckBox>(Label(filters, "Blue").Parent).IsChecked);
            Tap(Label(filters, "64 GB"));
            Button(filters, Text("xamarin.filter")).SendClicked();
            // Black with 64 GB matches nothing, so the page shows a message in place of any list.
            Assert.True(Has(page, Text("xamarin.noproductswerefound")));
            Assert.Empty(All(page).OfType<ListView>());

            Tap(Label(page, Text("xamarin.reset")));
            Assert.Empty(ProductsPage.filteredSpecIds);
            // Reset empties the filter, but the price-ascending order chosen earlier still holds.
            Assert.Equal(new[] { "Smartphone Mini", "Smartphone X" }, Names(page));
        }

        [Fact]
        public void Cart_and_heart_icons_in_list_and_grid_cells()
        {
            var page = (ProductsPage)Browse("Electronics", "Computers");
            // Cell 1 of the Computers list is product 10; cart items carry Type 1 and wishlist
            // items Type 2.
            var cell = List(page).GetCells()[1];
            Tap(Icon(cell, "cartDark.png"));
            Assert.Equal("cartDarkFilled.png", File(Find<CachedImage>(cell, i => File(i.Source)?.StartsWith("cartDark") == true).Source));
            // The toolbar cart icon changes while the cart holds an item and changes back once it
            // is empty.
            Assert.Equal("cartLight1.png", File(ProductsPage.cart.IconImageSource));
            Assert.Equal(10, Me.Cart.Single(i => i.Type == 1).ProductId);
            Tap(Icon(cell, "cartDarkFilled.png"));
            Assert.Empty(Me.Cart);
            Assert.Equal("cartLight.png", File(ProductsPage.cart.IconImageSource));
            Assert.NotNull(Icon(cell, "cartDark.png"));

            Tap(Icon(page, "square.png"));
            var grid = List(page).GetCells()[0];
            // In grid cells the wishlist and cart icons are the circle-bordered ones.
            Tap(Icon(grid, "addToWishlistCircleBorder.png"));
            Assert.NotNull(Icon(grid, "addToWishlistCircleBorderFilled.png"));
            Assert.Equal("heartLight1.png", File(ProductsPage.wishlist.IconImageSource));
            Assert.Equal(3, Me.Cart.Single(i => i.Type == 2).ProductId);
            Tap(Icon(grid, "addToCartCircleBorder.png"));
            Assert.Equal("cartLight1.png", File(ProductsPage.cart.IconImageSource));
            Tap(Icon(grid, "addToWishlistCircleBorderFilled.png"));
            // Removing the wishlist entry leaves only the cart item added from the grid.
            Assert.Equal(new[] { 1 }, Me.Cart.Select(i => i.Type));
            Assert.Equal("heartLight.png", File(ProductsPage.wishlist.IconImageSource));

            // a product the store refuses without its attributes opens its page
            Nav.PopToRootAsync();
            page = (ProductsPage)Browse("Apparel", "Shirts");
            cell = List(page).GetCells().First(c => ((ProductOverviewMobileModel)c.BindingContext).Name == "Custom T-Shirt");
            // Product 4 needs attributes, so the add fails; the app opens its page instead, and
            // the icon stays unfilled.
            Tap(Icon(cell, "cartDark.png"));
            Assert.Equal("Custom T-Shirt", Assert.IsType<ProductPage>(Top).Title);
            Assert.NotNull(Icon(cell, "cartDark.png"));
            Assert.DoesNotContain(Me.Cart, i => i.ProductId == 4);
        }

        static List<string> Search(Page root, string keyword, System.Action<SearchPage> options = null)
        {
            // The first toolbar item opens the SearchPage popup; options set its checkboxes or
            // pickers before the search runs.
            root.ToolbarItems[0].Activate();
            var search = TopPopup<SearchPage>();
            Find<SearchBar>(search).Text = keyword;
            options?.Invoke(search);
            Button(search, Text("xamarin.search")).SendClicked();
            return Names((ProductsPage)Top);
        }

        static void Pick(SearchPage s, int picker, string name)
        {
            // Pickers by position: 0 chooses the category and 1 the manufacturer, as the tests use
            // them.
            var p = All(s).OfType<Picker>().ElementAt(picker);
            p.SelectedItem = p.ItemsSource.Cast<NameId>().First(n => n.name == name);
        }

        /// <summary>
        /// StartsWith because the label may carry more than the option's translated text.
        /// </summary>
        static void Check(SearchPage s, string label) => Tap(Find<Label>(s, l => l.Text.StartsWith(Text(label))));

        [Fact]
        public void Search_options_reach_the_products()
        {
            Launch();
            Assert.Equal(new[] { "Smartphone X", "Smartphone Mini" }, Search(Main, "smartphone"));
            Assert.Empty(Search(Main, "camera"));
            // A keyword found only in a description matches once descriptions are searched.
            Assert.Equal(new[] { "Smartphone X" }, Search(Main, "camera", s => Check(s, "xamarin.searchinproductdescriptions")));
            Assert.Equal(new[] { "Smartphone X", "Smartphone Mini" }, Search(Main, "o", s => Check(s, "xamarin.searchonlynewproducts")));
            Assert.Equal(new[] { "Smartphone Mini" }, Search(Main, "smartphone", s => Pick(s, 1, "Globex")));
            Main.ToolbarItems[0].Activate();
            var keyboard = TopPopup<SearchPage>();
            Find<SearchBar>(keyboard).Text = "smartphone";
            Pick(keyboard, 1, "Globex");
            // The keyboard's search key gives the same result as the button.
            Find<SearchBar>(keyboard).SearchCommand.Execute(null); // the keyboard's search key
            Assert.Equal(new[] { "Smartphone Mini" }, Names((ProductsPage)Top));
            var inElectronics = Search(Main, "o", s => Pick(s, 0, "Electronics"));
            Assert.Equal(new[] { "Smartphone X", "Smartphone Mini", "Laptop Pro 15" }, inElectronics);
            // With a category picked, the results page takes that category's title.
            Assert.Equal("Electronics", Top.Title);
            // from that list, in its category: the same page reloads
            var results = (ProductsPage)Top;
            Assert.Equal(new[] { "Smartphone Mini" }, Search(results, "mini"));
            // Searching from a results page of a category reloads that page instead of pushing a
            // new one.
            Assert.Same(results, Top);

            // from a category page: "in this category" is checked; unchecked -> the whole store
            Nav.PopToRootAsync();
            var electronics = Browse("Electronics");
            // From a category page, "in this category" starts checked, so only Electronics
            // products match.
            Assert.Equal(new[] { "Smartphone X", "Smartphone Mini", "Laptop Pro 15" }, Search(electronics, "o"));
            Assert.Equal("Electronics", Top.Title);
            Nav.PopAsync();
            // Unchecking it searches the whole store, which brings in Apparel's hoodie.
            Assert.Contains("Cotton Hoodie", Search(electronics, "o", s => Check(s, "xamarin.searchin")));

            Main.ToolbarItems[0].Activate();
            var empty = TopPopup<SearchPage>();
            Button(empty, Text("xamarin.search")).SendClicked();
            Assert.Equal(Text("xamarin.pleaseenterkeyword"), LastDialog.Message);
            // An empty keyword shows a dialog and leaves the search popup open.
            Assert.Same(empty, TopPopup<SearchPage>());
        }

        [Fact]
        public void Product_page_shows_the_product()
        {
            var page = OpenProduct("Smartphone X", "Electronics", "Phones");
            Assert.Equal("Smartphone X", page.Title);
            foreach (var text in new[] { "Smartphone X", "Acme", "$299.00", "(2)", "25 in stock", Text("xamarin.tierprices") + ":", "2+", "$289.00", "5+", "$279.00",
                Text("xamarin.productspecifications") + ":", "Color", "Black", "Memory", "128 GB", "Flagship phone with a great camera." })
                Assert.True(Has(page, text), text);
            // The five-star rating and the free-shipping icon come from the seeded product.
            Assert.Equal(5, Find<RatingBar>(page).Rating);
            Assert.NotNull(Icon(page, "freeShipping.png"));
            // The full description is rendered as HTML in a web view, not as labels.
            Assert.Contains("waterproof", ((HtmlWebViewSource)Find<ProductPageWebView>(page).Source).Html);

            Assert.False(Has(page, "Great phone"));
            // The Reviews and Overview labels switch the page's section: reviews replace the
            // description and back.
            Tap(Label(page, Text("xamarin.reviews")));
            Assert.True(Has(page, "Great phone") && Has(page, "Battery could be better.") && Has(page, "Jane Doe"));
            Assert.False(Has(page, "Flagship phone with a great camera."));
            Tap(Label(page, Text("xamarin.overview")));
            Assert.True(Has(page, "Flagship phone with a great camera."));

            var related = ProductPage.relatedProductsCarousel;
            Assert.Equal(new[] { "Smartphone Mini", "USB Cable" }, related.ItemsSource.Cast<ProductOverviewMobileModel>().Select(p => p.Name));

            var pictures = Find<CarouselViewControl>(page);
            pictures.Position = 1;
            // The picture at carousel position 1 opens a modal PicturePage on the same position,
            // holding both pictures.
            Tap(pictures.GetViews()[1]);
            var picture = Assert.IsType<PicturePage>(Nav.Navigation.ModalStack.Last());
            Assert.Equal(1, Find<CarouselViewControl>(picture).Position);
            Assert.Equal(2, Find<CarouselViewControl>(picture).ItemsSource.Cast<PictureModel>().Count());

            var laptop = OpenProduct("Laptop Pro 15", "Electronics", "Computers");
            // The laptop shows its reduced price and not the list price, and has no free-shipping
            // icon.
            Assert.True(Has(laptop, "$1,080.00") && !Has(laptop, "$1,200.00"));
            Assert.DoesNotContain(All(laptop).OfType<CachedImage>(), i => File(i.Source) == "freeShipping.png");
        }

        [Fact]
        public void Grouped_product_lists_its_associated_products_and_unknown_id_is_not_found()
        {
            // A review with rating 4 for product 8 shows on the first associated product, Novel A.
            Store.Reviews.Add(new Store.Review { Id = 4, ProductId = 8, CustomerName = "Jane Doe", Title = "Gripping", ReviewText = "Read it twice.", Rating = 4 });
            var list = (ProductsPage)Browse("Books");
            Open(list, "Book Bundle");
            var page = Loaded((ProductPage)Top);
            var associated = List(page).GetCells();
            Assert.Equal(new[] { "Novel A", "Novel B" }, associated.Select(c => ((ProductOverviewMobileModel)c.BindingContext).Name));
            Assert.True(Has(associated[1], "$15.00"));
            Assert.Equal(4, Find<RatingBar>(associated[0]).Rating);
            associated[0].BindingContext = null; // the list recycles the row
            Assert.True(Has(page, Text("xamarin.associatedproducts") + ":"));
            // The grouped product's page has no green add-to-cart icon.
            Assert.Null(All(page).OfType<CachedImage>().FirstOrDefault(i => File(i.Source) == "addToCartCircleBorderGreen.png"));

            Nav.PopAsync();
            Store.Products.RemoveAll(p => p.Name == "Book Bundle");
            Open(list, "Book Bundle");
            // The old list still shows the removed product; opening it makes the page's whole
            // content a not-found label.
            Assert.Equal(Text("xamarin.notfound"), ((Label)Loaded((ProductPage)Top).Content).Text);
        }

        [Fact]
        public void Share_gives_name_url_and_title()
        {
            var page = OpenProduct("Smartphone Mini", "Electronics", "Phones");
            Tap(Icon(page, "shareCircleBorder.png"));
            var shared = Assert.Single(Plugin.Share.CrossShare.Shared);
            Assert.Equal("Smartphone Mini", shared.Text);
            Assert.Equal("Smartphone Mini", shared.Title);
            // The shared link is the product's address under the store's URL.
            Assert.Equal(Server.Url + "/smartphone-mini", shared.Url);
        }
    }
}
