/*
 * Gift-card flag and kind for a product's details.
 */
namespace fenveVan.Models
{
    public class GiftCardModel
    {
        public bool IsGiftCard { get; set; }
        // "Virtual" or "Physical"
        public string GiftCardType { get; set; }
    }
}
