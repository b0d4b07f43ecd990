/*
 * Shows orders fetched from the web API as a list of framed cards, each with a button that opens
 * that order's detail page. The page constructor first puts up a loading indicator. It then
 * fetches the orders on a background task and swaps in either the list or a no-orders label on the
 * main thread. OrderCell reads the order's id and number back out of two hidden labels by their
 * position in its stack. It navigates through the static OrdersPage.thisPage, so a page must have
 * been constructed before any Details button is tapped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
	class OrdersPage : ContentPage
	{
		/// <summary>
		/// Set in the constructor so that cells, which hold no reference to their page, can push
		/// the detail page; it holds the most recently constructed OrdersPage.
		/// </summary>
		public static Page thisPage;
		Models.GetOrdersModel ordersList;
		public OrdersPage()
		{
			thisPage = this;

			this.Title = strings.get("xamarin.myorders");
			this.BackgroundColor = Color.FromHex("#e6e6e6");

			this.Content = new CustomizedActivityIndicator();

			// The web call runs off the UI thread; the list or label built here only becomes the
			// page's Content through BeginInvokeOnMainThread.
			Task.Run(() =>
			{
				Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();

				ordersList = WebApiServices.getOrders();

				// An empty Orders collection shows the no-orders label instead of an empty list.
				if (ordersList.Orders.Count > 0)
				{
					var list = new ListView
					{
						Footer = ""
					};

					list.ItemTemplate = new Xamarin.Forms.DataTemplate(typeof(OrderCell));
					list.ItemsSource = ordersList.Orders;
					list.HasUnevenRows = true;
					// Selection is cleared at once in List_ItemSelected; opening an order goes
					// through each cell's Details button instead.
					list.ItemSelected += List_ItemSelected;
					list.SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None;
					list.BackgroundColor = Color.FromHex("#e6e6e6");

					stackLayout.Children.Add(list);

					Device.BeginInvokeOnMainThread(() => this.Content = list);
				}
				else
				{
					Xamarin.Forms.Label noOrdersLabel = new Xamarin.Forms.Label();
					noOrdersLabel.TextColor = Color.Black;
					noOrdersLabel.Text = strings.get("xamarin.noorders");
					noOrdersLabel.FontSize = 18;
					noOrdersLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
					noOrdersLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
					Device.BeginInvokeOnMainThread(() => this.Content = noOrdersLabel);
				}
			});
		}

		void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null below raises ItemSelected again, re-entering this
			// handler with a null selection.
			if (e == null)
				return;

			var list = (ListView)sender;
			list.SelectedItem = null;
		}
	}

	class OrderCell : ViewCell
	{
		public OrderCell()
		{
			// The two hidden labels must stay the first and second children of verticalLayout,
			// because DetailsButton_Clicked reads the id from child 0 and the order number from
			// child 1.
			Xamarin.Forms.Label idLabel = new Xamarin.Forms.Label();
			idLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Id");
			idLabel.IsVisible = false;

			Xamarin.Forms.Label orderNumber = new Xamarin.Forms.Label();
			orderNumber.SetBinding(Xamarin.Forms.Label.TextProperty, "CustomOrderNumber");
			orderNumber.IsVisible = false;

			Xamarin.Forms.StackLayout verticalLayout = new Xamarin.Forms.StackLayout();
			verticalLayout.Padding = 5;
			Xamarin.Forms.Frame orderFrame = new Xamarin.Forms.Frame()
			{
				Content = verticalLayout,
				BackgroundColor = Color.White,
				Margin = 5,
				Padding = 0,
			};

			Xamarin.Forms.Label orderNumberLabel = new Xamarin.Forms.Label();
			orderNumberLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "CustomOrderNumber");
			orderNumberLabel.FontAttributes = FontAttributes.Bold;
			orderNumberLabel.TextColor = Color.Black;
			orderNumberLabel.FontSize = 20;
			// Each visible label gets a localized caption plus ": " put in front of its text
			// whenever the cell's binding context changes.
			orderNumberLabel.BindingContextChanged += (sender, e) => Label_BindingContextChanged(sender, e, strings.get("xamarin.ordernumber") + ": ");

			Xamarin.Forms.Label orderStatus = new Xamarin.Forms.Label();
			orderStatus.SetBinding(Xamarin.Forms.Label.TextProperty, "OrderStatus");
			orderStatus.TextColor = Color.Black;
			orderStatus.FontSize = 15;
			orderStatus.BindingContextChanged += (sender, e) => Label_BindingContextChanged(sender, e, strings.get("xamarin.orderstatus") + ": ");

			Xamarin.Forms.Label orderDate = new Xamarin.Forms.Label();
			orderDate.SetBinding(Xamarin.Forms.Label.TextProperty, "CreatedOn");
			orderDate.TextColor = Color.Black;
			orderDate.FontSize = 15;
			orderDate.BindingContextChanged += (sender, e) => Label_BindingContextChanged(sender, e, strings.get("xamarin.orderdate") + ": ");

			Xamarin.Forms.Label orderTotal = new Xamarin.Forms.Label();
			orderTotal.SetBinding(Xamarin.Forms.Label.TextProperty, "OrderTotal");
			orderTotal.TextColor = Color.Black;
			orderTotal.FontSize = 15;
			orderTotal.BindingContextChanged += (sender, e) => Label_BindingContextChanged(sender, e, strings.get("xamarin.ordertotal") + ": ");

			Xamarin.Forms.Button orderDetailsButton = new BorderButton();
			orderDetailsButton.Text = strings.get("xamarin.details");
			orderDetailsButton.Clicked += DetailsButton_Clicked;
			orderDetailsButton.WidthRequest = 150;
			orderDetailsButton.HeightRequest = 40;
			orderDetailsButton.HorizontalOptions = LayoutOptions.Center;
			// Only iOS gets a 10-unit margin around the button.
			orderDetailsButton.Margin = Device.RuntimePlatform == "iOS" ? 10 : 0;

			verticalLayout.Children.Add(idLabel);
			verticalLayout.Children.Add(orderNumber);
			verticalLayout.Children.Add(orderNumberLabel);
			verticalLayout.Children.Add(orderStatus);
			verticalLayout.Children.Add(orderDate);
			verticalLayout.Children.Add(orderTotal);
			verticalLayout.Children.Add(orderDetailsButton);

			View = orderFrame;
		}

		/// <summary>
		/// The new text is title followed by whatever the label already shows, e.g. "Order total: "
		/// + "12.50".
		/// </summary>
		void Label_BindingContextChanged(object sender, EventArgs e, string title)
		{
			Xamarin.Forms.Label label = (Xamarin.Forms.Label)sender;
			label.Text = title + label.Text;
		}

		void DetailsButton_Clicked(object sender, EventArgs e)
		{
			var button = (Xamarin.Forms.Button)sender;
			// The button's parent is verticalLayout, whose hidden first two children carry the
			// bound Id and CustomOrderNumber of this cell's order.
			var wrapStack = (Xamarin.Forms.StackLayout)button.Parent;
			var idLabel = wrapStack.Children.First();
			var orderNumber = wrapStack.Children.ElementAt(1);
			// Pushes onto the navigation stack of the last constructed OrdersPage, passing the id
			// and order number as the hidden labels' texts.
			OrdersPage.thisPage.Navigation.PushAsync(new OrderPage(((Label)idLabel).Text, ((Label)orderNumber).Text));
		}
	}
}
