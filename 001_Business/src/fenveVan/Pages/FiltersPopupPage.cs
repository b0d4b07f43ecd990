/*
 * Shows a popup of filter options grouped by specification attribute and writes the chosen option
 * ids back to ProductsPage. Each option is a checkbox that behaves like a radio button within its
 * group. The constructor builds a shaded heading per group, then a checkbox-and-label row per
 * option. It records each checkbox with its option id and pre-checks those whose ids are already
 * in ProductsPage.filteredSpecIds. Checking a box unchecks its siblings, and tapping a label
 * toggles its box. The filter button collects every checked id, replaces
 * ProductsPage.filteredSpecIds, refreshes ProductsPage.page and closes the popup.
 */
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class FiltersPopupPage : PopupPage
    {
        #region Fields

        private StackLayout wrapper;
        /// <summary>
        /// Pairs every checkbox across all groups with its option id string. The id is parsed as an
        /// int whenever it is matched against, or written to, ProductsPage.filteredSpecIds.
        /// </summary>
        private List<Tuple<View, string>> radioButtonsList;

        #endregion

        #region Constructors
        public FiltersPopupPage(List<SpecificationAttributeOptionFilterModel> filters)
        {
            Padding = 30;

            wrapper = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 10
            };

            ScrollView scrollView = new ScrollView();
            scrollView.Content = wrapper;

            // Groups keep first-seen order. For example, attribute ids 3, 3, 7 give two sections:
            // 3 with two rows and 7 with one. Each heading uses the attribute name of the group's
            // first option.
            var sectionsList = filters.GroupBy(x => x.SpecificationAttributeId).ToList();
            radioButtonsList = new List<Tuple<View, string>>();

            foreach (var section in sectionsList)
            {
                Label sectionLabel = new Label();
                sectionLabel.Text = section.First().SpecificationAttributeName + ":";
                sectionLabel.FontSize = 18;
                sectionLabel.TextColor = Color.Black;
                wrapper.Children.Add(new Frame { BackgroundColor = Color.FromHex("#efeded"), Content = sectionLabel, HorizontalOptions = LayoutOptions.Fill, Padding = 5, HasShadow = false});
                // Holds only this group's checkboxes. Each CheckedChanged lambda captures it, so
                // Check_changed unchecks siblings within the same group only.
                List<CheckboxWrapper> radioButtons = new List<CheckboxWrapper>();

                foreach (var option in section)
                {
                    CheckboxWrapper radioButton = new CheckboxWrapper();
                    radioButton.VerticalOptions = LayoutOptions.Center;
                    // radioButton is declared inside the loop, so each lambda captures its own
                    // checkbox rather than the last one created.
                    radioButton.CheckedChanged += (s, e) => Check_changed(s, e, radioButton, radioButtons);
                    radioButtonsList.Add(new Tuple<View, string>(radioButton, option.SpecificationAttributeOptionId));

                    Label lblText = new Label();
                    lblText.VerticalOptions = LayoutOptions.Center;
                    lblText.Text = option.SpecificationAttributeOptionName.ToString();
                    lblText.TextColor = Color.Black;
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // A tap on the label text toggles the checkbox next to it, which widens the
                    // touch target beyond the small box.
                    tapGestureRecognizer.Tapped += (s, e) => RadioButtonItemTitleTapped_Tapped(s, e, radioButton);
                    lblText.GestureRecognizers.Add(tapGestureRecognizer);

                    StackLayout sl = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    sl.Children.Add(radioButton);
                    radioButtons.Add(radioButton);
                    sl.Children.Add(lblText);
                    wrapper.Children.Add(sl);
                }

                // This pass runs after every group and walks the whole list built so far, so boxes
                // from earlier groups are visited again with the same result. Int32.Parse throws a
                // FormatException if an option id is not an integer.
                foreach (var radioButtonItem in radioButtonsList)
                {
                    if(ProductsPage.filteredSpecIds.Contains(Int32.Parse(radioButtonItem.Item2)))
                    {
                        ((CheckboxWrapper)radioButtonItem.Item1).IsChecked = true;
                    }
                }
            }

            // The bottom row holds Cancel and Filter, pushed to the end of the popup and
            // right-aligned.
            StackLayout wrapperBottom = new StackLayout() { Orientation = StackOrientation.Horizontal };
            wrapperBottom.VerticalOptions = LayoutOptions.EndAndExpand;
            wrapperBottom.HorizontalOptions = LayoutOptions.FillAndExpand;
            wrapperBottom.Margin = 15;
            BorderButton cancelButton = new BorderButton();
            cancelButton.Text = strings.get("xamarin.cancel");
            cancelButton.HorizontalOptions = LayoutOptions.EndAndExpand;
            cancelButton.VerticalOptions = LayoutOptions.Center;
            cancelButton.HeightRequest = 40;
            cancelButton.WidthRequest = 80;
            cancelButton.Clicked += CancelButton_Clicked;
            BorderButton filterButton = new BorderButton();
            filterButton.Text = strings.get("xamarin.filter");
            filterButton.HorizontalOptions = LayoutOptions.End;
            filterButton.VerticalOptions = LayoutOptions.Center;
            filterButton.HeightRequest = 40;
            filterButton.WidthRequest = 80;
            filterButton.Clicked += FilterButton_Clicked;
            wrapperBottom.Children.Add(cancelButton);
            wrapperBottom.Children.Add(filterButton);
            wrapper.Children.Add(wrapperBottom);
            Content = scrollView;
        }
        #endregion

        #region Methods
        /// <summary>
        /// When c becomes checked, every other box in its group is set unchecked. When c becomes
        /// unchecked and carries the programmatic flag, the flag is cleared.
        /// </summary>
        private void Check_changed(object sender, EventArgs e, CheckboxWrapper c, List<CheckboxWrapper> radioButtons)
        {
            if (c.IsChecked)
            {
                foreach (var radioButton in radioButtons)
                {
                    if (!c.Equals(radioButton))
                    {
                        // The flag is set on the sibling before IsChecked changes, so it is
                        // already true when that sibling's own change is handled.
                        radioButton.isUncheckedProgramatically = true;
                        c.isUncheckedProgramatically = false;
                        radioButton.IsChecked = false;
                    }
                }
            }
            else
            {
                if (c.isUncheckedProgramatically)
                {
                    c.isUncheckedProgramatically = false;
                }
            }
        }

        private void RadioButtonItemTitleTapped_Tapped(object sender, EventArgs e, CheckboxWrapper c)
        {
            c.IsChecked = !c.IsChecked;

        }

        /// <summary>
        /// Closes without touching ProductsPage.filteredSpecIds, so the previous selection stays in
        /// effect.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        private void FilterButton_Clicked(object sender, EventArgs e)
        {
            // Checked ids are gathered in list order. For example, checked options "4" and "12"
            // give [4, 12].
            ObservableCollection<int> filteredSpecifications = new ObservableCollection<int>();
            foreach (var radioButtonItem in radioButtonsList)
            {
                if (((CheckboxWrapper)radioButtonItem.Item1).IsChecked)
                {
                    filteredSpecifications.Add(Int32.Parse(radioButtonItem.Item2));
                }
            }
            // The shared collection is replaced rather than edited. With nothing checked, it
            // becomes an empty collection.
            ProductsPage.filteredSpecIds = filteredSpecifications;
            // The refresh runs before the popup closes, using the new ids just stored.
            ProductsPage.page.refresh();
            Navigation.PopPopupAsync();
        }
        #endregion
    }
}
