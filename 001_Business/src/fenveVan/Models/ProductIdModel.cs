/*
 * Wraps a single product identifier, held as a string, in an object.
 */
namespace fenveVan.Models
{
    public class ProductIdModel
    {
        public string productId { get; set; }
    }
}
