/*
 * Shows the store's web checkout inside a web view. The session goes to the site as a
 * ".Nop.Customer" cookie whose value comes from WebApiServices.getCookie. The page watches each
 * navigation. When a URL containing "checkout/completed" appears, it pushes OrderCompletedPage
 * with the URL's last path segment and then removes itself from the navigation stack.
 */
using System;
using System.Net;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class CheckoutPage : ContentPage
    {
        #region Fields

        CheckoutWebView webView;

        #endregion

        #region Constructors

        public CheckoutPage()
        {
            Title = strings.get("xamarin.checkout");
            BackgroundColor = Color.White;

            CookieContainer cookies = new CookieContainer();
            cookies.Add(new Uri(IniProperties.Api_URL), new Cookie(".Nop.Customer", WebApiServices.getCookie(), "/"));

            webView = new CheckoutWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Cookies = cookies,
                Source = IniProperties.Api_URL + "/checkout"
            };
            webView.Navigated += WebView_Navigated;

            Content = webView;
        }

        #endregion

        #region Methods

        async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Url.Contains("checkout/completed"))
            {
                // Unsubscribing first stops a further navigation event from pushing a second
                // completed page.
                webView.Navigated -= WebView_Navigated;
                INavigation navigation = Navigation;
                // The order id is the text after the last slash, e.g. ".../checkout/completed/42"
                // gives "42".
                await navigation.PushAsync(new OrderCompletedPage(e.Url.Substring(e.Url.LastIndexOf('/') + 1)));
                // Removed only after the push, so going back from the completed page skips this
                // checkout page.
                navigation.RemovePage(this);
            }
        }

        #endregion
    }
}
