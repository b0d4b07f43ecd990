/*
 * Popup form for writing a product review: a title entry, a text editor and a 1 to 5 rating
 * picker, with Cancel and Send buttons. The caller passes a TaskCompletionSource and awaits it;
 * the page completes it with true after a successful send and false on cancel, in both cases only
 * after closing itself. Send checks the inputs, posts the review through WebApiServices.addReview
 * and shows any error text it returns.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class AddReviewPopupPage : PopupPage
    {
        #region Fields

        /// <summary>
        /// Owned by the caller; TrySetResult is used, so a second completion attempt is ignored
        /// instead of throwing.
        /// </summary>
        private TaskCompletionSource<bool> tcs;
        /// <summary>
        /// Product the review is for, passed straight to addReview.
        /// </summary>
        private string productId;
        private Entry titleEntry;
        private Editor textEditor;
        private Picker ratingPicker;

        #endregion

        #region Constructors

        public AddReviewPopupPage(TaskCompletionSource<bool> tcs, string productId)
        {
            this.tcs = tcs;
            this.productId = productId;
            Padding = 30;

            var wrapper = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 10,
                Spacing = 10
            };

            var headerLabel = new Label
            {
                Text = strings.get("xamarin.writereview"),
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            titleEntry = new Entry
            {
                Placeholder = strings.get("xamarin.reviewtitle"),
                Keyboard = Keyboard.Text
            };

            textEditor = new Editor
            {
                HeightRequest = 120,
                Keyboard = Keyboard.Text
            };
            var textLabel = new Label
            {
                Text = strings.get("xamarin.reviewtext") + ":",
                TextColor = Color.Black
            };

            var ratingLabel = new Label
            {
                Text = strings.get("xamarin.rating") + ":",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            // Builds ratings 1 to 5 as NameId items whose name and id are the same digit; Send
            // parses the id back to an int.
            var ratings = new ObservableCollection<NameId>();
            for (int i = 1; i <= 5; i++)
            {
                ratings.Add(new NameId(i.ToString(), i.ToString()));
            }
            ratingPicker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ratings
            };
            // Index 4 is the fifth item, so the picker starts at a rating of 5.
            ratingPicker.SelectedIndex = 4;
            var ratingLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            ratingLayout.Children.Add(ratingLabel);
            ratingLayout.Children.Add(ratingPicker);

            var cancelButton = new BorderButton
            {
                Text = strings.get("xamarin.cancel"),
                HeightRequest = 40,
                WidthRequest = 80
            };
            cancelButton.Clicked += CancelButton_Clicked;
            var sendButton = new BorderButton
            {
                Text = strings.get("xamarin.send"),
                HeightRequest = 40,
                WidthRequest = 80
            };
            sendButton.Clicked += SendButton_Clicked;
            var buttonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            buttonsLayout.Children.Add(cancelButton);
            buttonsLayout.Children.Add(sendButton);

            wrapper.Children.Add(headerLabel);
            wrapper.Children.Add(titleEntry);
            wrapper.Children.Add(textLabel);
            wrapper.Children.Add(textEditor);
            wrapper.Children.Add(ratingLayout);
            wrapper.Children.Add(buttonsLayout);

            // Wrapped in a ScrollView so content taller than the popup can scroll.
            Content = new ScrollView { Content = wrapper };
        }

        #endregion

        #region Methods

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            // Title and text must be non-empty; the rating is not checked here.
            if (string.IsNullOrEmpty(titleEntry.Text) || string.IsNullOrEmpty(textEditor.Text))
            {
                await DisplayAlert("", strings.get("xamarin.pleasefillallfields"), strings.get("xamarin.ok"));
                return;
            }
            // Turns the picked item's id into the rating; for example the third item, id "3",
            // becomes 3.
            var rating = Int32.Parse(((NameId)ratingPicker.SelectedItem).id);
            // The returned string is used directly: null or empty means success, and any other
            // value is error text to show.
            var result = WebApiServices.addReview(productId, titleEntry.Text, textEditor.Text, rating);
            if (string.IsNullOrEmpty(result))
            {
                // Closes the popup before completing the task, so the awaiting caller resumes with
                // the popup gone.
                await Navigation.PopPopupAsync();
                tcs.TrySetResult(true);
            }
            else
            {
                await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + result, strings.get("xamarin.ok"));
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Same order as a successful send: close first, then complete with false.
            await Navigation.PopPopupAsync();
            tcs.TrySetResult(false);
        }

        #endregion
    }
}
