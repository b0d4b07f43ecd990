// The example plays the Android host: it points the app at the store given on the command line,
// launches MainActivity as the system would, and prints what the first screen shows.
using System;
using System.Linq;
using Android.App;
using fenveVan;
using fenveVan.Droid;
using fenveVan.Models;
using fenveVan.Pages;
using Xamarin.Forms;

IniProperties.Api_URL = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
ActivityHost.Launch<MainActivity>();

if (App.masterDetailPage == null || Application.Current.MainPage != App.masterDetailPage)
{
    Console.WriteLine("First screen: " + Application.Current.MainPage?.GetType().Name);
    return;
}
Console.WriteLine("Menu: " + string.Join(" | ", new[] { HamburgerPage.usernameLabel, HamburgerPage.loginLabel, HamburgerPage.myOrdersLabel, HamburgerPage.myAccountLabel,
    HamburgerPage.rewardPointsLabel, HamburgerPage.changePasswordLabel, HamburgerPage.settingsLabel, HamburgerPage.contactUsLabel }.Select(l => l.Text)));
var main = (MainPage)((NavigationPage)App.masterDetailPage.Detail).CurrentPage;
Console.WriteLine("Tabs: " + string.Join(" | ", main.Children.Select(p => p.Title)) + " (showing " + main.CurrentPage.Title + ")");
// The home page loads its topic first, then the featured items: wait for them like a user would.
for (int i = 0; i < 100 && HomePage.homePageManufacturersCarousel.ItemsSource.Cast<ManufacturerModel>().Any(m => m.IsPlaceHolder); i++)
    System.Threading.Thread.Sleep(100);
Console.WriteLine("Featured categories: " + string.Join(", ", HomePage.homePageCategoriesCarousel.ItemsSource.Cast<Category>().Select(c => c.Name)));
Console.WriteLine("Featured products: " + string.Join(", ", HomePage.homePageProductsCarousel.ItemsSource.Cast<ProductOverviewMobileModel>().Select(p => p.Name + " " + p.ProductPrice.Price)));
Console.WriteLine("Manufacturers: " + string.Join(", ", HomePage.homePageManufacturersCarousel.ItemsSource.Cast<ManufacturerModel>().Select(m => m.Name)));
