using System;
using System.Collections.Generic;
using fenveVan.Pages;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Initial proerties file holding basic mobile app data to be used throughout all Pages.
    /// </summary>
    public class IniProperties
    {
        // Defining screen width after app gets loaded
        public static int screenWidth { get; set; }

        // Defining screen heigth after app gets loaded
        public static int screenHeigth { get; set; }

        // To be able to reference HomePage in different Pages
        public static HomePage homePage { get; set; }

        // To be able to reference CategoriesPage in different Pages
        public static CategoriesPage categoriesPage { get; set; }

        // To be able to reference TopicPage in different Pages
        public static NewsPage topicPage { get; set; }

        // To be able to reference ScannerPage in different Pages
        public static ScannerPage scannerPage { get; set; }

        // To be able to reference ManufacturerPage in different Pages
        public static ManufacturersPage manufacturersPage { get; set; }

        // Cart icon source, image for Cart
        public static string cartIconSource { get; set; }

        // Wishlist icon source, image for Wishlist
        public static string wishlistIconSource { get; set; }

        // List of Categories
        public static IList<Models.Category> categoryList { get; set; }

        // List of Manufacturers
        public static List<Models.ManufacturerMobileModel> manufacturerList { get; set; }

        // Api URL, currently there is set live store API, and there is possibility to use some other test mobile API
        public static string Api_URL { get; set; } = "https://mobile.shop.example";

        // OAuth facebook app id. Make sure Redirect URI in Facebook app is set as https://www.facebook.com/connect/login_success.html
        public static string FacebookAppId { get; set; } = "YOUR_FACEBOOK_APP_ID";

        // Facebook Graph API address, used to read the profile of the signed in Facebook user
        public static string FacebookGraphUrl { get; set; } = "https://graph.facebook.com";

        // Current used version in app
        public static string CurrentVersion { get; set; } = "4.20";

        // Charset for Api Request
        public static string Charset { get; set; } = "UTF-8";

        // Type for body element for Api Request
        public static string ContentType { get; set; } = "application/json";

        // Tint color for controls. Default value is barColor. Not visible on Login page, Shopping Cart, Wishlist.
        public static Tuple<int, int, int> tintColor { get; set; } = new Tuple<int, int, int>(40, 104, 147);

        // Bar color for application navigation bar
        public static Tuple<int, int, int> barColor { get; set; } = new Tuple<int, int, int>(40, 104, 147);

        // Bar Tint color for application controls and labels in Navigation bar, used on Login page, Shopping Cart, Wishlist
        public static Tuple<int, int, int> barTintColor { get; set; } = new Tuple<int, int, int>(255, 255, 255);

        // Text barTextColor color for application Navigation Bar
        public static Tuple<int, int, int> barTextColor { get; set; } = new Tuple<int, int, int>(255, 255, 255);

        // Scanner in Hamburger menu(TabbedPage) should be true/false
        public static bool scanner { get; set; } = true;

        // Contact email for contacting store owner from Contact Page
        public static string contactMail { get; set; } = "support@shop.example";

        // Contace email subject
        public static string contactSubject { get; set; } = "Enquire";

        /// <summary>
        /// Unlike the rest of this class, this is an instance property, so it is read through an
        /// IniProperties object, not the class. Its values are Standard 1, EmailValidation 2 and
        /// AdminApproval 3.
        /// </summary>
        public Models.UserRegistrationType UserRegistrationType { get; set; }

        // Facebook LoginToken success callback
        public static System.Action<string> PostSuccessFacebookAction { get; set; }
    }
}
