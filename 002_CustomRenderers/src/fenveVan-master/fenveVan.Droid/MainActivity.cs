/*
 * Starts the app on Android: it initializes Xamarin.Forms, stores the screen size in
 * density-independent units in IniProperties, then loads App. OnActivityResult hands every
 * activity result to the Facebook renderer's callback manager, which delivers a pending log-in
 * result.
 */
using Android.App;
using Android.Content;
using Android.OS;
using fenveVan.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;

namespace fenveVan.Droid
{
    [Activity(Label = "fenveVan", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            var metrics = Resources.DisplayMetrics;
            // Pixels divided by density gives dp, truncated to an int; for example, 1080 px at
            // density 2.625 gives 411.
            IniProperties.screenWidth = (int)(metrics.WidthPixels / metrics.Density);
            IniProperties.screenHeigth = (int)(metrics.HeightPixels / metrics.Density);

            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            FacebookLoginButtonRenderer.callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }
    }
}
