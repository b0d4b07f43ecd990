/*
 * Account screen showing the signed-in customer's name and email, their saved addresses, an
 * add-address row and a logout control. OnAppearing builds the whole view on a background task on
 * the first appearance, or when the static shouldReload flag is set. It fetches address settings,
 * optionally customer info, and the address list from WebApiServices, then swaps the result in on
 * the main thread. Taps on the info card, the add row and each address's edit icon push an edit
 * page and await a TaskCompletionSource that page holds. Delete taps confirm, call deleteAddress
 * and hide the card on success. The static page field lets the static logout handler reach the
 * last constructed instance.
 */
using FFImageLoading.Forms;
using fenveVan.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    public class AccountPage : ContentPage
    {
        /// <summary>
        /// Address settings from prepareAddress; createAddressFrame reads CountryEnabled from here
        /// rather than from each address, so this must be assigned before any address frame is
        /// built, as OnAppearing does.
        /// </summary>
        private AddressModel addressModel;

        /// <summary>
        /// Forces a build on the first appearance; cleared there so later appearances rebuild only
        /// when shouldReload is true.
        /// </summary>
        private bool firstLaunch;
        /// <summary>
        /// Static, so it is shared by every instance; within this class it is cleared only by the
        /// constructor, so while it stays true each appearance rebuilds the view.
        /// </summary>
        public static bool shouldReload { get; set; }
        /// <summary>
        /// When true, a rebuild refreshes customer info before the name and email labels read
        /// WebApiServices.currentCustomerInfo; this class never resets it.
        /// </summary>
        public static bool shouldUpdateCustomerinfo { get; set; }
        /// <summary>
        /// Last constructed instance; the static LogoutButton_Clicked pops this page's navigation,
        /// so constructing another AccountPage redirects which page logout pops.
        /// </summary>
        private static AccountPage page;

        public AccountPage()
        {
            this.Title = strings.get("xamarin.myaccount");
            this.BackgroundColor = Color.FromHex("#e6e6e6");

            // Together these guarantee the first OnAppearing takes the build branch; shouldReload
            // is reset because its static value may carry over from an earlier instance.
            firstLaunch = true;
            shouldReload = false;

            page = this;
        }

        protected override void OnAppearing()
        {
            
            // Either flag triggers a full rebuild that replaces Content; when both are false the
            // previously built view is kept as is.
            if (firstLaunch || shouldReload)
            {
                firstLaunch = false;
                
                // Spinner placeholder shown while the background task fetches data and builds the
                // new view.
                this.Content = new CustomizedActivityIndicator();

                // Network calls and view construction run off the UI thread; the built views are
                // attached only at the end, through BeginInvokeOnMainThread.
                Task.Run(() =>
                {
                    addressModel = WebApiServices.prepareAddress().Address;

                    // Must run before the labels below read currentCustomerInfo, otherwise they
                    // show the previously cached name and email.
                    if (shouldUpdateCustomerinfo)
                    {
                        WebApiServices.getCustomerInfo();
                    }

                    ScrollView scroll = new ScrollView();

                    StackLayout layout = new StackLayout();

                    Frame customerInfo = new Frame
                    {
                        Padding = 0,
                        Margin = 5,
                        BackgroundColor = Color.White
                    };

                    // One recognizer serves both the card's stack and the pencil image, so a tap
                    // on either opens customer info editing.
                    TapGestureRecognizer tgr = new TapGestureRecognizer();
                    tgr.Tapped += CustomerInfoTgr_Tapped;

                    StackLayout fs = new StackLayout
                    {
                        Margin = 5,
                        Padding = 0,
                        Spacing = 0,
                        HeightRequest = 150
                    };

                    fs.GestureRecognizers.Add(tgr);

                    CachedImage pencilImageForInfo = new CachedImage
                    {
                        Source = "pencil.png",
                        HeightRequest = 30,
                        WidthRequest = 30,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = 5,
                        CacheDuration = TimeSpan.FromDays(30),
                    };

                    pencilImageForInfo.GestureRecognizers.Add(tgr);

                    // Joins first and last name with a space, e.g. "Ana" and "Lee" give "Ana Lee";
                    // a null part leaves just the other name plus the space.
                    Label name = new Label
                    {
                        TextColor = Color.Black,
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        Text = WebApiServices.currentCustomerInfo.FirstName + " " + WebApiServices.currentCustomerInfo.LastName,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start
                    };

                    Label email = new Label
                    {
                        TextColor = Color.Black,
                        FontSize = 14,
                        Text = WebApiServices.currentCustomerInfo.Email,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.End
                    };

                    fs.Children.Add(pencilImageForInfo);
                    fs.Children.Add(name);
                    fs.Children.Add(email);

                    customerInfo.Content = fs;

                    // Horizontal row of a plus icon and a label; tapping it opens AddressEditPage
                    // in add mode.
                    StackLayout addNewAddress = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                    };

                    CachedImage addImage = new CachedImage
                    {
                        Source = "plus.png",
                        HeightRequest = 30,
                        WidthRequest = 30,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        CacheDuration = TimeSpan.FromDays(30),
                    };

                    Label addLabel = new Label
                    {
                        Text = strings.get("xamarin.addnewaddress"),
                        TextColor = Color.Black,
                        FontSize = 18,
                        VerticalOptions = LayoutOptions.Center
                    };

                    addNewAddress.Children.Add(addImage);
                    addNewAddress.Children.Add(addLabel);

                    addNewAddress.Margin = 5;

                    TapGestureRecognizer addTgr = new TapGestureRecognizer();
                    addTgr.Tapped += AddAddressTgr_Tapped;
                    addNewAddress.GestureRecognizers.Add(addTgr);

                    // Child order sets the vertical order: info card, add row, then one card per
                    // address, then the logout control last.
                    layout.Children.Add(customerInfo);
                    layout.Children.Add(addNewAddress);

                    // Each returned address becomes one card, in the order the list holds them;
                    // foreach throws if Addresses is null.
                    GetCustomerAddressModel customerAddresses = WebApiServices.getAddresses();
            
                    foreach (AddressModel address in customerAddresses.Addresses)
                    {
                        layout.Children.Add(createAddressFrame(address));
                    }

                    // The logout control depends on how the user signed in; both variants end in
                    // LogoutButton_Clicked, the Facebook one through its OnLogout event instead of
                    // Clicked.
                    if (!WebApiServices.loggedInWithFacebook)
                    {
                        Button logoutBtn = new BorderButton
                        {
                            TextColor = Color.Red,
                            BorderColor = Color.Red,
                            Text = strings.get("xamarin.logout"),
                            Margin = 5,
                            VerticalOptions = LayoutOptions.EndAndExpand
                        };

                        logoutBtn.Clicked += LogoutButton_Clicked;

                        layout.Children.Add(logoutBtn);
                    }
                    else
                    {
                        FacebookLoginButton logoutBtn = new FacebookLoginButton
                        {
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            Margin = 5
                        };
                        logoutBtn.OnLogout += LogoutButton_Clicked;

                        layout.Children.Add(logoutBtn);
                    }

                    scroll.Content = layout;

                    // Content may only be replaced on the UI thread, so the finished scroll view
                    // is handed over here.
                    Device.BeginInvokeOnMainThread(() => this.Content = scroll);
                });
            }
        }

        /// <summary>
        /// Returns the app to guest state: clears stored login flags and token, gets a fresh token,
        /// reloads customer info and home page products, resets the hamburger menu, then pops the
        /// account page. Static so it can be attached to controls without an instance; it acts on
        /// the static page field, not on sender.
        /// </summary>
        public static async void LogoutButton_Clicked(object sender, EventArgs e)
        {

            // The persisted token is dropped and both login flags stored as false, so persisted
            // state no longer marks the user as logged in.
            Application.Current.Properties.Remove("Token");
            Application.Current.Properties["LoggedIn"] = false;
            Application.Current.Properties["LoggedInWithFacebook"] = false;

            WebApiServices.loggedIn = false;
            WebApiServices.loggedInWithFacebook = false;
            // Needed before the next line: Token was removed just above, so the indexer lookup
            // only succeeds if initToken has stored a new Token key.
            WebApiServices.initToken();

            RestClientService.Token = Application.Current.Properties["Token"].ToString();

            // Reloads customer info with the new token so currentCustomerInfo no longer holds the
            // logged-out user.
            WebApiServices.getCustomerInfo();

            // Phones refresh the carousel and tablets the list view; any other idiom refreshes
            // neither.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                WebApiServices.getHomePageProductsC(HomePage.homePageProductsCarousel);
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                WebApiServices.getHomePageProductsL(HomePage.homePageProductsListView);
            }

            // Hamburger menu goes back to guest mode: login button shown, username label set to
            // the guest text.
            HamburgerPage.loginButton.IsVisible = true;
            HamburgerPage.usernameLabel.Text = strings.get("xamarin.guest");

            Toast.ShowInfo(strings.get("xamarin.loggedout"));

            // Pops from the last constructed AccountPage's navigation stack, whichever control
            // raised the event.
            await page.Navigation.PopAsync();
        }

        private void ChangePasswordButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EditPasswordPage());
        }

        private async void AddAddressTgr_Tapped(object sender, EventArgs e)
        {
            await waitForAddAddressToComplete();
        }

        private async void CustomerInfoTgr_Tapped(object sender, EventArgs e)
        {
            await waitForCustomerInfoEditToComplete();
        }

        /// <summary>
        /// Builds one address card: a grid with a star-width text column and a 40-unit icon column,
        /// over rows of 40, 40 and auto height. The text stack spans all three rows in column 0,
        /// the edit icon sits in row 0 and the delete icon in row 1 of column 1. Each tap lambda
        /// captures this address, so its handler acts on the right record.
        /// </summary>
        private Frame createAddressFrame(AddressModel address)
        {
            Frame addressFrame = new Frame
            {
                Padding = 0,
                Margin = 5,
                BackgroundColor = Color.White
            };

            Grid addressGrid = new Grid();

            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });

            // The two fixed 40-unit rows hold the edit and delete icons; the auto row lets tall
            // address text grow the card.
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            addressGrid.ColumnSpacing = 0;
            addressGrid.RowSpacing = 0;

            StackLayout addressData = new StackLayout
            {
                Margin = 5
            };

            Label name = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                Text = address.FirstName + " " + address.LastName
            };

            addressData.Children.Add(name);

            Label email = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                Text = strings.get("xamarin.email") + ": " + address.Email
            };

            addressData.Children.Add(email);

            // A line is added only when its field is enabled and the value is neither empty nor
            // null; String.Equals with a null argument returns false, so the null check after it
            // still decides. Fax, company and both street lines follow the same rule.
            if (address.PhoneEnabled && !String.Equals(address.PhoneNumber, "") && address.PhoneNumber != null)
            {
                Label phone = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = strings.get("xamarin.phonenumber") + ": " + address.PhoneNumber
                };

                addressData.Children.Add(phone);
            }

            if (address.FaxEnabled && !String.Equals(address.FaxNumber, "") && address.FaxNumber != null)
            {
                Label fax = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = strings.get("xamarin.faxnumber") + ": " + address.FaxNumber
                };

                addressData.Children.Add(fax);
            }

            if (address.CompanyEnabled && !String.Equals(address.Company, "") && address.Company != null)
            {
                Label company = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = address.Company
                };

                addressData.Children.Add(company);
            }

            if (address.StreetAddressEnabled && !String.Equals(address.Address1, "") && address.Address1 != null)
            {
                Label address1 = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = address.Address1
                };

                addressData.Children.Add(address1);
            }

            if (address.StreetAddress2Enabled && !String.Equals(address.Address2, "") && address.Address2 != null)
            {
                Label address2 = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = address.Address2
                };

                addressData.Children.Add(address2);
            }

           
            // One combined line when any of city, state or zip is enabled, built from the enabled
            // parts only. E.g. "Springfield", "IL", "62701" all enabled give "Springfield, IL
            // 62701"; only zip enabled gives "62701"; city enabled with a null city still adds ",
            // ".
            if (address.CityEnabled || address.StateProvinceEnabled || address.ZipPostalCodeEnabled)
            {
                Label city = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15
                };

                string cityText = "";

                if (address.CityEnabled)
                {
                    cityText = cityText + address.City + ", ";
                }

                if (address.StateProvinceEnabled)
                {
                    cityText = cityText + address.StateProvinceName + " ";
                }

                if (address.ZipPostalCodeEnabled)
                {
                    cityText = cityText + address.ZipPostalCode;
                }

                city.Text = cityText;

                addressData.Children.Add(city);
            }

            // Country visibility comes from the page-level addressModel settings, not from a flag
            // on this address.
            if (addressModel.CountryEnabled && !String.Equals(address.CountryName, "") && address.CountryName != null)
            {
                Label country = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    Text = address.CountryName
                };

                addressData.Children.Add(country);
            }

            CachedImage editAddressImage = new CachedImage
            {
                Source = "pencil.png",
                HeightRequest = 27,
                WidthRequest = 27,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CacheDuration = TimeSpan.FromDays(30),
            };

            // Edit is reachable through the icon and through its wrapper; each handler casts
            // sender to the view type it is attached to, so the two recognizers must stay on their
            // own views.
            TapGestureRecognizer editAddressIconTgr = new TapGestureRecognizer();
            editAddressIconTgr.Tapped += (s, e) => EditAddressIconTgr_Tapped(s, e, address);
            editAddressImage.GestureRecognizers.Add(editAddressIconTgr);

            StackLayout iconWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            iconWrapper.Children.Add(editAddressImage);

            TapGestureRecognizer editAddressTgr = new TapGestureRecognizer();
            editAddressTgr.Tapped += (s, e) => EditAddressTgr_Tapped(s, e, address);
            iconWrapper.GestureRecognizers.Add(editAddressTgr);

            CachedImage deleteAddressImage = new CachedImage
            {
                Source = "deleteDark.png",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CacheDuration = TimeSpan.FromDays(30),
            };

            TapGestureRecognizer deleteAddressIconTgr = new TapGestureRecognizer();
            deleteAddressIconTgr.Tapped += (s, e) => DeleteAddressIconTgr_Tapped(s, e, address);
            deleteAddressImage.GestureRecognizers.Add(deleteAddressIconTgr);

            StackLayout iconWrapper2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            iconWrapper2.Children.Add(deleteAddressImage);

            TapGestureRecognizer deleteAddressTgr = new TapGestureRecognizer();
            deleteAddressTgr.Tapped += (s, e) => DeleteAddressTgr_Tapped(s, e, address);
            iconWrapper2.GestureRecognizers.Add(deleteAddressTgr);

            // Arguments are left, right, top and bottom with right and bottom exclusive: the text
            // covers column 0 and rows 0 to 2, the edit wrapper column 1 row 0, the delete wrapper
            // column 1 row 1.
            addressGrid.Children.Add(addressData, 0, 1, 0, 3);
            addressGrid.Children.Add(iconWrapper, 1, 2, 0, 1);
            addressGrid.Children.Add(iconWrapper2, 1, 2, 1, 2);

            addressFrame.Content = addressGrid;

            return addressFrame;
        }

        private async void EditAddressTgr_Tapped(object sender, EventArgs e, AddressModel address)
        {
            // The wrapper's first child is the edit image placed in createAddressFrame; dimming to
            // 0.5 and fading back to 1 over 500 ms is tap feedback, awaited before the edit page
            // opens.
            StackLayout iconWrapper = (StackLayout)sender;
            CachedImage icon = (CachedImage)iconWrapper.Children.First();
            icon.Opacity = 0.5;

            await icon.FadeTo(1, 500);

            // Awaits until the edit page completes the task; the bool result is discarded here.
            await waitForEditAddressToComplete(address);
        }

        private async void EditAddressIconTgr_Tapped(object sender, EventArgs e, AddressModel address)
        {
            CachedImage icon = (CachedImage)sender;
            icon.Opacity = 0.5;

            await icon.FadeTo(1, 500);

            await waitForEditAddressToComplete(address);
        }

        private async void DeleteAddressTgr_Tapped(object sender, EventArgs e, AddressModel address)
        {
            // Nothing happens unless the user picks the yes option.
            bool isSure = await DisplayAlert(strings.get("xamarin.deleteaddress"), strings.get("xamarin.areyousure"), strings.get("xamarin.yes"), strings.get("xamarin.no"));

            if (isSure == true)
            {
                // Walks up the structure built by createAddressFrame: wrapper, then the grid
                // holding it, then the frame whose content is that grid.
                StackLayout iconWrapper = (StackLayout)sender;
                CachedImage icon = (CachedImage)iconWrapper.Children.First();
                Grid grid = (Grid)iconWrapper.Parent;
                Frame frame = (Frame)grid.Parent;

                icon.Opacity = 0.5;

                await icon.FadeTo(1, 500);

                // Spinner overlay spanning both columns and all three rows covers the card while
                // the delete call runs.
                CustomizedActivityIndicator ai = new CustomizedActivityIndicator();
                grid.Children.Add(ai, 0, 2, 0, 3);

                // An empty string means success, and the card is hidden rather than removed from
                // the layout; any other string is shown to the user as the error text.
                string deleteAddressResult = WebApiServices.deleteAddress(address.Id.ToString());
                if (deleteAddressResult == "")
                {
                    frame.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("", deleteAddressResult, strings.get("xamarin.ok"));
                    // On failure the spinner stops but stays in the grid over the card.
                    ai.IsRunning = false;
                }
            }
        }
        /// <summary>
        /// Same confirm, feedback and delete flow as DeleteAddressTgr_Tapped, except sender is the
        /// image itself, so it takes one more Parent step to reach the grid.
        /// </summary>
        private async void DeleteAddressIconTgr_Tapped(object sender, EventArgs e, AddressModel address)
        {
            bool isSure = await DisplayAlert(strings.get("xamarin.deleteaddress"), strings.get("xamarin.areyousure"), strings.get("xamarin.yes"), strings.get("xamarin.no"));

            if (isSure == true)
            {
                CachedImage icon = (CachedImage)sender;
                StackLayout iconWrapper = (StackLayout)icon.Parent;
                Grid grid = (Grid)iconWrapper.Parent;
                Frame frame = (Frame)grid.Parent;

                icon.Opacity = 0.5;
                
                await icon.FadeTo(1, 500);
                
                CustomizedActivityIndicator ai = new CustomizedActivityIndicator();
                grid.Children.Add(ai, 0, 2, 0, 3);

                string deleteAddressResult = WebApiServices.deleteAddress(address.Id.ToString());
                if (deleteAddressResult == "")
                {
                    frame.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("", deleteAddressResult, strings.get("xamarin.ok"));
                    ai.IsRunning = false;
                }
            }

        }

        /// <summary>
        /// Pushes AddressEditPage in edit mode (true plus the address) onto the master-detail
        /// page's Detail navigation rather than this page's own, and hands it tcs. The returned
        /// task finishes only once that page completes tcs.
        /// </summary>
        private static async Task<bool> waitForEditAddressToComplete(AddressModel address)
        {

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            await App.masterDetailPage.Detail.Navigation.PushAsync(new AddressEditPage(tcs, true, address));

            return await tcs.Task;

        }

        /// <summary>
        /// Same pattern as the edit variant, with false and a null address, putting AddressEditPage
        /// in add mode.
        /// </summary>
        private static async Task<bool> waitForAddAddressToComplete()
        {

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            await App.masterDetailPage.Detail.Navigation.PushAsync(new AddressEditPage(tcs, false, null));

            return await tcs.Task;

        }

        /// <summary>
        /// Pushes CustomerInfoEditPage with its own completion source; the await ends once that
        /// page completes it.
        /// </summary>
        private static async Task<bool> waitForCustomerInfoEditToComplete()
        {

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            await App.masterDetailPage.Detail.Navigation.PushAsync(new CustomerInfoEditPage(tcs));

            return await tcs.Task;

        }
    }

  
}
