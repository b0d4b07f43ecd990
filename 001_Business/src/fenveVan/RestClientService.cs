/*
 * Wraps a REST mobile shop API behind static methods that each call one endpoint. Every public
 * method picks a route template from the fields below, fills any placeholders with string.Format,
 * and hands it to NewResponse. NewResponse builds a RestSharp request against
 * IniProperties.Api_URL, adds the shared bearer Token and sends an optional JSON body. The method
 * then deserializes response.Content with Newtonsoft into a model. Success is judged in one of
 * three ways, depending on the method: the Status field of the parsed body, RestSharp's
 * IsSuccessful (HTTP status), or no check at all.
 */
using System;
using System.Collections.Generic;
using fenveVan.Models;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;

namespace fenveVan
{
    public static class RestClientService
    {
        /// <summary>
        /// Reads and writes go straight through to WebApiServices.Token, so both classes share one
        /// value. NewResponse reads it each time a request is built, so a change applies to every
        /// later call.
        /// </summary>
        public static string Token { get => WebApiServices.Token; set => WebApiServices.Token = value; }

        /// <summary>
        /// Route templates are relative to IniProperties.Api_URL. In these interpolated strings
        /// "{{0}}" becomes a literal "{0}", which string.Format later fills. For example,
        /// urlGetOrderById formatted with "42" becomes .../Customer.GetOrderById(orderid='42').
        /// Templates without a placeholder are used as they stand.
        /// </summary>
        public static string urlLogin = $"/mobileapp/MobileCustomer/Customer.Login";
        public static string urlChangePassword = $"mobileapp/MobileCustomer/Default.ChangePassword";
        public static string urlGetPoints = $"/mobileapp/MobileCustomer/Customer.GetRewardPoints()";
        public static string urlGetOrders = $"/mobileapp/MobileCustomer/Default.Orders()";
        public static string urlGetOrderById = $"/mobileapp/MobileCustomer/Customer.GetOrderById(orderid='{{0}}')";
        public static string urlGetLanguages = $"/mobileapp/MobileCommon/Common.GetLanguages()";
        public static string urlGetWorkingLanguages = $"/mobileapp/MobileCustomer/Customer.GetWorkingLanguage()";
        public static string urlSetLanguage = $"/mobileapp/MobileCommon/Common.SetLanguage";
        public static string urlGetCurrencies = $"/mobileapp/MobileCommon/Common.GetCurrencies()";
        public static string urlGetWorkingCurrencies = $"/mobileapp/MobileCustomer/Customer.GetWorkingCurrency()";
        public static string urlSetCurrency = $"/mobileapp/MobileCommon/Common.SetCurrency";
        public static string urlPasswordRecovery = $"/mobileapp/MobileCustomer/Default.PasswordRecovery";
        public static string urlPrepareAddress = $"/mobileapp/MobileCustomer/Customer.PrepareAddress()";
        public static string urlGetAddress = $"/mobileapp/MobileCustomer/Customer.Addresses()";
        public static string urlCurrentCustomerIsRegister = $"/mobileapp/MobileCustomer/Customer.CurrentCustomerIsRegister()";
        public static string urlInfoEdit = $"/mobileapp/MobileCustomer/Default.InfoEdit";
        public static string urlClientInfo = $"/mobileapp/MobileCustomer/Info()";
        public static string urlAddAddress = $"/mobileapp/MobileCustomer/Default.AddressAdd";
        public static string urlEditAddress = $"/mobileapp/MobileCustomer/Default.AddressEdit";
        public static string urlDeleteAddress = $"/mobileapp/MobileCustomer/Default.AddressDelete";
        public static string urlPrepareRegister = $"/mobileapp/MobileCustomer/Customer.PrepareRegister()";
        public static string urlAllowFacebookLogin = $"/mobileapp/MobileCommon/Common.AllowLoginFacebook()";
        public static string urlRegister = $"/mobileapp/MobileCustomer/Default.Register";
        public static string urlGetResourceStrings = $"/mobileapp/MobileCommon/Common.GetResourceString(langid='{{0}}')";
        public static string urlGetOrderTotals = $"/mobileapp/MobileShoppingCart/ShoppingCart.OrderTotals()";
        public static string urlAnonymousCheckoutAllowed = $"/mobileapp/MobileShoppingCart/ShoppingCart.AnonymousCheckoutAllowed()";
        public static string urlGetProductReviews = $"/mobileapp/MobileCatalogModel/Products.ProductReviews";
        public static string urlGetCookie = $"/mobileapp/MobileCustomer/Customer.GetCookieAuth()";
        public static string urlGetTopic = $"/mobileapp/MobileCommon/Common.GetTopicBySystemName(systemname='{{0}}')";
        /// <summary>
        /// Has two placeholders. The id is quoted and the quantity is not, so
        /// UpdateQuantityCart("abc", 3) yields .../ShoppingCart.UpdateCart(id='abc', quantity=3).
        /// </summary>
        public static string urlUpdateCartQuantity = $"/mobileapp/MobileShoppingCart/ShoppingCart.UpdateCart(id='{{0}}', quantity={{1}})";
        public static string urlGetProductById = $"/mobileapp/MobileCatalogModel/Products.GetProductById(productId='{{0}}')";
        public static string urlSearchProducts = $"/mobileapp/MobileCatalogModel/Products.SearchProducts";
        public static string urlGetFilterProducts = $"/mobileapp/MobileCatalogModel/Categories.GetFilterProducts";
        public static string urlGetHomepageProducts = $"/mobileapp/MobileCatalogModel/Products.HomepageProducts";
        public static string urlGetProductBySku = $"/mobileapp/MobileCatalogModel/Products.GetProductBySku(sku='{{0}}')";
        public static string urlRewardPointsEnabled = $"/mobileapp/MobileCommon/Common.RewardPointsEnabled()";
        public static string urlCategoriesByParentId = $"/mobileapp/MobileCatalogModel/Categories.CategoriesByParentId";
        public static string urlGetHomepageManufacturers = $"/mobileapp/MobileCatalogModel/Categories.HomepageManufacturers";
        public static string urlGetHomepageCategories = $"/mobileapp/MobileCatalogModel/Categories.HomepageCategories";
        public static string urlAddProductToCart = $"/mobileapp/MobileShoppingCart/ShoppingCart.AddProductToCart";
        public static string urlGetShoppingCartItems = $"/mobileapp/MobileShoppingCart/ShoppingCart.GetShoppingCartItems()";
        public static string urlGetWishlistItems = $"/mobileapp/MobileShoppingCart/ShoppingCart.GetWishlistItems()";
        public static string urlRemoveFromShoppingCart = $"/mobileapp/MobileShoppingCart/ShoppingCart.RemoveProductfromCart(id='{{0}}')";
        public static string urlMoveToCart = $"/mobileapp/MobileShoppingCart/ShoppingCart.MoveFromWishlistToShoppingCart(id='{{0}}')";
        public static string urlAddReview = $"/mobileapp/MobileCatalogModel/Products.AddProductReview";
        public static string urlFacebookLogin = $"/mobileapp/MobileCustomer/Customer.LoginByFacebook";
        public static string urlGetAllManufacturers = $"/mobileapp/MobileCatalogModel/Categories.GetAllManufacturers";
        /// <summary>
        /// The Id placeholder is left unquoted because RelatedProducts formats an int into it. For
        /// example, 7 gives .../Products.RelatedProducts(Id=7).
        /// </summary>
        public static string urlGetAllRelated = $"/mobileapp/MobileCatalogModel/Products.RelatedProducts(Id={{0}})";

