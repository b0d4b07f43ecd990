/*
 * Sets the page title from the localized "Scan" string and constructs a web view with negative
 * margins and fill-and-expand layout options.
 */
using fenveVan.Models;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    public class ScannerPage : ContentPage
    {
        public ScannerPage()
        {
            Title = strings.get("Scan");
            NewsPageWebView webView = new NewsPageWebView()
            {
                Margin = new Thickness(-8, -8, -8, -8),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
        }
    }
}
