using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used when we have to customize button change it border and background colors.
    /// </summary>
    public class BorderButton : Button
    {
        /// <summary>
        /// White fill, with text and a 1-unit border both drawn in the app tint colour from
        /// IniProperties.
        /// </summary>
        public BorderButton()
            : base()
        {
            BackgroundColor = Color.White;
            TextColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            BorderColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            BorderWidth = 1;
        }
    }
}
