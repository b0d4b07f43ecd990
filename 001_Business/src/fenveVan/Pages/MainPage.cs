/*
 * Builds the app's main tabbed screen and its shared toolbar. The constructor styles the tab bar
 * from the colour tuples in IniProperties. It also creates the top-level pages and stores them in
 * IniProperties statics, then adds four of them as tabs with the home page selected. Toolbar
 * buttons push the search popup, the wishlist, the cart or a barcode scanner. A scanned code is
 * looked up by SKU and replaced on the stack by that product's page. The cart and wishlist items
 * are kept as fields so their icons can be refreshed each time the page appears.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace fenveVan.Pages
{
    /// <summary>
    /// Holds user profile fields whose lower-case, underscore names match JSON keys of the same
    /// spelling, such as first_name.
    /// </summary>
    class FacebookResponse
    {
        public string email { get; set; }
        public string name { get; set; }
        public string id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }

    public class MainPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Kept as fields, unlike search and scan, because OnAppearing hands them to
        /// WebApiServices.setIcons after construction.
        /// </summary>
        ToolbarItem cart;
        ToolbarItem wishlist;

        public MainPage()
        {
            // These Android-specific settings move the tabs to the bottom and colour the text and
            // selected tab from IniProperties.barTextColor, while unselected tabs get a fixed
            // light grey.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            On<Android>().Element.BarTextColor = Color.FromRgb(IniProperties.barTextColor.Item1, IniProperties.barTextColor.Item2, IniProperties.barTextColor.Item3);
            On<Android>().Element.SelectedTabColor = Color.FromRgb(IniProperties.barTextColor.Item1, IniProperties.barTextColor.Item2, IniProperties.barTextColor.Item3);
            On<Android>().Element.UnselectedTabColor = Color.FromRgb(220, 220, 220);
            // On Android tablets swiping between tabs is turned off, so only tapping a tab
            // switches pages.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    On<Android>().SetIsSwipePagingEnabled(false);
                }
            }

            // The pages go into IniProperties statics so other code can reach the same instances;
            // only four are added below as tabs.
            IniProperties.homePage = new HomePage();
            IniProperties.categoriesPage = new CategoriesPage(strings.get("xamarin.categories"), 0, true);
            IniProperties.topicPage = new NewsPage();
            IniProperties.scannerPage = new ScannerPage();
            IniProperties.manufacturersPage = new ManufacturersPage("Brands", true);

            // Tab order is news, home, categories, brands, yet the home page is preselected, so
            // the app opens on the second tab.
            Children.Add(IniProperties.topicPage);
            Children.Add(IniProperties.homePage);
            Children.Add(IniProperties.categoriesPage);
            Children.Add(IniProperties.manufacturersPage);
            SelectedItem = IniProperties.homePage;

            cart = new ToolbarItem { IconImageSource = ImageSource.FromFile("cartLight.png") };
            cart.Clicked += Cart_Clicked;
            wishlist = new ToolbarItem { IconImageSource = ImageSource.FromFile("heartLight.png") };
            wishlist.Clicked += Wishlist_Clicked;
            ToolbarItem search = new ToolbarItem { IconImageSource = ImageSource.FromFile("search.png") };
            search.Clicked += Search_Clicked;
            ToolbarItem scan = new ToolbarItem { IconImageSource = ImageSource.FromFile("barcode.png") };
            scan.Clicked += Scan_Clicked;

            ToolbarItems.Add(search);
            ToolbarItems.Add(wishlist);
            ToolbarItems.Add(cart);
            // The barcode button is only added when IniProperties.scanner is true.
            if (IniProperties.scanner)
                ToolbarItems.Add(scan);

            BarBackgroundColor = Color.FromRgb(IniProperties.barColor.Item1, IniProperties.barColor.Item2, IniProperties.barColor.Item3);
        }

        /// <summary>
        /// This runs again whenever the tabbed page reappears, for example after popping the cart
        /// page, so the cart and wishlist icons follow the current state.
        /// </summary>
        protected override void OnAppearing()
        {
            WebApiServices.setIcons(cart, wishlist);
        }

        private async void Scan_Clicked(object sender, EventArgs e)
        {
            ZXing.Net.Mobile.Forms.ZXingScannerPage scan = new ZXing.Net.Mobile.Forms.ZXingScannerPage();
            
            // The handler runs off the UI thread, so the lookup and navigation are queued onto the
            // main thread.
            scan.OnScanResult += (result) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string resultOfScan = result.Text;
                    ProductDetailsMobileModel productBySku = new ProductDetailsMobileModel();
                    // The catch covers both a failed SKU lookup and a failed push, and either way
                    // it shows the scanner message instead of a product.
                    try
                    {
                        productBySku = WebApiServices.getProductBySku(resultOfScan);
                        await Navigation.PushAsync(new ProductPage(new ProductOverviewMobileModel { Name = productBySku.Name, Id = productBySku.Id }));
                        // At this point the stack ends with the scanner and then the product page,
                        // so removing the second-to-last entry drops the scanner and Back returns
                        // past it.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    } 
                    catch
                    {
                        await DisplayAlert("", strings.get("xamarin.scanner"), "OK");
                    }
                               
                });
                // Holds the scanner's callback thread for 1800 ms after queuing the work above,
                // before the handler returns.
                Thread.Sleep(1800);

            };
            await Navigation.PushAsync(scan);
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushPopupAsync(new SearchPage(this));
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private async void Wishlist_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WishlistPage());
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CartPage());
        }
    }
}
