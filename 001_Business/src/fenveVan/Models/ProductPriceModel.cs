/*
 * Holds a product's price and discounted price, both as strings.
 */
namespace fenveVan.Models
{
    public class ProductPriceModel
    {
        public string Price { get; set; }
        public string PriceWithDiscount { get; set; }
    }
}
