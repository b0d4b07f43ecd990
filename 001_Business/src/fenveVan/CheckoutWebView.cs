using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to hadle and show Checkouts.
    /// </summary>
    public class CheckoutWebView : WebView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain WebView.
        /// </summary>
        public CheckoutWebView()
        {
        }
    }
}
