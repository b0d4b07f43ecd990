/*
 * Provides one page that can show either a login form or a registration form, and switches between
 * them by rebuilding Content. The constructor fetches the Facebook setting once and picks the
 * first form. The two link labels call showLoginForm or showRegisterForm to swap forms in place.
 * Each form builder creates its controls, stores them in fields and hands the layout to showForm.
 * The click handlers read those fields, call WebApiServices and report the outcome.
 * Username/password login and Facebook login both end in loginFinished, which treats the exact
 * string "Logged in!" as success.
 */
using fenveVan.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class LoginPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Read once in the constructor. It decides both whether the Facebook button appears and
        /// whether the Facebook callback is registered.
        /// </summary>
        bool allowLoginFacebook;
        Entry emailEntry;
        Entry passwordEntry;

        /// <summary>
        /// Returned by prepareRegister. Its *Enabled flags decide which optional controls are
        /// built, and RegisterButton_Clicked fills in this same instance and sends it back.
        /// </summary>
        RegisterModel registerModel;
        Entry registerEmailEntry;
        Entry firstNameEntry;
        Entry lastNameEntry;
        Picker genderPicker;
        DatePicker dateOfBirthPicker;
        Entry companyEntry;
        Entry phoneEntry;
        Switch newsletterSwitch;
        Entry registerPasswordEntry;
        Entry confirmPasswordEntry;

        #endregion

        #region Constructors

        public LoginPage(bool login)
        {
            BackgroundColor = Color.FromHex("#e6e6e6");

            // The callback is registered only when Facebook login is allowed. That matches
            // showLoginForm, which adds the Facebook button only in the same case.
            allowLoginFacebook = WebApiServices.getAllowLoginFacebook();
            if (allowLoginFacebook)
                IniProperties.PostSuccessFacebookAction = FacebookLoginSucceeded;

            // true opens the login form and false opens the registration form. Either form can
            // still be reached later through its link label.
            if (login)
                showLoginForm();
            else
                showRegisterForm();
        }

        #endregion

        #region Methods

        void showLoginForm()
        {
            Title = strings.get("xamarin.login");

            StackLayout stackLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 10
            };

            emailEntry = new Entry
            {
                Placeholder = strings.get("xamarin.email"),
                Keyboard = Keyboard.Email
            };

            passwordEntry = new Entry
            {
                Placeholder = strings.get("xamarin.password"),
                Keyboard = Keyboard.Text,
                IsPassword = true
            };

            BorderButton loginButton = new BorderButton
            {
                Text = strings.get("xamarin.login"),
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            loginButton.Clicked += LoginButton_Clicked;

            stackLayout.Children.Add(emailEntry);
            stackLayout.Children.Add(passwordEntry);
            stackLayout.Children.Add(loginButton);
            stackLayout.Children.Add(createLink(strings.get("xamarin.forgotpassword"), ForgotPassword_Tapped));
            // The link rebuilds the whole registration form and replaces Content. The login fields
            // are not reused.
            stackLayout.Children.Add(createLink(strings.get("xamarin.noaccountregister"), (s, e) => showRegisterForm()));

            if (allowLoginFacebook)
            {
                stackLayout.Children.Add(new FacebookLoginButton
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = 5
                });
            }

            showForm(stackLayout);
        }

        /// <summary>
        /// Shows an activity indicator first, because prepareRegister is called synchronously
        /// before any of the form exists.
        /// </summary>
        void showRegisterForm()
        {
            Title = strings.get("xamarin.register");
            Content = new CustomizedActivityIndicator();

            registerModel = WebApiServices.prepareRegister();

            StackLayout stackLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 10
            };

            // Optional controls are created only when the server-side flags allow them.
            // RegisterButton_Clicked checks these fields for null to decide which values to copy
            // into the model.
            if (registerModel.GenderEnabled)
            {
                genderPicker = new Picker { Title = strings.get("xamarin.gender") };
                // The display text is localized, while the stored id is "M" or "F". That id is
                // what ends up in registerModel.Gender.
                genderPicker.ItemsSource = new List<NameId> { new NameId(strings.get("xamarin.male"), "M"), new NameId(strings.get("xamarin.female"), "F") };
                stackLayout.Children.Add(genderPicker);
            }

            firstNameEntry = addEntry(stackLayout, "xamarin.firstname", Keyboard.Text);
            lastNameEntry = addEntry(stackLayout, "xamarin.lastname", Keyboard.Text);

            if (registerModel.DateOfBirthEnabled)
            {
                stackLayout.Children.Add(new Label { Text = strings.get("xamarin.dateofbirth"), TextColor = Color.Black });
                // The date picker starts at today, so the user is expected to change it.
                dateOfBirthPicker = new DatePicker { Date = DateTime.Today };
                stackLayout.Children.Add(dateOfBirthPicker);
            }

            registerEmailEntry = addEntry(stackLayout, "xamarin.email", Keyboard.Email);

            if (registerModel.CompanyEnabled)
                companyEntry = addEntry(stackLayout, "xamarin.company", Keyboard.Text);
            if (registerModel.PhoneEnabled)
                phoneEntry = addEntry(stackLayout, "xamarin.phonenumber", Keyboard.Telephone);

            if (registerModel.NewsletterEnabled)
            {
                newsletterSwitch = new Switch();
                StackLayout newsletterStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                newsletterStack.Children.Add(new Label { Text = strings.get("xamarin.newsletter"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
                newsletterStack.Children.Add(newsletterSwitch);
                stackLayout.Children.Add(newsletterStack);
            }

            // Both password entries are masked after creation because addEntry does not set
            // IsPassword.
            registerPasswordEntry = addEntry(stackLayout, "xamarin.password", Keyboard.Text);
            registerPasswordEntry.IsPassword = true;
            confirmPasswordEntry = addEntry(stackLayout, "xamarin.confirmpassword", Keyboard.Text);
            confirmPasswordEntry.IsPassword = true;

            BorderButton registerButton = new BorderButton
            {
                Text = strings.get("xamarin.register"),
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            registerButton.Clicked += RegisterButton_Clicked;

            stackLayout.Children.Add(registerButton);
            stackLayout.Children.Add(createLink(strings.get("xamarin.alreadyregisteredlogin"), (s, e) => showLoginForm()));

            showForm(stackLayout);
        }

        /// <summary>
        /// Wraps a form in a white frame inside a padded stack and a ScrollView. Content is
        /// replaced on the main thread so the call also works when it runs off the UI thread.
        /// </summary>
        void showForm(StackLayout form)
        {
            StackLayout globalStackLayout = new StackLayout { Padding = 10 };
            globalStackLayout.Children.Add(new Frame
            {
                Content = form,
                BackgroundColor = Color.White,
                HasShadow = false
            });

            Device.BeginInvokeOnMainThread(() => Content = new ScrollView { Content = globalStackLayout });
        }

        Entry addEntry(StackLayout layout, string placeholder, Keyboard keyboard)
        {
            Entry entry = new Entry
            {
                Placeholder = strings.get(placeholder),
                Keyboard = keyboard
            };
            // Only on iOS each entry gets a fixed height of 35. On other platforms the default
            // height is kept.
            if (Device.RuntimePlatform == "iOS")
                entry.HeightRequest = 35;
            layout.Children.Add(entry);
            return entry;
        }

        /// <summary>
        /// Builds a label that acts as a link. Its colour comes from the three components of
        /// IniProperties.tintColor, and the given handler runs on tap.
        /// </summary>
        Label createLink(string text, EventHandler tapped)
        {
            Label link = new Label
            {
                Text = text,
                FontSize = 15,
                TextColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3),
                HorizontalOptions = LayoutOptions.Center
            };
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += tapped;
            link.GestureRecognizers.Add(tgr);
            return link;
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Both fields must be non-empty before login is called. Otherwise a "fill all fields"
            // alert is shown and nothing is sent.
            if (string.IsNullOrEmpty(emailEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text))
            {
                await DisplayAlert("", strings.get("xamarin.pleasefillallfields"), strings.get("xamarin.ok"));
                return;
            }

            // login returns a message string instead of a flag, and loginFinished decides success
            // from that string.
            await loginFinished(WebApiServices.login(emailEntry.Text, passwordEntry.Text));
        }

        /// <summary>
        /// Copies every visible field into registerModel. The optional values are copied only when
        /// their control was built, and the model is then sent to register.
        /// </summary>
        async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            registerModel.Email = registerEmailEntry.Text;
            registerModel.FirstName = firstNameEntry.Text;
            registerModel.LastName = lastNameEntry.Text;
            registerModel.Password = registerPasswordEntry.Text;
            registerModel.ConfirmPassword = confirmPasswordEntry.Text;
            // The null-conditional covers both cases: the gender picker was never built, or no
            // gender was chosen. In either case Gender stays at its current value.
            if (genderPicker?.SelectedItem != null)
                registerModel.Gender = ((NameId)genderPicker.SelectedItem).id;
            // The picked date is sent as three separate numbers. For example, 5 March 1990 becomes
            // day 5, month 3 and year 1990.
            if (dateOfBirthPicker != null)
            {
                registerModel.DateOfBirthDay = dateOfBirthPicker.Date.Day;
                registerModel.DateOfBirthMonth = dateOfBirthPicker.Date.Month;
                registerModel.DateOfBirthYear = dateOfBirthPicker.Date.Year;
            }
            if (companyEntry != null)
                registerModel.Company = companyEntry.Text;
            if (phoneEntry != null)
                registerModel.Phone = phoneEntry.Text;
            if (newsletterSwitch != null)
                registerModel.Newsletter = newsletterSwitch.IsToggled;

            AfterRegistrationModel result;
            try
            {
                // An exception here means the request itself failed. It is reported like a
                // validation error and the page stays open.
                result = WebApiServices.register(registerModel);
            }
            catch (Exception ex)
            {
                await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + ex.Message, strings.get("xamarin.ok"));
                return;
            }

            // When the call succeeds but is rejected, every entry in result.Errors is shown on its
            // own line below the heading.
            if (!result.Success)
            {
                await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + string.Join("\n", result.Errors), strings.get("xamarin.ok"));
                return;
            }

            // The three known registration types close the page after telling the user what
            // happens next.
            switch (result.RegistrationType)
            {
                case UserRegistrationType.Standard:
                    Toast.ShowInfo(strings.get("xamarin.yourregistrationcompleted"));
                    await Navigation.PopAsync();
                    break;
                case UserRegistrationType.EmailValidation:
                    await DisplayAlert("", strings.get("xamarin.registrationemailvalidation"), strings.get("xamarin.ok"));
                    await Navigation.PopAsync();
                    break;
                case UserRegistrationType.AdminApproval:
                    await DisplayAlert("", strings.get("xamarin.registrationadminapproval"), strings.get("xamarin.ok"));
                    await Navigation.PopAsync();
                    break;
                // Any other registration type is treated as registration being disabled. The page
                // is not popped.
                default:
                    await DisplayAlert("", strings.get("xamarin.registrationdisabled"), strings.get("xamarin.ok"));
                    break;
            }
        }

        void ForgotPassword_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PasswordRecoveryPage());
        }

        /// <summary>
        /// Runs as IniProperties.PostSuccessFacebookAction with the access token. It reads the
        /// user's profile from the Graph API and logs in with those details.
        /// </summary>
        void FacebookLoginSucceeded(string token)
        {
            HttpClient client = new HttpClient();
            // The token is escaped so that characters such as '+' or '&' survive in the query
            // string. The request is waited on synchronously until the JSON comes back.
            string json = client.GetStringAsync(IniProperties.FacebookGraphUrl + "/me?fields=id,name,email,first_name,last_name&access_token=" + Uri.EscapeDataString(token)).GetAwaiter().GetResult();
            FacebookResponse profile = JsonConvert.DeserializeObject<FacebookResponse>(json);

            FacebookLoginModel model = new FacebookLoginModel
            {
                Email = profile.email,
                FirstName = profile.first_name,
                LastName = profile.last_name,
                FacebookId = profile.id
            };

            // Despite its name, this call returns the result string directly. That string is then
            // checked exactly as in a normal login.
            string result = WebApiServices.loginWithFacebookAsync(model);
            // loginFinished shows alerts and navigates, so it is run on the main thread.
            Device.BeginInvokeOnMainThread(async () => await loginFinished(result));
        }

        async Task loginFinished(string result)
        {
            // Success is detected by exact text comparison. Any other string, including an error,
            // is shown as an alert and the page stays open.
            if (result == "Logged in!")
            {
                Toast.ShowInfo(strings.get("xamarin.loggedin"));
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("", result, strings.get("xamarin.ok"));
            }
        }

        #endregion
    }
}
