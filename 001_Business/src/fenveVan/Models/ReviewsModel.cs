/*
 * Wraps a list of ReviewsModel entries under value, starting empty rather than null.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ReviewsList
    {
        public ReviewsList() {
            value = new List<ReviewsModel>();
        }
        public List<ReviewsModel> value { get; set; }
    }
}
