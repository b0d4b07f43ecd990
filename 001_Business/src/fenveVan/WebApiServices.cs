/*
 * Sits between the Xamarin.Forms pages and RestClientService: each method calls one
 * RestClientService endpoint (or, for the token and version, a plain HttpClient GET on
 * IniProperties.Api_URL). It then returns the result or pushes it into a supplied ListView,
 * CarouselViewControl or WebView through Device.BeginInvokeOnMainThread. Session state is shared
 * between the static fields below and Application.Current.Properties under the keys "Token",
 * "LoggedIn" and "LoggedInWithFacebook", which initToken, login, register, the Facebook login and
 * handleException keep in step. Many wrappers catch any failure and call handleException, which
 * logs the user out, obtains a new token and reloads customer info, resource strings and home-page
 * products. Other wrappers rethrow with only the message, or hand the message back as a string or
 * as a (message, -1) tuple.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using fenveVan.Models;
using fenveVan.Pages;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using RestSharp;
using Xamarin.Forms;
using Plugin.VersionTracking;

namespace fenveVan
{
    public static class WebApiServices
    {
        private static string _token;
        /// <summary>
        /// The token kept here is separate from RestClientService.Token; login and the Facebook
        /// login copy the stored token into RestClientService.Token after initToken, while
        /// initToken itself only sets this property.
        /// </summary>
        public static string Token {
            get => _token;
            set => _token = value;
        }
        /// <summary>
        /// Mirrors Application.Current.Properties["LoggedIn"] and is set together with it.
        /// getCustomerInfo loads customer data only when this is true, and getResourceStrings shows
        /// the guest label only when it is false.
        /// </summary>
        public static bool loggedIn {
            get;
            set;
        }

        public static bool loggedInWithFacebook {
            get;
            set;
        }
        /// <summary>
        /// Filled by getCurrentCustomerInfo; it may still be null, which the username label handles
        /// with null-conditional access.
        /// </summary>
        public static CustomerInfoModel currentCustomerInfo;
        public static CustomerInfoEditModel currentCustomerEditInfo;
        /// <summary>
        /// Cache written by getTotals; getLastOrderTotals returns it without a request, so it is
        /// null until getTotals has run once.
        /// </summary>
        public static OrderTotalsMobileModel orderTotalsMobileModel;
        /// <summary>
        /// Counts handleException calls. Because of the post-increment, the reset body runs for
        /// counter values 0 through 19, which is 20 times; later calls only increment it.
        /// </summary>
        public static int tokenRefreshCounter;
        /// <summary>
        /// Reuses a token persisted in Application properties when one is present and non-empty;
        /// otherwise it fetches a new one and persists it. Login paths write the server token into
        /// Properties first, so the call here picks that token up instead of creating a new one.
        /// </summary>
        public static void initToken() {
            object tmp;
            if (Application.Current.Properties.TryGetValue("Token", out tmp) &&  !string.IsNullOrEmpty(tmp.ToString())) {
                Token = tmp.ToString();
            } else {
                // getNewToken blocks on the network; if it throws, the exception propagates and
                // the "Token" property is left unchanged.
                Token = getNewToken();
                Application.Current.Properties["Token"] = Token;
            }
        }

        /// <summary>
        /// Requests a token from Api_URL + "/mobiletoken/create" and blocks with
        /// GetAwaiter().GetResult() so callers stay synchronous; the entire response body is
        /// returned as the token string.
        /// </summary>
        public static string getNewToken() {
            try {
                HttpClient client = new HttpClient();
                var tmp = client.GetStringAsync(IniProperties.Api_URL + "/mobiletoken/create");
                return (tmp.GetAwaiter().GetResult());
            }
            catch (Exception e) {
                // Rethrows as a plain Exception carrying only the message, so callers see neither
                // the original exception type nor its inner exception.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Recovery path used by most wrappers below. It resets the session to anonymous, obtains a
        /// new token and reloads shared UI data, but only while tokenRefreshCounter is below 20.
        /// </summary>
        public static void handleException() {
            if (tokenRefreshCounter++ < 20) {
                // Removing the key makes initToken fall through to getNewToken instead of reusing
                // the old token.
                Application.Current.Properties.Remove("Token");
                Application.Current.Properties["LoggedIn"] = false;
                Application.Current.Properties["LoggedInWithFacebook"] = false;
                loggedIn = false;
                loggedInWithFacebook = false;
                initToken();
                getCustomerInfo();
                getResourceStrings();
                // Only phones and tablets reload home products: phones fill the HomePage carousel,
                // tablets the HomePage list view. Other idioms skip this step.
                if (Device.Idiom == TargetIdiom.Phone) {
                    getHomePageProductsC(HomePage.homePageProductsCarousel);
                } else if (Device.Idiom == TargetIdiom.Tablet) {
                    getHomePageProductsL(HomePage.homePageProductsListView);
                }
            }
        }
        /// <summary>
        /// Has no try/catch, so any RestClientService failure reaches the caller; getCustomerInfo
        /// is the usual caller.
        /// </summary>
        public static void getCurrentCustomerInfo() {
            currentCustomerInfo = RestClientService.GetClientInfo();
        }

        /// <summary>
        /// Resolves a slug through /Plugins/Mobile/UrlConfig. Any failure, whether in the request
        /// or in JSON parsing, leaves the default-constructed UrlType as the result.
        /// </summary>
        public static UrlType getUrlType(string url) {
            UrlType type = new UrlType();
            try {
                var urlType = "";
                // Because the request path starts with "/", it resolves from the host root of
                // BaseAddress, replacing any path in Api_URL. getNewToken and getCurrentVersion
                // instead concatenate strings and keep that path.
                var httpClient = new HttpClient() { BaseAddress = new Uri(IniProperties.Api_URL) };
                urlType = httpClient.GetStringAsync("/Plugins/Mobile/UrlConfig?slug="+url).Result;
                type = JsonConvert.DeserializeObject<UrlType>(urlType);
            }
            catch (Exception) {
                
            }
            return type;
        }

        /// <summary>
        /// Shows the child categories of parentCategoryId in the given list. The first successful
        /// result is cached in IniProperties.categoryList only while that cache is null, so later
        /// calls for other parents do not overwrite it.
        /// </summary>
        public static void getCategories(int parentCategoryId, ListView list) {
            try {
                var categories = RestClientService.getCategoriesByParentId(parentCategoryId);

                if (IniProperties.categoryList == null) { IniProperties.categoryList = categories; }

                Device.BeginInvokeOnMainThread(() => { list.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<Category>(categories)); });
            }
            catch {

                handleException();
            }
        }

        /// <summary>
        /// Fetches one page of products, then either appends it to the list or replaces the list's
        /// items. It also starts a background probe that sets ProductsPage.downloadedAll when no
        /// product lies beyond this page. It returns whether the fetched page had any products.
        /// </summary>
        public static bool getProducts(string parentCategoryId, int pageSize, int pageNumber, ListView list, bool replaceOld, string keyword = "", int manId = -1, bool searchInDesc = false, bool onlyNew = false)
        {
            try
            {
                SearchModel sm = new SearchModel();
                sm.PageIndex = pageNumber;
                sm.PageSize = pageSize;
                sm.MarkedAsNewOnly = onlyNew;
                sm.SearchDescriptions = searchInDesc;
                if (!string.IsNullOrEmpty(parentCategoryId))
                {
                    // Int32.Parse throws FormatException on a non-numeric id; the outer catch
                    // turns that into handleException and a false result.
                    sm.CategoryIds = new System.Collections.ObjectModel.ObservableCollection<int> { Int32.Parse(parentCategoryId) };
                }
                if (!string.IsNullOrEmpty(keyword))
                {
                    sm.Keywords = keyword;
                }
                
                // Sorting and specification filters come from ProductsPage's static state, so
                // whatever that page last selected applies to every caller.
                sm.OrderBy = ProductsPage.sort;
                sm.FilteredSpecIds = ProductsPage.filteredSpecIds;
                if (manId != -1) { 
                    sm.ManufacturerId = manId;
                }
                var products = RestClientService.SearchProducts(sm);
                
                // The probe reuses the same SearchModel after the main search, asking for one item
                // at PageIndex (pageNumber+1)*pageSize. For example, pageNumber 0 and pageSize 10
                // give PageSize 1 and PageIndex 10. The task is not awaited, so its exceptions
                // never reach the catch below.
                Task.Run(() => {
                    sm.PageSize = 1;
                    sm.PageIndex = (pageNumber+1)*pageSize;
                    var productsToCheck = RestClientService.SearchProducts(sm);
                    if (productsToCheck.Count < 1) {
                        ProductsPage.downloadedAll = true;
                    }
                });
                
                // Append mode casts the current ItemsSource to
                // ObservableCollection<ProductOverviewMobileModel>, so the list must already hold
                // that type, for example from an earlier call with replaceOld true.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!replaceOld)
                    {
                        foreach (ProductOverviewMobileModel product in products)
                        {
                            ((ObservableCollection<ProductOverviewMobileModel>)list.ItemsSource).Add(product);
                        }
                    } else {
                        list.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ProductOverviewMobileModel>(products);
                    }
                });

                // Computed right away, before the queued UI update has run.
                return products.Count() > 0;
            }
            catch
            {
                handleException();
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list after handleException when the request fails.
        /// </summary>
        public static System.Collections.Generic.List<ManufacturerModel> getHomePageManufacturers()
        {
            try
            {
                var manufacturers = RestClientService.getHomePageManufacturers();
                return manufacturers;
            }
            catch
            {
                handleException();
                return new System.Collections.Generic.List<ManufacturerModel>();
            }
        }

        /// <summary>
        /// False after handleException on failure, the same value as a real "disabled" answer.
        /// </summary>
        public static bool getRewardPointsEnabled() {
            try {
                return RestClientService.getRewardPointsEnabled();
            }
            catch {
                handleException();
                return false;
            }
        }

        public static bool getCurrentCustomerIsRegistered() {
            try {
                return RestClientService.getCurrentCustomerIsRegister();
            }
            catch {
                handleException();
                return false;
            }
        }

        /// <summary>
        /// Unlike most wrappers, failures are rethrown rather than routed to handleException.
        /// </summary>
        public static SpecificationAttributeOptionFilterValue getFilters(SearchModel sm) {
            try {
                return RestClientService.GetFilterProducts(sm);
            }
            catch (Exception e){
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the list's items only when categories came back, so an empty result leaves the
        /// previous items in place.
        /// </summary>
        public static void getHomePageCategoriesL(ListView list)
        {
            try
            {
                var categories = RestClientService.getHomepageCategories();

                if (categories.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() => { list.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<Category>(categories)); });
                }
            }
            catch {
                handleException();
            }
        }

        public static void getHomePageProductsL(ListView list)
        {
            try
            {
                // The service wraps the product list in an object whose value property holds it.
                var products = RestClientService.GetHomepageProducts().value;

                if (products.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() => { list.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ProductOverviewMobileModel>(products)); });
                }
            }
            catch {
                handleException();
            }
        }

        public static void getHomePageManufacturersL(ListView list)
        {
            try
            {
                var manufacturers = RestClientService.getHomePageManufacturers();

                if (manufacturers.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() => { list.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ManufacturerModel>(manufacturers)); });
                }
            }
            catch {
                handleException();
            }
        }

        /// <summary>
        /// Unlike the list-view variants, this assigns even an empty result, which clears the
        /// carousel.
        /// </summary>
        public static void getHomePageCategoriesC(CarouselViewControl carousel)
        {
            try {
                var categories = RestClientService.getHomepageCategories();

                Device.BeginInvokeOnMainThread(() => { carousel.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<Category>(categories)); });
            }
            catch {
                handleException();
            }
        }

        public static void getHomePageProductsC(CarouselViewControl carousel)
        {
            try
            {
                var products = RestClientService.GetHomepageProducts().value;
                Device.BeginInvokeOnMainThread(() => { carousel.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ProductOverviewMobileModel>(products)); });
            }
            catch
            {
                handleException();
            }
        }

        public static void getHomePageManufacturersC(CarouselViewControl carousel)
        {
            try
            {
                var manufacturers = RestClientService.getHomePageManufacturers();

                Device.BeginInvokeOnMainThread(() => { carousel.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ManufacturerModel>(manufacturers)); });
            }
            catch {
                handleException();
            }
        }

        /// <summary>
        /// Returns a blank ProductDetailsMobileModel after handleException on failure;
        /// getProductBySku rethrows instead.
        /// </summary>
        public static ProductDetailsMobileModel getProductById(string Id)
        {
            try
            {
                return RestClientService.GetProductById(Id);
            }
            catch {
                handleException();
                return new ProductDetailsMobileModel();
            }
        }
        public static ProductDetailsMobileModel getProductBySku(string sku)
        {
            try {
                return RestClientService.getProductBySku(sku);
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Fetches the "MobileHomePage" topic asynchronously and wraps its HTML in a page with a
        /// fixed background color before giving it to the web view on the main thread.
        /// </summary>
        public static async Task getHomePageTopic(HomePageWebView wv)
        {
            try
            {
                string topic = await RestClientService.getTopicAsync("MobileHomePage");
                HtmlWebViewSource html = new HtmlWebViewSource();
                // The topic HTML is inserted as-is between the body tags.
                html.Html = @"<html><body style=""background-color:#e6e6e6;"">" + topic + @"</body></html>";
                Device.BeginInvokeOnMainThread(() => { wv.Source = html; });
            }
            catch
            {
                handleException();
            }
            
        }

        public static void getNewsPageTopic(WebView wv)
        {
            try
            {
                // Unlike the home topic, the "MobileNewsPage" topic is used as the complete HTML
                // document, with no wrapper.
                string topic = RestClientService.getTopic("MobileNewsPage");
                HtmlWebViewSource html = new HtmlWebViewSource();
                html.Html = topic;
                Device.BeginInvokeOnMainThread(() => { wv.Source = html; });
            }
            catch
            {
                handleException();
            }
        }

        /// <summary>
        /// Returns "Logged in!" on success, the exception message when the credentials call fails,
        /// and "" after handleException for any later failure. Callers tell the outcomes apart by
        /// the string alone.
        /// </summary>
        public static string login(string login, string password)
        {
            try
            {
                var tmpToken = "";
                try
                {
                    // The password is sent as Base64 of its UTF-8 bytes, not as plain text.
                    tmpToken = RestClientService.Login(login, Base64Encode(password));
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                // The token is stored before initToken runs so that initToken adopts it. If the
                // server returned an empty token, initToken fetches a new anonymous one instead.
                Application.Current.Properties["Token"] = tmpToken;
                Application.Current.Properties["LoggedIn"] = true;
                loggedIn = true;
                initToken();
                // Reads back from Properties so RestClientService uses the token that initToken
                // actually settled on.
                RestClientService.Token = Application.Current.Properties["Token"].ToString();
                getCustomerInfo();
                HamburgerPage.loginButton.IsVisible = false;
                return "Logged in!";
            }
            catch
            {
                handleException();
                return "";
            }
        }

        /// <summary>
        /// Rethrows with the message only; no session reset happens here.
        /// </summary>
        public static RegisterModel prepareRegister() {
            try {
                return RestClientService.prepareRegister();
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        public static PrepareAddressModel prepareAddress()
        {
            try {
                return RestClientService.PrepareAddress();
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Any failure in AddAddress is rethrown by the inner block and caught by the outer one,
        /// which runs handleException.
        /// </summary>
        public static string addAddress(AddAddressModel am)
        {
            try
            {
                var uri = "";
                try {
                    uri = RestClientService.AddAddress(am);
                }
                catch (Exception e) {
                    throw new Exception(e.Message);
                }
            }
            catch {
                handleException();
            }
            return "";
        }

        /// <summary>
        /// Returns the server's string, or "" after handleException.
        /// </summary>
        public static string editAddress(AddAddressModel am) {
            try {
                return RestClientService.editCustomerAddress(am);
            }
            catch {

                handleException();
                return "";
            }
        }

        public static string deleteAddress(string addressId) {
            try {
                var uri = "";
                try {
                    uri = RestClientService.DeleteAddress(addressId);
                }
                catch (Exception e) {
                    throw new Exception(e.Message);
                }
            }
            catch {
                handleException();
            }
            return "";
        }

        /// <summary>
        /// Uses the tuple convention shared with passwordRecovery and addToCart: Item2 is 0 with
        /// the server response on success, or -1 with the exception message on failure. It does not
        /// call handleException, so a failure leaves the session untouched.
        /// </summary>
        public static Tuple<string, int> changePassword(string oldPassword, string newPassword, string ConfirmNewPassword) {
            var response = "";
            try {
                response = RestClientService.ChangePassword(oldPassword, newPassword, ConfirmNewPassword);
            }
            catch (Exception e) {
                return new Tuple<string, int>(e.Message, -1);
            }
            return new Tuple<string, int>(response, 0);
        }

        public static Tuple<string, int> passwordRecovery(string email) {
            var response = "";
            try {
                response = RestClientService.PasswordRecovery(email);
            }
            catch (Exception e) {
                return new Tuple<string, int>(e.Message, -1);
            }
            return new Tuple<string, int>(response, 0);
        }

        /// <summary>
        /// A successful Standard registration logs the user in with the returned token. Any other
        /// outcome resets the stored state to anonymous and obtains a fresh token.
        /// </summary>
        public static AfterRegistrationModel register(RegisterModel rm)
        {
            try
            {
                var response = RestClientService.Register(rm);
                if (response.Success && response.RegistrationType == UserRegistrationType.Standard)
                {
                    Application.Current.Properties["Token"] = response.Token;
                    Application.Current.Properties["LoggedIn"] = true;
                    Application.Current.Properties["LoggedInWithFacebook"] = false;
                    loggedIn = true;
                    loggedInWithFacebook = false;
                    initToken();
                    HamburgerPage.loginButton.IsVisible = false;
                    getCustomerInfo();
                } else {
                    // Clear removes every stored application property, not only the session keys,
                    // so the "Token" key is gone and initToken then fetches a new token.
                    Application.Current.Properties.Clear();
                    Application.Current.Properties["LoggedIn"] = false;
                    Application.Current.Properties["LoggedInWithFacebook"] = false;
                    loggedIn = false;
                    loggedInWithFacebook = false;
                    initToken();
                }


                return response;
            }
            catch (Exception e)
            {
                // Register failures reach the caller as a plain Exception with only the message.
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Builds a form-style AddProductToCartModel from the quantity, the on-screen attribute
        /// controls, gift-card fields and rental dates, then posts it. Each attribute tuple holds
        /// the list of (control, value) pairs, the control type and the attribute id used in the
        /// form key. It returns (response, 0) on success, (message, -1) on a server error and ("",
        /// -1) otherwise.
        /// </summary>
        public static Tuple<string,int> addToCart(int cartType, ProductDetailsMobileModel product, string quantity, System.Collections.Generic.List<Tuple<System.Collections.Generic.List<Tuple<View, string>>, AttributeControlType, string>> myProductAttributes, string recipientsName= "", string recipientsEmail = "", string sendersName = "", string sendersEmail = "", string message = "", DateTime? startDate = null, DateTime? endDate = null)
        {
            try
            {
                AddProductToCartModel model = new AddProductToCartModel();
                model.ProductId = product.Id.ToString();
                model.ShoppingCartTypeId = cartType;
                // For product id 42 the key is "addtocart_42.EnteredQuantity".
                model.Form.Add(new DictionaryForm() { Key = "addtocart_" + product.Id.ToString() + ".EnteredQuantity", Value = quantity });
                if (myProductAttributes.Count > 0) {
                    foreach (var attrib in myProductAttributes)
                    {
                        switch (attrib.Item2)
                        {
                            case AttributeControlType.DropdownList:
                                // A dropdown is read from the first control as a Picker; nothing
                                // is added when no item is selected.
                                if (((Picker)attrib.Item1.FirstOrDefault().Item1).SelectedItem != null)
                                {
                                    model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = ((ProductAttributeValueModelWrapper)((Picker)attrib.Item1.FirstOrDefault().Item1).SelectedItem).Id.ToString() });
                                }
                                break;

                            case AttributeControlType.Checkboxes:
                                // Checked values are joined with a trailing comma: checked values
                                // 5 and 7 give "5,7,". The entry is added even when nothing is
                                // checked, with an empty value.
                                var tempstr = "";
                                foreach(var entry in attrib.Item1)
                                {
                                    if (((CheckboxWrapper)entry.Item1).IsChecked) {
                                        tempstr += entry.Item2.ToString() + ",";
                                    }
                                }
                                model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = tempstr });
                                break;

                            case AttributeControlType.RadioList:
                                // Adds one entry for each checked control under the same key.
                                foreach (var entry in attrib.Item1) {
                                    if (((CheckboxWrapper)entry.Item1).IsChecked) {    
                                        model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = entry.Item2.ToString() });
                                    }
                                }
                                break;

                            case AttributeControlType.MultilineTextbox:
                                // Text controls send their Text as it is, including null when
                                // nothing was entered.
                                model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = ((Editor)attrib.Item1.FirstOrDefault().Item1).Text });
                                break;

                            case AttributeControlType.TextBox:
                                model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = ((Entry)attrib.Item1.FirstOrDefault().Item1).Text });
                                break;

                            // Color squares are read from the ListView selection; control types
                            // without a case here add nothing.
                            case AttributeControlType.ColorSquares:
                                if (((ListView)attrib.Item1.FirstOrDefault().Item1).SelectedItem != null)
                                {
                                    model.Form.Add(new DictionaryForm() { Key = "product_attribute_" + attrib.Item3, Value = ((ProductAttributeValueModelWrapper)((ListView)attrib.Item1.FirstOrDefault().Item1).SelectedItem).Id.ToString() });
                                }
                                break;
                        }
                    }
                }

                // Virtual gift cards need recipient name, recipient email, sender name and sender
                // email. Physical ones need sender and recipient names. Other type strings pass
                // without checks.
                var everythingOk = true;
                if (product.GiftCard.IsGiftCard)
                {
                    if (product.GiftCard.GiftCardType == "Virtual")
                    {
                        if (string.IsNullOrEmpty(recipientsName))
                        {
                            everythingOk = false;
                        }
                        if (string.IsNullOrEmpty(recipientsEmail))
                        {
                            everythingOk = false;
                        }
                        if (string.IsNullOrEmpty(sendersName))
                        {
                            everythingOk = false;
                        }
                        if (string.IsNullOrEmpty(sendersEmail))
                        {
                            everythingOk = false;
                        }
                    }
                    if (product.GiftCard.GiftCardType == "Physical")
                    {
                        if (string.IsNullOrEmpty(sendersName))
                        {
                            everythingOk = false;
                        }
                        if (string.IsNullOrEmpty(recipientsName))
                        {
                            everythingOk = false;
                        }

                    }

                    // All five gift-card fields are always sent for a gift card, with null
                    // replaced by "".
                    model.Form.Add(new DictionaryForm() { Key = "giftcard_" + product.Id.ToString()+".RecipientName", Value = recipientsName ?? "" });
                    model.Form.Add(new DictionaryForm() { Key = "giftcard_" + product.Id.ToString() + ".RecipientEmail", Value = recipientsEmail ?? "" });
                    model.Form.Add(new DictionaryForm() { Key = "giftcard_" + product.Id.ToString() + ".SenderName", Value = sendersName ?? "" });
                    model.Form.Add(new DictionaryForm() { Key = "giftcard_" + product.Id.ToString() + ".SenderEmail", Value = sendersEmail ?? "" });
                    model.Form.Add(new DictionaryForm() { Key = "giftcard_" + product.Id.ToString() + ".Message", Value = message ?? "" });
                }
                if (product.IsRental)
                {
                    // Dates are formatted as MM/dd/yyyy with the invariant culture. A missing
                    // startDate or endDate makes .Value throw, which the outer catch routes to
                    // handleException.
                    model.Form.Add(new DictionaryForm() { Key = "rental_start_date_" + product.Id.ToString(), Value = startDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) });
                    model.Form.Add(new DictionaryForm() { Key = "rental_end_date_" + product.Id.ToString(), Value = endDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) });
                }

                // The request is sent only when validation passed.
                if (everythingOk){
                    var response = "";
                    try {
                        response = RestClientService.addProductToCart(model);
                    }
                    catch (Exception e)
                    {
                        return new Tuple<string, int>(e.Message, -1);
                    }
                    return new Tuple<string, int>(response, 0);
                }
                // Validation failure returns without contacting the server; the outer catch
                // returns the same value after handleException.
                return new Tuple<string, int>("", -1);
            }
            catch
            {
                handleException();
                return new Tuple<string, int>("", -1);
            }
        }

        /// <summary>
        /// Loads customer info only for a logged-in user and shows "FirstName LastName" in the
        /// menu. A null customer gives a single space. Failures are rethrown with the message only.
        /// </summary>
        public static void getCustomerInfo() {
            try {
                if(loggedIn)
                {
                    getCurrentCustomerInfo();
                    Device.BeginInvokeOnMainThread(() => HamburgerPage.usernameLabel.Text = currentCustomerInfo?.FirstName + " " + currentCustomerInfo?.LastName);
                }
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        public static GetCustomerAddressModel getAddresses()
        {
            try {
                return RestClientService.GetCustomerAddress();
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Has no try/catch; a failure propagates and leaves the previous cached totals in place.
        /// </summary>
        public static void getTotals() { 
            orderTotalsMobileModel = RestClientService.getOrderTotals();
        }

        /// <summary>
        /// Refreshes the cache first, so this always makes a request, unlike getLastOrderTotals.
        /// </summary>
        public static OrderTotalsMobileModel getOrderTotals() {
            getTotals();
            return orderTotalsMobileModel;
        }

        public static OrderTotalsMobileModel getLastOrderTotals()
        {
            return orderTotalsMobileModel;
        }

        public static string editCustomerInfo(CustomerInfoEditModel model) {
            try {
                return RestClientService.editCustomerInfo(model);
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Has no try/catch, so request failures reach the caller directly.
        /// </summary>
        public static GetOrdersModel getOrders()
        {
            return RestClientService.GetOrders();
        }

        public static GetOrderByIdModel getOrderDetails(string orderId) {
            return RestClientService.GetOrderById(orderId);
        }

        /// <summary>
        /// Returns an empty ShoppingCartModel after handleException; setIcons relies on this method
        /// for the cart count.
        /// </summary>
        public static ShoppingCartModel getShoppingCartItems()
        {
            try {
                return RestClientService.getShoppingCartItem();
            }
            catch {
                handleException();
                return new ShoppingCartModel();
            }
        }
        public static WishlistModel getWishlistItems()
        {
            try
            {
                return RestClientService.getWishlistItem();
            }
            catch
            {
                handleException();
                return new WishlistModel();
            }
        }
        /// <summary>
        /// False after handleException on failure.
        /// </summary>
        public static bool isCheckoutAsGuestEnabled() {
            try {
                return RestClientService.AnonymousCheckout();
            }
            catch  {
                handleException();
                return false;
            }
        }

        /// <summary>
        /// The server response and the exception message come back in the same string, and no
        /// handleException runs on failure.
        /// </summary>
        public static string updateCartQuantity(string id, int qty)
        {
            var response = "";
            try
            {
                response = RestClientService.UpdateQuantityCart(id, qty);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return response;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64: "abc" becomes "YWJj". A null input makes GetBytes
        /// throw ArgumentNullException.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string deleteItemFromShoppingCart(string id)
        {
            try
            {
                return RestClientService.removeItemFromShoppingCart(id);
            }
            catch
            {
                handleException();
                return "";
            }
        }
        public static System.Collections.Generic.List<CurrencyModel> getCurrencies()
        {
            try
            {
                return RestClientService.GetCurrencies();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        public static LanguagesModel getLanguages() {
            return RestClientService.GetLanguages();
        }

        /// <summary>
        /// Rethrows, whereas setCurrency routes failures to handleException.
        /// </summary>
        public static void setLanguage(string id)
        {
            try
            {
                RestClientService.SetLanguage(id);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static void setCurrency(string id)
        {
            try {
                RestClientService.SetCurrency(id);
            }
            catch
            {
                handleException();
            }
        }

        /// <summary>
        /// Returns "" after handleException when the move fails.
        /// </summary>
        public static string moveToCart(string id)
        {
            var response = "";
            try
            {
                response = RestClientService.moveToCart(id);
            }
            catch
            {
                handleException();
            }
            return response;
        }

        public static GetRewardPointsModel getRewardPoints() {
            return RestClientService.GetRewardPoints();
        }

        /// <summary>
        /// Downloads resource strings for the working language on the thread pool and waits, so the
        /// caller blocks until they are loaded. It then retitles pages and menu labels on the main
        /// thread. Wait wraps task failures in AggregateException, which the catch turns into
        /// handleException.
        /// </summary>
        public static void getResourceStrings()
        {
            try
            {
                Task.Run(() => {
                    var langId = getLanguageId();
                    var resourceStringModelList = RestClientService.GetResourceStrings(langId);
                    System.Collections.Generic.Dictionary<string, string> resourceStrings = new System.Collections.Generic.Dictionary<string, string>();
                    foreach (var rsm in resourceStringModelList)
                    {
                        // Dictionary.Add throws on a duplicate name, which aborts the whole load.
                        resourceStrings.Add(rsm.Name, rsm.Value);
                    }
                    // The cache and the saved file are replaced only when at least one string
                    // arrived, so an empty response keeps the previous strings.
                    if (resourceStrings.Any())
                    {
                        strings.resourceStrings = resourceStrings;
                        var jsonString = JsonConvert.SerializeObject(resourceStrings);
                        strings.SaveResourceStringsToTxt(jsonString);
                    }
                }).Wait();
                // Fetched before the UI block so the network call stays off the main thread.
                var rewardPointsEnabled = getRewardPointsEnabled();
                Device.BeginInvokeOnMainThread(() => {
                    // Skipped when the home page has not been created yet, since the labels below
                    // belong to pages built with it.
                    if (IniProperties.homePage != null)
                    {
                        IniProperties.homePage.Title = strings.get("xamarin.home");
                        IniProperties.categoriesPage.Title = strings.get("xamarin.categories");
                        IniProperties.topicPage.Title = strings.get("xamarin.topic");

                        HomePage.homePageProductsTitleLabel.Text = strings.get("xamarin.featuredproducts") + ":";
                        HomePage.homePageCategoriesTitleLabel.Text = strings.get("xamarin.featuredcategories") + ":";
                        HomePage.homePageManufacturersTitleLabel.Text = strings.get("xamarin.featuredmanufacturers") + ":";
                        HamburgerPage.myOrdersLabel.Text = strings.get("xamarin.myorders");
                        HamburgerPage.myAccountLabel.Text = strings.get("xamarin.myaccount");
                        HamburgerPage.rewardPointsLabel.Text = strings.get("xamarin.rewardpoints");
                        HamburgerPage.changePasswordLabel.Text = strings.get("xamarin.changepassword");
                        HamburgerPage.settingsLabel.Text = strings.get("xamarin.settings");

                        if (!loggedIn)
                        {
                            // Only logged-out users get the guest label; for logged-in users
                            // getCustomerInfo sets their name.
                            HamburgerPage.usernameLabel.Text = strings.get("xamarin.guest");
                        }
                        if (!rewardPointsEnabled)
                        {
                            // Removes the reward points entry from the menu when the feature is
                            // disabled.
                            HamburgerPage.wrapper.Children.Remove(HamburgerPage.rewardPointsStack);
                        }
                        HamburgerPage.loginLabel.Text = strings.get("xamarin.login");
                    }
                });
            }
            catch 
            {
                handleException();
            }
        }

        /// <summary>
        /// Returns the working language id as a string, which getResourceStrings passes on.
        /// </summary>
        public static string getLanguageId() {
            try
            {
                return RestClientService.GetWorkingLanguages();
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        public static string getCurrencyId() {
            try {
                return RestClientService.GetWorkingCurrencies();
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns "" on success and the exception message on failure.
        /// </summary>
        public static string addReview(string id, string title, string text, int rating)
        {
            try {
                var response = RestClientService.addReview(id,title,text,rating);
            }
            catch (Exception e) {
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// Unwraps the value list from the service's wrapper and rethrows failures.
        /// </summary>
        public static System.Collections.Generic.IList<ReviewsModel> getReviews(string productId)
        {
            try
            {
                var reviews = RestClientService.getReviews(productId);
                return reviews.value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Sums item quantities, not line counts, for the cart and the wishlist, and picks a badge
        /// icon. A sum of 0 uses the plain icon, 1 to 9 use a numbered one (3 gives
        /// "cartLight3.png"), and 10 or more use the "9plus" icon. The chosen name is stored in
        /// IniProperties, and failures leave the icon unchanged.
        /// </summary>
        public static void setIcons(ToolbarItem cart, ToolbarItem wishlist) {
            if (cart != null) { 
                System.Collections.Generic.IList<ShoppingCartModel.ShoppingCartItemModel> items = new System.Collections.ObjectModel.ObservableCollection<ShoppingCartModel.ShoppingCartItemModel>();
                try {
                    items = getShoppingCartItems().Items;
                    int amount = 0;
                    foreach (ShoppingCartModel.ShoppingCartItemModel x in items) {
                        amount += x.Quantity;
                    }
                    if (amount == 0) { IniProperties.cartIconSource = "cartLight.png"; }
                    else if (amount > 0 && amount < 10) { IniProperties.cartIconSource = "cartLight"+ amount.ToString() + ".png"; }
                    else { IniProperties.cartIconSource = "cartLight9plus.png"; }
                    Device.BeginInvokeOnMainThread(() => cart.IconImageSource = ImageSource.FromFile(IniProperties.cartIconSource));
                }
                catch (Exception) {
                }
            }
            if (wishlist != null)
            {
                // Wishlist items share the shopping-cart item type, so counting works as for the
                // cart.
                System.Collections.Generic.IList<ShoppingCartModel.ShoppingCartItemModel> items = new System.Collections.ObjectModel.ObservableCollection<ShoppingCartModel.ShoppingCartItemModel>();
                try
                {
                    items = getWishlistItems().Items;
                    int amount = 0;
                    foreach (ShoppingCartModel.ShoppingCartItemModel x in items)
                    {
                        amount += x.Quantity;
                    }
                    if (amount == 0) { IniProperties.wishlistIconSource = "heartLight.png"; }
                    else if (amount > 0 && amount < 10) { IniProperties.wishlistIconSource = "heartLight" + amount.ToString() + ".png"; }
                    else { IniProperties.wishlistIconSource = "heartLight9plus.png"; }
                    Device.BeginInvokeOnMainThread(() => wishlist.IconImageSource = ImageSource.FromFile(IniProperties.wishlistIconSource));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unwraps the boolean from the service's wrapper and rethrows failures.
        /// </summary>
        public static bool getAllowLoginFacebook() {
            try
            {
                return RestClientService.AllowLoginFacebook().value;
            } catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Runs synchronously and returns a string the same way login does. On success it also
        /// marks the session as a Facebook login.
        /// </summary>
        public static string loginWithFacebookAsync(FacebookLoginModel model) {
            try
            {
                FacebookLoginAuth response = new FacebookLoginAuth();
                try
                {
                    response = RestClientService.facebookLogin(model);
                }
                catch(Exception e) {
                    // The error text is read as JSON from the inner exception of the inner
                    // exception. If that chain is missing or not JSON, the new exception goes to
                    // the outer catch, which runs handleException and returns "".
                    return JsonConvert.DeserializeObject<ErrorRoot>(e.InnerException.InnerException.Message).value;
                }
                if (response.SuccessLogin)
                {
                    Application.Current.Properties["Token"] = response.Token;
                    Application.Current.Properties["LoggedIn"] = true;
                    Application.Current.Properties["LoggedInWithFacebook"] = true;
                    loggedIn = true;
                    loggedInWithFacebook = true;
                    initToken();
                    RestClientService.Token = Application.Current.Properties["Token"].ToString();
                    getCustomerInfo();
                    HamburgerPage.loginButton.IsVisible = false;
                    return "Logged in!";
                } else
                {
                    // On an unsuccessful response, the server's Errors text is returned as the
                    // message.
                    return response.Errors;
                }
            } catch {
                handleException();
                return "";
            }
        }

        /// <summary>
        /// Returns "" after handleException on failure.
        /// </summary>
        public static string getCookie()
        {
            try
            {
                return RestClientService.getCookie();
            }
            catch {
                handleException();
                return "";
            }
        }

        /// <summary>
        /// Shows all manufacturers in the list and caches them in IniProperties.manufacturerList
        /// the first time only.
        /// </summary>
        public static void getAllManufacturers(ListView list) {
            try {
                var manufacturers = RestClientService.GetAllManufacturers();

                if (IniProperties.manufacturerList == null) { IniProperties.manufacturerList = manufacturers.value; }

                Device.BeginInvokeOnMainThread(() => { list.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ManufacturerMobileModel>(manufacturers.value)); });
            }
            catch {
                handleException();
            }
        }

        /// <summary>
        /// Requests Api_URL + "/mobiletoken/version", blocks for the result and returns the body as
        /// the version string.
        /// </summary>
        public static string getCurrentVersion() {
            try {
                HttpClient client = new HttpClient();
                var tmp = client.GetStringAsync(IniProperties.Api_URL + "/mobiletoken/version");
                return (tmp.GetAwaiter().GetResult());
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the carousel items only when related products exist, so an empty result leaves
        /// previous items.
        /// </summary>
        public static void getRelatedProducts(CarouselViewControl carousel, int Id) {
            try {
                var products = RestClientService.RelatedProducts(Id).value;
                if (products.Any()) {
                    Device.BeginInvokeOnMainThread(() => { carousel.ItemsSource = (new System.Collections.ObjectModel.ObservableCollection<ProductOverviewMobileModel>(products)); });
                }
            }
            catch {
                handleException();
            }
            
        }

        /// <summary>
        /// Makes its own request, separate from getRelatedProducts, with no try/catch, so failures
        /// reach the caller.
        /// </summary>
        public static bool hasRelated(int Id) {
            var products = RestClientService.RelatedProducts(Id).value;
            if (products.Any()) return true; else return false;
        }
    }
}
