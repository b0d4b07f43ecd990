/*
 * Builds a password-change form with three masked entries and a save button, inside a white frame
 * on a scroll view, and sends the three values through WebApiServices.changePassword when the
 * button is tapped. The constructor lays out every control and wires Save_Clicked. The handler
 * acts only when all fields have text. It then either shows the returned message as a toast and
 * pops the page, or shows it in an alert under a localized heading.
 */
using System;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class EditPasswordPage : ContentPage
    {
        #region Fields

        Entry oldPasswordEntry;
        Entry newPasswordEntry;
        Entry newPasswordConfirmEntry;
        /// <summary>
        /// Refers to the same inner stack that the frame shows, so children added through wrapper
        /// appear inside the white frame.
        /// </summary>
        StackLayout wrapper;
        Frame frame;

        #endregion

        #region Constructors

        public EditPasswordPage()
        {
            Title = strings.get("xamarin.changepassword");
            BackgroundColor = Color.FromHex("#e6e6e6");

            //Wrapper of all elements including frame
            var globalStackLayout = new StackLayout();
            var scrollView = new ScrollView();

            globalStackLayout.Padding = 10;

            //Content of password form
            StackLayout stackLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 10
            };

            //Old password
            oldPasswordEntry = new Entry();
            // On iOS each entry gets an explicit height of 35; other platforms keep the default
            // height.
            if (Device.RuntimePlatform == "iOS")
                oldPasswordEntry.HeightRequest = 35;
            oldPasswordEntry.Placeholder = strings.get("xamarin.oldpassword");
            oldPasswordEntry.Keyboard = Keyboard.Text;
            oldPasswordEntry.IsPassword = true;

            //New password
            newPasswordEntry = new Entry();
            if (Device.RuntimePlatform == "iOS")
                newPasswordEntry.HeightRequest = 35;
            newPasswordEntry.Placeholder = strings.get("xamarin.newpassword");
            newPasswordEntry.Keyboard = Keyboard.Text;
            newPasswordEntry.IsPassword = true;

            //Password confirmation
            newPasswordConfirmEntry = new Entry();
            if (Device.RuntimePlatform == "iOS")
                newPasswordConfirmEntry.HeightRequest = 35;
            newPasswordConfirmEntry.Placeholder = strings.get("xamarin.confirmpassword");
            newPasswordConfirmEntry.Keyboard = Keyboard.Text;
            newPasswordConfirmEntry.IsPassword = true;

            //Save button
            var btnSave = new BorderButton
            {
                Text = strings.get("xamarin.changepassword"),
                WidthRequest = 150,
            HorizontalOptions = LayoutOptions.Center
            };
            // Save_Clicked reads the three entry fields directly, so they must be assigned before
            // any tap can reach it.
            btnSave.Clicked += Save_Clicked;

            stackLayout.Children.Add(oldPasswordEntry);
            stackLayout.Children.Add(newPasswordEntry);
            stackLayout.Children.Add(newPasswordConfirmEntry);
            stackLayout.Children.Add(btnSave);

            frame = new Frame
            {
                Content = stackLayout,
                BackgroundColor = Color.White,
                HasShadow = false
            };
            wrapper = stackLayout;
            globalStackLayout.Children.Add(frame);



            scrollView.Content = globalStackLayout;
            Content = scrollView;
        }

        #endregion

        #region Methods

        async void Save_Clicked(object sender, EventArgs e)
        {
            // If any field is null or empty, the tap does nothing and shows no message. The new
            // password and its confirmation are not compared here; both are passed on as typed.
            if(!string.IsNullOrEmpty(oldPasswordEntry.Text) && !string.IsNullOrEmpty(newPasswordEntry.Text) && !string.IsNullOrEmpty(newPasswordConfirmEntry.Text))
            {
                // The call is made without await. Item1 carries the message text and Item2 a
                // status code that decides the branch below.
                Tuple<string, int> result = WebApiServices.changePassword(oldPasswordEntry.Text, newPasswordEntry.Text, newPasswordConfirmEntry.Text);
                // Status 0 is success: the message is shown as a toast and the page is popped
                // back.
                if (result.Item2 == 0)
                {
                    Toast.ShowInfo(result.Item1.ToString());
                    await Navigation.PopAsync();
                }
                else if (result.Item2 == -1)
                {
                    // For status -1 the returned text is appended after the heading and a newline.
                    // Any other status code leaves the page as it is and shows nothing.
                    await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + result.Item1.ToString(), strings.get("xamarin.ok"));
                }
            }
        }

        #endregion
    }
}
