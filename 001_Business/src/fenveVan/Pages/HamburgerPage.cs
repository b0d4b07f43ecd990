/*
 * Builds the side menu page for the app's master-detail layout. The page is a scrolling column
 * holding a profile block, six tappable rows (orders, account, reward points, change password,
 * settings, contact) and a tinted login bar at the bottom. Each row is a two-column grid inside a
 * StackLayout that carries the row's tap recognizer. The tap handlers close the drawer through
 * App.masterDetailPage.IsPresented and push a page onto the detail page's navigation stack. The
 * four account rows push LoginPage(true) instead of their own page whenever
 * WebApiServices.loggedIn is false at the moment of the tap.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace fenveVan.Pages
{
    /// <summary>
    /// A ContentPage built entirely in code; all layout happens in the constructor, and the
    /// handlers below only react to taps.
    /// </summary>
    class HamburgerPage : ContentPage
    {
        /// <summary>
        /// These fields are static, so all instances share one slot each: every constructor run
        /// overwrites them with its own controls. The handlers in this class never read them.
        /// </summary>
        public static Label usernameLabel;
        public static StackLayout wrapper;
        public static StackLayout loginButton;
        public static Label loginLabel;
        public static Label myOrdersLabel;
        public static Label myAccountLabel;
        public static Label settingsLabel;
        public static Label rewardPointsLabel;
        public static Label changePasswordLabel;
        public static Label contactUsLabel;
        public static StackLayout rewardPointsStack;
        public HamburgerPage()
        {
            // The title is a single space rather than empty; the menu is identified by the
            // hamburger icon set on the next line.
            Title = " ";
            IconImageSource = ImageSource.FromFile("hamburger.png");
            BackgroundColor = Color.White;

            // The wrapper sits inside a ScrollView so the menu can scroll when it is taller than
            // the screen. Its Spacing of 20 separates every direct child, including the empty
            // spacer, the rows and the login bar.
            ScrollView scrollview = new ScrollView();
            wrapper = new StackLayout();
            scrollview.Content = wrapper;
            wrapper.BackgroundColor = Color.White;
            wrapper.Spacing = 20;

            // This is an empty 5-unit spacer. Together with the wrapper's Spacing of 20, it places
            // the profile block 25 units below the top.
            wrapper.Children.Add(new StackLayout { HeightRequest = 5 });
            // CachedImage comes from FFImageLoading and keeps the loaded image in its cache for 30
            // days. The same cache setting is used for every row icon below.
            CachedImage profileImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "accountBig.png",
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            // The name starts as the localized guest text. Nothing in this class changes it after
            // construction.
            usernameLabel = new Label
            {
                Text = strings.get("xamarin.guest"),
                FontSize = 20,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };
            // With Spacing 0, the name sits directly under the picture, and Margin 20 pads the
            // whole block on every side.
            StackLayout profileWrapper = new StackLayout
            {
                Children = {
                    profileImage,
                    usernameLabel
                },
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = 20
            };
            wrapper.Children.Add(profileWrapper);

            // The same pattern repeats for every row: a centred 20-point black label, a 10 by 10
            // icon, a grid holding both, and a StackLayout that owns the tap recognizer.
            StackLayout myOrdersStack = new StackLayout(); 

            myOrdersLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };
            myOrdersLabel.Text = strings.get("xamarin.myorders");
            myOrdersLabel.FontSize = 20;
            myOrdersLabel.TextColor = Color.Black;

            // The icon requests only 10 by 10 units, so it sits small inside the fixed 50-unit
            // first column.
            CachedImage myOrdersImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "truck",
                WidthRequest = 10,
                HeightRequest = 10,
            };

            Grid myOrdersGrid = new Grid();
            // Column 0 has a fixed width of 50, which lines the labels up at the same x-position
            // in every row regardless of icon size. Column 1 sizes to the label text.
            myOrdersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            myOrdersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            myOrdersGrid.Children.Add(myOrdersImage, 0, 0);
            myOrdersGrid.Children.Add(myOrdersLabel, 1, 0);

            myOrdersStack.Children.Add(myOrdersGrid);
            // The recognizer is attached to the outer stack rather than to the label. That way, a
            // tap on either the icon or the text fires the handler.
            TapGestureRecognizer myOrdersTapGestureRecognizer = new TapGestureRecognizer();
            myOrdersTapGestureRecognizer.Tapped += MyOrdersTapped;
            myOrdersStack.GestureRecognizers.Add(myOrdersTapGestureRecognizer);
            wrapper.Children.Add(myOrdersStack);

            StackLayout myAccountStack = new StackLayout();
            myAccountLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            myAccountLabel.Text = strings.get("xamarin.myaccount");
            myAccountLabel.FontSize = 20;
            myAccountLabel.TextColor = Color.Black;
            CachedImage myAccountImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "account",
                WidthRequest = 10,
                HeightRequest = 10,
            };
            Grid myAccountGrid = new Grid();
            myAccountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            myAccountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            myAccountGrid.Children.Add(myAccountImage, 0, 0);
            myAccountGrid.Children.Add(myAccountLabel, 1, 0);

            myAccountStack.Children.Add(myAccountGrid);
            TapGestureRecognizer myAccountTapGestureRecognizer = new TapGestureRecognizer();
            myAccountTapGestureRecognizer.Tapped += MyAccountTapped;
            myAccountStack.GestureRecognizers.Add(myAccountTapGestureRecognizer);
            wrapper.Children.Add(myAccountStack);

            // Unlike the other row containers, this stack is kept in a static field, so its
            // visibility is reachable outside the constructor.
            rewardPointsStack = new StackLayout();
            rewardPointsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            rewardPointsLabel.Text = strings.get("xamarin.rewardpoints");
            rewardPointsLabel.FontSize = 20;
            rewardPointsLabel.TextColor = Color.Black;
            CachedImage rewardPointsImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "coins",
                WidthRequest = 10,
                HeightRequest = 10,
            };
            Grid rewardPointsGrid = new Grid();
            rewardPointsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            rewardPointsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            rewardPointsGrid.Children.Add(rewardPointsImage, 0, 0);
            rewardPointsGrid.Children.Add(rewardPointsLabel, 1, 0);

            rewardPointsStack.Children.Add(rewardPointsGrid);
            TapGestureRecognizer rewardPointsTapGestureRecognizer = new TapGestureRecognizer();
            rewardPointsTapGestureRecognizer.Tapped += RewardPointsTapped;
            rewardPointsStack.GestureRecognizers.Add(rewardPointsTapGestureRecognizer);
            wrapper.Children.Add(rewardPointsStack);
            // Visibility is read once, at construction, from
            // WebApiServices.getRewardPointsEnabled(). This class does not re-evaluate it later.
            rewardPointsStack.IsVisible = WebApiServices.getRewardPointsEnabled();

            StackLayout changePasswordStack = new StackLayout();
            changePasswordLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            changePasswordLabel.Text = strings.get("xamarin.changepassword");
            changePasswordLabel.FontSize = 20;
            changePasswordLabel.TextColor = Color.Black;
            CachedImage changePasswordImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "reset",
                WidthRequest = 10,
                HeightRequest = 10,
            };
            Grid changePasswordGrid = new Grid();
            changePasswordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            changePasswordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            changePasswordGrid.Children.Add(changePasswordImage, 0, 0);
            changePasswordGrid.Children.Add(changePasswordLabel, 1, 0);

            changePasswordStack.Children.Add(changePasswordGrid);
            TapGestureRecognizer changePasswordTapGestureRecognizer = new TapGestureRecognizer();
            changePasswordTapGestureRecognizer.Tapped += ChangePasswordTapped;
            changePasswordStack.GestureRecognizers.Add(changePasswordTapGestureRecognizer);
            wrapper.Children.Add(changePasswordStack);

            StackLayout settingsStack = new StackLayout();
            settingsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            settingsLabel.Text = strings.get("xamarin.settings");
            settingsLabel.FontSize = 20;
            settingsLabel.TextColor = Color.Black;
            CachedImage settingsImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "settings",
                WidthRequest = 10,
                HeightRequest = 10,
            };
            Grid settingsGrid = new Grid();
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            settingsGrid.Children.Add(settingsImage, 0, 0);
            settingsGrid.Children.Add(settingsLabel, 1, 0);

            settingsStack.Children.Add(settingsGrid);
            TapGestureRecognizer settingsTapGestureRecognizer = new TapGestureRecognizer();
            settingsTapGestureRecognizer.Tapped += SettingsTapped;
            settingsStack.GestureRecognizers.Add(settingsTapGestureRecognizer);
            wrapper.Children.Add(settingsStack);

            // The contact icon is created before its stack here, unlike the other rows. The order
            // makes no difference, because it is only placed once it is added to the grid.
            CachedImage contactUsImage = new CachedImage
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "envelope",
                WidthRequest = 10,
                HeightRequest = 10,
            };
            StackLayout contactUsStack = new StackLayout();
            contactUsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };
            contactUsLabel.Text = strings.get("xamarin.contact");
            contactUsLabel.FontSize = 20;
            contactUsLabel.TextColor = Color.Black;
            Grid contactUsGrid = new Grid();
            contactUsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            contactUsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            contactUsGrid.Children.Add(contactUsImage, 0, 0);
            contactUsGrid.Children.Add(contactUsLabel, 1, 0);

            contactUsStack.Children.Add(contactUsGrid);
            TapGestureRecognizer contactUsTapGestureRecognizer = new TapGestureRecognizer();
            contactUsTapGestureRecognizer.Tapped += ContactUsTapped;
            contactUsStack.GestureRecognizers.Add(contactUsTapGestureRecognizer);
            wrapper.Children.Add(contactUsStack);

            // The login bar is a 49-unit-high StackLayout acting as a button. Its background comes
            // from the three components of IniProperties.tintColor.
            loginButton = new StackLayout();
            loginButton.HeightRequest = 49;
            loginButton.BackgroundColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            // EndAndExpand lets the bar claim any leftover vertical space in the wrapper and sit
            // at the end of it. This keeps the bar at the bottom when the menu is shorter than the
            // screen.
            loginButton.VerticalOptions = LayoutOptions.EndAndExpand;
            loginButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            TapGestureRecognizer loginButtonTapped = new TapGestureRecognizer();
            loginButtonTapped.Tapped += LoginPageTapped;
            loginButton.GestureRecognizers.Add(loginButtonTapped);
            // The bar is shown only if the user was not logged in when the page was built. This
            // class does not hide or show it again after a login or logout.
            loginButton.IsVisible = !WebApiServices.loggedIn;
            loginLabel = new Label();
            loginLabel.FontSize = 16;
            loginLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            loginLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            loginLabel.Text = strings.get("xamarin.login");
            // White text on the tint-coloured bar. FontSize 16 makes it smaller than the 20-point
            // row labels.
            loginLabel.TextColor = Color.White;

            loginButton.Children.Add(loginLabel);

            wrapper.Children.Add(loginButton);

            // An opacity of 0.9 makes the whole page, including every row and the login bar,
            // slightly see-through.
            this.Opacity = 0.9;
            this.Content = scrollview;
        }
        /// <summary>
        /// The drawer is closed first, and then the target page is pushed onto the Detail page's
        /// navigation stack. PushAsync is started without awaiting, so the handler returns before
        /// the navigation finishes.
        /// </summary>
        private void MyOrdersTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            // The login state is checked at tap time, not at construction. A user who logs in
            // after the menu was built reaches OrdersPage directly.
            if (WebApiServices.loggedIn)
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new OrdersPage());
            }
            else
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new LoginPage(true));
            }
            
        }

        /// <summary>
        /// This handler follows the same pattern as MyOrdersTapped. It shows AccountPage when
        /// logged in and LoginPage(true) otherwise.
        /// </summary>
        private void MyAccountTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            if (WebApiServices.loggedIn)
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new AccountPage());
            }
            else
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new LoginPage(true));
            }
        }
        /// <summary>
        /// This handler can only fire when the row was made visible at construction. It still
        /// checks the login state before choosing between RewardPointsPage and the login page.
        /// </summary>
        private void RewardPointsTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            if (WebApiServices.loggedIn)
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new RewardPointsPage());
            }
            else
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new LoginPage(true));
            }
        }
        /// <summary>
        /// This handler uses the same login gate as the other account rows, with EditPasswordPage
        /// as the destination.
        /// </summary>
        private void ChangePasswordTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            if (WebApiServices.loggedIn)
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new EditPasswordPage());
            }
            else
            {
                App.masterDetailPage.Detail.Navigation.PushAsync(new LoginPage(true));
            }
        }
        /// <summary>
        /// Settings has no login check, so it is reachable for guests as well.
        /// </summary>
        private void SettingsTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            App.masterDetailPage.Detail.Navigation.PushAsync(new SettingsPage());
        }

        /// <summary>
        /// This handler does not navigate inside the app. It builds a mailto URI by string
        /// concatenation and hands it to the platform through Device.OpenUri, which opens a mail
        /// client. For contactMail X and contactSubject Y, the result is "mailto:X?subject=Y".
        /// </summary>
        private void ContactUsTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.IsPresented = false;
            Device.OpenUri(new Uri("mailto:" + IniProperties.contactMail + "?subject=" + IniProperties.contactSubject));
        }
        /// <summary>
        /// Here the steps run in the opposite order to the other handlers: the login page is pushed
        /// first, and the drawer is closed afterwards. The LoginPage(true) argument matches the one
        /// the account rows pass when the user is not logged in.
        /// </summary>
        private void LoginPageTapped(object sender, EventArgs e)
        {
            App.masterDetailPage.Detail.Navigation.PushAsync(new LoginPage(true));
            App.masterDetailPage.IsPresented = false;
        }
    }
}
