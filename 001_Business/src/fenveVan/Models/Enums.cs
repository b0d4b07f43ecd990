/*
 * Enumerations for stock handling, backorders, low-stock actions, download activation, gift card
 * kind and attribute values; each first member is zero.
 */
namespace fenveVan.Models
{
    public enum BackorderMode : int
    {
        NoBackorders = 0,
        /// <summary>
        /// Members without a value count up from the previous one, so AllowQtyBelow0 is 1 and the
        /// notify variant is 2.
        /// </summary>
        AllowQtyBelow0,
        AllowQtyBelow0AndNotifyCustomer,
    }
    public enum LowStockActivity : int
    {
        Nothing = 0,
        DisableBuyButton,
        Unpublish
    }

    public enum ManageInventoryMethod : int
    {
        DontManageStock = 0,
        ManageStock,
        ManageStockByAttributes
    }

    public enum DownloadActivationType : int
    {
        WhenOrderIsPaid = 0,
        /// <summary>
        /// The explicit 10 makes Manually numerically 10, not 1, wherever the enum is stored as a
        /// number.
        /// </summary>
        Manually = 10
    }

    public enum GiftCardType
    {
        Virtual = 0,
        Physical
    }

    public enum AttributeValueType : int
    {
        Simple = 0,
        AssociatedToProduct = 10
    }
}
