/*
 * ReviewsModel describes one written review with its date as text; AddReview holds a new review's
 * string product id, title, text and int rating.
 */
namespace fenveVan.Models
{
    public class ReviewsModel : BaseNopEntityModel
    {
        public string CustomerName { get; set; }
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
        public string WrittenOnStr { get; set; }
    }

    public class AddReview
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
    }
}
