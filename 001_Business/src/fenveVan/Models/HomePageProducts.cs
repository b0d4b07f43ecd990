/*
 * Wraps home-page product overviews in a list named value that starts empty.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class HomePageProducts
    {
        public HomePageProducts()
        {
            value = new List<ProductOverviewMobileModel>();
        }
        public List<ProductOverviewMobileModel> value { get; set; }
    }
}
