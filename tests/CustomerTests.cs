using System.Linq;
using System.Net;
using System.Net.Sockets;
using Acr.UserDialogs;
using fenveVan.Pages;
using Plugin.VersionTracking;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace fenveVan.Tests
{
    /// <summary>
    /// Each test starts from `Launch()` and then reads `Top`, `Main`, `LastDialog` and
    /// `UserDialogs.Toasts`, so it sees only the pages, dialogs and toasts that its own actions
    /// produced.
    /// </summary>
    public class CustomerTests : AppTest
    {
        /// <summary>
        /// Finds the entry by the translated placeholder rather than by the key itself, so the
        /// lookup keeps working after the language test switches the UI to German.
        /// </summary>
        static Entry Entry(Element root, string key) => Find<Entry>(root, e => e.Placeholder == Text(key));

        /// <summary>
        /// Takes arguments in pairs, a placeholder key and then the text to type. For example
        /// `Type(root, "xamarin.email", "a@b")` sets one entry. An odd count throws
        /// `IndexOutOfRangeException` on the last key.
        /// </summary>
        static void Type(Element root, params string[] keysAndTexts)
        {
            // Assigning `Text` straight to the found entry fires the same bindings as typing.
            // Entries not named keep their current value, which the retries in later tests depend
            // on.
            for (var i = 0; i < keysAndTexts.Length; i += 2) Entry(root, keysAndTexts[i]).Text = keysAndTexts[i + 1];
        }

        /// <summary>
        /// Goes from the menu's login label to the login page, then follows its "no account,
        /// register" label. The title check ensures the later typing targets the register form.
        /// </summary>
        static void OpenRegister()
        {
            Tap(HamburgerPage.loginLabel);
            Tap(Label(Top, Text("xamarin.noaccountregister")));
            Assert.Equal(Text("xamarin.register"), Top.Title);
        }

        /// <summary>
        /// Fills all five register fields, with matching password and confirmation, so a refusal
        /// can come only from the email address given.
        /// </summary>
        static void Register(string email) =>
            Type(Top, "xamarin.firstname", "Ann", "xamarin.lastname", "Lee", "xamarin.email", email, "xamarin.password", "secret9", "xamarin.confirmpassword", "secret9");

        // a user's click on the Facebook button once Android has rendered it
        static void ClickFacebook(Element root)
        {
            var button = Find<FacebookLoginButton>(root);
            // `SendClicked` is only sent after a renderer has been created for the button with the
            // Android context.
            Platform.CreateRendererWithContext(button, Forms.Context);
            button.SendClicked();
        }

        /// <summary>
        /// The guest state is checked in three places: the web API flag, the visible login button,
        /// and the localized "guest" name in the menu header.
        /// </summary>
        static void AssertGuest()
        {
            Assert.False(WebApiServices.loggedIn);
            Assert.True(HamburgerPage.loginButton.IsVisible);
            Assert.Equal(Text("xamarin.guest"), HamburgerPage.usernameLabel.Text);
        }

        [Fact]
        public void Login_from_menu()
        {
            // Pressing login with empty fields must show the "fill all fields" dialog before the
            // app makes any credential call.
            Launch();
            Tap(HamburgerPage.loginLabel);
            Button(Top, Text("xamarin.login")).SendClicked();
            Assert.Equal(Text("xamarin.pleasefillallfields"), LastDialog.Message);
            Nav.PopAsync();
            // A wrong password leaves the login page open with the store's message. Only the
            // password entry is then corrected, so the email typed by `LogIn` is reused.
            LogIn("wrong");
            Assert.Equal("The credentials provided are incorrect", LastDialog.Message);
            Assert.IsType<LoginPage>(Top);
            Entry(Top, "xamarin.password").Text = "secret1";
            Button(Top, Text("xamarin.login")).SendClicked();
            // A successful login returns all the way to the main page and hides the menu's login
            // button.
            Assert.Same(Main, Top);
            Assert.Contains(Text("xamarin.loggedin"), UserDialogs.Toasts);
            Assert.Equal("John Smith", HamburgerPage.usernameLabel.Text);
            Assert.False(HamburgerPage.loginButton.IsVisible);
            // The token the app now holds must resolve in the store to the seeded customer 1,
            // which proves the login bound the session to that account.
            Assert.Equal(1, Store.CustomerByToken(WebApiServices.Token).Id);
        }

        [Fact]
        public void Register_standard_logs_in_as_the_new_customer()
        {
            Launch();
            OpenRegister();
            Register("john@shop.example");
            Button(Top, Text("xamarin.register")).SendClicked();
            Assert.Contains("The specified email already exists", LastDialog.Message);
            Entry(Top, "xamarin.email").Text = "ann@shop.example";
            Button(Top, Text("xamarin.register")).SendClicked();
            Assert.Same(Main, Top);
            Assert.Contains(Text("xamarin.yourregistrationcompleted"), UserDialogs.Toasts);
            Assert.Equal("Ann Lee", HamburgerPage.usernameLabel.Text);
            Assert.False(HamburgerPage.loginButton.IsVisible);
            Tap(HamburgerPage.myAccountLabel);
            // `Loaded` waits for the account page to finish loading before its labels are searched
            // for the new name and email.
            Label(Loaded(Assert.IsType<AccountPage>(Top)), "Ann Lee");
            Label(Top, "ann@shop.example");
            // The session token must belong to the exact customer record the registration created,
            // not merely to one with the same name.
            Assert.Same(Store.Customers.Single(c => c.Email == "ann@shop.example"), Store.CustomerByToken(WebApiServices.Token));
        }

        [Fact]
        public void Register_with_email_validation_tells_what_comes_next()
        {
            // With this registration type the store creates the customer inactive. The app must
            // show the "check your email" message and stay a guest rather than log in.
            Store.RegistrationType = "EmailValidation";
            Launch();
            OpenRegister();
            Register("ann@shop.example");
            Button(Top, Text("xamarin.register")).SendClicked();
            Assert.Equal(Text("xamarin.registrationemailvalidation"), LastDialog.Message);
            Assert.Same(Main, Top);
            AssertGuest();
            Assert.False(Store.Customers.Single(c => c.Email == "ann@shop.example").Active);
        }

        [Fact]
        public void Facebook_login_and_logout()
        {
            // Binding to port 0 makes the OS assign a free loopback port. The port is read and the
            // listener is stopped so the fake Facebook graph server can bind the same port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // The original graph URL is kept so `finally` can put it back for the other tests.
            var graphUrl = IniProperties.FacebookGraphUrl;
            try
            {
                using var graph = FacebookGraph.Start($"http://127.0.0.1:{port}/");
                IniProperties.FacebookGraphUrl = $"http://127.0.0.1:{port}";
                // The login manager returns this canned account, so the app's Facebook flow ends
                // with these details sent to the fake graph server.
                LoginManager.Account = new FacebookAccount { Id = "fb42", Name = "Mia Wong", Email = "mia@fb.example", FirstName = "Mia", LastName = "Wong" };
                Launch();
                Tap(HamburgerPage.loginLabel);
                ClickFacebook(Top);
                // The Facebook login finishes asynchronously, so the test polls until the app has
                // navigated back to the main page.
                Until(() => Top == Main, "facebook login");
                Assert.Equal("Mia Wong", HamburgerPage.usernameLabel.Text);
                // The store must have created or linked a customer with Facebook id fb42, and the
                // app's token must resolve to that customer.
                Assert.Same(Store.Customers.Single(c => c.FacebookId == "fb42"), Store.CustomerByToken(WebApiServices.Token));
                Tap(HamburgerPage.myAccountLabel);
                Label(Loaded(Assert.IsType<AccountPage>(Top)), "mia@fb.example");
                // On the account page the same Facebook button now logs out. That returns to main
                // as a guest and clears the stored `LoggedInWithFacebook` flag.
                ClickFacebook(Top);
                Assert.Same(Main, Top);
                AssertGuest();
                Assert.False((bool)Application.Current.Properties["LoggedInWithFacebook"]);
                // After logout the app's token resolves to an unregistered customer.
                Assert.False(Store.CustomerByToken(WebApiServices.Token).Registered);
            }
            finally
            {
                // Resetting these statics and logging the manager out keeps a Facebook session
                // from carrying over into the next test.
                IniProperties.FacebookGraphUrl = graphUrl;
                LoginManager.Account = null;
                LoginManager.Instance.LogOut();
            }
        }

        [Fact]
        public void Password_recovery()
        {
            Launch();
            Tap(HamburgerPage.loginLabel);
            Tap(Label(Top, Text("xamarin.forgotpassword")));
            var page = Assert.IsType<PasswordRecoveryPage>(Top);
            // An address unknown to the store gets the store's "Email not found." text, and the
            // recovery page stays on top so the user can retry.
            Type(page, "xamarin.email", "nobody@shop.example");
            Button(page, Text("xamarin.recoverpassword")).SendClicked();
            Assert.Contains("Email not found.", LastDialog.Message);
            Assert.Same(page, Top);
            // Only the email entry is retyped; a known address sends the user back to the login
            // page.
            Type(page, "xamarin.email", "john@shop.example");
            Button(page, Text("xamarin.recoverpassword")).SendClicked();
            Assert.Equal("Email with instructions has been sent to you.", LastDialog.Message);
            Assert.IsType<LoginPage>(Top);
        }

        [Fact]
        public void Change_password()
        {
            Launch();
            LogIn();
            Tap(HamburgerPage.changePasswordLabel);
            var page = Assert.IsType<EditPasswordPage>(Top);
            // Both the wrong old password and the mismatched confirmation are sent at once. The
            // two asserts below show that the store's errors come back together in one dialog.
            Type(page, "xamarin.oldpassword", "wrong1", "xamarin.newpassword", "newpass1", "xamarin.confirmpassword", "other12");
            Button(page, Text("xamarin.changepassword")).SendClicked();
            Assert.Contains("Old password doesn't match", LastDialog.Message);
            Assert.Contains("The new password and confirmation password do not match.", LastDialog.Message);
            // The new password entry keeps "newpass1" from the first attempt. Only the old
            // password and confirmation are corrected here.
            Type(page, "xamarin.oldpassword", "secret1", "xamarin.confirmpassword", "newpass1");
            Button(page, Text("xamarin.changepassword")).SendClicked();
            Assert.Contains("Password was changed", UserDialogs.Toasts);
            Assert.Same(Main, Top);
            // The change is checked in the store record itself, not only through the toast.
            Assert.Equal("newpass1", Store.Customers.Single(c => c.Id == 1).Password);
        }

        [Fact]
        public void My_account_info_addresses_and_logout()
        {
            Launch();
            LogIn();
            // `WhileStoreWaits` wraps this tap.
            WhileStoreWaits(() => Tap(HamburgerPage.myAccountLabel));
            var account = Loaded(Assert.IsType<AccountPage>(Top));
            Label(account, "John Smith");
            Label(account, "john@shop.example");
            Label(account, "1 Main Street");

            // Tapping the email label opens the customer info editor. Only the first name is
            // changed before saving.
            Tap(Label(account, "john@shop.example"));
            Type(Assert.IsType<CustomerInfoEditPage>(Top), "xamarin.firstname", "Johnny");
            Button(Top, Text("xamarin.save")).SendClicked();
            Assert.Same(account, Top);
            // The saved name must show both on the reloaded account page and in the menu header.
            Label(Loaded(account), "Johnny Smith");
            Assert.Equal("Johnny Smith", HamburgerPage.usernameLabel.Text);

            Tap(Label(account, Text("xamarin.addnewaddress")));
            var edit = Assert.IsType<AddressEditPage>(Top);
            Type(edit, "xamarin.firstname", "Jo", "xamarin.lastname", "Doe", "xamarin.email", "jo@shop.example", "xamarin.city", "Berlin",
                "xamarin.streetaddress", "2 Hauptstrasse", "xamarin.zippostalcode", "10115", "xamarin.phonenumber", "555-0200");
            // Picker index 1 is expected to map to country id 2 in the store, as the assert on
            // `CountryId` below shows.
            Find<Picker>(edit).SelectedIndex = 1;
            Button(edit, Text("xamarin.save")).SendClicked();
            Assert.Same(account, Top);
            Label(Loaded(account), "2 Hauptstrasse");
            var john = Store.Customers.Single(c => c.Id == 1);
            var added = john.Addresses.Single(a => a.Address1 == "2 Hauptstrasse");
            Assert.Equal(2, added.CountryId);

            // The address frame is reached three parents up from its address label. That depends
            // on the card's layout nesting, and the pencil and delete icons are searched only
            // inside this frame.
            var frame = (Frame)Label(account, "2 Hauptstrasse").Parent.Parent.Parent;
            Tap(Find<FFImageLoading.Forms.CachedImage>(frame, i => i.Source is FileImageSource f && f.File == "pencil.png"));
            // The edit page opens prefilled with the stored city. Saving "Hamburg" updates the
            // added address object in place, so the count stays 2 (the seeded address plus the new
            // one).
            Assert.Equal("Berlin", Entry(Top, "xamarin.city").Text);
            Type(Top, "xamarin.city", "Hamburg");
            Button(Top, Text("xamarin.save")).SendClicked();
            Assert.Equal("Hamburg", added.City);
            Assert.Equal(2, john.Addresses.Count);

            // The account page is reloaded after the edit, so the frame is looked up again rather
            // than reused.
            frame = (Frame)Label(Loaded(account), "2 Hauptstrasse").Parent.Parent.Parent;
            Tap(Find<FFImageLoading.Forms.CachedImage>(frame, i => i.Source is FileImageSource f && f.File == "deleteDark.png"));
            // The delete asks for confirmation first. Once confirmed, the card is hidden and the
            // address leaves the customer's list.
            Assert.Equal(Text("xamarin.areyousure"), LastDialog.Message);
            Assert.False(frame.IsVisible);
            Assert.DoesNotContain(added, john.Addresses);

            // Logout from the account page returns to main as a guest and shows the "logged out"
            // toast.
            Button(account, Text("xamarin.logout")).SendClicked();
            Assert.Same(Main, Top);
            AssertGuest();
            Assert.Contains(Text("xamarin.loggedout"), UserDialogs.Toasts);
        }

        [Fact]
        public void Account_edits_refuse_wrong_or_missing_values()
        {
            Launch();
            LogIn();
            Tap(HamburgerPage.myAccountLabel);
            var account = Loaded((AccountPage)Top);
            Tap(Label(account, "john@shop.example"));
            var info = Top;
            // A malformed email is refused by the store: the editor stays open and customer 1's
            // stored email is unchanged.
            Type(info, "xamarin.email", "not-an-email");
            Button(info, Text("xamarin.save")).SendClicked();
            Assert.Contains("Wrong email", LastDialog.Message);
            Assert.Same(info, Top);
            Assert.Equal("john@shop.example", Store.Customers.Single(c => c.Id == 1).Email);
            Nav.PopAsync();
            // The address form is filled with only a first name, so the app's own check refuses it
            // before the store is asked. Customer 1 keeps a single address.
            Tap(Label(Loaded(account), Text("xamarin.addnewaddress")));
            var edit = Top;
            Type(edit, "xamarin.firstname", "Jo");
            Button(edit, Text("xamarin.save")).SendClicked();
            Assert.Equal(Text("xamarin.pleasefillallfields"), LastDialog.Message);
            Assert.Same(edit, Top);
            Assert.Single(Store.Customers.Single(c => c.Id == 1).Addresses);
        }

        [Fact]
        public void My_orders_and_order_details()
        {
            Launch();
            LogIn();
            WhileStoreWaits(() => Tap(HamburgerPage.myOrdersLabel));
            var orders = Loaded(Assert.IsType<OrdersPage>(Top));
            var cell = Find<ViewCell>(orders);
            // The seeded order 1 is shown as "Complete". Its details list two products with a
            // quantity of 2.
            Label(cell, Text("xamarin.ordernumber") + ": 1");
            Label(cell, Text("xamarin.orderstatus") + ": Complete");
            Button(cell, Text("xamarin.details")).SendClicked();
            var order = Assert.IsType<OrderPage>(Top);
            Label(order, "Smartphone X");
            Label(order, "USB Cable");
            Label(order, Text("xamarin.quantity") + ": 2");
            // The subtotal is $299.00 for the phone plus 2 × $5.00 for the cables, which is
            // $309.00. The order total of $278.10 is that minus 10%.
            Label(order, Text("xamarin.subtotal") + ": $309.00");
            Label(order, Text("xamarin.ordertotal") + ": $278.10");
        }

        [Fact]
        public void Reward_points()
        {
            Launch();
            LogIn();
            Tap(HamburgerPage.rewardPointsLabel);
            var page = Assert.IsType<RewardPointsPage>(Top);
            // The balance label must begin with the localized text and " 50 " and end with the
            // money value "($5.00)".
            Find<Label>(page, l => l.Text.StartsWith(Text("xamarin.yourcurrentbalanceis") + " 50 ") && l.Text.EndsWith("($5.00)"));
            Label(page, "Welcome bonus");
            // Exactly two labels read "50".
            Assert.Equal(2, All(page).OfType<Label>().Count(l => l.Text == "50"));
        }

        [Fact]
        public void Reward_points_entry_gone_when_the_store_disables_them()
        {
            Store.RewardPointsEnabled = false;
            Launch();
            // With reward points disabled before launch, the reward points stack must be absent
            // from every visible view in the menu.
            Assert.DoesNotContain(HamburgerPage.rewardPointsStack, All(App.masterDetailPage.Master).Where(e => e is View v && v.IsVisible));
        }

        [Fact]
        public void Settings_language_and_version()
        {
            Launch();
            Tap(HamburgerPage.settingsLabel);
            var page = Assert.IsType<SettingsPage>(Top);
            // The version label comes from the version tracking plugin, so the test reads the
            // expected value there instead of hard-coding it.
            Label(page, "version " + CrossVersionTracking.Current.CurrentVersion);
            var picker = Find<Picker>(page, p => p.Title == Text("xamarin.chooselanguage") + ":");
            Assert.Equal("English", ((LanguageWrapper)picker.SelectedItem).Name);
            // Choosing Deutsch must re-translate pages that are already built (home page, settings
            // title, menu labels) and also store language id 2 on the customer behind the token.
            picker.SelectedItem = picker.ItemsSource.Cast<LanguageWrapper>().Single(l => l.Name == "Deutsch");
            Assert.Equal("Startseite", IniProperties.homePage.Title);
            Assert.Equal("Einstellungen", page.Title);
            Assert.Equal("Mein Konto", HamburgerPage.myAccountLabel.Text);
            Assert.Equal(2, Store.CustomerByToken(WebApiServices.Token).LanguageId);
            Tap(HamburgerPage.myAccountLabel);
            // The guest is still sent to the login page, now with the German "forgot password"
            // text.
            Label(Assert.IsType<LoginPage>(Top), "Passwort vergessen?");
        }

        [Theory]
        [InlineData(TargetIdiom.Phone)]
        [InlineData(TargetIdiom.Tablet)]
        public void Settings_currency_reprices_the_home_page(TargetIdiom idiom)
        {
            // The idiom is set before launch because the home page shows products in a carousel on
            // phones and in a list view on tablets. `Shows` searches whichever one applies.
            Device.Idiom = idiom;
            Launch();
            bool Shows(string price) => (idiom == TargetIdiom.Phone ? HomePage.homePageProductsCarousel.GetViews().SelectMany(All) : All(HomePage.homePageProductsListView))
                .OfType<Label>().Any(l => l.Text == price);
            Until(() => Shows("$299.00"), "home prices");
            Tap(HamburgerPage.settingsLabel);
            var picker = Find<Picker>(Top, p => p.Title == Text("xamarin.choosecurrency") + ":");
            picker.SelectedItem = picker.ItemsSource.Cast<CurrencyWrapper>().Single(c => c.Name == "Euro");
            // The euro price is the dollar price times 0.9: $299.00 becomes €269.10. The check
            // below ensures no dollar price stays on screen.
            Until(() => Shows("€269.10"), "euro prices");
            Assert.False(Shows("$299.00"));
        }

        [Fact]
        public void Menu_sends_a_guest_to_login()
        {
            // With Facebook login turned off, none of the login pages opened below may contain the
            // Facebook button.
            Store.AllowLoginFacebook = false;
            Launch();
            // Each member-only menu entry must send a guest to the login page. Popping after each
            // one brings the user back to main for the next tap.
            foreach (var entry in new[] { HamburgerPage.myOrdersLabel, HamburgerPage.myAccountLabel, HamburgerPage.rewardPointsLabel, HamburgerPage.changePasswordLabel })
            {
                Tap(entry);
                Assert.Equal(Text("xamarin.login"), Assert.IsType<LoginPage>(Top).Title);
                Assert.DoesNotContain(All(Top), e => e is FacebookLoginButton);
                Nav.PopAsync();
            }
            Assert.Same(Main, Top);
        }
    }
}
