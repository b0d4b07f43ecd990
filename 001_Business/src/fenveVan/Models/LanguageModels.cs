/*
 * Language and currency records, each an Id and Name, with list wrappers whose value lists start
 * empty; CurrencyWrapper and LanguageWrapper extend the records for display.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class LanguageModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public class LanguagesModel
    {
        public LanguagesModel()
        {
            value = new List<LanguageModel>();
        }
        public List<LanguageModel> value { get; set; }
    }

    public class CurrencyModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public class CurrenciesModel
    {
        public CurrenciesModel()
        {
            value = new List<CurrencyModel>();
        }
        public List<CurrencyModel> value { get; set; }
    }
}
