using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to show HomePageText on Home page.
    /// </summary>
    public class HomePageWebView : WebView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain WebView.
        /// </summary>
        public HomePageWebView()
        {
        }
    }
}
