/*
 * Lists brands, each with a logo and name, and opens a product listing for the brand that is
 * tapped. When it is used as a main tab (firstLaunch true) it adds no toolbar of its own, and
 * otherwise it builds search, wishlist and cart buttons. The page first shows a loading indicator,
 * then swaps in a list whose items come from WebApiServices.getAllManufacturers. That call runs on
 * every appearance and on pull-to-refresh. ManufacturerCell lays out each row.
 */
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace fenveVan.Pages
{
    public class ManufacturersPage : ContentPage
    {
        /// <summary>
        /// Exposed publicly; it is the layout wrapping the list that replaces the loading
        /// indicator.
        /// </summary>
        public StackLayout sl;
        ToolbarItem cart;
        ToolbarItem wishlist;
        ListView listView;

        public ManufacturersPage(string name, bool firstLaunch = false)
        {
            Title = name;
            IconImageSource = ImageSource.FromFile("manufacturers.png");

            // With firstLaunch true, cart and wishlist stay null, and those nulls are what
            // OnAppearing passes to setIcons.
            if (!firstLaunch)
            {
                cart = new ToolbarItem { IconImageSource = ImageSource.FromFile(IniProperties.cartIconSource) };
                cart.Clicked += Cart_Clicked;
                wishlist = new ToolbarItem { IconImageSource = ImageSource.FromFile(IniProperties.wishlistIconSource) };
                wishlist.Clicked += Wishlist_Clicked;
                ToolbarItem search = new ToolbarItem { IconImageSource = ImageSource.FromFile("search.png") };
                search.Clicked += Search_Clicked;

                ToolbarItems.Add(search);
                ToolbarItems.Add(wishlist);
                ToolbarItems.Add(cart);
            }


            Content = new CustomizedActivityIndicator();

            sl = new StackLayout { BackgroundColor = Color.White };
            // RecycleElement reuses cell instances while scrolling, so ManufacturerCell must show
            // everything through bindings rather than per-item setup.
            listView = new ListView(ListViewCachingStrategy.RecycleElement) { Footer = "" };
            listView.ItemSelected += ListView_ItemSelected;
            listView.HasUnevenRows = true;
            listView.ItemTemplate = new DataTemplate(typeof(ManufacturerCell));
            listView.IsPullToRefreshEnabled = true;
            listView.Refreshing += ListView_Refreshing;
            sl.Children.Add(listView);

            // This is queued rather than run inline, so the indicator set above is what the page
            // holds when the constructor returns, and the list replaces it on a later main-thread
            // pass.
            Device.BeginInvokeOnMainThread(() => Content = sl);
        }

        protected override void OnAppearing()
        {
            // Reloading here means the brand list is fetched again every time the page or its tab
            // is shown.
            WebApiServices.getAllManufacturers(listView);
            WebApiServices.setIcons(cart, wishlist);
        }

        private void ListView_Refreshing(object sender, EventArgs e)
        {
            ListView list = (ListView)sender;
            WebApiServices.getAllManufacturers(list);
            // The refresh spinner is cleared right after getAllManufacturers returns.
            list.IsRefreshing = false;
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new SearchPage(this));
        }

        private async void Wishlist_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WishlistPage());
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CartPage());
        }

      
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with a null item, and this early
            // return stops that second pass.
            if (e.SelectedItem == null)
                return;

            ListView list = (ListView)sender;
            // Deselecting lets the same brand be tapped again later, which would otherwise not
            // raise ItemSelected.
            list.SelectedItem = null;

            ManufacturerMobileModel manufacturer = (ManufacturerMobileModel)e.SelectedItem;

            // The brand's name is wrapped in a Category so ProductsPage can use it as its title,
            // and the brand Id goes in as a separate argument.
            await Navigation.PushAsync(new ProductsPage(new Category { Name = manufacturer.Name }, 20, 0, "", manufacturer.Id, false, false));
        }

    }

    /// <summary>
    /// One row per brand: a square logo cell sized to a third of the screen width, with the name
    /// beside it.
    /// </summary>
    class ManufacturerCell : ViewCell
    {
        public ManufacturerCell()
        {
            var grid = new Grid { RowSpacing = 0, Padding = 0 };
            // With screenWidth 360, the row height and first column are both 120, so the logo area
            // is square; the name takes the remaining star-sized column.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((IniProperties.screenWidth / 3)) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((IniProperties.screenWidth / 3)) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label name = new Label();
            name.SetBinding(Label.TextProperty, "Name");
            name.FontSize = 16;
            name.HorizontalOptions = LayoutOptions.Start;
            name.VerticalOptions = LayoutOptions.Center;
            name.TextColor = Color.Black;
            name.Margin = 20;
            name.LineBreakMode = LineBreakMode.TailTruncation;

            FFImageLoading.Forms.CachedImage imgSrc = new FFImageLoading.Forms.CachedImage();
            imgSrc.CacheDuration = TimeSpan.FromDays(30);
            imgSrc.HorizontalOptions = LayoutOptions.Fill;
            imgSrc.VerticalOptions = LayoutOptions.Fill;
            // A RetryCount of 0 means a failed logo download is not attempted again, and images
            // that do load stay cached for 30 days.
            imgSrc.RetryCount = 0;

            imgSrc.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
            imgSrc.WidthRequest = 100;
            imgSrc.Margin = 5;

            grid.Children.Add(imgSrc, 0, 0);
            grid.Children.Add(name, 1, 0);

            this.View = grid;
        }
    }
}
