/*
 * Settings page that shows a busy indicator, builds a grid with a language picker and a currency
 * picker filled from WebApiServices plus an app version label, then swaps the grid in on the main
 * thread. Choosing a language or currency stores the choice through WebApiServices and reloads the
 * home page views: carousels on phones, list views on tablets. A language change also reloads the
 * resource strings and retitles the page. Nothing is reloaded on idioms other than phone and
 * tablet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            Title = strings.get("xamarin.settings");
            BackgroundColor = Color.White;
            // Shown while the constructor fetches languages and currencies; replaced by the scroll
            // view once the grid is built.
            Content = new CustomizedActivityIndicator();
            ScrollView scroll = new ScrollView();
            // A fixed 100-unit label column and a picker column that takes the rest of the width;
            // two auto-height rows for the pickers and a star row for the version label.
            var g = new Grid()
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(100)},
                        new ColumnDefinition {Width = GridLength.Star},
                    },
                RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Star},
                    },
                RowSpacing = 20,
                Padding = 15
            };
            scroll.Content = g;
            var lblLang = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 18,
                Text = strings.get("xamarin.language") + ":"
            };
            // The languages come from the value collection of the response, and each one is copied
            // into a LanguageWrapper that the picker displays.
            var languages = WebApiServices.getLanguages();
            var languageList = new List<LanguageWrapper>();
            foreach (var language in languages.value)
                languageList.Add(new LanguageWrapper { Name = language.Name, Id = language.Id });
            var languagePicker = new Picker
            {
                Title = strings.get("xamarin.chooselanguage") + ":",
                ItemsSource = languageList,
                SelectedItem = languageList.Where(x => x.Id.ToString() == WebApiServices.getLanguageId()).FirstOrDefault(),
            };
            // Passes the Id of the newly selected item to the handler as a string.
            languagePicker.SelectedIndexChanged += (s, e) => {
                LanguagePicker_SelectedIndexChanged(s, e, ((fenveVan.Models.LanguageModel)languagePicker.SelectedItem).Id.ToString());
            };

            // Arguments are left, right, top, bottom: the label goes in column 0 and the picker in
            // column 1, both in row 0.
            g.Children.Add(lblLang, 0, 1, 0, 1);
            g.Children.Add(languagePicker, 1, 2, 0, 1);
            var lblCurr = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 18,
                Text = strings.get("xamarin.currency") + ":"
            };
            // Unlike languages, the currency result is enumerated directly, with no value wrapper.
            var currencies = WebApiServices.getCurrencies();
            var currencyList = new List<CurrencyWrapper>();
            foreach (var currency in currencies)
            {
                currencyList.Add(new CurrencyWrapper { Name = currency.Name, Id = currency.Id });
            }
            var currencyPicker = new Picker
            {
                Title = strings.get("xamarin.choosecurrency") + ":",
                ItemsSource = currencyList,
                SelectedItem = currencyList.Where(x => x.Id.ToString() == WebApiServices.getCurrencyId()).FirstOrDefault(),
            };
            currencyPicker.SelectedIndexChanged += (s, e) => CurrencyPicker_SelectedIndexChanged(s, e, ((fenveVan.Models.CurrencyModel)currencyPicker.SelectedItem).Id.ToString());

            // Second row, same column split as the language row.
            g.Children.Add(lblCurr, 0, 1, 1, 2);
            g.Children.Add(currencyPicker, 1, 2, 1, 2);
            var lblVer = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                Text = "version " + Plugin.VersionTracking.CrossVersionTracking.Current.CurrentVersion,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            // Spans both columns of the star row; EndAndExpand pushes the version text to the
            // bottom of the page.
            g.Children.Add(lblVer, 0, 2, 2, 3);
            // The finished layout replaces the busy indicator, and the change is posted to the
            // main thread.
            Device.BeginInvokeOnMainThread(() => Content = scroll);
        }
        /// <summary>
        /// Saves the currency and then refreshes only the home page products, the one home view
        /// this handler reloads.
        /// </summary>
        private void CurrencyPicker_SelectedIndexChanged(object sender, EventArgs e, string curId)
        {
            WebApiServices.setCurrency(curId);
            if (Device.Idiom == TargetIdiom.Phone)
            {
                WebApiServices.getHomePageProductsC(HomePage.homePageProductsCarousel);
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                WebApiServices.getHomePageProductsL(HomePage.homePageProductsListView);
            }
        }
        /// <summary>
        /// The order matters: setLanguage, then getResourceStrings, so the Title read next comes
        /// from the newly loaded strings before the three home page views are refreshed.
        /// </summary>
        private void LanguagePicker_SelectedIndexChanged(object sender, EventArgs e, string langId)
        {
            WebApiServices.setLanguage(langId);
            WebApiServices.getResourceStrings();
            Title = strings.get("xamarin.settings");
            if (Device.Idiom == TargetIdiom.Phone)
            {
                WebApiServices.getHomePageProductsC(HomePage.homePageProductsCarousel);
                WebApiServices.getHomePageCategoriesC(HomePage.homePageCategoriesCarousel);
                WebApiServices.getHomePageManufacturersC(HomePage.homePageManufacturersCarousel);
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                WebApiServices.getHomePageProductsL(HomePage.homePageProductsListView);
                WebApiServices.getHomePageCategoriesL(HomePage.homePageCategoriesListView);
                WebApiServices.getHomePageManufacturersL(HomePage.homePageManufacturersListView);
            }
        }
    }
}
