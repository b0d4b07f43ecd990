namespace fenveVan.Models
{
    public class ProductPriceModel
    {
        public string OldPrice { get; set; }
        public string Price { get; set; }
        public decimal PriceValue { get; set; }
        public string PriceWithDiscount { get; set; }
    }
}
