/*
 * Full product page data: text, stock and shipping flags, pictures, price, cart buttons, gift-card
 * info, attributes with selectable values, specifications, tier prices and review summary. The
 * constructor creates every nested model and list, so a fresh instance can be read without null
 * checks on them. ProductAttributeModel pairs an AttributeControlType with its value options.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ProductDetailsModel : BaseNopEntityModel
    {
        public ProductDetailsModel()
        {
            DefaultPictureModel = new PictureModel();
            PictureModels = new List<PictureModel>();
            ProductPrice = new ProductPriceModel();
            AddToCart = new AddToCartModel();
            GiftCard = new GiftCardModel();
            ProductAttributes = new List<ProductAttributeModel>();
            ProductSpecifications = new List<ProductSpecificationModel>();
            TierPrices = new List<TierPriceModel>();
            ProductReviewOverview = new ProductReviewOverviewModel();
        }

        public string Name { get; set; }
        public string SeName { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string StockAvailability { get; set; }
        public bool IsRental { get; set; }
        public bool IsFreeShipping { get; set; }
        public bool FreeShippingNotificationEnabled { get; set; }
        public bool EmailAFriendEnabled { get; set; }
        public PictureModel DefaultPictureModel { get; set; }
        public IList<PictureModel> PictureModels { get; set; }
        public ProductPriceModel ProductPrice { get; set; }
        public AddToCartModel AddToCart { get; set; }
        public GiftCardModel GiftCard { get; set; }
        public IList<ProductAttributeModel> ProductAttributes { get; set; }
        public IList<ProductSpecificationModel> ProductSpecifications { get; set; }
        public IList<TierPriceModel> TierPrices { get; set; }
        public ProductReviewOverviewModel ProductReviewOverview { get; set; }

        /// <summary>
        /// Buy and wishlist switches plus the quantity entered for adding to cart.
        /// </summary>
        public class AddToCartModel
        {
            public int EnteredQuantity { get; set; }
            public bool DisableBuyButton { get; set; }
            public bool DisableWishlistButton { get; set; }
        }

        public class ProductAttributeModel : BaseNopEntityModel
        {
            public ProductAttributeModel()
            {
                Values = new List<ProductAttributeValueModel>();
            }
            public string Name { get; set; }
            public string TextPrompt { get; set; }
            /// <summary>
            /// Picks how the values are offered: dropdown, radio list, checkboxes, text box,
            /// multiline text box or color squares.
            /// </summary>
            public AttributeControlType AttributeControlType { get; set; }
            public IList<ProductAttributeValueModel> Values { get; set; }
        }

        /// <summary>
        /// Nested beside its parent attribute model, and inherits an int Id from
        /// BaseNopEntityModel.
        /// </summary>
        public class ProductAttributeValueModel : BaseNopEntityModel
        {
            public string Name { get; set; }
            public string ColorSquaresRgb { get; set; }
            /// <summary>
            /// Carried as a string, so adjustments are not summed here.
            /// </summary>
            public string PriceAdjustment { get; set; }
            public bool IsPreSelected { get; set; }
        }
    }

    /// <summary>
    /// Top-level rather than nested, so it is named without the ProductDetailsModel prefix; it
    /// pairs an attribute name with its raw value.
    /// </summary>
    public class ProductSpecificationModel
    {
        public string SpecificationAttributeName { get; set; }
        public string ValueRaw { get; set; }
    }
}
