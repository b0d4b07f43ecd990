/*
 * Language model whose ToString returns Name, so controls display its name.
 */
namespace fenveVan
{
    public class LanguageWrapper : Models.LanguageModel
    {
        public override string ToString()
        {
            return Name;
        }
    }
}
