using Xamarin.Forms;

namespace fenveVan
{
    /// <summary>
    /// Class used to start Facebook Login and Logout method.
    /// </summary>
    public class FacebookLoginButton : Button
    {
        // Event
        public System.EventHandler OnLogout;

        /// <summary>
        /// Sets nothing, and OnLogout is a plain field never invoked here.
        /// </summary>
        public FacebookLoginButton()
        {
        }
    }
}
