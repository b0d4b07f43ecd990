/*
 * Builds a plain confirmation screen showing a success message and the order number it was given.
 */
using fenveVan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace fenveVan.Pages
{
    public class OrderCompletedPage : ContentPage
    {
        public OrderCompletedPage(string orderNumber)
        {
            BackgroundColor = Color.White;

            // Text comes from localized strings, so it follows the current language.
            Label OrderCompletedLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 18,
                Text = strings.get("xamarin.yourorderhasbeensuccessfullyprocessed"),
            };

            Label OrderNoLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Text = strings.get("xamarin.ordernumber") + ": " + orderNumber
            };

            // Both labels sit centred on a white stack inside a white page, so the background is
            // white throughout.
            StackLayout sl = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                                OrderCompletedLabel,
                                OrderNoLabel
                }
            };

            Content = sl;
        }
    }
}
