/*
 * Currency model whose ToString returns Name, so controls display its name.
 */
namespace fenveVan
{
    public class CurrencyWrapper : Models.CurrencyModel
    {
        public override string ToString()
        {
            return Name;
        }
    }
}
