using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to show News page content in WebView.
    /// </summary>
    public class NewsPageWebView : WebView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain WebView.
        /// </summary>
        public NewsPageWebView()
        {
        }
    }
}
