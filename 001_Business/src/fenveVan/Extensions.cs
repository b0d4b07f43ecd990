using static fenveVan.Models.ProductDetailsModel;

namespace fenveVan
{
    public static class Extensions
    {
        // Can be used to decorate a String of for example Attribute Value and adjust its value for Picker items
        public static string ToString(this ProductAttributeValueModel value)
        {
            // Calls written as value.ToString() bind to the instance method, so this runs only as
            // Extensions.ToString(value).
            string text = value.Name;
            if (!string.IsNullOrEmpty(value.PriceAdjustment))
            {
                // Adjust Picker item text for price
                text += " [" + value.PriceAdjustment + "]";
            }

            // E.g. "Red" with "+$5" gives "Red [+$5]".
            return text;
        }
    }
}
