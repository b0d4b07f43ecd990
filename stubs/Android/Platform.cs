// Stand-in for Xamarin.Forms.Platform.Android (the Android half of Xamarin.Forms): activity, Forms.Init, renderers and
// their registration. Not the real library: renderers hold the stand-in Android views, nothing is drawn.
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AContext = global::Android.Content.Context;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]
[assembly: ExportRenderer(typeof(Xamarin.Forms.Button), typeof(ButtonRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { Handler = handler; Target = target; }
        public Type Handler { get; }
        public Type Target { get; }
    }

    public static class Forms
    {
        public static AContext Context { get; private set; }

        /// <summary>
        /// Only records the activity as Context, unlike Xamarin.Forms, whose Init also sets up its
        /// platform services and renderer registrar.
        /// </summary>
        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        /// <summary>
        /// Only keeps the application, unlike Xamarin.Forms, which builds and shows the native
        /// views for its MainPage.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(AContext context) : base(context) { }

        public TView Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) { Control = control; }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= Element_PropertyChanged;
            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += Element_PropertyChanged;
                Load();
            }
        }

        void Element_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            if (Element.Source is UrlWebViewSource url)
                Control.LoadUrl(url.Url);
            else if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(null, html.Html, "text/html", "UTF-8", null);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(AContext context) : base(context) { }

        /// <summary>
        /// Copies the Text once when the element is set; later property changes and clicks are not
        /// passed on, unlike the Xamarin.Forms button renderer.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context));
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }
    }

    public static class Platform
    {
        // creates the renderer registered (ExportRenderer) for the element's type or its nearest base type
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var registered = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>())
                .ToList();
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                var found = registered.LastOrDefault(r => r.Handler == type);
                if (found != null)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(found.Target, context);
                    renderer.SetElement(element);
                    return renderer;
                }
            }
            // No registered renderer gives null here, unlike Xamarin.Forms, which falls back to a
            // default renderer.
            return null;
        }
    }
}