        /// <summary>
        /// Shared synchronous sender used by almost every method here, with a new RestClient for
        /// each call. With RestSharp's Execute, transport failures are reported on the returned
        /// response rather than thrown. Callers read response.Content directly, so the way each
        /// caller checks success decides what happens on failure.
        /// </summary>
        private static IRestResponse NewResponse(string url, RestSharp.Method method, object body = null, string p = null)
        {
            var client = new RestClient(IniProperties.Api_URL);
            var Request = new RestRequest(url, method);
            Request.RequestFormat = DataFormat.Json;

            // The token is read at call time. If it is null, the header is sent as "Bearer " with
            // nothing after it.
            Request.AddHeader("Authorization", $"Bearer {Token}");
            Request.AddHeader("Content-type", IniProperties.ContentType);
            // Only GetOrderById passes p. It goes out as an extra parameter named "orderid"
            // alongside the same id already in the URL.
            if (p != null)
                Request.AddParameter("orderid", p);

            // The body is serialized with Newtonsoft and attached as the raw request body.
            // RestSharp's own serializer is not used for it, so Newtonsoft settings and attributes
            // on the models decide the JSON shape.
            if (body != null)
            {
                var seriliazedBody = JsonConvert.SerializeObject(body);
                Request.AddParameter("application/json", seriliazedBody, ParameterType.RequestBody);
            }

            var response = client.Execute(Request);
            return response;
        }

