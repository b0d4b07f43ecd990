/*
 * Shows a page with one email field and a button. The button sends the address to the web API's
 * password recovery call and reports the outcome in an alert.
 */
using System;
using Xamarin.Forms;

namespace fenveVan.Pages
{
	class PasswordRecoveryPage : ContentPage
	{
		Frame frame;
		Entry emailEntry;
		StackLayout inputFieldsLayout;

		public PasswordRecoveryPage()
		{
			this.Title = strings.get("xamarin.passwordrecovery");
			this.BackgroundColor = Color.FromHex("#e6e6e6");

			Xamarin.Forms.StackLayout rootVerticalStack = new Xamarin.Forms.StackLayout();
			Xamarin.Forms.ScrollView scrollView = new Xamarin.Forms.ScrollView();
			rootVerticalStack.Padding = 10;

			Xamarin.Forms.StackLayout inputFields = new Xamarin.Forms.StackLayout();

			inputFields.Padding = 15;
			inputFields.Spacing = 10;

			emailEntry = new Xamarin.Forms.Entry();
			// On iOS the entry is given an explicit 35-unit height.
			if (Device.RuntimePlatform == "iOS")
				emailEntry.HeightRequest = 35;
			emailEntry.Placeholder = strings.get("xamarin.email");
			emailEntry.Keyboard = Keyboard.Email;

			Xamarin.Forms.Button recoverPasswordButton = new BorderButton();
			recoverPasswordButton.Text = strings.get("xamarin.recoverpassword");
			recoverPasswordButton.WidthRequest = 150;
			recoverPasswordButton.HorizontalOptions = LayoutOptions.Center;
			recoverPasswordButton.Clicked += Save_Clicked;

			inputFields.Children.Add(emailEntry);
			inputFields.Children.Add(recoverPasswordButton);

			Frame inputsFrame = new Xamarin.Forms.Frame
			{
				Content = inputFields,
				BackgroundColor = Color.White,
				HasShadow = false
			};

			frame = inputsFrame;
			inputFieldsLayout = inputFields;
			rootVerticalStack.Children.Add(inputsFrame);
			scrollView.Content = rootVerticalStack;
			this.Content = scrollView;
		}

		async void Save_Clicked(object sender, EventArgs e)
		{
			// Runs synchronously from the click handler on the UI thread; Item1 carries the
			// message text and Item2 the status code.
			Tuple<string, int> result = WebApiServices.passwordRecovery(emailEntry.Text);

			// Status 0 shows the returned message and pops back to the previous page. Status -1
			// lists the returned errors under a correction prompt. Any other code shows nothing.
			if (result.Item2 == 0)
			{
				await DisplayAlert("", result.Item1, strings.get("xamarin.ok"));
				await Navigation.PopAsync();
			}
			else if (result.Item2 == -1)
			{
				await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + result.Item1.ToString(), strings.get("xamarin.ok"));
			}
		}
	}
}
