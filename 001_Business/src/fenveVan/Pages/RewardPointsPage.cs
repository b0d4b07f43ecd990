/*
 * Shows the reward points balance, then a four-column table of point entries. The constructor
 * fetches the data with a blocking call to WebApiServices.getRewardPoints. While it builds the
 * layout, Content holds a loading indicator, and the finished layout is swapped in on the main
 * thread. createStackLayout turns each entry into one row. Its columns line up under the bold
 * header row because every cell requests a quarter of IniProperties.screenWidth.
 */
using System;
using fenveVan.Models;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class RewardPointsPage : ContentPage
    {
        public RewardPointsPage()
        {
            BackgroundColor = Color.FromHex("#e6e6e6");
            Title = strings.get("xamarin.rewardpoints");
            // The indicator is only a placeholder; Content is replaced at the end of the
            // constructor once wrapper holds the balance label and the table.
            Content = new CustomizedActivityIndicator();

            var wrapper = new StackLayout();
            

            // The call returns its data directly, so everything below runs only after it
            // completes; its RewardPoints collection yields one table row per entry.
            var rewardPoints = WebApiServices.getRewardPoints();


            var current = new Label
            {
                Margin = 5,
            };
            // Joins the localized prefix, the balance, the lower-cased points label and the amount
            // in parentheses; a balance of 120 with an amount of 1.20 reads prefix, 120, the
            // lower-cased label, then (1.20).
            current.Text = strings.get("xamarin.yourcurrentbalanceis") + " " + rewardPoints.RewardPointsBalance.ToString() + " " + strings.get("xamarin.rewardpoints").ToLower() + " (" + rewardPoints.RewardPointsAmount + ")";
            current.TextColor = Color.Black;
            current.FontSize = 16;
            wrapper.Children.Add(current);

            MyTableView table = new MyTableView()
            {
                BackgroundColor = Color.Transparent,
                Intent = TableIntent.Settings,
            };

            // Header row: four bold labels, each a quarter of screenWidth wide (100 for a width of
            // 400), so they sit over the matching cells from createStackLayout; the grey
            // background sets it apart from the white data rows.
            StackLayout rowDetail = new StackLayout() { Orientation = StackOrientation.Horizontal };
            rowDetail.BackgroundColor = Color.FromHex("#efeded");
            rowDetail.Children.Add(new Label { Text = strings.get("xamarin.date"), VerticalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 15, FontAttributes = FontAttributes.Bold, WidthRequest = IniProperties.screenWidth / 4, HorizontalTextAlignment = TextAlignment.Center });
            rowDetail.Children.Add(new Label { Text = strings.get("xamarin.points"), VerticalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 15, FontAttributes = FontAttributes.Bold, WidthRequest = IniProperties.screenWidth / 4, HorizontalTextAlignment = TextAlignment.Center });
            rowDetail.Children.Add(new Label { Text = strings.get("xamarin.pointsbalance"), VerticalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 15, FontAttributes = FontAttributes.Bold, WidthRequest = IniProperties.screenWidth / 4, HorizontalTextAlignment = TextAlignment.Center });
            rowDetail.Children.Add(new Label { Text = strings.get("xamarin.message"), VerticalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 15, FontAttributes = FontAttributes.Bold, WidthRequest = IniProperties.screenWidth / 4, HorizontalTextAlignment = TextAlignment.Center });

            // The header is added first, so it stays the first cell of the single section and the
            // entries follow in the order RewardPoints enumerates them; an empty list leaves only
            // the header.
            var section = new TableSection();
            section.Add(new ViewCell { View = rowDetail });


            foreach (var rewardPoint in rewardPoints.RewardPoints)
            {
                section.Add(new ViewCell{View = createStackLayout(rewardPoint)});
            }
            table.Root = new TableRoot()
            {
                section,
            };
            // Uneven rows let each ViewCell take the height its labels need, for example when a
            // long message wraps inside its quarter-width column.
            table.HasUnevenRows = true;

            wrapper.Children.Add(table);

            // Content is replaced through the main-thread dispatcher so the indicator is swapped
            // for the layout on the UI thread.
            Device.BeginInvokeOnMainThread(() => Content = wrapper);
    
        }

        /// <summary>
        /// Builds one data row for a reward-point entry, with date, points, balance and message in
        /// the same column order and widths as the header row; the constructor wraps the result in
        /// a ViewCell.
        /// </summary>
        public StackLayout createStackLayout(GetRewardPointsModel.RewardPointsModel model)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };
            
            row.Children.Add(new Label {
                Text = model.CreatedOn.ToString(),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 12,
                WidthRequest = IniProperties.screenWidth / 4, HorizontalTextAlignment = TextAlignment.Center,
            });
            row.Children.Add(new Label
            {
                Text = model.Points.ToString(),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 12,
                WidthRequest = IniProperties.screenWidth / 4,
                HorizontalTextAlignment = TextAlignment.Center,
            });
            row.Children.Add(new Label
            {
                Text = model.PointsBalance.ToString(),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 12,
                WidthRequest = IniProperties.screenWidth / 4,
                HorizontalTextAlignment = TextAlignment.Center,
            });
            row.Children.Add(new Label
            {
                Text = string.IsNullOrEmpty(model.Message) ? "" : model.Message.ToString(),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 12,
                WidthRequest = IniProperties.screenWidth / 4,
                HorizontalTextAlignment = TextAlignment.Center,
            });

            return row;
        }
    }
}
