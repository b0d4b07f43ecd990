/*
 * Base class giving each derived model an integer Id property.
 */
namespace fenveVan.Models
{
    public class BaseNopEntityModel
    {
        public int Id { get; set; }
    }
}
