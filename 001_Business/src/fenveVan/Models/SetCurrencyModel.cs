/*
 * Carries the chosen currency identifier as a string in currencyid.
 */
namespace fenveVan.Models
{
    public class SetCurrencyModel
    {
        public string currencyid { get; set; }

    }
}
