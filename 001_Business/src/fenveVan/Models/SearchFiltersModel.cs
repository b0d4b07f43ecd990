/*
 * Wraps a SearchModel under search, so a default search is always ready.
 */
namespace fenveVan.Models
{
    public class SearchFiltersModel
    {
        public SearchFiltersModel(){
            search = new SearchModel();
        }
        public SearchModel search { get; set; }
    }
}
