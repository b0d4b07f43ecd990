/*
 * Plain holder pairing an entity's id with its name and type strings.
 */
namespace fenveVan
{
    public class UrlType
    {
        public int EntityId { get; set; }

        public string EntityName { get; set; }

        public string EntityType { get; set; }
    }
}
