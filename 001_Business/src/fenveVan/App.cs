/*
 * Builds the app's first screen at startup. It loads the resource strings, then checks for a
 * network connection and asks the server for its current version. Missing connectivity, a failed
 * version request or a version mismatch each set a single error page and stop. Otherwise it
 * restores the persisted login flags into WebApiServices and sets the icon sources. It then
 * initialises the token, builds the master/detail shell and requests the customer info before
 * showing the shell.
 */
using fenveVan.Pages;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace fenveVan
{
    public class App : Application
    {
        #region Fields

        public static MasterDetailPage masterDetailPage;

        #endregion

        #region Constructors

        public App()
        {
            strings.LoadResourceStringsFromTxt();

            // Connectivity is checked before any network call; returning here leaves the login
            // flags, token and shell unset.
            if (!CrossConnectivity.Current.IsConnected)
            {
                MainPage = new NoInternetPage();
                return;
            }

            string version;
            // Any exception from the version request, not only a network failure, shows the same
            // page as having no connection.
            try
            {
                version = WebApiServices.getCurrentVersion();
            }
            catch
            {
                MainPage = new NoInternetPage();
                return;
            }

            // This is an exact string comparison, so any difference, older or newer, sends the
            // user to the update page.
            if (version != IniProperties.CurrentVersion)
            {
                MainPage = new UpdateMePage("Wrong version, please update application");
                return;
            }

            object value;

            // TryGetValue leaves value null when the key was never saved, so a first launch reads
            // as not logged in.
            Properties.TryGetValue("LoggedIn", out value);
            WebApiServices.loggedIn = value != null ? (bool)value : false;

            Properties.TryGetValue("LoggedInWithFacebook", out value);
            WebApiServices.loggedInWithFacebook = value != null ? (bool)value : false;

            IniProperties.cartIconSource = "cartLight.png";
            IniProperties.wishlistIconSource = "heartLight.png";
            WebApiServices.initToken();

            MasterDetailPage page = createMasterDetailPage();
            WebApiServices.getCustomerInfo();
            MainPage = page;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new shell each call, with the hamburger menu as master and MainPage inside a
        /// NavigationPage coloured from the IniProperties RGB tuples. It replaces any earlier shell
        /// in the static field and returns it.
        /// </summary>
        public static MasterDetailPage createMasterDetailPage()
        {
            masterDetailPage = new MasterDetailPage
            {
                Master = new HamburgerPage(),
                Detail = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromRgb(IniProperties.barColor.Item1, IniProperties.barColor.Item2, IniProperties.barColor.Item3),
                    BarTextColor = Color.FromRgb(IniProperties.barTextColor.Item1, IniProperties.barTextColor.Item2, IniProperties.barTextColor.Item3)
                }
            };
            return masterDetailPage;
        }

        #endregion
    }
}
