// Stand-in for the Android SDK bindings (Mono.Android) that MainActivity and the renderers use.
// Not the real library: a plain device model, it draws nothing.
using System;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// These are fixed numbers here, while on Android they describe the device's display.
        /// MainActivity therefore always gets 1080 / 2.625 = 411 by 1920 / 2.625 = 731 after
        /// truncation.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content
{
    public class Context
    {
        static readonly Android.Content.Res.Resources screen = new Android.Content.Res.Resources();
        public Android.Content.Res.Resources Resources => screen;
    }

    public class Intent { }
}

namespace Android.App
{
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void ActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    // the Android system's part: starts an activity
    public static class ActivityHost
    {
        public static T Launch<T>() where T : Activity, new()
        {
            var activity = new T();
            activity.Create(null);
            return activity;
        }

        // an activity that caller started for a result (requestCode) has finished: its result goes back to caller
        public static void Finish(Activity caller, int requestCode, Result resultCode, Android.Content.Intent data) => caller.ActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public Button(Android.Content.Context context) : base(context) { }
        public string Text { get; set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebViewClient
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class WebView : Android.Views.View
    {
        WebViewClient client;

        public WebView(Android.Content.Context context) : base(context) { }

        // the last loaded url / html
        public string Url { get; private set; }
        public string Data { get; private set; }

        // handle: the height of the loaded page, measured by the device
        public int ContentHeight { get; set; }

        public void SetWebViewClient(WebViewClient client) { this.client = client; }

        /// <summary>
        /// This only records the url. A real WebView starts loading the page and later calls the
        /// client's OnPageFinished by itself; here that happens only through SendPageFinished.
        /// </summary>
        public virtual void LoadUrl(string url) { Url = url; Data = null; }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Data = data;
        }

        // handle: the page at url finished loading
        public void SendPageFinished(string url) => client?.OnPageFinished(this, url);

        // handle: the user follows a link to url
        public void SendUrl(string url)
        {
            if (client == null || !client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url))))
                LoadUrl(url);
        }

        class Request : IWebResourceRequest
        {
            public Request(Android.Net.Uri url) { Url = url; }
            public Android.Net.Uri Url { get; }
        }
    }
}
