/*
 * Shows one order's details on a read-only page. The constructor shows an activity indicator,
 * fetches the order through WebApiServices.getOrderDetails and builds white frames inside a
 * wrapper stack. There is one frame for the order header, one for each item and one for the
 * totals. The finished ScrollView then replaces the indicator on the main thread. createFrame adds
 * each frame to the wrapper as soon as it is made, so frames appear in the order they are created.
 */
using fenveVan.Models;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class OrderPage : ContentPage
    {
        #region Fields

        GetOrderByIdModel order;

        #endregion

        #region Constructors

        public OrderPage(string orderId, string customOrderNumber)
        {
            Title = strings.get("xamarin.ordernumber") + ": " + customOrderNumber;
            BackgroundColor = Color.FromHex("#e6e6e6");
            // The indicator stays visible only while the synchronous fetch below runs.
            Content = new CustomizedActivityIndicator();

            order = WebApiServices.getOrderDetails(orderId);

            StackLayout wrapper = new StackLayout { Padding = 5 };

            StackLayout orderInfo = createFrame(wrapper);
            orderInfo.Children.Add(createLabel(strings.get("xamarin.ordernumber") + ": " + order.CustomOrderNumber, 20, true));
            orderInfo.Children.Add(createLabel(strings.get("xamarin.orderstatus") + ": " + order.OrderStatus, 15, false));
            orderInfo.Children.Add(createLabel(strings.get("xamarin.orderdate") + ": " + order.CreatedOn.ToString(), 15, false));

            // Each item gets its own frame with name, attributes, unit price, quantity and line
            // total. Only the total line is bold.
            foreach (GetOrderByIdModel.OrderItemModel item in order.Items)
            {
                StackLayout itemInfo = createFrame(wrapper);
                itemInfo.Children.Add(createLabel(item.ProductName, 15, true));
                if (!string.IsNullOrEmpty(item.AttributeInfo))
                    itemInfo.Children.Add(createLabel(System.Net.WebUtility.HtmlDecode(item.AttributeInfo.Replace("<br />", "\n").Replace("<br>", "\n")), 10, false));
                itemInfo.Children.Add(createLabel(strings.get("xamarin.unitprice") + ": " + item.UnitPrice, 12, false));
                itemInfo.Children.Add(createLabel(strings.get("xamarin.quantity") + ": " + item.Quantity.ToString(), 12, false));
                itemInfo.Children.Add(createLabel(strings.get("xamarin.totalprice") + ": " + item.SubTotal, 14, true));
            }

            StackLayout totals = createFrame(wrapper);
            totals.Children.Add(createLabel(strings.get("xamarin.subtotal") + ": " + order.OrderSubtotal, 15, false));
            // The discount line appears only when the server sends a non-empty discount text.
            if (!string.IsNullOrEmpty(order.OrderTotalDiscount))
                totals.Children.Add(createLabel(strings.get("xamarin.discount") + ": " + order.OrderTotalDiscount, 15, false));
            totals.Children.Add(createLabel(strings.get("xamarin.ordertotal") + ": " + order.OrderTotal, 18, true));

            ScrollView scrollView = new ScrollView { Content = wrapper };
            Device.BeginInvokeOnMainThread(() => Content = scrollView);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a padded white frame to the wrapper and returns its inner stack for the caller to
        /// fill.
        /// </summary>
        StackLayout createFrame(StackLayout wrapper)
        {
            StackLayout stackLayout = new StackLayout { Padding = 5 };
            wrapper.Children.Add(new Frame
            {
                Content = stackLayout,
                BackgroundColor = Color.White,
                Margin = 5,
                Padding = 0
            });
            return stackLayout;
        }

        Label createLabel(string text, double fontSize, bool bold)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.Black,
                FontSize = fontSize,
                FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None
            };
        }

        #endregion
    }
}
