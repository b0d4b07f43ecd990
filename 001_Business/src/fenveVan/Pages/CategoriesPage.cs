/*
 * Lists the categories under a parent category id and drills down on selection: a category with
 * children opens another CategoriesPage, and any other category opens a ProductsPage. The list is
 * filled by WebApiServices.getCategories each time the page appears and on pull-to-refresh. When
 * firstLaunch is true, the search, wishlist and cart toolbar items are left out.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    public class CategoriesPage : ContentPage
    {
        public StackLayout sl;
        int parentCategoryId;
        ToolbarItem cart;
        ToolbarItem wishlist;
        ListView listView;

        public CategoriesPage(string name, int parentCategoryId, bool firstLaunch = false)
        {
            Title = name;
            this.parentCategoryId = parentCategoryId;

            IconImageSource = ImageSource.FromFile("list.png");

            // cart and wishlist stay null when firstLaunch is true, and OnAppearing still passes
            // them to setIcons.
            if (!firstLaunch)
            {
                cart = new ToolbarItem();
                cart.IconImageSource = ImageSource.FromFile(IniProperties.cartIconSource);
                cart.Clicked += Cart_Clicked;

                wishlist = new ToolbarItem();
                wishlist.IconImageSource = ImageSource.FromFile(IniProperties.wishlistIconSource);
                wishlist.Clicked += Wishlist_Clicked;

                ToolbarItem search = new ToolbarItem();
                search.IconImageSource = ImageSource.FromFile("search.png");
                search.Clicked += Search_Clicked;

                ToolbarItems.Add(search);
                ToolbarItems.Add(wishlist);
                ToolbarItems.Add(cart);
            }

            // A spinner is shown first, and the list layout is swapped in through the main-thread
            // queue.
            Content = new CustomizedActivityIndicator();
            sl = new StackLayout();
            sl.BackgroundColor = Color.White;
            listView = new ListView(ListViewCachingStrategy.RecycleElement);
            listView.Footer = "";
            listView.ItemSelected += ListView_ItemSelected;
            listView.HasUnevenRows = true;
            listView.ItemTemplate = new DataTemplate(typeof(CategoryCell));
            listView.IsPullToRefreshEnabled = true;
            listView.Refreshing += ListView_Refreshing;

            sl.Children.Add(listView);

            Device.BeginInvokeOnMainThread(() => Content = sl);
        }

        protected override void OnAppearing()
        {
            // Reloads the list and toolbar icons on every appearance, so changes made on pages
            // pushed from here show when the user returns.
            WebApiServices.getCategories(parentCategoryId, listView);
            WebApiServices.setIcons(cart, wishlist);
        }

        /// <summary>
        /// Turns the refresh indicator off right after the reload call returns.
        /// </summary>
        private void ListView_Refreshing(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;
            WebApiServices.getCategories(this.parentCategoryId, lv);
            lv.IsRefreshing = false;
        }
        private async void Search_Clicked(object sender, EventArgs e)
        {
            // Opens search as a popup, passing this page together with its title and parent
            // category id.
            await Navigation.PushPopupAsync(new SearchPage(this,Title,parentCategoryId));
        }
        private void Wishlist_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WishlistPage());
        }
        private void Cart_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CartPage());
        }
        /// <summary>
        /// Clearing the selection raises ItemSelected again with a null item, which the first check
        /// ignores.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            fenveVan.Models.Category category = (fenveVan.Models.Category)e.SelectedItem;

            //so it can be re-selectable
            ((ListView)sender).SelectedItem = null;

            // Categories with children open another level of this page; leaf categories open their
            // product list.
            if (category.HasChildren)
                await Navigation.PushAsync(new CategoriesPage(category.Name, category.Id));
            else
                await Navigation.PushAsync(new ProductsPage(category,20,0));
                
        }
    }
}
