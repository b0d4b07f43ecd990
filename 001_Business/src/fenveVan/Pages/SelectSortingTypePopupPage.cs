/*
 * A popup that lists sort options and applies the chosen one to the product listing. Each
 * EnumWrapper is shown through Cell. Picking an item writes its _enum to the static
 * ProductsPage.sort, refreshes ProductsPage.page and closes the popup. Cancel closes it without
 * changing anything.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Net.Http;
using fenveVan.Models;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class SelectSortingTypePopupPage : PopupPage
    {
        public SelectSortingTypePopupPage(List<EnumWrapper> enums)
        {
            Padding = 30;
            StackLayout stackLayout = new StackLayout();
            stackLayout.BackgroundColor = Color.White;
            stackLayout.Padding = 5;

            var headerLabel = new Label();
            headerLabel.Text = strings.get("xamarin.selectsortingtype") + ":";
            headerLabel.FontSize = 18;
            headerLabel.TextColor = Color.Black;
            headerLabel.FontAttributes = FontAttributes.Bold;

            // Items are rendered by the Cell class below, and separators are hidden.
            ListView list = new ListView { Footer = "" };
            list.ItemsSource = enums;
            list.ItemTemplate = new DataTemplate(typeof(Cell));
            list.ItemSelected += List_ItemSelected;
            list.SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None;

            BorderButton cancelButton = new BorderButton() { Text = strings.get("xamarin.cancel"), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.EndAndExpand, Margin = 10, HeightRequest = 40, WidthRequest = 80 };
            
            cancelButton.Clicked += CancelButton_Clicked;
            stackLayout.Children.Add(headerLabel);
            stackLayout.Children.Add(list);
            stackLayout.Children.Add(cancelButton);
            Content = stackLayout;
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        private void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, which this check
            // ignores; clearing also lets the same option be picked on a later tap.
            if (e.SelectedItem == null)
                return;
            ((ListView)sender).SelectedItem = null;
            // The sort is written before refresh is called on the shared ProductsPage.page
            // instance.
            ProductsPage.sort = ((EnumWrapper)e.SelectedItem)._enum;
            ProductsPage.page.refresh();

            Navigation.PopPopupAsync();
        }
    }

    /// <summary>
    /// Row template for the sort list: a single label whose text binds by name to the item's
    /// translation property.
    /// </summary>
    class Cell : ViewCell
    {
        public Cell()
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, "translation");
            title.TextColor = Color.Black;
            title.FontSize = 15;
            title.VerticalOptions = LayoutOptions.Center;

            View = title;
        }
    }
}
