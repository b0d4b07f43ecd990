/*
 * Catalog-wide constants: product sort orders, attribute control kinds, registration modes and
 * cart types; the enums carry explicit, non-contiguous numeric values.
 */
namespace fenveVan.Models
{
    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }

    public enum AttributeControlType
    {
        DropdownList = 1,
        RadioList = 2,
        Checkboxes = 3,
        TextBox = 4,
        MultilineTextbox = 10,
        ColorSquares = 40
    }

    public enum UserRegistrationType
    {
        Standard = 1,
        EmailValidation = 2,
        AdminApproval = 3
    }

    /// <summary>
    /// Plain int constants rather than an enum, so they compare directly against integers.
    /// </summary>
    public static class ShoppingCartTypeModel
    {
        public const int ShoppingCart = 1;
        public const int Wishlist = 2;
    }
}
