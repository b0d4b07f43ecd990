/*
 * Turns each click on the shared FacebookLoginButton into a Facebook log-out or log-in. If a
 * current access token exists, the click logs out and raises the button's OnLogout. Otherwise it
 * registers this renderer with the shared callback manager and starts a log-in for public_profile
 * and email. The result comes back through MainActivity.OnActivityResult and callbackManager to
 * OnSuccess, OnCancel or OnError.
 */
using System;
using Android.App;
using Android.Content;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(fenveVan.FacebookLoginButton), typeof(fenveVan.Droid.CustomRenderers.FacebookLoginButtonRenderer))]

namespace fenveVan.Droid.CustomRenderers
{
    public class FacebookLoginButtonRenderer : ButtonRenderer, IFacebookCallback
    {
        /// <summary>
        /// This is static because MainActivity reaches it by type to forward activity results, and
        /// every renderer instance shares it.
        /// </summary>
        internal static readonly ICallbackManager callbackManager = CallbackManagerFactory.Create();

        public FacebookLoginButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // Unhooking the old element keeps a replaced button from still triggering log-in or
            // log-out through this renderer.
            if (e.OldElement != null)
                e.OldElement.Clicked -= Element_Clicked;
            if (e.NewElement != null)
                e.NewElement.Clicked += Element_Clicked;
        }

        private void Element_Clicked(object sender, EventArgs e)
        {
            if (AccessToken.CurrentAccessToken != null)
            {
                LoginManager.Instance.LogOut();
                var button = (FacebookLoginButton)Element;
                button.OnLogout?.Invoke(button, EventArgs.Empty);
            }
            else
            {
                LoginManager.Instance.RegisterCallback(callbackManager, this);
                LoginManager.Instance.LogInWithReadPermissions((Activity)Context, new[] { "public_profile", "email" });
            }
        }

        public void OnSuccess(LoginResult result)
        {
            // Only the token string is passed on. If IniProperties has no post-login action set, a
            // successful log-in does nothing further.
            IniProperties.PostSuccessFacebookAction?.Invoke(result.AccessToken.Token);
        }

        public void OnCancel()
        {
        }

        public void OnError(FacebookException error)
        {
            Toast.ShowInfo(error.Message);
        }
    }
}
