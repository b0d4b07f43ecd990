/*
 * Square 30-by-30 checkbox filled with the shared tint color and a white check mark.
 */
using Xamarin.Forms;

namespace fenveVan
{
    public class CheckboxWrapper : CheckBox
    {
        public bool isUncheckedProgramatically { get; set; }

        public CheckboxWrapper() : base()
        {
            HeightRequest = 30;
            WidthRequest = 30;
            // The tint is read once here, so later changes to IniProperties.tintColor don't
            // restyle checkboxes already created.
            BackgroundColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            Color = Color.FromRgb(255, 255, 255);
        }
    }
}
