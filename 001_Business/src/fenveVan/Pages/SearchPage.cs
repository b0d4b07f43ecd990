/*
 * A popup that gathers a keyword and search filters, then opens or refreshes a product listing.
 * The constructor builds the search bar, the check boxes, and pickers for category and
 * manufacturer. It fills the pickers from blocking service calls and sets their items on the main
 * thread. The searchInCategoryId passed in decides whether a category check box or a category
 * picker appears. SearchButton_Clicked is reached from both the Search button and the search bar's
 * command. It reads those controls, closes the popup and chooses its navigation by the runtime
 * type name of the root page stored at construction.
 */
using System;
using System.Net.Http;
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using RestSharp;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class SearchPage : PopupPage
    {
        private SearchBar sb;
        /// <summary>
        /// Page that opened the popup; its type name decides how SearchButton_Clicked navigates,
        /// and its Navigation is used to pop or push.
        /// </summary>
        private Page root;
        private Picker searchInManufacturersPicker;
        /// <summary>
        /// Created only when the constructor receives a category id above zero;
        /// SearchButton_Clicked treats a non-null value as meaning the search was opened inside
        /// that category.
        /// </summary>
        private CheckboxWrapper searchInCategoryCheckBox;
        private int searchInCategoryId;
        /// <summary>
        /// Set by the constructor, then overwritten with the picked category's name when the picker
        /// is used, so it names the category given to a new ProductsPage.
        /// </summary>
        private string searchInCategoryName;
        private CheckboxWrapper searchInProductDescriptionsCheckBox;
        private CheckboxWrapper searchOnlyNewProductsCheckBox;
        /// <summary>
        /// Created only when the constructor's category id is 0; otherwise it stays null.
        /// </summary>
        private Picker searchInCategoryPicker;
        /// <summary>
        /// The defaults mean no category context. With searchInCategoryId 0 the page shows a
        /// category picker; with a positive id it shows a check box labelled with
        /// searchInCategoryName instead.
        /// </summary>
        public SearchPage(Page root, string searchInCategoryName="", int searchInCategoryId=0)
        {
            Padding = 20;

            this.root = root;
            this.searchInCategoryId = searchInCategoryId;
            this.searchInCategoryName = searchInCategoryName;

            var wrapper = new StackLayout();
            wrapper.BackgroundColor = Color.FromHex("#e6e6e6");
            wrapper.Padding = 10;

            sb = new SearchBar();
            sb.BackgroundColor = Color.White;
           
            sb.CancelButtonColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);

            sb.Placeholder = strings.get("xamarin.searchin") + " " + strings.get("xamarin.store") + "...";
            // Submitting from the keyboard runs the same handler as the Search button, passing the
            // bar as sender.
            sb.SearchCommand = new Command(() => SearchButton_Clicked(sb, EventArgs.Empty));
            sb.CancelButtonColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);

            wrapper.Children.Add(sb);
            // With a positive id the search defaults to that category; the check box switches the
            // placeholder between the category name and the whole store.
            if (searchInCategoryId > 0)
            {
                searchInCategoryCheckBox = new CheckboxWrapper();
                searchInCategoryCheckBox.CheckedChanged += (s, e) =>
                {
                    if (searchInCategoryCheckBox.IsChecked)
                    {
                        sb.Placeholder = strings.get("xamarin.searchin") + " " + searchInCategoryName + "...";
                    }
                    else
                    {
                        sb.Placeholder = strings.get("xamarin.searchin") + " " + strings.get("xamarin.store") + "...";
                    }
                };
                // The handler is attached first, so a change event raised by this assignment
                // already puts the category name in the placeholder.
                searchInCategoryCheckBox.IsChecked = true;

                var category = new Label();
                category.Text = strings.get("xamarin.searchin") + " " + searchInCategoryName;
                category.TextColor = Color.Black;
                category.VerticalOptions = LayoutOptions.Center;
                // Tapping the label toggles the check box, so the text acts as part of the
                // control; the two rows below use the same pattern.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    searchInCategoryCheckBox.IsChecked = !searchInCategoryCheckBox.IsChecked;
                };
                category.GestureRecognizers.Add(tapGestureRecognizer);


                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };
                row.Children.Add(searchInCategoryCheckBox);
                row.Children.Add(category);

                wrapper.Children.Add(row);
            }

            searchInProductDescriptionsCheckBox = new CheckboxWrapper();
            

            var inDescriptions = new Label();
            inDescriptions.Text = strings.get("xamarin.searchinproductdescriptions");
            inDescriptions.TextColor = Color.Black;
            inDescriptions.VerticalOptions = LayoutOptions.Center;
            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += (s, e) =>
            {
                searchInProductDescriptionsCheckBox.IsChecked = !searchInProductDescriptionsCheckBox.IsChecked;
            };
            inDescriptions.GestureRecognizers.Add(tapGestureRecognizer2);

            var row2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            row2.Children.Add(searchInProductDescriptionsCheckBox);
            row2.Children.Add(inDescriptions);

            wrapper.Children.Add(row2);

            
            searchOnlyNewProductsCheckBox = new CheckboxWrapper();
            

            var onlyNew = new Label();
            onlyNew.Text = strings.get("xamarin.searchonlynewproducts");
            onlyNew.TextColor = Color.Black;
            onlyNew.VerticalOptions = LayoutOptions.Center;
            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += (s, e) =>
            {
                searchOnlyNewProductsCheckBox.IsChecked = !searchOnlyNewProductsCheckBox.IsChecked;
            };
            onlyNew.GestureRecognizers.Add(tapGestureRecognizer3);

            var row3 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            row3.Children.Add(searchOnlyNewProductsCheckBox);
            row3.Children.Add(onlyNew);

            wrapper.Children.Add(row3);


            var searchInCategoryLabel = new Label();
            searchInCategoryLabel.Text = strings.get("xamarin.searchincategory") + ":";
            searchInCategoryLabel.TextColor = Color.Black;
            searchInCategoryLabel.VerticalOptions = LayoutOptions.Center;



            // Without a category context the user picks a top-level category instead; the first
            // entry is All with id "0", which SearchButton_Clicked parses to category 0, a
            // store-wide search.
            if (searchInCategoryId == 0)
            {
                searchInCategoryPicker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand};
                var categoriesItemsSource = new System.Collections.ObjectModel.ObservableCollection<NameId>();
                categoriesItemsSource.Add(new NameId(strings.get("xamarin.all"), "0"));

                // Blocking call for categories whose parent id is 0; each numeric id is stored as
                // text and parsed back with Int32.Parse when searching.
                var categories = RestClientService.getCategoriesByParentId(0);

                foreach (var category in categories)
                {
                    categoriesItemsSource.Add(new NameId(category.Name, category.Id.ToString()));
                }



                // Items and the initial selection are set on the main thread; SelectedIndex 0
                // selects the All entry added first.
                Device.BeginInvokeOnMainThread(() =>
                {
                    searchInCategoryPicker.ItemsSource = categoriesItemsSource;
                    searchInCategoryPicker.SelectedIndex = 0;
                });

                var stackLayout = new StackLayout
                {
                    Margin = 10,
                    Orientation = StackOrientation.Horizontal,
                };
                stackLayout.Children.Add(searchInCategoryLabel);
                stackLayout.Children.Add(searchInCategoryPicker);

                wrapper.Children.Add(stackLayout);
            }

            var searchInManLabel = new Label();
            searchInManLabel.Text = strings.get("xamarin.searchinmanufacturer") + ":";
            searchInManLabel.TextColor = Color.Black;
            searchInManLabel.VerticalOptions = LayoutOptions.Center;

            searchInManufacturersPicker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            
            // Blocking call; each manufacturer's Name and Id go into the picker after an All
            // entry.
            var manufacturers = WebApiServices.getHomePageManufacturers();

            var manufacturersItemsSource = new System.Collections.ObjectModel.ObservableCollection<NameId>();

            // The All entry carries an empty id, which SearchButton_Clicked skips, leaving the
            // manufacturer at -1.
            manufacturersItemsSource.Add(new NameId(strings.get("xamarin.all"), ""));

            foreach (var man in manufacturers)
            {
                manufacturersItemsSource.Add(new NameId(man.Name, man.Id));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                searchInManufacturersPicker.ItemsSource = manufacturersItemsSource;
                searchInManufacturersPicker.SelectedIndex = 0;
            });

            var stackLayout2 = new StackLayout
            {
                Margin = 10,
                Orientation = StackOrientation.Horizontal,
            };
            stackLayout2.Children.Add(searchInManLabel);
            stackLayout2.Children.Add(searchInManufacturersPicker);

            wrapper.Children.Add(stackLayout2);

            var cancelButton = new BorderButton();
            cancelButton.Text = strings.get("xamarin.cancel");
            cancelButton.Clicked += CancelButton_Clicked;

            var searchButton = new BorderButton();
            searchButton.Text = strings.get("xamarin.search");
            searchButton.Clicked += SearchButton_Clicked;
            var row2Wrapper = new StackLayout { Orientation = StackOrientation.Horizontal };
            row2Wrapper.Children.Add(cancelButton);
            row2Wrapper.Children.Add(searchButton);

            // EndAndExpand pushes the Cancel and Search buttons to the bottom right of the
            // wrapper.
            row2Wrapper.VerticalOptions = LayoutOptions.EndAndExpand;
            row2Wrapper.HorizontalOptions = LayoutOptions.EndAndExpand;

            wrapper.Children.Add(row2Wrapper);


            Content = wrapper;
        }

        /// <summary>
        /// Runs only with a non-empty keyword; otherwise it shows an alert and the popup stays
        /// open. The popup is closed before the filters are read. The keyword, category id,
        /// manufacturer id and both check box states are then passed on.
        /// </summary>
        private async void SearchButton_Clicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(sb.Text))
            {

                await Navigation.PopPopupAsync();
                // Defaults: category 0 means the whole store and manufacturer -1 means none was
                // picked. A manufacturer entry with id "12" gives manId 12, and Int32.Parse throws
                // on a non-numeric id.
                int categoryId = 0;
                int manId = -1;

                if (searchInManufacturersPicker.SelectedItem != null)
                {
                    if (!string.IsNullOrEmpty(((NameId)searchInManufacturersPicker.SelectedItem).id)){
                        manId = Int32.Parse(((NameId)searchInManufacturersPicker.SelectedItem).id);
                    }
                }


                // A non-null check box means the popup was opened with a category, and unchecking
                // it falls back to category 0. Otherwise the picker supplies both the id and the
                // name.
                if (searchInCategoryCheckBox != null)
                {
                    if (searchInCategoryCheckBox.IsChecked)
                    {
                        categoryId = searchInCategoryId;
                    }
                }
                else
                {
                    if(searchInCategoryPicker.SelectedItem != null)
                    {
                        categoryId = Int32.Parse(((NameId)searchInCategoryPicker.SelectedItem).id);
                        searchInCategoryName = ((NameId)searchInCategoryPicker.SelectedItem).name;
                    }
                }

                // Dispatch compares simple type names, so a root of any other type gets no
                // navigation after the popup closes.
                if (root.GetType().Name == "MainPage" || root.GetType().Name == "CategoriesPage")
                {
                    
                    // A store-wide search clears the root's navigation stack and pushes a fresh
                    // store listing on HomePage.page. A category search pushes a listing on top of
                    // the root.
                    if (categoryId == 0)
                    {
                        await root.Navigation.PopToRootAsync();
                        await HomePage.page.Navigation.PushAsync(new ProductsPage(new Category { Name = strings.get("xamarin.store"), Id = 0 }, 20, 0, sb.Text, manId, searchOnlyNewProductsCheckBox.IsChecked, searchInProductDescriptionsCheckBox.IsChecked));
                    }
                    else
                    {
                        await root.Navigation.PushAsync(new ProductsPage(new Category { Name = searchInCategoryName, Id = categoryId }, 20, 0, sb.Text, manId, searchOnlyNewProductsCheckBox.IsChecked, searchInProductDescriptionsCheckBox.IsChecked));
                    }
                }else if(root.GetType().Name == "ProductsPage")
                {
                    if (categoryId == 0)
                    {
                        await root.Navigation.PopToRootAsync();
                        await HomePage.page.Navigation.PushAsync(new ProductsPage(new Category { Name = strings.get("xamarin.store"), Id = 0 }, 20, 0, sb.Text, manId, searchOnlyNewProductsCheckBox.IsChecked, searchInProductDescriptionsCheckBox.IsChecked));
                    }
                    else
                    {
                        // A category search from a product listing updates the static
                        // ProductsPage.page in place and refreshes it instead of pushing a page.
                        // categoryId is not assigned here, so that page keeps its own category.
                        ProductsPage.page.manufacturerId = manId;
                        ProductsPage.page.keyword = sb.Text;
                        ProductsPage.page.searchInDesc = searchInProductDescriptionsCheckBox.IsChecked;
                        ProductsPage.page.onlyNew = searchOnlyNewProductsCheckBox.IsChecked;
                        ProductsPage.page.refresh();
                    }
                }
            }
            else
            {
                await DisplayAlert("", strings.get("xamarin.pleaseenterkeyword"), strings.get("xamarin.ok"));
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Runs each time the popup appears, after the constructor has created sb.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // focus the entry
            sb.Focus();
        }
    }
}
