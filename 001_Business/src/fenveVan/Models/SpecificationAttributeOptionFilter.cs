/*
 * Names one specification attribute and option; the attribute id is an int, the option id a
 * string.
 */
namespace fenveVan.Models
{
    public class SpecificationAttributeOptionFilterModel
    {
        public int SpecificationAttributeId { get; set; }
        public string SpecificationAttributeName { get; set; }
        public string SpecificationAttributeOptionId { get; set; }
        public string SpecificationAttributeOptionName { get; set; }
    }
}
