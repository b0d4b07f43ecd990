/*
 * Wraps a single token string in a Value property.
 */
namespace fenveVan.Models
{
    public class TokenModel
    {
        public string Value { get; set; }
    }
}
