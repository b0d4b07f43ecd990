/*
 * Holds a tax rate and its value as strings, plus an untyped Form list.
 */
using System.Collections;
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class TaxRates
    {
        public string Rate { get; set; }
        public string Value { get; set; }
        public IList Form { get; set; }
    }
}
