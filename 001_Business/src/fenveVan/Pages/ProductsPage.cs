/*
 * Shows a pageable product list for a category, a manufacturer or a keyword search, with list/grid
 * switching, sorting, filters, search, cart and wishlist buttons. The constructor stores the query
 * parameters, resets the static state shared with cells and popups, and calls setLayout. setLayout
 * rebuilds the whole view: it fetches filter options and the first page through WebApiServices
 * into a new ListView, then swaps Content on the main thread. pageNumber is advanced after each
 * fetch, and ItemAppearing loads the next page near the end of the list until the static
 * downloadedAll flag is true. refresh and the layout toggles restart from page 0 by calling
 * setLayout again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

using fenveVan.Models;
using static fenveVan.Models.ShoppingCartModel;

using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;

namespace fenveVan.Pages
{
	//the page which displays products
	public class ProductsPage : ContentPage
	{
		/// <summary>
		/// Chooses the cell template and row height that setLayout applies; every new page starts
		/// in list mode.
		/// </summary>
		CurrentLayout layout;

		Category category;

		/// <summary>
		/// Number of products requested per call; ItemAppearing also uses half of it to decide when
		/// to load more.
		/// </summary>
		int pageSize;
		/// <summary>
		/// Index of the next page to request: 0 for a fresh load, incremented after every fetch.
		/// </summary>
		int pageNumber;
		/// <summary>
		/// Static, so it is shared by all ProductsPage instances; the constructor, both layout
		/// toggles and refresh set it back to false, and ItemAppearing stops paging once it is
		/// true.
		/// </summary>
		public static bool downloadedAll;

		StackLayout sl;
		ListView listView;

		public string keyword;

		StackLayout listIconWrapper;
		StackLayout bigPictureIconWrapper;
		StackLayout sortIconWrapper;
		StackLayout filterIconWrapper;

		//used by cells to navigate to a product page
		public static INavigation navigation;

		//used by cells to await until a user leaves a page
		public static ProductsPage page;
		/// <summary>
		/// Static sort order, put back to Position whenever a new ProductsPage is built.
		/// </summary>
		public static ProductSortingEnum sort;

		//filters applied on this page
		public static ObservableCollection<int> filteredSpecIds;
		/// <summary>
		/// 0 unless a manufacturer is passed in; ResetTapped sets it to -1 before reloading.
		/// </summary>
		public int manufacturerId;

		/// <summary>
		/// Filter options from the server; the filter icon is added to the bar only when its value
		/// list is non-empty.
		/// </summary>
		SpecificationAttributeOptionFilterValue filters;
		//contains iconWrappers
		StackLayout filterBar;
        public static ToolbarItem cart;
        public static ToolbarItem wishlist;
		/// <summary>
		/// Static lists replaced with fresh server data every time the page appears.
		/// </summary>
		public static IList<ShoppingCartItemModel> shoppingCartItems;
		public static IList<ShoppingCartItemModel> wishlistItems;
		public bool onlyNew;
		public bool searchInDesc;

		//category set to zero if not clicking on a category
		public ProductsPage(Category category, int pageSize, int pageNumber, string keyword = "", int manId = 0, bool onlyNew = false, bool searchInDesc = false)
		{
			// Title is read from category, so a Category object is needed even when no category is
			// being browsed.
			Title = category.Name;
			this.pageSize = pageSize;
			this.pageNumber = pageNumber;
			this.category = category;
			downloadedAll = false;
			this.keyword = keyword;
			this.onlyNew = onlyNew;
			this.searchInDesc = searchInDesc;




			layout = CurrentLayout.list;
			navigation = Navigation;
			page = this;
			sort = ProductSortingEnum.Position;

			manufacturerId = manId;

			// The static filter and item collections are replaced here, so filters chosen on an
			// earlier ProductsPage do not carry over.
			filteredSpecIds = new ObservableCollection<int>();
			filters = new SpecificationAttributeOptionFilterValue();
            shoppingCartItems = new ObservableCollection<ShoppingCartItemModel>();
			wishlistItems = new ObservableCollection<ShoppingCartItemModel>();

            cart = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile(IniProperties.cartIconSource)
            };
            cart.Clicked += Cart_Clicked;

            wishlist = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile(IniProperties.wishlistIconSource)
            };
            wishlist.Clicked += Wishlist_Clicked;

			ToolbarItem search = new ToolbarItem
			{
				IconImageSource = ImageSource.FromFile("search.png")
			};
			search.Clicked += Search_Clicked;

			ToolbarItems.Add(search);

            ToolbarItems.Add(wishlist);
            ToolbarItems.Add(cart);

			// A loading indicator is shown until setLayout posts the finished layout to Content.
			Content = new CustomizedActivityIndicator();

			try
			{
				setLayout();
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// Runs on each appearance, including a return from the cart or wishlist, so icons and item
		/// lists reflect changes made there.
		/// </summary>
		protected override void OnAppearing()
		{
			WebApiServices.setIcons(cart, wishlist);
			shoppingCartItems = WebApiServices.getShoppingCartItems().Items;
            wishlistItems = WebApiServices.getWishlistItems().Items;
		}

		//set the layout on the content page
		void setLayout()
		{
			// Everything is rebuilt from new objects on each call, so old bars, icons and the old
			// ListView are dropped rather than reused.
			sl = new StackLayout { Spacing = 0 };

			filterBar = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Margin = 0, Padding = 0 };

			filterBar.BackgroundColor = Color.White;
			filterBar.HeightRequest = 40;


			listIconWrapper = new StackLayout();
			// The icon of the active layout gets a grey background; the other stays white.
			if (layout == CurrentLayout.list)
                listIconWrapper.BackgroundColor = Color.FromHex("e6e6e6");

			listIconWrapper.WidthRequest = 50;

			CachedImage listIcon = new CachedImage { CacheDuration = TimeSpan.FromDays(30) };
			listIcon.Source = "list.png";
			listIcon.HeightRequest = 30;
			listIcon.WidthRequest = 30;
			listIcon.Margin = 5;
			listIcon.VerticalOptions = LayoutOptions.Center;
			listIcon.HorizontalOptions = LayoutOptions.Center;
			listIconWrapper.Children.Add(listIcon);

			TapGestureRecognizer tapList = new TapGestureRecognizer();
			tapList.Tapped += ListIconWrapperTapped_Tapped;
			listIconWrapper.GestureRecognizers.Add(tapList);

			bigPictureIconWrapper = new StackLayout();
			if (layout == CurrentLayout.grid)
                bigPictureIconWrapper.BackgroundColor = Color.FromHex("e6e6e6");

			bigPictureIconWrapper.WidthRequest = 50;

			CachedImage bigPictureIcon = new CachedImage { CacheDuration = TimeSpan.FromDays(30) };
			bigPictureIcon.Source = "square.png";
			bigPictureIcon.HeightRequest = 30;
			bigPictureIcon.WidthRequest = 30;
			bigPictureIcon.Margin = 5;
			bigPictureIcon.VerticalOptions = LayoutOptions.Center;
			bigPictureIcon.HorizontalOptions = LayoutOptions.Center;
			bigPictureIconWrapper.Children.Add(bigPictureIcon);

			TapGestureRecognizer tapGrid = new TapGestureRecognizer();
			tapGrid.Tapped += BigPictureIconWrapperTapped_Tapped;
			bigPictureIconWrapper.GestureRecognizers.Add(tapGrid);


			// EndAndExpand pushes the sort icon, and the filter icon after it, to the right end of
			// the bar.
			sortIconWrapper = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand };

			sortIconWrapper.WidthRequest = 50;

			CachedImage sortIcon = new CachedImage { CacheDuration = TimeSpan.FromDays(30) };
			sortIcon.Source = "sort.png";
			sortIcon.HeightRequest = 30;
			sortIcon.WidthRequest = 30;
			sortIcon.Margin = 5;
			sortIcon.VerticalOptions = LayoutOptions.Center;
			sortIcon.HorizontalOptions = LayoutOptions.Center;
			sortIconWrapper.Children.Add(sortIcon);

			TapGestureRecognizer tapSort = new TapGestureRecognizer();
			tapSort.Tapped += SortIconTapped_Tapped;
			// The tap recognizer sits on the image, not the wrapper, so only the icon itself
			// responds; the filter icon is wired the same way.
			sortIcon.GestureRecognizers.Add(tapSort);

			filterIconWrapper = new StackLayout { HorizontalOptions = LayoutOptions.End };
			filterIconWrapper.WidthRequest = 50;

			CachedImage filterIcon = new CachedImage { CacheDuration = TimeSpan.FromDays(30) };
			filterIcon.Source = "filter.png";
			filterIcon.HeightRequest = 30;
			filterIcon.WidthRequest = 30;
			filterIcon.Margin = 5;
			filterIcon.VerticalOptions = LayoutOptions.Center;
			filterIcon.HorizontalOptions = LayoutOptions.Center;
			filterIconWrapper.Children.Add(filterIcon);

			TapGestureRecognizer tapFilter = new TapGestureRecognizer();
			tapFilter.Tapped += FilterIconTapped_Tapped;
			filterIcon.GestureRecognizers.Add(tapFilter);

			filterBar.Children.Add(listIconWrapper);
			filterBar.Children.Add(bigPictureIconWrapper);
			filterBar.Children.Add(sortIconWrapper);

			// Filters are looked up by category when its id is positive. Otherwise int.ToString is
			// never empty, so the manufacturer branch runs even for 0 or -1.
			if (category.Id > 0)
			{
				filters = WebApiServices.getFilters(new SearchModel { CategoryIds = new ObservableCollection<int> { category.Id } });
			}
            else if (!String.IsNullOrEmpty(manufacturerId.ToString()))
            {
                filters = WebApiServices.getFilters(new SearchModel { ManufacturerId = manufacturerId});
            }

			// filterBar is new on each call, so the filter icon is never added twice.
			if (filters.value.Any())
			{
				filterBar.Children.Add(filterIconWrapper);
			}

            try
            {
				listView = new ListView(ListViewCachingStrategy.RecycleElement) { Footer = "" };
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

			//refresh listView (addToExisting = false by default) irrelevant here, because it's a new listview, just convenient 
			bool productsFound = WebApiServices.getProducts(category.Id.ToString(), pageSize, pageNumber, listView, true, keyword, manufacturerId, searchInDesc, onlyNew);

			// The first page has been requested, so the next scroll-triggered fetch asks for the
			// following page.
			pageNumber++;
			listView.ItemSelected += ListView_ItemSelected;
			listView.ItemAppearing += ListView_ItemAppearing;

			listView.IsPullToRefreshEnabled = true;
			listView.Refreshing += ListView_Refreshing;

			if (layout == CurrentLayout.grid)
			{
				// Grid rows are 75 plus the screen width tall; for example, a width of 360 gives
				// 205 + 360 - 130 = 435.
				listView.RowHeight = 205 + IniProperties.screenWidth - 130;
				listView.ItemTemplate = new DataTemplate(typeof(ProductGridCell));
                Device.BeginInvokeOnMainThread(() => listView.BackgroundColor = Color.White);
			}
			else if (layout == CurrentLayout.list)
			{
				// List rows are a third of the screen width plus 20; for example, a width of 360
				// gives 120 + 20 = 140.
				listView.RowHeight = IniProperties.screenWidth / 3 + 20;
				listView.ItemTemplate = new DataTemplate(typeof(ProductListCell));
				listView.SeparatorVisibility = SeparatorVisibility.None;
                Device.BeginInvokeOnMainThread(() => listView.BackgroundColor = Color.FromHex("#e6e6e6"));
			}

			//if no product were found, show message
			if (!productsFound)
			{
				Label lbl = new Label();
				lbl.Text = strings.get("xamarin.noproductswerefound");
				lbl.TextColor = Color.DarkRed;
				lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
				lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
				lbl.HorizontalTextAlignment = TextAlignment.Center;

				CachedImage img = new CachedImage { CacheDuration = TimeSpan.FromDays(30) };
				img.Source = "reset.png";
				img.HeightRequest = 25;
				img.WidthRequest = 25;
				img.VerticalOptions = LayoutOptions.CenterAndExpand;
				img.HorizontalOptions = LayoutOptions.CenterAndExpand;

				TapGestureRecognizer tapReset = new TapGestureRecognizer();
				tapReset.Tapped += ResetTapped_Tapped;

				Frame resetFrame = new Frame();
				resetFrame.Padding = 5;
				resetFrame.GestureRecognizers.Add(tapReset);
				resetFrame.HorizontalOptions = LayoutOptions.Center;

				Label resetLbl = new Label();
				resetLbl.FontSize = 16;

				resetLbl.TextColor = Color.Black;
				resetLbl.Text = strings.get("xamarin.reset");

				resetLbl.VerticalOptions = LayoutOptions.Center;

				StackLayout wrap = new StackLayout { Orientation = StackOrientation.Horizontal };

				wrap.Children.Add(img);
				wrap.Children.Add(resetLbl);
				wrap.HorizontalOptions = LayoutOptions.Center;

				resetFrame.Content = wrap;

				StackLayout wrap2 = new StackLayout();
				wrap2.VerticalOptions = LayoutOptions.CenterAndExpand;
				wrap2.HorizontalOptions = LayoutOptions.CenterAndExpand;

				wrap2.Children.Add(lbl);
				wrap2.Children.Add(resetFrame);

				sl.Children.Add(wrap2);

			}

			else
			{
				sl.Children.Add(filterBar);
				sl.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 0 });

				sl.Children.Add(listView);
			}



            // The content swap is queued on the main thread, because setLayout can run from the
            // constructor, from gestures and from refresh.
            Device.BeginInvokeOnMainThread(() => Content = sl);
		}

		/// <summary>
		/// Clears the keyword, the spec filters and the new/description flags, sets the
		/// manufacturer to -1, then reloads from page 0. The category is kept.
		/// </summary>
		void ResetTapped_Tapped(object sender, EventArgs e)
		{
			filteredSpecIds = new ObservableCollection<int>();
			keyword = "";
			onlyNew = false;
			searchInDesc = false;
			manufacturerId = -1;
			refresh();
		}

		private void FilterIconTapped_Tapped(object sender, EventArgs e)
		{
			// The popup receives the current filter options; the push is not awaited, so this
			// handler returns at once.
			Navigation.PushPopupAsync(new FiltersPopupPage(filters.value));
		}

		/// <summary>
		/// Offers six sort orders, each paired with its localized label, in a popup.
		/// </summary>
		private async void SortIconTapped_Tapped(object sender, EventArgs e)
		{
			EnumWrapper createdOn = new EnumWrapper(ProductSortingEnum.CreatedOn, strings.get("xamarin.createdon"));
			EnumWrapper nameAsc = new EnumWrapper(ProductSortingEnum.NameAsc, strings.get("xamarin.nameasc"));
			EnumWrapper nameDesc = new EnumWrapper(ProductSortingEnum.NameDesc, strings.get("xamarin.namedesc"));
			EnumWrapper position = new EnumWrapper(ProductSortingEnum.Position, strings.get("xamarin.position"));
			EnumWrapper priceAsc = new EnumWrapper(ProductSortingEnum.PriceAsc, strings.get("xamarin.priceasc"));
			EnumWrapper priceDesc = new EnumWrapper(ProductSortingEnum.PriceDesc, strings.get("xamarin.pricedesc"));

			List<EnumWrapper> enums = new List<EnumWrapper>();
			enums.Add(createdOn);
			enums.Add(nameAsc);
			enums.Add(nameDesc);
			enums.Add(position);
			enums.Add(priceAsc);
			enums.Add(priceDesc);

			await Navigation.PushPopupAsync(new SelectSortingTypePopupPage(enums));

		}

		//change to grid layout
		private void BigPictureIconWrapperTapped_Tapped(object sender, EventArgs e)
		{
			// The highlight is set on every tap, but the view is rebuilt from page 0 only when the
			// layout actually changes.
			bigPictureIconWrapper.BackgroundColor = Color.FromHex("e6e6e6");
			listIconWrapper.BackgroundColor = Color.White;

			if (layout != CurrentLayout.grid)
			{
				layout = CurrentLayout.grid;
				pageNumber = 0;
				downloadedAll = false;

				setLayout();
			}

		}

		//change to list layout
		private void ListIconWrapperTapped_Tapped(object sender, EventArgs e)
		{
			// Mirror of the grid toggle: the highlight always moves, and a rebuild happens only on
			// an actual change.
			listIconWrapper.BackgroundColor = Color.FromHex("e6e6e6");
			bigPictureIconWrapper.BackgroundColor = Color.White;

			if (layout != CurrentLayout.list)
			{
				layout = CurrentLayout.list;
				pageNumber = 0;
				downloadedAll = false;

				setLayout();
			}

		}

		private async void Search_Clicked(object sender, EventArgs e)
		{
			// The search popup gets this page along with the category name and id.
			await Navigation.PushPopupAsync(new SearchPage(this, category.Name, category.Id));
		}


		private async void Wishlist_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new WishlistPage());
		}
        private async void Cart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CartPage());
        }

		/*******EVENTS*******/

		//reload products from the start
		private void ListView_Refreshing(object sender, EventArgs e)
		{
			// The ListView comes from sender rather than the field. Page 0 is reloaded with the
			// refresh flag, so the next scroll fetch asks for page 1.
			ListView listView = (ListView)sender;

			WebApiServices.getProducts(category.Id.ToString(), pageSize, 0, listView, true, keyword, manufacturerId, searchInDesc, onlyNew);

			pageNumber = 1;
			listView.IsRefreshing = false;
		}

		//refresh the  page
		public void refresh()
        {
			downloadedAll = false;

			// The loading indicator is shown while setLayout rebuilds; setLayout itself runs
			// synchronously on the calling thread.
			Device.BeginInvokeOnMainThread(() => Content = new CustomizedActivityIndicator());

			pageNumber = 0;

			setLayout();
		}


		//when a  product is clicked, open the  product page
		//check for login when add to cart,wishlist,...
		public static async Task<bool> waitForProductPageToPop(ProductOverviewMobileModel p)
		{
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			await navigation.PushAsync(new ProductPage(p, tcs));
			return await tcs.Task;
		}

		//when an element is not visible and is in the first part of getting products, add new cells to view them, and load the rest of the products
		private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			try
			{
				if (downloadedAll == false)
				{
					ListView listView = (ListView)sender;

					//get data bound to the listview
					ObservableCollection<ProductOverviewMobileModel> ItemsSource = listView.ItemsSource as ObservableCollection<ProductOverviewMobileModel>;

					//if the item is the sixth from the bottom, and is a multiple of 10, and is not a placeholder, add a placeholder to
					//let the user know extra products are loading, and then download the extra products
					if (e.Item == ItemsSource[ItemsSource.Count - pageSize/2] && ItemsSource.Count % 10 == 0)
					{
						// A placeholder row appearing must not start another download.
						if (!((ProductOverviewMobileModel)e.Item).IsPlaceHolder)
						{
							//ios doesn't support updating the listview when it's appearing
							//also, the removal of the listview won't take place, so we remove it after the first batch of data is loaded
							if (Device.RuntimePlatform != Device.iOS)
							{
								ItemsSource.Add(new ProductOverviewMobileModel { IsPlaceHolder = true });
							}
							// The index is taken right after the placeholder is added. On iOS no
							// placeholder is added, but the removal below is skipped there too.
							int placeholderIndex = ItemsSource.Count - 1;
                            WebApiServices.getProducts(category.Id.ToString(), pageSize, pageNumber, listView, false, keyword, manufacturerId, searchInDesc, onlyNew);

							pageNumber++;

							if (Device.RuntimePlatform != Device.iOS)
							{
								// Removal is queued on the main thread and uses the index captured
								// before the fetch.
								Device.BeginInvokeOnMainThread(() => ItemsSource.RemoveAt(placeholderIndex));
							}
						}
					}
				}
			}
			catch(Exception ex)
            {
				// Exceptions are caught and ignored, for example an out-of-range index when the
				// list holds fewer than pageSize/2 items, or a null ItemsSource.
				Exception exc = ex.InnerException;
            }
		}

		//when a  cell is selected, clear the  selection, initiate the  product page open event
		//refresh the view if a review was added
		private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null below raises ItemSelected again with null; this return
			// ends that second call.
			if (e.SelectedItem == null)
				return;

			// Clearing the selection lets the same product be tapped again later.
			ProductOverviewMobileModel p = (ProductOverviewMobileModel)e.SelectedItem;
			((ListView)sender).SelectedItem = null;

			// A true result from the product page means a review was added, so the list is
			// reloaded from page 0 to show it.
			bool reviewAdded = await waitForProductPageToPop(p);  

			if (reviewAdded)
				refresh();
		}
		/***END EVENTS***/
	}
}
