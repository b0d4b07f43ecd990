using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to show Product Description in WebView.
    /// </summary>
    public class ProductPageWebView : WebView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain WebView.
        /// </summary>
        public ProductPageWebView()
        { 
        }
    }
}
