/*
 * Adds mobile display flags and a manufacturer name to the product overview, and wraps a list of
 * such overviews under a value property.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ProductOverviewMobileModel : ProductOverviewModel
    {
        public bool IsPlaceHolder { get; set; }
        public string Manufacturer { get; set; }
        public bool DisplayAddToCart { get; set; }
        public bool DisplayAddToWishlist { get; set; }      
    }

    public class ProductOverviewMobileValue
    {
        /// <summary>
        /// Creating the list here means value is never null on a new instance, so items can be
        /// added at once.
        /// </summary>
        public ProductOverviewMobileValue()
        {
           value = new List<ProductOverviewMobileModel>();
        }
        public List<ProductOverviewMobileModel> value { get; set; }
    }
}
