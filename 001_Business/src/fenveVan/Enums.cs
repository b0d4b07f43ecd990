/*
 * Lists the two layout choices, list or grid, for displaying items.
 */
namespace fenveVan
{
    public enum CurrentLayout
    {
        list,
        grid
    }
}
