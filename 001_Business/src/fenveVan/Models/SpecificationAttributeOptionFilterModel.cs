/*
 * Wraps a list of specification attribute option filter models under value; the constructor
 * creates it empty so callers can add at once.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class SpecificationAttributeOptionFilterValue
    {
        public SpecificationAttributeOptionFilterValue()
        {
            value = new List<SpecificationAttributeOptionFilterModel>();
        }
        public List<SpecificationAttributeOptionFilterModel> value { get; set; }
    }
}
