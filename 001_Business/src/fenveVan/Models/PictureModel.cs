/*
 * Pairs an image URL with its full-size URL.
 */
namespace fenveVan.Models
{
    public class PictureModel
    {
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
    }
}
