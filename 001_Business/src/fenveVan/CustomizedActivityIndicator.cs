using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to customize Activity Indicator which is shown when app is getting data from api.
    /// </summary>
    public class CustomizedActivityIndicator : ActivityIndicator
    {
        public CustomizedActivityIndicator()
            : base()
        {
            // Starts running as soon as it is built, so it spins wherever it is shown until
            // stopped or hidden.
            IsRunning = true;
            Color = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
        }
    }
}
