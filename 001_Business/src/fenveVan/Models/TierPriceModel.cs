/*
 * Pairs a price string with a quantity; Form has no access modifier, so it is private to the
 * class.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;

namespace fenveVan.Models
{
    public class TierPriceModel
    {
        public string Price { get; set; }
        public int Quantity { get; set; }
        IList<KeyValuePair<string, StringValues>> Form { get; set; }
    }
}
