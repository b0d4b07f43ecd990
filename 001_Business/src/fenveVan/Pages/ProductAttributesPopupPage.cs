/*
 * Shows a popup where the user sets a product's attributes and options before adding it to the
 * cart or the wishlist. The constructor builds one section per supported attribute and records the
 * controls in productAttributes. It then adds gift-card fields, rental dates and a quantity entry
 * when they apply. AddButton_Clicked passes all of these to WebApiServices.addToCart, which reads
 * the controls. On a 0 result it refreshes the toolbar icons and closes the popup. Radio lists are
 * handled by sharing checkbox controls and unchecking the other boxes in the group. Colour-square
 * attributes use ListView rows drawn by ColorSquareCell.
 */
using fenveVan.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class ProductAttributesPopupPage : PopupPage
    {
        #region Fields

        /// <summary>
        /// Compared with ShoppingCartTypeModel.ShoppingCart to pick between cart and wishlist
        /// wording, and also passed on to addToCart.
        /// </summary>
        private int cartType;
        private ProductDetailsMobileModel product;
        private ToolbarItem cart, wishlist;
        private StackLayout wrapper;
        /// <summary>
        /// One entry per rendered attribute: its list of control and value-id pairs, its control
        /// type and its attribute id as a string. The value id is filled only for checkbox and
        /// radio controls and is "" for the others.
        /// </summary>
        private List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>> productAttributes;
        private Entry quantityEntry;
        private Entry recipientsNameEntry, recipientsEmailEntry, sendersNameEntry, sendersEmailEntry;
        private Editor messageEditor;
        private DatePicker startDatePicker, endDatePicker;

        #endregion

        #region Constructors

        public ProductAttributesPopupPage(int cartType, ProductDetailsMobileModel product, ToolbarItem cart, ToolbarItem wishlist)
        {
            this.cartType = cartType;
            this.product = product;
            this.cart = cart;
            this.wishlist = wishlist;
            Padding = 30;

            wrapper = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 10
            };
            var scrollView = new ScrollView { Content = wrapper };

            wrapper.Children.Add(new Label
            {
                Text = product.Name,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            });

            // Controls are recorded in the same order as product.ProductAttributes, skipping any
            // unsupported control types.
            productAttributes = new List<Tuple<List<Tuple<View, string>>, AttributeControlType, string>>();
            foreach (var attribute in product.ProductAttributes)
            {
                var views = new List<Tuple<View, string>>();
                // Values are wrapped into ProductAttributeValueModelWrapper. Pickers, list views
                // and labels therefore all work with wrapper objects, and the selected items are
                // wrappers too.
                var values = attribute.Values.Select(wrap).ToList();
                var section = new StackLayout();
                switch (attribute.AttributeControlType)
                {
                    case AttributeControlType.DropdownList:
                        var picker = new Picker
                        {
                            Title = attribute.Name,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            ItemsSource = values
                        };
                        // The first pre-selected value becomes the selection. If none is
                        // pre-selected, FirstOrDefault returns null and nothing is selected.
                        picker.SelectedItem = values.FirstOrDefault(x => x.IsPreSelected);
                        views.Add(new Tuple<View, string>(picker, ""));
                        section.Children.Add(picker);
                        break;

                    case AttributeControlType.RadioList:
                    // Radio lists and checkbox lists share one layout. Only radio lists get the
                    // handler that unchecks the other boxes.
                    case AttributeControlType.Checkboxes:
                        var checkBoxes = new List<CheckboxWrapper>();
                        foreach (var value in values)
                        {
                            var checkBox = new CheckboxWrapper { VerticalOptions = LayoutOptions.Center };
                            checkBox.IsChecked = value.IsPreSelected;
                            if (attribute.AttributeControlType == AttributeControlType.RadioList)
                            {
                                // checkBox is declared inside the loop, so each lambda holds its
                                // own control. The whole checkBoxes list is passed in as the radio
                                // group.
                                checkBox.CheckedChanged += (s, e) => Radio_CheckedChanged(checkBox, checkBoxes);
                            }
                            checkBoxes.Add(checkBox);
                            // The value id is stored next to each checkbox, because a checkbox has
                            // no selected item that could tell which value it stands for.
                            views.Add(new Tuple<View, string>(checkBox, value.Id.ToString()));

                            var valueLabel = new Label
                            {
                                Text = value.ToString(),
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center
                            };
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            // Tapping the label toggles the checkbox. For radio lists this goes
                            // through the same CheckedChanged handler.
                            tapGestureRecognizer.Tapped += (s, e) => checkBox.IsChecked = !checkBox.IsChecked;
                            valueLabel.GestureRecognizers.Add(tapGestureRecognizer);

                            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                            row.Children.Add(checkBox);
                            row.Children.Add(valueLabel);
                            section.Children.Add(row);
                        }
                        break;

                    case AttributeControlType.TextBox:
                        var entry = new Entry { Keyboard = Keyboard.Text };
                        views.Add(new Tuple<View, string>(entry, ""));
                        section.Children.Add(entry);
                        break;

                    case AttributeControlType.MultilineTextbox:
                        var editor = new Editor { HeightRequest = 100, Keyboard = Keyboard.Text };
                        views.Add(new Tuple<View, string>(editor, ""));
                        section.Children.Add(editor);
                        break;

                    // The list height is fitted to its rows: with three colours, 3 × 40 + 10 =
                    // 130.
                    case AttributeControlType.ColorSquares:
                        var listView = new ListView
                        {
                            Footer = "",
                            ItemsSource = values,
                            ItemTemplate = new DataTemplate(typeof(ColorSquareCell)),
                            RowHeight = 40,
                            HeightRequest = values.Count * 40 + 10,
                            SeparatorVisibility = SeparatorVisibility.None
                        };
                        listView.SelectedItem = values.FirstOrDefault(x => x.IsPreSelected);
                        views.Add(new Tuple<View, string>(listView, ""));
                        section.Children.Add(listView);
                        break;

                    // Unsupported control types skip the rest of the loop body, so they get no
                    // label, no section and no entry in productAttributes.
                    default:
                        continue;
                }
                productAttributes.Add(new Tuple<List<Tuple<View, string>>, AttributeControlType, string>(views, attribute.AttributeControlType, attribute.Id.ToString()));
                // The section label is added to the wrapper before the section itself, so the
                // label always appears above its controls.
                addSectionLabel(attribute.Name);
                if (!string.IsNullOrEmpty(attribute.TextPrompt))
                {
                    // The prompt is inserted at index 0 so that it appears above the controls
                    // already in the section.
                    section.Children.Insert(0, new Label { Text = attribute.TextPrompt, TextColor = Color.Gray });
                }
                wrapper.Children.Add(section);
            }

            if (product.GiftCard.IsGiftCard)
            {
                addSectionLabel(strings.get("xamarin.giftcard"));
                recipientsNameEntry = addEntry(strings.get("xamarin.recipientsname"), Keyboard.Text);
                // Email fields are created only for virtual gift cards. For other cards they stay
                // null and null is passed to addToCart.
                if (product.GiftCard.GiftCardType == "Virtual")
                {
                    recipientsEmailEntry = addEntry(strings.get("xamarin.recipientsemail"), Keyboard.Email);
                }
                sendersNameEntry = addEntry(strings.get("xamarin.sendersname"), Keyboard.Text);
                if (product.GiftCard.GiftCardType == "Virtual")
                {
                    sendersEmailEntry = addEntry(strings.get("xamarin.sendersemail"), Keyboard.Email);
                }
                wrapper.Children.Add(new Label { Text = strings.get("xamarin.message") + ":", TextColor = Color.Black });
                messageEditor = new Editor { HeightRequest = 100, Keyboard = Keyboard.Text };
                wrapper.Children.Add(messageEditor);
            }

            if (product.IsRental)
            {
                addSectionLabel(strings.get("xamarin.rentalperiod"));
                // Both pickers refuse dates before today. The end date starts one day after the
                // start date, but nothing here checks that it stays later.
                startDatePicker = new DatePicker { MinimumDate = DateTime.Today, Date = DateTime.Today, HorizontalOptions = LayoutOptions.FillAndExpand };
                endDatePicker = new DatePicker { MinimumDate = DateTime.Today, Date = DateTime.Today.AddDays(1), HorizontalOptions = LayoutOptions.FillAndExpand };
                addRow(strings.get("xamarin.startdate") + ":", startDatePicker);
                addRow(strings.get("xamarin.enddate") + ":", endDatePicker);
            }

            // The quantity is passed to addToCart as raw text, starting at "1".
            quantityEntry = new Entry { Text = "1", Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
            addRow(strings.get("xamarin.quantity") + ":", quantityEntry);

            var cancelButton = new BorderButton
            {
                Text = strings.get("xamarin.cancel"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40
            };
            cancelButton.Clicked += CancelButton_Clicked;
            // The button label follows cartType: cart wording for
            // ShoppingCartTypeModel.ShoppingCart and wishlist wording for any other value.
            var addButton = new BorderButton
            {
                Text = cartType == ShoppingCartTypeModel.ShoppingCart ? strings.get("xamarin.addtocart") : strings.get("xamarin.addtowishlist"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40
            };
            addButton.Clicked += AddButton_Clicked;
            var wrapperBottom = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = 15
            };
            wrapperBottom.Children.Add(cancelButton);
            wrapperBottom.Children.Add(addButton);
            wrapper.Children.Add(wrapperBottom);

            Content = scrollView;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the fields the popup uses into a new wrapper object.
        /// </summary>
        private ProductAttributeValueModelWrapper wrap(ProductDetailsModel.ProductAttributeValueModel value)
        {
            return new ProductAttributeValueModelWrapper
            {
                Id = value.Id,
                Name = value.Name,
                ColorSquaresRgb = value.ColorSquaresRgb,
                PriceAdjustment = value.PriceAdjustment,
                IsPreSelected = value.IsPreSelected
            };
        }

        private void addSectionLabel(string text)
        {
            var sectionLabel = new Label
            {
                Text = text + ":",
                FontSize = 18,
                TextColor = Color.Black
            };
            wrapper.Children.Add(new Frame { BackgroundColor = Color.FromHex("#efeded"), Content = sectionLabel, HorizontalOptions = LayoutOptions.Fill, Padding = 5, HasShadow = false });
        }

        private Entry addEntry(string placeholder, Keyboard keyboard)
        {
            var entry = new Entry { Placeholder = placeholder, Keyboard = keyboard };
            wrapper.Children.Add(entry);
            return entry;
        }

        private void addRow(string text, View view)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label { Text = text, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center });
            row.Children.Add(view);
            wrapper.Children.Add(row);
        }

        /// <summary>
        /// Keeps at most one checked box in a radio group. Checking a box unchecks all the others,
        /// and each of those unchecks calls this handler again.
        /// </summary>
        private void Radio_CheckedChanged(CheckboxWrapper c, List<CheckboxWrapper> radioButtons)
        {
            // Each other box is marked isUncheckedProgramatically before being unchecked. This
            // lets the nested call for that box tell that the change came from code.
            if (c.IsChecked)
            {
                foreach (var radioButton in radioButtons)
                {
                    if (!c.Equals(radioButton))
                    {
                        radioButton.isUncheckedProgramatically = true;
                        c.isUncheckedProgramatically = false;
                        radioButton.IsChecked = false;
                    }
                }
            }
            else if (c.isUncheckedProgramatically)
            {
                // A box unchecked by code resets its flag, so the flag is true only while that
                // uncheck is happening. A box the user unchecks by hand leaves the group with
                // nothing selected.
                c.isUncheckedProgramatically = false;
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Rental dates are sent only for rental products. Otherwise both stay null.
        /// </summary>
        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            DateTime? startDate = null, endDate = null;
            if (product.IsRental)
            {
                startDate = startDatePicker.Date;
                endDate = endDatePicker.Date;
            }
            // Every gift-card field that was not built is passed as null through the
            // null-conditional operator.
            var result = WebApiServices.addToCart(cartType, product, quantityEntry.Text, productAttributes,
                recipientsNameEntry?.Text, recipientsEmailEntry?.Text, sendersNameEntry?.Text, sendersEmailEntry?.Text, messageEditor?.Text,
                startDate, endDate);
            // Item2 is the status. -1 shows the errors, 0 confirms the add, and any other value
            // leaves the popup open with no message.
            if (result.Item2 == -1)
            {
                // Item1 holds the errors separated by commas, and each one is put on its own line.
                // When Item1 is empty, a generic "fill all fields" message is shown instead.
                var mistakes = string.IsNullOrEmpty(result.Item1) ? strings.get("xamarin.pleasefillallfields") : result.Item1.Replace(',', '\n');
                await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + mistakes, strings.get("xamarin.ok"));
            }
            else if (result.Item2 == 0)
            {
                // The cart and wishlist toolbar items are refreshed before the toast appears and
                // the popup closes.
                WebApiServices.setIcons(cart, wishlist);
                Toast.ShowInfo(product.Name + " " + (cartType == ShoppingCartTypeModel.ShoppingCart ? strings.get("xamarin.producthasbeenaddedtocart") : strings.get("xamarin.producthasbeenaddedtowishlist")));
                await Navigation.PopPopupAsync();
            }
        }

        #endregion
    }

    /// <summary>
    /// Builds a ListView row with a 30×30 colour square next to the value name. The name comes from
    /// a binding to Name, and the colour is set in code.
    /// </summary>
    class ColorSquareCell : ViewCell
    {
        private BoxView square;

        public ColorSquareCell()
        {
            square = new BoxView
            {
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };

            var name = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            name.SetBinding(Label.TextProperty, "Name");

            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5 };
            row.Children.Add(square);
            row.Children.Add(name);
            View = row;
        }

        /// <summary>
        /// The square's colour is set whenever a new wrapper is bound, because it is not driven by
        /// a binding.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var value = BindingContext as ProductAttributeValueModelWrapper;
            // When ColorSquaresRgb is empty or the context is not a wrapper, the square's colour
            // is left unchanged.
            if (value != null && !string.IsNullOrEmpty(value.ColorSquaresRgb))
            {
                square.Color = Color.FromHex(value.ColorSquaresRgb);
            }
        }
    }
}