        /// <summary>
        /// Awaitable copy of NewResponse with the same headers, parameter and body handling.
        /// getTopicAsync is the only caller here, and both methods must be kept in step when one
        /// changes.
        /// </summary>
        private static async Task<IRestResponse> NewResponseAsync(string url, RestSharp.Method method, object body = null, string p = null)
        {
            var client = new RestClient(IniProperties.Api_URL);
            var request = new RestRequest(url, method);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Authorization", $"Bearer {Token}");
            request.AddHeader("Content-type", IniProperties.ContentType);
            if (p != null)
                request.AddParameter("orderid", p);

            if (body != null)
            {
                var serializedBody = JsonConvert.SerializeObject(body);
                request.AddParameter("application/json", serializedBody, ParameterType.RequestBody);
            }

            var response = await client.ExecuteTaskAsync(request);
            return response;
        }

        /// <summary>
        /// Posts the credentials and returns the server's Value when the body's Status is 200. Any
        /// other Status throws with that same Value as the message, so Value carries either the
        /// result or the error text. If the content does not parse, the Newtonsoft exception
        /// propagates unwrapped.
        /// </summary>
        public static string Login(string login, string password)
        {
            LoginModel model = new LoginModel();
            model.Login = login;
            model.Password = password;

            var response = NewResponse(urlLogin, Method.POST, model);
            GetValueModel value = JsonConvert.DeserializeObject<GetValueModel>(response.Content);

            if (value.Status == 200) return value.Value;
            else throw new Exception(value.Value);
        }

        /// <summary>
        /// The three fields are set on the nested password object, which must already exist after
        /// construction or these assignments throw NullReferenceException. The result is decided by
        /// Status == 200, as in Login.
        /// </summary>
        public static string ChangePassword(string oldPassword, string newPassword, string ConfirmNewPassword)
        {
            var body = new ChangePasswordModel();
            body.password.NewPassword = newPassword;
            body.password.OldPassword = oldPassword;
            body.password.ConfirmNewPassword = ConfirmNewPassword;
            var response = NewResponse(urlChangePassword, Method.POST, body);
            GetValueModel value = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (value.Status == 200) return value.Value;
            else throw new Exception(value.Value);
        }

