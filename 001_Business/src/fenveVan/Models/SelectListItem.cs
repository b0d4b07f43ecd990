/*
 * A display text and its value, used for country and quantity choices.
 */
namespace fenveVan.Models
{
    public class SelectListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
