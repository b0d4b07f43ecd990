/*
 * Shows topic content inside a NewsPageWebView on a tab, and WebApiServices.getNewsPageTopic
 * reloads it each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace fenveVan.Pages
{
    public class NewsPage : ContentPage
    {
        NewsPageWebView wv;

        public NewsPage()
        {
            Title = strings.get("xamarin.topic");
            IconImageSource = ImageSource.FromFile("news.png");

            wv = new NewsPageWebView();
            // The negative margin extends the web view 8 units past each edge of the page.
            wv.Margin = -8;
            wv.VerticalOptions = LayoutOptions.FillAndExpand;
            wv.HorizontalOptions = LayoutOptions.FillAndExpand;

            Content = wv;
        }

        protected override void OnAppearing()
        {
            WebApiServices.getNewsPageTopic(wv);
        }
    }
}
