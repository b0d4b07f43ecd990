/*
 * Extends product details with manufacturer names and associated product ids, both as string lists
 * the constructor starts empty.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ProductDetailsMobileModel : ProductDetailsModel
    {
        public ProductDetailsMobileModel()
        {
            Manufacturers = new List<string>();
            AssociatedProductsIds = new List<string>();
        }
        public IList<string> Manufacturers { get; set; }
        public IList<string> AssociatedProductsIds { get; set; }
    }
}
