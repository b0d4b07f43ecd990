/*
 * Page that only shows the text it is given, centred on both axes.
 */
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class UpdateMePage : ContentPage
    {
        public UpdateMePage(string text)
        {
            Content = new Label { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = text };
        }
    }
}
