/*
 * Builds a carousel cell that shows a manufacturer's cached image above its name, with a loading
 * indicator and label laid over both while the bound item is a placeholder. The image, name and
 * overlay visibility come from bindings, so the same view serves any bound item. A tap reads the
 * carousel's current position and looks up the item there in the home page carousel's source.
 * Unless that item is a placeholder, the tap then pushes a products page for that manufacturer.
 */
using FFImageLoading.Forms;
using fenveVan.Models;
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class HomePageManufacturersCarouselCell : ContentView
    {
        public HomePageManufacturersCarouselCell()
        {
            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            Frame innerFrame = new Frame
            {
                Content = innerGrid
            };
            // The total height is screenWidth - 40, so the cell is square: with screenWidth 400
            // the column is 360, the image row is 310 and the name row is 50.
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth - 40 - 50) });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth - 40) });

            Label innerNameLabel = new Label();
            Label innerIdLabel = new Label();

            innerNameLabel.SetBinding(Label.TextProperty, "Name");

            // RetryCount 0 means a failed image load is not attempted again, and a loaded image is
            // cached for 30 days.
            CachedImage innerImage = new CachedImage { CacheDuration = TimeSpan.FromDays(30), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, RetryCount = 0 };
            innerImage.SetBinding(CachedImage.SourceProperty, "FullSizeImageUrl");

            innerNameLabel.FontSize = 16;
            innerNameLabel.HorizontalOptions = LayoutOptions.Center;
            innerNameLabel.VerticalOptions = LayoutOptions.Center;
            innerNameLabel.TextColor = Color.Black;
            innerNameLabel.LineBreakMode = LineBreakMode.TailTruncation;

            CustomizedActivityIndicator customizedActivityIndicator = new CustomizedActivityIndicator
            {
                HeightRequest = 50,
                WidthRequest = 50,
                IsRunning = true
            };

            Label loadingLabel = new Label()
            {
                Text = strings.get("xamarin.loadingfeaturedmanufacturers"),
                FontSize = 10
            };

            StackLayout loadingStackLayout = new StackLayout
            {
                Children = {
                    customizedActivityIndicator, loadingLabel
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center

            };

            // The overlay shows only while the bound item's IsPlaceHolder is true.
            loadingStackLayout.SetBinding(IsVisibleProperty, "IsPlaceHolder");
            innerGrid.Children.Add(innerImage, 0, 1, 0, 1);
            innerGrid.Children.Add(innerNameLabel, 0, 1, 1, 2);
            // The overlay spans rows 0 to 2, covering both image and name, and is added last so it
            // sits on top of them.
            innerGrid.Children.Add(loadingStackLayout, 0, 1, 0, 2);

            StackLayout masterStackLayout = new StackLayout();
            masterStackLayout.Children.Add(innerFrame);
            // A margin of 10 plus padding of 10 on each side uses the 40 subtracted from
            // screenWidth in the grid sizes.
            innerFrame.Margin = 10;
            innerFrame.Padding = 10;

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            GestureRecognizers.Add(tgr);
            Content = masterStackLayout;
        }
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            HomePageManufacturersCarouselCell cell = (HomePageManufacturersCarouselCell)sender;
            // The cast requires the cell's Parent to be the carousel control and throws if it is
            // anything else.
            CarouselView.FormsPlugin.Abstractions.CarouselViewControl parent = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)cell.Parent;
            int viewCellPosition = parent.Position;

            // The item comes from the carousel's current Position, not from this cell's binding
            // context.
            ManufacturerModel clickedManufacturer = (ManufacturerModel)CarouselView.FormsPlugin.Abstractions.IEnumerableExtensions.GetItem(HomePage.homePageManufacturersCarousel.ItemsSource, viewCellPosition);
            if (clickedManufacturer.IsPlaceHolder)
                return;
            // int.Parse throws if the manufacturer Id is not a valid integer.
            this.Navigation.PushAsync(new ProductsPage(new Category { Name = clickedManufacturer.Name }, 20, 0, "", int.Parse(clickedManufacturer.Id), false, false));
        }

    }
}
