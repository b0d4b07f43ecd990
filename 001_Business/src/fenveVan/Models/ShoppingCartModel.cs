/*
 * Cart and wishlist shapes: both hold lists of ShoppingCartItemModel, so one item type serves
 * both, and OrderTotalsMobileModel carries subtotal, discount and total as strings. Constructors
 * create every list and the item picture, so they start non-null.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ShoppingCartModel
    {
        public ShoppingCartModel()
        {
            Items = new List<ShoppingCartItemModel>();
        }
        public IList<ShoppingCartItemModel> Items { get; set; }

        public class ShoppingCartItemModel : BaseNopEntityModel
        {
            public ShoppingCartItemModel()
            {
                Picture = new PictureModel();
                AllowedQuantities = new List<SelectListItem>();
                Warnings = new List<string>();
            }
            /// <summary>
            /// ProductId is separate from the Id inherited from BaseNopEntityModel.
            /// </summary>
            public int ProductId { get; set; }
            public string ProductName { get; set; }
            public PictureModel Picture { get; set; }
            public string UnitPrice { get; set; }
            public string SubTotal { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// AllowedQuantities holds text and value pairs, while Warnings holds plain strings.
            /// </summary>
            public IList<SelectListItem> AllowedQuantities { get; set; }
            public string AttributeInfo { get; set; }
            public IList<string> Warnings { get; set; }
        }
    }

    public class WishlistModel
    {
        public WishlistModel()
        {
            // Names the nested item type through ShoppingCartModel because it is declared inside
            // that class.
            Items = new List<ShoppingCartModel.ShoppingCartItemModel>();
        }
        public IList<ShoppingCartModel.ShoppingCartItemModel> Items { get; set; }
    }

    public class OrderTotalsMobileModel
    {
        public string SubTotal { get; set; }
        public string Discount { get; set; }
        public string OrderTotal { get; set; }
    }
}
