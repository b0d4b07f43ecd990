using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class is used to create TableView with Shipping Method for Checkout Page.
    /// </summary>
    public class MyTableView : TableView
    {
        /// <summary>
        /// Sets nothing, so it behaves as a plain TableView.
        /// </summary>
        public MyTableView()
        {
        }
    }
}
