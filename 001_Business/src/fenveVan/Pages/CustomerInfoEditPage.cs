/*
 * Shows an editor for the current customer's first name, last name and email and sends the edited
 * values back through WebApiServices. The constructor fills the three entries from
 * WebApiServices.currentCustomerInfo, so that object must be set before the page is built.
 * Save_Clicked copies the entries into a CustomerInfoEditModel and calls editCustomerInfo. Only
 * when that call does not throw does the handler set the AccountPage flags, complete the caller's
 * task and pop the page.
 */
using fenveVan.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class CustomerInfoEditPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Completion source supplied by the caller. It is completed with true only after a
        /// successful save, and nothing in this class completes it in any other way.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        Entry firstNameEntry;
        Entry lastNameEntry;
        Entry emailEntry;

        #endregion

        #region Constructors

        public CustomerInfoEditPage(TaskCompletionSource<bool> tcs)
        {
            this.tcs = tcs;

            Title = strings.get("xamarin.customerinfo");
            BackgroundColor = Color.FromHex("#e6e6e6");

            StackLayout globalStackLayout = new StackLayout { Padding = 10 };

            StackLayout stackLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 10
            };

            // Each entry starts with the stored value, so leaving a field untouched sends the
            // existing value back unchanged.
            firstNameEntry = new Entry
            {
                Placeholder = strings.get("xamarin.firstname"),
                Keyboard = Keyboard.Text,
                Text = WebApiServices.currentCustomerInfo.FirstName
            };

            lastNameEntry = new Entry
            {
                Placeholder = strings.get("xamarin.lastname"),
                Keyboard = Keyboard.Text,
                Text = WebApiServices.currentCustomerInfo.LastName
            };

            emailEntry = new Entry
            {
                Placeholder = strings.get("xamarin.email"),
                Keyboard = Keyboard.Email,
                Text = WebApiServices.currentCustomerInfo.Email
            };

            BorderButton btnSave = new BorderButton
            {
                Text = strings.get("xamarin.save"),
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            btnSave.Clicked += Save_Clicked;

            stackLayout.Children.Add(firstNameEntry);
            stackLayout.Children.Add(lastNameEntry);
            stackLayout.Children.Add(emailEntry);
            stackLayout.Children.Add(btnSave);

            globalStackLayout.Children.Add(new Frame
            {
                Content = stackLayout,
                BackgroundColor = Color.White,
                HasShadow = false
            });

            Content = new ScrollView { Content = globalStackLayout };
        }

        #endregion

        #region Methods

        /// <summary>
        /// The edit call runs synchronously inside the try block. Any exception it throws becomes
        /// the error text shown to the user.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            CustomerInfoEditModel model = new CustomerInfoEditModel
            {
                FirstName = firstNameEntry.Text,
                LastName = lastNameEntry.Text,
                Email = emailEntry.Text
            };

            try
            {
                WebApiServices.editCustomerInfo(model);
            }
            catch (Exception ex)
            {
                // The exception message is appended to a localized heading. The early return keeps
                // the page open so the user can correct the input and save again.
                await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + ex.Message, strings.get("xamarin.ok"));
                return;
            }

            // These static flags are set before the page is popped.
            AccountPage.shouldUpdateCustomerinfo = true;
            AccountPage.shouldReload = true;
            // The result is set before PopAsync, so code awaiting the task may resume before the
            // navigation has finished.
            tcs.SetResult(true);
            await Navigation.PopAsync();
        }

        #endregion
    }
}
