/*
 * Carries the chosen language identifier, held as a string in langid.
 */
namespace fenveVan.Models
{
    public class SetLanguageModel
    {
        public string langid { get; set; }
    }
}
