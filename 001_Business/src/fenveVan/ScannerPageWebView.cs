using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to show Scanner page content in WebView.
    /// </summary>
    public class ScannerPageWebView : WebView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain WebView.
        /// </summary>
        public ScannerPageWebView()
        {
        }
    }
}
