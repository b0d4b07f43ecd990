/*
 * Page for adding a new address or editing an existing one. The constructor fetches a prepared
 * address whose flags decide which fields appear and which must be filled, then builds entries
 * prefilled from the edited address. Save checks required entries and the country choice, copies
 * the inputs into a new model, sends it as an edit or an add, and completes the caller's task with
 * true.
 */
using fenveVan.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace fenveVan.Pages
{
    class AddressEditPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Only Save completes it, so leaving without saving leaves it pending.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        bool edit;
        /// <summary>
        /// Source of prefilled values and of the Id sent on save; a blank AddressModel when adding.
        /// </summary>
        AddressModel address;
        AddressModel prepared;

        Entry firstNameEntry;
        Entry lastNameEntry;
        Entry emailEntry;
        Entry companyEntry;
        Picker countryPicker;
        Entry stateProvinceEntry;
        Entry cityEntry;
        Entry address1Entry;
        Entry address2Entry;
        Entry zipPostalCodeEntry;
        Entry phoneEntry;
        Entry faxEntry;
        /// <summary>
        /// Filled by addEntry for every entry marked required; Save rejects the form if any of them
        /// is empty.
        /// </summary>
        List<Entry> requiredEntries = new List<Entry>();

        #endregion

        #region Constructors

        public AddressEditPage(TaskCompletionSource<bool> tcs, bool edit, AddressModel address)
        {
            this.tcs = tcs;
            this.edit = edit;
            // When adding, the passed address is ignored and a blank model is used, so every entry
            // starts empty and the saved Id is 0.
            this.address = edit ? address : new AddressModel();

            Title = edit ? strings.get("xamarin.editaddress") : strings.get("xamarin.addnewaddress");
            BackgroundColor = Color.FromHex("#e6e6e6");
            // Shows a loading indicator until the posted assignment at the end of the constructor
            // replaces it with the form.
            Content = new CustomizedActivityIndicator();

            // Called synchronously in the constructor; only its Address part is kept.
            prepared = WebApiServices.prepareAddress().Address;

            StackLayout stackLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 10
            };

            // First name, last name and email are always shown and always required, regardless of
            // the prepared flags.
            firstNameEntry = addEntry(stackLayout, "xamarin.firstname", this.address.FirstName, true, Keyboard.Text);
            lastNameEntry = addEntry(stackLayout, "xamarin.lastname", this.address.LastName, true, Keyboard.Text);
            emailEntry = addEntry(stackLayout, "xamarin.email", this.address.Email, true, Keyboard.Email);

            if (prepared.CompanyEnabled)
                companyEntry = addEntry(stackLayout, "xamarin.company", this.address.Company, prepared.CompanyRequired, Keyboard.Text);

            if (prepared.CountryEnabled)
            {
                List<NameId> countries = prepared.AvailableCountries.Select(x => new NameId(x.Text, x.Value)).ToList();
                countryPicker = new Picker
                {
                    Title = strings.get("xamarin.country"),
                    ItemsSource = countries
                };
                // Preselects the country whose id equals CountryId as text, for example CountryId
                // 5 matches id "5"; a null CountryId matches only an item whose id is also null.
                countryPicker.SelectedItem = countries.FirstOrDefault(x => x.id == this.address.CountryId?.ToString());
                stackLayout.Children.Add(countryPicker);
            }

            // State or province is never required; AddressModel has no Required flag for it.
            if (prepared.StateProvinceEnabled)
                stateProvinceEntry = addEntry(stackLayout, "xamarin.stateprovince", this.address.StateProvinceName, false, Keyboard.Text);
            if (prepared.CityEnabled)
                cityEntry = addEntry(stackLayout, "xamarin.city", this.address.City, prepared.CityRequired, Keyboard.Text);
            if (prepared.StreetAddressEnabled)
                address1Entry = addEntry(stackLayout, "xamarin.streetaddress", this.address.Address1, prepared.StreetAddressRequired, Keyboard.Text);
            if (prepared.StreetAddress2Enabled)
                address2Entry = addEntry(stackLayout, "xamarin.streetaddress2", this.address.Address2, prepared.StreetAddress2Required, Keyboard.Text);
            if (prepared.ZipPostalCodeEnabled)
                zipPostalCodeEntry = addEntry(stackLayout, "xamarin.zippostalcode", this.address.ZipPostalCode, prepared.ZipPostalCodeRequired, Keyboard.Text);
            if (prepared.PhoneEnabled)
                phoneEntry = addEntry(stackLayout, "xamarin.phonenumber", this.address.PhoneNumber, prepared.PhoneRequired, Keyboard.Telephone);
            if (prepared.FaxEnabled)
                faxEntry = addEntry(stackLayout, "xamarin.faxnumber", this.address.FaxNumber, prepared.FaxRequired, Keyboard.Telephone);

            BorderButton btnSave = new BorderButton
            {
                Text = strings.get("xamarin.save"),
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            btnSave.Clicked += Save_Clicked;
            stackLayout.Children.Add(btnSave);

            StackLayout globalStackLayout = new StackLayout { Padding = 10 };
            globalStackLayout.Children.Add(new Frame
            {
                Content = stackLayout,
                BackgroundColor = Color.White,
                HasShadow = false
            });

            ScrollView scrollView = new ScrollView { Content = globalStackLayout };
            Device.BeginInvokeOnMainThread(() => Content = scrollView);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends a localized, prefilled entry to the layout, so field order follows call order,
        /// and records it for validation when required.
        /// </summary>
        Entry addEntry(StackLayout layout, string placeholder, string text, bool required, Keyboard keyboard)
        {
            Entry entry = new Entry
            {
                Placeholder = strings.get(placeholder),
                Keyboard = keyboard,
                Text = text
            };
            if (Device.RuntimePlatform == "iOS")
                entry.HeightRequest = 35;
            if (required)
                requiredEntries.Add(entry);
            layout.Children.Add(entry);
            return entry;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // && binds tighter than ||, so this fails when any required entry is empty, or when a
            // country picker exists and nothing is picked.
            if (requiredEntries.Any(x => string.IsNullOrEmpty(x.Text)) || countryPicker != null && countryPicker.SelectedItem == null)
            {
                await DisplayAlert("", strings.get("xamarin.pleasefillallfields"), strings.get("xamarin.ok"));
                return;
            }
            AddAddressModel model = new AddAddressModel();
            AddressModel newAddress = model.address.Address;

            // Keeps the original Id when editing; when adding the address is blank, so this is 0.
            newAddress.Id = address.Id;
            newAddress.FirstName = firstNameEntry.Text;
            newAddress.LastName = lastNameEntry.Text;
            newAddress.Email = emailEntry.Text;
            // Null-conditional reads leave a field null when its entry was never created because
            // the prepared flag disabled it.
            newAddress.Company = companyEntry?.Text;
            if (countryPicker?.SelectedItem != null)
                newAddress.CountryId = Convert.ToInt32(((NameId)countryPicker.SelectedItem).id);
            newAddress.StateProvinceName = stateProvinceEntry?.Text;
            newAddress.City = cityEntry?.Text;
            newAddress.Address1 = address1Entry?.Text;
            newAddress.Address2 = address2Entry?.Text;
            newAddress.ZipPostalCode = zipPostalCodeEntry?.Text;
            newAddress.PhoneNumber = phoneEntry?.Text;
            newAddress.FaxNumber = faxEntry?.Text;

            if (edit)
                WebApiServices.editAddress(model);
            else
                WebApiServices.addAddress(model);

            // Sets AccountPage.shouldReload, then completes the caller's task with true before
            // navigating back.
            AccountPage.shouldReload = true;
            tcs.SetResult(true);
            await Navigation.PopAsync();
        }

        #endregion
    }
}
