/*
 * Attribute value shown in a Picker as its name, plus any price adjustment in brackets.
 */
namespace fenveVan
{
    public class ProductAttributeValueModelWrapper : Models.ProductDetailsModel.ProductAttributeValueModel
    {
        public override string ToString()
        {
            string text = Name;
            // For example, Name "Red" with PriceAdjustment "+5" becomes "Red [+5]"; a null or
            // empty adjustment leaves just the name.
            if (!string.IsNullOrEmpty(PriceAdjustment))
            {
                // Adjust Picker item text for price
                text += " [" + PriceAdjustment + "]";
            }

            return text;
        }
    }
}
