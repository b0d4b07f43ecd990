/*
 * Renders a ProductPageWebView through an Android WebView whose client sets the element's
 * HeightRequest to the page's content height once loading finishes, so the surrounding layout fits
 * the content. The client also takes over every URL request. Any URL containing "myNavigation" is
 * split on semicolons into a command that pushes a product, product list, category or manufacturer
 * page through HomePage.page. Other URLs are reloaded into the same view, and returning true keeps
 * the WebView from handling them itself.
 */
using System;
using System.Linq;
using System.Net;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using fenveVan.Droid.CustomRenderers;
using fenveVan.Models;
using fenveVan.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(fenveVan.ProductPageWebView), typeof(fenveVan.Droid.CustomRenderers.ProductPageWebViewRenderer))]

namespace fenveVan.Droid.CustomRenderers
{
    public class ProductPageWebViewRenderer : WebViewRenderer
    {
        public ProductPageWebViewRenderer(Context context) : base(context)
        {
        }
        /// <summary>
        /// Refreshed on each element change and read by the client at callback time, so the client
        /// always resizes the element currently attached.
        /// </summary>
        ProductPageWebView _xwebView;
        WebView _webView;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            _xwebView = e.NewElement as ProductPageWebView;
            _webView = Control as WebView;
            // Installing the client only on first attachment avoids replacing it when the Forms
            // element is swapped on an existing control.
            if (e.OldElement == null)
            {
                _webView.SetWebViewClient(new ExtendedWebViewClient(this));
            }
        }

        private class ExtendedWebViewClient : WebViewClient
        {
            readonly ProductPageWebViewRenderer renderer;

            public ExtendedWebViewClient(ProductPageWebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                if (renderer._xwebView != null)
                {
                    try
                    {
                        // The bare catch discards any error from the assignment, leaving the
                        // previous height in place.
                        renderer._xwebView.HeightRequest = view.ContentHeight;
                    }
                    catch
                    {
                        // ignored
                    }
                }
                base.OnPageFinished(view, url);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                var url = request.Url.ToString();

                // The marker may appear anywhere in the URL, not only in the first segment.
                if (url.Contains("myNavigation") == false)
                {
                    view.LoadUrl(url);
                }
                else
                {
                    try
                    {
                        // navigate between pages
                        var split = url.Split(';');
                        // Segment 1 picks the case; segment 2 is the numeric id and segment 3 the
                        // URL-encoded name, so any missing segment throws IndexOutOfRangeException
                        // and the catch drops the tap silently.
                        var type = split[1];

                        switch (type)
                        {
                            case "Product":
                                HomePage.page.Navigation.PushAsync(new ProductPage
                                    (new ProductOverviewMobileModel
                                    { Name = WebUtility.UrlDecode(split[3]), Id = Int32.Parse(split[2]) }));
                                break;

                            case "ProductList":
                                int id = 0;
                                Int32.TryParse(split[2], out id);
                                HomePage.page.Navigation.PushAsync(new ProductsPage(
                                    new Category() { Name = WebUtility.UrlDecode(split[3]), Id = id }, 20, 0));
                                break;

                            case "Category":
                                int catId = 0;
                                // For "myNavigation;Category;abc;Tools", catId stays 0 and a
                                // CategoriesPage opens with "Tools" and 0.
                                Int32.TryParse(split[2], out catId);

                                HomePage.page.Navigation.PushAsync(
                                    new CategoriesPage(WebUtility.UrlDecode(split[3]), catId));
                                break;

                            case "Manufacturer":
                                // Here the parsed id goes in the last constructor argument while
                                // the Category carries only the decoded name.
                                HomePage.page.Navigation.PushAsync(new ProductsPage
                                    (new Category() { Name = WebUtility.UrlDecode(split[3]) },
                                    20, 0, "", Int32.Parse(split[2])));
                                break;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
                return true;
            }
        }
    }
}
