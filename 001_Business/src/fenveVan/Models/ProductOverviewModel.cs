/*
 * Product summary for lists: name, new-item flag, price, default picture and review summary, with
 * the constructor creating all three nested models so none start null.
 */
namespace fenveVan.Models
{
    public class ProductOverviewModel : BaseNopEntityModel
    {
        public ProductOverviewModel()
        {
            ProductPrice = new ProductPriceModel();
            DefaultPictureModel = new PictureModel();
            ReviewOverviewModel = new ProductReviewOverviewModel();
        }
        public string Name { get; set; }
        public bool MarkAsNew { get; set; }
        public ProductPriceModel ProductPrice { get; set; }
        public PictureModel DefaultPictureModel { get; set; }
        public ProductReviewOverviewModel ReviewOverviewModel { get; set; }
    }

    /// <summary>
    /// Shared with ProductDetailsModel; holds the rating total and review count as ints.
    /// </summary>
    public class ProductReviewOverviewModel
    {
        public int RatingSum { get; set; }
        public int TotalReviews { get; set; }
        public bool AllowCustomerReviews { get; set; }
    }
}