        /// <summary>
        /// Typical read pattern: no HTTP status check, so any body that parses as the model is
        /// returned. A JsonException is caught and rethrown as a plain Exception carrying only the
        /// message, which loses the original type and stack trace.
        /// </summary>
        public static GetRewardPointsModel GetRewardPoints()
        {
            var response = NewResponse(urlGetPoints, Method.GET);
            try
            {
                var model = JsonConvert.DeserializeObject<GetRewardPointsModel>(response.Content);
                return model;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static GetOrdersModel GetOrders()
        {
            var response = NewResponse(urlGetOrders, Method.GET);
            try
            {
                var model = JsonConvert.DeserializeObject<GetOrdersModel>(response.Content);
                return model;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// The id is sent twice: formatted into the URL and added as the "orderid" parameter
        /// through NewResponse's p argument.
        /// </summary>
        public static GetOrderByIdModel GetOrderById(string id)
        {
            var url = string.Format(urlGetOrderById, id);
            var response = NewResponse(url, Method.GET, null, id);
            try
            {
                var model = JsonConvert.DeserializeObject<GetOrderByIdModel>(response.Content);
                return model;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static LanguagesModel GetLanguages()
        {
            var response = NewResponse(urlGetLanguages, Method.GET);
            try
            {
                var value = JsonConvert.DeserializeObject<LanguagesModel>(response.Content);
                return value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Returns only the value string of the parsed wrapper. If the content parses to null,
        /// reading .value throws NullReferenceException, which is then rewrapped with its message.
        /// </summary>
        public static string GetWorkingLanguages()
        {
            var response = NewResponse(urlGetWorkingLanguages, Method.GET);
            try
            {

                var result = JsonConvert.DeserializeObject<GetWorkingLanguageModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Fire-and-forget. The response is neither parsed nor checked, so a rejected language
        /// change goes unnoticed by the caller.
        /// </summary>
        public static void SetLanguage(string id)
        {
            SetLanguageModel model = new SetLanguageModel();
            model.langid = id;
            var response = NewResponse(urlSetLanguage, Method.POST, model);
        }

        /// <summary>
        /// Returns the inner value list rather than the CurrenciesModel wrapper.
        /// </summary>
        public static List<CurrencyModel> GetCurrencies()
        {
            var response = NewResponse(urlGetCurrencies, Method.GET);
            try
            {
                CurrenciesModel result = JsonConvert.DeserializeObject<CurrenciesModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }

        }

        /// <summary>
        /// Parses the currency reply with GetWorkingLanguageModel, relying only on both replies
        /// having a string value field.
        /// </summary>
        public static string GetWorkingCurrencies()
        {
            var response = NewResponse(urlGetWorkingCurrencies, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<GetWorkingLanguageModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Like SetLanguage, the response is discarded and no error is raised.
        /// </summary>
        public static void SetCurrency(string id)
        {
            SetCurrencyModel model = new SetCurrencyModel();
            model.currencyid = id;
            var response = NewResponse(urlSetCurrency, Method.POST, model);
        }

        /// <summary>
        /// Uses the same Status/Value convention as Login. Status 200 returns Value; otherwise
        /// Value becomes the exception message.
        /// </summary>
        public static string PasswordRecovery(string email)
        {
            PasswordRecoveryModel model = new PasswordRecoveryModel();
            model.email = email;
            var response = NewResponse(urlPasswordRecovery, Method.POST, model);
            GetValueModel value = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (value.Status == 200) return value.Value;
            else throw new Exception(value.Value);
        }

        public static ManufacturerMobileModelList GetAllManufacturers()
        {
            var response = NewResponse(urlGetAllManufacturers, Method.GET);
            try
            {
                var value = JsonConvert.DeserializeObject<ManufacturerMobileModelList>(response.Content);
                return value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static PrepareAddressModel PrepareAddress()
        {
            var response = NewResponse(urlPrepareAddress, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<PrepareAddressModel>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// The only reader that checks IsSuccessful before parsing. A non-2xx reply throws with the
        /// raw response body as the message instead of attempting deserialization.
        /// </summary>
        public static CustomerInfoModel GetClientInfo()
        {
            IRestResponse response = NewResponse(urlClientInfo, Method.GET);
            if (response.IsSuccessful)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<CustomerInfoModel>(response.Content);
                    return result;
                }
                catch (Exception e)
                {
                    throw (new Exception(e.Message));
                }
            }
            else
            {
                throw (new Exception(response.Content));
            }
        }

        public static GetCustomerAddressModel GetCustomerAddress()
        {
            var response = NewResponse(urlGetAddress, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<GetCustomerAddressModel>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Posts the edited info and returns Value on Status 200; otherwise it throws with Value.
        /// </summary>
        public static string editCustomerInfo(CustomerInfoEditModel model)
        {
            var response = NewResponse(urlInfoEdit, Method.POST, model);
            var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (result.Status == 200) return result.Value;
            else throw new Exception(result.Value);
        }

        /// <summary>
        /// Unlike AddAddress, success returns an empty string, not the server's Value.
        /// </summary>
        public static string editCustomerAddress(AddAddressModel model)
        {
            var response = NewResponse(urlEditAddress, Method.POST, model);
            var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (result.Status == 200) return "";
            else throw new Exception(result.Value);
        }

        public static string AddAddress(AddAddressModel model)
        {
            var response = NewResponse(urlAddAddress, Method.POST, model);
            var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (result.Status == 200) return result.Value;
            else throw new Exception(result.Value);
        }

        /// <summary>
        /// Success is judged by HTTP status (IsSuccessful), not by the parsed Status field. Content
        /// is parsed before that check, so unparseable content throws from Newtonsoft even when the
        /// HTTP status failed.
        /// </summary>
        public static string DeleteAddress(string id)
        {
            DeleteAddressModel model = new DeleteAddressModel();
            model.addressId = id;
            var response = NewResponse(urlDeleteAddress, Method.POST, model);
            var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (response.IsSuccessful) return result.Value;
            else throw new Exception(result.Value);
        }
        /// <summary>
        /// Fetches a RegisterModel that callers can fill in and pass back to Register.
        /// </summary>
        public static RegisterModel prepareRegister()
        {
            var response = NewResponse(urlPrepareRegister, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<RegisterModel>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static AllowFacebookLoginModel AllowLoginFacebook()
        {
            var response = NewResponse(urlAllowFacebookLogin, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<AllowFacebookLoginModel>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Wraps the model in a RegisterActionModel under "register" before posting. Any non-2xx
        /// reply throws with the fixed message "Error", and the server's text is dropped.
        /// </summary>
        public static AfterRegistrationModel Register(RegisterModel body)
        {
            RegisterActionModel model = new RegisterActionModel();
            model.register = body;
            var response = NewResponse(urlRegister, Method.POST, model);
            var result = JsonConvert.DeserializeObject<AfterRegistrationModel>(response.Content);
            if (response.IsSuccessful) return result;
            else throw new Exception("Error");
        }

        /// <summary>
        /// The id is formatted into the langid placeholder, and the inner value list is returned.
        /// </summary>
        public static List<ResourceString> GetResourceStrings(string id)
        {
            var url = string.Format(urlGetResourceStrings, id);
            var response = NewResponse(url, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<ResourceStringsModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// NewResponse sits inside the try here, so errors raised while sending are also rewrapped
        /// as a plain Exception with the same message.
        /// </summary>
        public static OrderTotalsMobileModel getOrderTotals()
        {
            try
            {
                var response = NewResponse(urlGetOrderTotals, Method.GET);
                return JsonConvert.DeserializeObject<OrderTotalsMobileModel>(response.Content);
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Reads the value flag of a BooleanModel. A reply that parses to null throws
        /// NullReferenceException, which is then rewrapped.
        /// </summary>
        public static bool AnonymousCheckout()
        {
            var response = NewResponse(urlAnonymousCheckoutAllowed, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<BooleanModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Posts the product id in a body rather than in the URL. On a non-2xx reply it throws an
        /// Exception with the default message, after the content has already been parsed.
        /// </summary>
        public static ReviewsList getReviews(string productId)
        {
            ProductIdModel model = new ProductIdModel();
            model.productId = productId;
            var response = NewResponse(urlGetProductReviews, Method.POST, model);
            var value = JsonConvert.DeserializeObject<ReviewsList>(response.Content);
            if (response.IsSuccessful) return value;
            else throw new Exception();
        }

        /// <summary>
        /// Returns only the value string of the parsed CookieModel.
        /// </summary>
        public static string getCookie()
        {
            var response = NewResponse(urlGetCookie, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<CookieModel>(response.Content);
                return result.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Reuses CookieModel just to read its value string. There is no try/catch, so parse errors
        /// propagate in their original form, and a null parse result throws NullReferenceException.
        /// </summary>
        public static string getTopic(string systemName)
        {
            var link = string.Format(urlGetTopic, systemName);
            var response = NewResponse(link, Method.GET);
            return JsonConvert.DeserializeObject<CookieModel>(response.Content).value;
        }

        /// <summary>
        /// Same as getTopic but sent through NewResponseAsync. The result is read the same way.
        /// </summary>
        public static async Task<string> getTopicAsync(string systemName)
        {
            var link = string.Format(urlGetTopic, systemName);
            var response = await NewResponseAsync(link, Method.GET);
            return JsonConvert.DeserializeObject<CookieModel>(response.Content).value;
        }



        /// <summary>
        /// Sends the update as a GET with id and quantity in the URL. A non-200 Status throws
        /// inside the try, and the catch rethrows it as a new Exception with the same message.
        /// </summary>
        public static string UpdateQuantityCart(string id, int q)
        {
            var link = string.Format(urlUpdateCartQuantity, id, q);
            var response = NewResponse(link, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
                if (result.Status == 200) return result.Value;
                else throw new Exception(result.Value);
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Parses before checking IsSuccessful. A failed HTTP status throws an Exception with the
        /// default message.
        /// </summary>
        public static ProductOverviewMobileValue RelatedProducts(int id)
        {
            var link = string.Format(urlGetAllRelated, id);
            var response = NewResponse(link, Method.GET);
            ProductOverviewMobileValue value = JsonConvert.DeserializeObject<ProductOverviewMobileValue>(response.Content);
            if (response.IsSuccessful)
                return value;
            else throw new Exception();
        }

        /// <summary>
        /// The id is formatted into a quoted productId placeholder, so it is sent as text even
        /// though callers may hold a number.
        /// </summary>
        public static ProductDetailsMobileModel GetProductById(string id)
        {
            var link = string.Format(urlGetProductById, id);
            var response = NewResponse(link, Method.GET);
            try
            {
                ProductDetailsMobileModel details = JsonConvert.DeserializeObject<ProductDetailsMobileModel>(response.Content);
                return details;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Wraps the search criteria under "search" in a SearchFiltersModel and returns only the
        /// inner value list. The same wrapper is reused by GetFilterProducts.
        /// </summary>
        public static IList<ProductOverviewMobileModel> SearchProducts(SearchModel body)
        {
            SearchFiltersModel filters = new SearchFiltersModel();
            filters.search = body;
            try
            {
                var response = NewResponse(urlSearchProducts, Method.POST, filters);
                var details = JsonConvert.DeserializeObject<ProductOverviewMobileValue>(response.Content);
                return details.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Posts the same search wrapper as SearchProducts but to the filter endpoint, and returns
        /// the whole parsed filter model.
        /// </summary>
        public static SpecificationAttributeOptionFilterValue GetFilterProducts(SearchModel body)
        {
            SearchFiltersModel filters = new SearchFiltersModel();
            filters.search = body;
            try
            {
                var response = NewResponse(urlGetFilterProducts, Method.POST, filters);
                var result = JsonConvert.DeserializeObject<SpecificationAttributeOptionFilterValue>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static HomePageProducts GetHomepageProducts()
        {
            var response = NewResponse(urlGetHomepageProducts, Method.GET);
            try
            {
                var result = JsonConvert.DeserializeObject<HomePageProducts>(response.Content);
                return result;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// An empty body is taken as "no product with that SKU". That exception is thrown before
        /// the try, so it reaches the caller as is, with the message "Not found".
        /// </summary>
        public static ProductDetailsMobileModel getProductBySku(string id)
        {
            var link = string.Format(urlGetProductBySku, id);
            var response = NewResponse(link, Method.GET);
            if (response.Content == "")
                throw (new Exception("Not found"));
            try
            {
                ProductDetailsMobileModel details = JsonConvert.DeserializeObject<ProductDetailsMobileModel>(response.Content);
                return details;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static bool getRewardPointsEnabled()
        {
            var response = NewResponse(urlRewardPointsEnabled, Method.GET);
            try
            {
                var values = JsonConvert.DeserializeObject<BooleanModel>(response.Content);
                return values.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Returns the value flag of a BooleanModel. There is no HTTP status check.
        /// </summary>
        public static bool getCurrentCustomerIsRegister()
        {
            var response = NewResponse(urlCurrentCustomerIsRegister, Method.GET);
            try
            {
                var values = JsonConvert.DeserializeObject<BooleanModel>(response.Content);
                return values.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Posts the parent id in a getCategory body and returns the value list of the parsed
        /// HomePageCategories.
        /// </summary>
        public static IList<Category> getCategoriesByParentId(int id)
        {
            getCategory model = new getCategory();
            model.parentId = id;
            try
            {
                var response = NewResponse(urlCategoriesByParentId, Method.POST, model);
                var cats = JsonConvert.DeserializeObject<HomePageCategories>(response.Content);
                return cats.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Returns the inner value list of the parsed HomepageManufacturers.
        /// </summary>
        public static List<ManufacturerModel> getHomePageManufacturers()
        {
            try
            {
                var response = NewResponse(urlGetHomepageManufacturers, Method.GET);
                var manufacturers = JsonConvert.DeserializeObject<HomepageManufacturers>(response.Content);
                return manufacturers.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }

        }

        /// <summary>
        /// Sent as a POST with no body, unlike the other homepage reads, which use GET.
        /// </summary>
        public static IList<Category> getHomepageCategories()
        {
            try
            {
                var response = NewResponse(urlGetHomepageCategories, Method.POST);
                var cats = JsonConvert.DeserializeObject<CategoryList>(response.Content);
                return cats.value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Wraps the item under "cart" in a CartModel. Only Status 400 counts as failure here: any
        /// other Status, including codes other than 200, returns Value as a success.
        /// </summary>
        public static string addProductToCart(AddProductToCartModel body)
        {
            CartModel model = new CartModel();
            model.cart = body;
            try
            {

                var response = NewResponse(urlAddProductToCart, Method.POST, model);
                var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
                if (result.Status == 400)
                    throw (new Exception(result.Value));
                return result.Value;
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Returns the whole parsed cart model without a status check.
        /// </summary>
        public static ShoppingCartModel getShoppingCartItem()
        {
            try
            {
                var response = NewResponse(urlGetShoppingCartItems, Method.GET);
                return JsonConvert.DeserializeObject<ShoppingCartModel>(response.Content);
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        public static WishlistModel getWishlistItem()
        {
            try
            {
                var response = NewResponse(urlGetWishlistItems, Method.GET);
                return JsonConvert.DeserializeObject<WishlistModel>(response.Content);
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }
        }

        /// <summary>
        /// Parses the reply into TokenModel and decides success by HTTP status. Value is returned
        /// on success or used as the exception message on failure.
        /// </summary>
        public static string removeItemFromShoppingCart(string id)
        {
            var url = string.Format(urlRemoveFromShoppingCart, id);
            var response = NewResponse(url, Method.GET);
            var result = JsonConvert.DeserializeObject<TokenModel>(response.Content);
            if (response.IsSuccessful) return result.Value;
            else throw new Exception(result.Value);
        }

        /// <summary>
        /// Sends the move as a GET with the item id in the URL. Status 200 returns Value; anything
        /// else throws with Value.
        /// </summary>
        public static string moveToCart(string id)
        {
            var url = string.Format(urlMoveToCart, id);
            var response = NewResponse(url, Method.GET);
            var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
            if (result.Status == 200)
                return result.Value;
            else throw new Exception(result.Value);
        }


        /// <summary>
        /// Builds the review body from the four arguments. A non-200 Status is thrown inside the
        /// try and rewrapped with the same message by the catch.
        /// </summary>
        public static string addReview(string id, string title, string text, int rating)
        {
            AddReview model = new AddReview();
            model.ProductId = id;
            model.Rating = rating;
            model.Title = title;
            model.ReviewText = text;
            try
            {
                var response = NewResponse(urlAddReview, Method.POST, model);
                var result = JsonConvert.DeserializeObject<GetValueModel>(response.Content);
                if (result.Status == 200)
                    return result.Value;
                throw (new Exception(result.Value));
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }

        }

        /// <summary>
        /// Wraps the Facebook login data under "facebook" in a FacebookModel. The parsed
        /// FacebookLoginAuth is returned without any status check.
        /// </summary>
        public static FacebookLoginAuth facebookLogin(FacebookLoginModel model)
        {
            FacebookModel obj = new FacebookModel();
            obj.facebook = model;
            try
            {
                var response = NewResponse(urlFacebookLogin, Method.POST, obj);
                return JsonConvert.DeserializeObject<FacebookLoginAuth>(response.Content);
            }
            catch (Exception e)
            {
                throw (new Exception(e.Message));
            }


        }

    }
}
