/*
 * Stands in for the store when it cannot be reached, showing a message and a retry button. Retry
 * shows a loading indicator and runs its checks on a background task. If there is no connection,
 * or the version request throws, the message layout comes back. A matching version reloads login
 * state, strings, token and customer data and then replaces the application's MainPage. A
 * different version replaces it with an update notice.
 */
using Plugin.Connectivity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace fenveVan.Pages
{
    class NoInternetPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so the retry handler can put the same message layout back after a failed
        /// attempt.
        /// </summary>
        StackLayout wrapper;
        public NoInternetPage()
        {
            wrapper = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label label = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            label.TextColor = Color.Gray;
            label.FontSize = 18;
            label.Text = strings.get("xamarin.storeunavailable");

            BorderButton tryAgainButton = new BorderButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            tryAgainButton.Text = strings.get("xamarin.tryagain");
            tryAgainButton.Clicked += TryAgainButton_Clicked;

            StackLayout stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                               label,
                               tryAgainButton
                        }
            };

            wrapper.Children.Add(stack);

            Content = wrapper;
        }

        private void TryAgainButton_Clicked(Object sender, EventArgs e)
        {
            Content = new CustomizedActivityIndicator();
            // Network work runs on a background task, so every UI change inside it goes through
            // BeginInvokeOnMainThread.
            Task.Run(() =>
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    Device.BeginInvokeOnMainThread(() => Content = wrapper);
                }
                else
                {
                    string version;
                    try
                    {
                        version = WebApiServices.getCurrentVersion();
                    }
                    catch
                    {
                        Device.BeginInvokeOnMainThread(() => Content = wrapper);
                        return;
                    }

                    // Only an exact string match with IniProperties.CurrentVersion lets the app
                    // continue; any other reply leads to the update page.
                    if (version == IniProperties.CurrentVersion)
                    {
                        object value;

                        // A missing key leaves value null and maps to false; a stored value is
                        // cast straight to bool.
                        Xamarin.Forms.Application.Current.Properties.TryGetValue("LoggedIn", out value);
                        WebApiServices.loggedIn = value != null ? (bool)value : false;

                        Xamarin.Forms.Application.Current.Properties.TryGetValue("LoggedInWithFacebook", out value);
                        WebApiServices.loggedInWithFacebook = value != null ? (bool)value : false;

                        // These steps run before the main page is built, so strings, icon names,
                        // token and customer info are ready when it appears.
                        strings.LoadResourceStringsFromTxt();
                        IniProperties.cartIconSource = "cartLight.png";
                        IniProperties.wishlistIconSource = "heartLight.png";
                        WebApiServices.initToken();
                        WebApiServices.getCustomerInfo();

                        Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage = App.createMasterDetailPage());
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage = new UpdateMePage("Wrong version, please update application"));
                    }
                }
            });
        }
    }
}
