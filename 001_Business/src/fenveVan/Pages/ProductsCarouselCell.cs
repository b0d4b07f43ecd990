/*
 * Builds one carousel page for a product: a cached image, a name and a bold price, laid out in a
 * two-row grid inside a framed panel, all bound by property path to the cell's binding context. A
 * loading indicator with caption covers both rows whenever the bound item reports IsPlaceHolder.
 * Tapping the cell reads the hosting carousel's current position, fetches the product at that
 * index from ProductPage.relatedProductsCarousel's items and pushes a new ProductPage for it.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using CarouselView.FormsPlugin.Abstractions;
using fenveVan.Models;

namespace fenveVan.Pages
{
    class ProductsCarouselCell : ContentView
    {
        public ProductsCarouselCell()
        {
            var productImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RetryCount = 0
            };
            // The bound item must expose DefaultPictureModel.FullSizeImageUrl; RetryCount 0 means
            // a failed download is not retried.
            productImage.SetBinding(CachedImage.SourceProperty, "DefaultPictureModel.FullSizeImageUrl");

            var nameLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var priceLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = 7
            };
            priceLabel.SetBinding(Label.TextProperty, "ProductPrice.Price");

            var loadingLayout = new StackLayout
            {
                Children = {
                 new CustomizedActivityIndicator(){HeightRequest = 50,WidthRequest=50,IsRunning = true},
                 new Label {Text = strings.get("xamarin.loadingfeaturedproducts"),FontSize = 10}
             },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The loading layout spans rows 0 to 2, so while IsPlaceHolder is true it sits over
            // both the image and the text row.
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsPlaceHolder");

            // Name and price share row 1; Start and End vertical options place the name at the top
            // and the price at the bottom of that 50-unit row.
            var gridLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Children = {
                  {productImage,0,1,0,1},

                  {nameLabel,0,1,1,2},

                  {priceLabel,0,1,1,2},

                  {loadingLayout,0,1,0,2}
                }
            };

            var frame = new Frame { Content = gridLayout };
            // With screenWidth 400 the image row is 400 - 40 - 50 = 310 high, the text row 50 and
            // the column 400 - 80 = 320 wide.
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = IniProperties.screenWidth - 40 - 50 });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = 50 });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = IniProperties.screenWidth - 80 });

            var panelStackLayout = new StackLayout();
            panelStackLayout.Children.Add(frame);
            frame.Margin = 10;
            frame.Padding = 12;

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            GestureRecognizers.Add(tgr);

            Content = panelStackLayout;
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // The recognizer is attached to the cell itself, so sender is this cell; the next cast
            // throws unless its Parent is a CarouselViewControl.
            var productCell = (ProductsCarouselCell)sender;
            var mainCarousel = (CarouselViewControl)productCell.Parent;
            int index = mainCarousel.Position;
            // The product comes from the static carousel's items at the hosting carousel's
            // Position, not from this cell's binding context.
            var product = (ProductOverviewMobileModel)ProductPage.relatedProductsCarousel.ItemsSource.GetItem(index);
            Navigation.PushAsync(new ProductPage(product, null));
        }
    }
}
