/*
 * List cell for a category: a square image on the left and the name on the right, each bound by
 * property name, so the binding context must expose Name and ImageUrl, as Category does.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    public class CategoryCell : ViewCell
    {
        #region Constructors

        public CategoryCell()
        {
            var grid = new Grid { RowSpacing = 0, Padding = 0 };
            // Row height and first column width are both a third of IniProperties.screenWidth,
            // making the image area square; with a width of 360 both are 120.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth / 3) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth / 3) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var name = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = 20,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            name.SetBinding(Label.TextProperty, "Name");

            // RetryCount 0 means a failed download is not retried; loaded images stay cached for
            // 30 days.
            var image = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0,
                WidthRequest = 100,
                Margin = 5
            };
            image.SetBinding(CachedImage.SourceProperty, "ImageUrl");

            grid.Children.Add(image, 0, 0);
            grid.Children.Add(name, 1, 0);

            View = grid;
        }

        #endregion
    }
}
