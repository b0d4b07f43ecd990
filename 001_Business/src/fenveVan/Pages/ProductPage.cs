/*
 * Shows one product's detail screen. The constructor shows a spinner, loads the product on a
 * background task and then builds the whole view tree in setLayout. Only the final Content swap is
 * marshalled to the main thread. The layout is a picture carousel with wishlist, share and cart
 * buttons over it, then an inner grid with name, price, rating, stock, tier prices and a two-tab
 * switch. Row 7 of that grid holds either overviewContent or reviewsContent, and overviewShown
 * records which one. Below that come associated and related products. The static fields are
 * reassigned by every new instance, so they refer to the most recently built page.
 */
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using fenveVan.Models;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using static fenveVan.Models.ShoppingCartModel;

namespace fenveVan.Pages
{
    /// <summary>
    /// Until the background load in the constructor finishes, Content is only the activity
    /// indicator. Fields such as innerGrid, overviewTab and reviewsContent stay null until then, so
    /// the tap handlers only become reachable once setLayout has run.
    /// </summary>
    public class ProductPage : ContentPage
    {
        /// <summary>
        /// At first this holds only the Id copied from the overview model. It is replaced by the
        /// full details from getProductById during loading, and again after a review is added.
        /// </summary>
        private fenveVan.Models.ProductDetailsMobileModel product;
        private ScrollView scroll;
        private CarouselViewControl carousel;
        /// <summary>
        /// Static toolbar items are recreated by each constructor. They are passed to setIcons and
        /// to ProductAttributesPopupPage so their icons can be refreshed after cart or wishlist
        /// changes.
        /// </summary>
        public static ToolbarItem cart, wishlist;
        private RatingBar ratingBar;
        private Label ratingLabel;
        /// <summary>
        /// Optional completion source supplied by the caller. It is set to true after a review is
        /// submitted from this page, and stays null when the caller passes nothing.
        /// </summary>
        private TaskCompletionSource<bool> reviewAddedTcs;
        private ListView listView;
        /// <summary>
        /// Both lists are replaced with empty observable collections each time a ProductPage is
        /// constructed.
        /// </summary>
        public static IList<ShoppingCartItemModel> shoppingCartItems;
        public static IList<ShoppingCartItemModel> wishlistItems;
        public static Task getCartItems;
        public static Task getWishlistItems;
        /// <summary>
        /// Points to the most recently constructed ProductPage, set in the constructor.
        /// </summary>
        public static ProductPage page;
        /// <summary>
        /// Each tab is a StackLayout whose first child is a Label and whose second is a BoxView
        /// underline. The tab handlers rely on that order when recolouring them.
        /// </summary>
        private StackLayout overviewTab, reviewsTab, overviewContent, reviewsContent;
        private Grid innerGrid;
        /// <summary>
        /// True while overviewContent is the view in innerGrid row 7. The refresh after a new
        /// review reads it to decide whether to re-insert reviewsContent.
        /// </summary>
        private bool overviewShown;
        /// <summary>
        /// Static so code outside this instance can reach the related-products carousel.
        /// getRelatedProducts receives it directly rather than returning items.
        /// </summary>
        public static CarouselViewControl relatedProductsCarousel;
        private Label relatedProductsLabel;
        private StackLayout relatedContent;

        /// <summary>
        /// Only Name (for the title) and Id are taken from the overview model. Everything else
        /// comes from the details request.
        /// </summary>
        public ProductPage(fenveVan.Models.ProductOverviewMobileModel p, TaskCompletionSource<bool> reviewAddedTcs = null)
        {
            Title = p.Name;
            this.reviewAddedTcs = reviewAddedTcs;

            // Resetting the static lists here means a newly opened product page starts with empty
            // ones, whatever an earlier page left in them.
            shoppingCartItems = new System.Collections.ObjectModel.ObservableCollection<ShoppingCartItemModel>();
            wishlistItems = new System.Collections.ObjectModel.ObservableCollection<ShoppingCartItemModel>();

            page = this;
            overviewShown = true;
            // Placeholder model carrying only the Id, so the background task knows which product
            // to request.
            product = new fenveVan.Models.ProductDetailsMobileModel { Id = p.Id };
            BackgroundColor = Color.FromHex("#e6e6e6");
            cart = new ToolbarItem();
            cart.IconImageSource = ImageSource.FromFile(IniProperties.cartIconSource);
            cart.Clicked += Cart_Clicked;
            wishlist = new ToolbarItem();
            wishlist.IconImageSource = ImageSource.FromFile(IniProperties.wishlistIconSource);
            wishlist.Clicked += Wishlist_Clicked;
            ToolbarItems.Add(wishlist);
            ToolbarItems.Add(cart);
            // The spinner stays visible until the background task below replaces Content.
            Content = new CustomizedActivityIndicator();
            // The details request runs off the UI thread. setLayout also runs on this background
            // thread, so its synchronous calls (reviews, each associated product, related check)
            // all happen before anything appears. Only the Content assignment is posted to the
            // main thread.
            Task.Run(() =>
            {
                product = WebApiServices.getProductById(product.Id.ToString());
                // An empty or null Name is treated as "product not found", and a centred message
                // is shown instead of the layout.
                if (!String.IsNullOrEmpty(product.Name))
                {
                    // This local scroll shadows the field of the same name. setLayout assigns the
                    // field and returns the same instance.
                    var scroll = setLayout();
                    Device.BeginInvokeOnMainThread(() => Content = scroll);
                }
               
                else
                {
                    var notFoundLabel = new Label()
                    {
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Text = strings.get("xamarin.notfound")
                    };

                    Device.BeginInvokeOnMainThread(() => Content = notFoundLabel);
                }
            });
                
                
        }

        /// <summary>
        /// Refreshes the cart and wishlist icons each time the page becomes visible, for example
        /// after returning from the cart page.
        /// </summary>
        protected override void OnAppearing()
        {
            WebApiServices.setIcons(cart, wishlist);
        }

        private void Wishlist_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WishlistPage());
        }

        private void Cart_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CartPage());
        }

        /// <summary>
        /// Builds the full view tree and stores its parts in fields used later by the tab and
        /// review handlers. The outer grid has rows of screenWidth-180, 70, 70, 40, 40 and Auto.
        /// With a screenWidth of 400, rows 0 to 3 sum to 220+70+70+40 = 400. That equals the
        /// carousel's HeightRequest, so the picture exactly covers those rows.
        /// </summary>
        private ScrollView setLayout()
        {
            var content = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            content.BackgroundColor = Color.White;

            scroll = new ScrollView();
            scroll.BackgroundColor = Color.White;
            scroll.Content = content;

            // Rows 1 to 4 are overlaid by the action buttons and the separator line. Row 4 onward
            // is shared with innerGrid.
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenWidth - 180) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            carousel = new CarouselViewControl
            {
                HeightRequest = IniProperties.screenWidth
            };
            // With no pictures, a one-item collection holding the default picture keeps the
            // carousel from being empty.
            if (product.PictureModels.Any())
            {
                carousel.ItemsSource = product.PictureModels;
            }
            else
            {
                carousel.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PictureModel> { product.DefaultPictureModel };
            }
            carousel.ItemTemplate = new CarouselDataTemplate3();
            // Page indicators appear only when there is more than one picture. The single default
            // picture shows none.
            carousel.ShowIndicators = carousel.ItemsSource.GetCount() > 1 ? true : false;
            // The carousel spans rows 0 to 3, so the wishlist and share buttons added later into
            // rows 1 and 2 sit on top of it at the right edge.
            content.Children.Add(carousel, 0, 1, 0, 4);

            // A one-pixel line spanning rows 3 and 4 and vertically centred marks the border
            // between the picture area and the details below.
            content.Children.Add(
                new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray, VerticalOptions = LayoutOptions.Center },
                0, 1, 3, 5);

            var wishlistImage = new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "addToWishlistCircleBorder.png",
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            var wishlistTgr = new TapGestureRecognizer();
            wishlistTgr.Tapped += AddToWishlistTgr_Tapped;
            wishlistImage.GestureRecognizers.Add(wishlistTgr);
            // The tap handler is attached either way, but the button is placed only for a product
            // without associated products whose wishlist button is not disabled.
            if (!product.AssociatedProductsIds.Any() && !product.AddToCart.DisableWishlistButton)
            {
                content.Children.Add(wishlistImage, 0, 1, 1, 2);
            }

            // The share button is shown only when the product allows emailing a friend. It is
            // built inside the condition.
            if (product.EmailAFriendEnabled)
            {
                var shareImage = new CachedImage()
                {
                    CacheDuration = TimeSpan.FromDays(30),
                    Source = "shareCircleBorder.png",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                var shareTgr = new TapGestureRecognizer();
                shareTgr.Tapped += ShareTgr_Tapped;
                shareImage.GestureRecognizers.Add(shareTgr);
                content.Children.Add(shareImage, 0, 1, 2, 3);
            }
            

            innerGrid = new Grid
            {
                Margin = 10,
                RowSpacing = 6,
                ColumnSpacing = 0
            };
            // The details grid covers the last outer rows 4 and 5. Row 5 is Auto, so the outer
            // grid grows with the inner content.
            content.Children.Add(innerGrid, 0, 1, 4, 6);

            var cartImage = new CachedImage()
            {
                CacheDuration = TimeSpan.FromDays(30),
                Source = "addToCartCircleBorderGreen.png",
                HeightRequest = 80,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill
            };
            var cartTgr = new TapGestureRecognizer();
            cartTgr.Tapped += AddToCartTgr_Tapped;
            cartImage.GestureRecognizers.Add(cartTgr);
            // The 80-pixel cart button spans rows 3 and 4, straddling the separator line. It is
            // hidden for products with associated products or a disabled buy button.
            if (!product.AssociatedProductsIds.Any() && !product.AddToCart.DisableBuyButton)
            {
                content.Children.Add(cartImage, 0, 1, 3, 5);
            }

            // Inner rows: 0 name, 1 manufacturer and price, 2 rating, 3 availability, 4 tier
            // prices, 6 the 40-pixel tab strip, 7 tab content, 8 associated-products caption.
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 is half the screen width, column 1 takes the rest and column 2 is a fixed
            // 80. The free-shipping image uses column 2, while the name spans columns 0 and 1.
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IniProperties.screenWidth / 2) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
                Text = product.Name
            };
            innerGrid.Children.Add(nameLabel, 0, 2, 0, 1);

            var manufacturerLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start,
                Text = product.Manufacturers.FirstOrDefault()
            };
            innerGrid.Children.Add(manufacturerLabel, 0, 1, 1, 2);

            var priceLabel = new Label
            {
                FontSize = 20,
                TextColor = Color.Black
            };
            // The discounted price is shown whenever it is present. Otherwise the regular price is
            // used.
            if (String.IsNullOrEmpty(product.ProductPrice.PriceWithDiscount))
                priceLabel.Text = product.ProductPrice.Price;
            else priceLabel.Text = product.ProductPrice.PriceWithDiscount;
            priceLabel.HorizontalOptions = LayoutOptions.End;
            priceLabel.HorizontalTextAlignment = TextAlignment.End;
            // Price and availability are left out for a product with associated products, whose
            // entries appear in their own list further down.
            if (!product.AssociatedProductsIds.Any())
            {
                innerGrid.Children.Add(priceLabel, 1, 3, 1, 2);
            }

            // The rating row, review count and add-review button exist only when customer reviews
            // are allowed. Otherwise ratingBar and ratingLabel stay null.
            if (product.ProductReviewOverview.AllowCustomerReviews)
            {
                ratingLabel = new Label
                {
                    Text = "(" + product.ProductReviewOverview.TotalReviews.ToString() + ")",
                    VerticalOptions = LayoutOptions.Center
                };

                ratingBar = new RatingBar
                {
                    FillColor = Color.FromHex("#f0ad4e"),
                    MaxRating = 5,
                    HeightRequest = 20,
                };

                // Android uses a narrower bar with the control's default images. Other platforms
                // get a wider bar with explicit star images.
                if (Device.RuntimePlatform == "Android")
                {
                    ratingBar.WidthRequest = 100;
                }
                else
                {
                    ratingBar.WidthRequest = 130;
                    ratingBar.Image = "star_outline_big.png";
                    ratingBar.FilledImage = "star_big.png";
                }

                ratingBar.HorizontalOptions = LayoutOptions.Start;
                ratingBar.VerticalOptions = LayoutOptions.Center;
                // The bar shows RatingSum and is disabled. The PropertyChanged handler also sets
                // Rating back to RatingSum whenever Rating changes.
                ratingBar.Rating = product.ProductReviewOverview.RatingSum;
                ratingBar.IsEnabled = false;
                ratingBar.PropertyChanged += RatingBar_PropertyChanged;

                var addToRevImg = new CachedImage()
                {
                    CacheDuration = TimeSpan.FromDays(30),
                    HorizontalOptions = LayoutOptions.Start,
                    Source = "plus.png",
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30
                };

                var addReviewTgr = new TapGestureRecognizer();
                addReviewTgr.Tapped += AddReviewTgr_Tapped;
                addToRevImg.GestureRecognizers.Add(addReviewTgr);

                var ratingLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { ratingBar, ratingLabel, addToRevImg }
                };

                // TranslateTo with a duration of 0 shifts the row 12 units left immediately,
                // without an animation, on iOS only.
                if (Device.RuntimePlatform == "iOS")
                {
                    ratingLayout.TranslateTo(-12, 0, 0);
                }
                    
                innerGrid.Children.Add(ratingLayout, 0, 2, 2, 3);
            }

            var availLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                Text = product.StockAvailability,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            if (!product.AssociatedProductsIds.Any())
            {
                innerGrid.Children.Add(availLabel, 0, 3, 3, 4);
            }

            if (product.FreeShippingNotificationEnabled && product.IsFreeShipping)
            {
                var freeShippingImage = new CachedImage()
                {
                    CacheDuration = TimeSpan.FromDays(30),
                    Source = "freeShipping.png",
                    WidthRequest = 60,
                    HeightRequest = 60,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                innerGrid.Children.Add(freeShippingImage, 2, 3, 2, 4);
            }

            // Tier prices are shown as a two-column table. Its height is 40 per row plus 20, so
            // three tiers give 3*40+20 = 140.
            if (product.TierPrices.Count > 0)
            {
                var table = new MyTableView();
                table.BackgroundColor = Color.Transparent;
                table.Intent = TableIntent.Data;
                var layouts = new List<View>();
                foreach (var tierPrice in product.TierPrices)
                {
                    // The key gets a plus sign after the quantity, so a tier starting at quantity
                    // 5 reads "5+" beside its price.
                    prepareLayout(tierPrice.Quantity.ToString() + "+", tierPrice.Price, layouts);
                }
                var section = new TableSection();
                foreach (var layout in layouts)
                {
                    section.Add(new ViewCell { View = layout });
                }
                table.Root = new TableRoot { section };
                table.HeightRequest = layouts.Count * 40 + 20;
                var tierPricesLabel = new Label
                {
                    Text = strings.get("xamarin.tierprices") + ":",
                    TextColor = Color.Black,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold
                };
                var stackLayout = new StackLayout();
                stackLayout.Children.Add(tierPricesLabel);
                stackLayout.Children.Add(table);
                stackLayout.BackgroundColor = Color.FromHex("#f7f7f7");
                stackLayout.Padding = 5;
                innerGrid.Children.Add(stackLayout, 0, 3, 4, 5);
            }

            // Added with no position, so this 10-unit spacer goes into row 0, column 0 of
            // innerGrid.
            innerGrid.Children.Add(new StackLayout { HeightRequest = 10 });

            // The overview tab starts in the tint colour and the reviews tab in light grey,
            // matching overviewShown being true.
            overviewTab = new StackLayout();
            overviewTab.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = strings.get("xamarin.overview"),
                FontSize = 18,
                TextColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3)
            });
            overviewTab.Children.Add(new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 2,
                BackgroundColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3)
            });
            var overviewTgr = new TapGestureRecognizer();
            overviewTgr.Tapped += OverviewTgr_Tapped;
            overviewTab.GestureRecognizers.Add(overviewTgr);

            reviewsTab = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            reviewsTab.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = strings.get("xamarin.reviews"),
                FontSize = 18,
                TextColor = Color.LightGray
            });
            reviewsTab.Children.Add(new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 2,
                BackgroundColor = Color.LightGray
            });
            var reviewsTgr = new TapGestureRecognizer();
            reviewsTgr.Tapped += ReviewsTgr_Tapped;
            reviewsTab.GestureRecognizers.Add(reviewsTgr);

            // The overview tab occupies column 0 (half the screen width). The reviews tab spans
            // columns 1 and 2, in row 6, the 40-unit tab strip.
            innerGrid.Children.Add(overviewTab, 0, 1, 6, 7);
            innerGrid.Children.Add(reviewsTab, 1, 3, 6, 7);

            overviewContent = new StackLayout();

            // Specifications use the same table layout as tier prices, but with 30 extra units of
            // height instead of 20.
            if (product.ProductSpecifications.Count > 0)
            {
                var table = new MyTableView();
                table.BackgroundColor = Color.Transparent;
                table.Intent = TableIntent.Data;
                var layouts = new List<View>();
                foreach (var spec in product.ProductSpecifications)
                {
                    prepareLayout(spec.SpecificationAttributeName, spec.ValueRaw, layouts);
                }
                var section = new TableSection();
                // The cast holds because prepareLayout only adds StackLayouts. Child 1 is the
                // value label, and its text is HTML-decoded so an entity such as "&amp;" displays
                // as "&".
                foreach (StackLayout layout in layouts)
                {
                    var label = (Label)layout.Children.ElementAt(1);
                    label.Text = WebUtility.HtmlDecode(label.Text);
                    section.Add(new ViewCell { View = layout });
                }
                table.Root = new TableRoot { section };
                table.HeightRequest = layouts.Count * 40 + 30;
                var specificationsLabel = new Label
                {
                    Text = strings.get("xamarin.productspecifications") + ":",
                    TextColor = Color.Black,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold
                };
                var stackLayout = new StackLayout();
                stackLayout.Children.Add(specificationsLabel);
                stackLayout.Children.Add(table);
                stackLayout.BackgroundColor = Color.FromHex("#f7f7f7");
                stackLayout.Padding = 5;
                overviewContent.Children.Add(stackLayout);
            }

            var shortDescLabel = new Label
            {
                Text = strings.get("xamarin.productdescription") + ":",
                TextColor = Color.Black,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            var shortDescContentLabel = new Label
            {
                Text = product.ShortDescription,
                TextColor = Color.Black,
            };
            var shortDescLayout = new StackLayout();
            shortDescLayout.Children.Add(shortDescLabel);
            shortDescLayout.Children.Add(shortDescContentLabel);
            overviewContent.Children.Add(shortDescLayout);

            // The full description is raw HTML rendered in a web view, after the plain-text short
            // description.
            var webView = new ProductPageWebView
            {
                HeightRequest = 10,
                Margin = -8,
                Source = new HtmlWebViewSource { Html = product.FullDescription }
            };
            overviewContent.Children.Add(webView);

            // Overview content starts in row 7, the same cell the review tab handler later swaps
            // to reviewsContent.
            innerGrid.Children.Add(overviewContent, 0, 3, 7, 8);

            reviewsContent = new StackLayout();
            // Reviews are fetched now but only built into reviewsContent. That content is not
            // placed in the grid until the reviews tab is tapped.
            var reviews = WebApiServices.getReviews(product.Id.ToString());
            // With no reviews, the reviews tab shows a single centred message instead of an empty
            // area.
            if (!reviews.Any())
            {
                var reviewsLabel = new Label()
                {
                    Text = strings.get("xamarin.thisproducthasnoreviews"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 16
                };
                reviewsContent.Children.Add(reviewsLabel);
            }
            else
            {
                foreach (var review in reviews)
                {
                    reviewsContent.Children.Add(prepareReviewLayout(review));
                }
            }

            if (product.AssociatedProductsIds.Any())
            {
                content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                List<ProductOverviewMobileModel> products = new List<ProductOverviewMobileModel>();
                // Each associated product is requested one by one on the current thread. Each is
                // copied into an overview model with add-to-cart and add-to-wishlist enabled for
                // the list cells.
                foreach (var associatedProductsId in product.AssociatedProductsIds)
                {
                    var associatedProd = WebApiServices.getProductById(associatedProductsId);
                    // The two branches differ only in the price used: the discounted price when
                    // present, otherwise the regular price.
                    if (String.IsNullOrEmpty(associatedProd.ProductPrice.PriceWithDiscount))
                    {
                        var aProd = new ProductOverviewMobileModel
                        {
                            Name = associatedProd.Name,
                            DefaultPictureModel = associatedProd.DefaultPictureModel,
                            ProductPrice = new ProductPriceModel { Price = associatedProd.ProductPrice.Price },
                            DisplayAddToCart = true,
                            DisplayAddToWishlist = true,
                            Id = associatedProd.Id,
                            ReviewOverviewModel = associatedProd.ProductReviewOverview
                        };
                        products.Add(aProd);
                    }
                    else
                    {
                        var aProd = new ProductOverviewMobileModel
                        {
                            Name = associatedProd.Name,
                            DefaultPictureModel = associatedProd.DefaultPictureModel,
                            ProductPrice = new ProductPriceModel { Price = associatedProd.ProductPrice.PriceWithDiscount },
                            DisplayAddToCart = true,
                            DisplayAddToWishlist = true,
                            Id = associatedProd.Id,
                            ReviewOverviewModel = associatedProd.ProductReviewOverview
                        };
                        products.Add(aProd);
                    }
                }

                var label = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    Text = strings.get("xamarin.associatedproducts") + ":"
                };
                // Row height is a third of the screen width plus 20. The list is sized to fit all
                // rows without scrolling, so a 360-wide screen with two products gives
                // 2*(120+20)+25 = 305.
                listView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    Footer = "",
                    HasUnevenRows = false,
                    RowHeight = IniProperties.screenWidth / 3 + 20,
                    ItemTemplate = new DataTemplate(typeof(AssociatedProductsListCell)),
                    ItemsSource = products,
                    HeightRequest = products.Count * (IniProperties.screenWidth / 3 + 20) + 25,
                    SeparatorVisibility = SeparatorVisibility.None
                };
                // Selection is cleared straight away, so tapping an item leaves no highlight.
                listView.ItemSelected += ListView_ItemSelected;
                innerGrid.Children.Add(label, 0, 3, 8, 9);
                innerGrid.Children.Add(listView, 0, 3, 9, 10);
            }

            // The related-products block is built only when the server reports related products
            // for this id.
            if (WebApiServices.hasRelated(product.Id))
            {
                relatedContent = new StackLayout();
                relatedProductsLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = strings.get("xamarin.relatedproducts"),
                    TextColor = Color.Black,
                    FontSize = 18,
                    Margin = 5
                };

                // The carousel starts with one placeholder item (IsPlaceHolder, a blank name), so
                // it has an item to display before getRelatedProducts supplies the real list.
                relatedProductsCarousel = new CarouselViewControl
                {
                    ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ProductOverviewMobileModel> { new ProductOverviewMobileModel { IsPlaceHolder = true, Name = " " } }
                };
                WebApiServices.getRelatedProducts(relatedProductsCarousel, product.Id);
                relatedProductsCarousel.ItemTemplate = new ProductsCarouselDataTemplate();
                relatedProductsCarousel.ShowIndicators = true;
                relatedProductsCarousel.HeightRequest = IniProperties.screenWidth + 10;

                relatedContent.Children.Add(relatedProductsLabel);
                relatedContent.Children.Add(relatedProductsCarousel);
                innerGrid.Children.Add(relatedContent, 0, 3, 10, 11);
            }

            return scroll;
        }

        /// <summary>
        /// Handles changes on rating bars. Whenever a bar's Rating property changes, it is set back
        /// to the product's current RatingSum.
        /// </summary>
        private void RatingBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rating")
            {
                var bar = (RatingBar)sender;
                bar.Rating = product.ProductReviewOverview.RatingSum;
            }
        }

        /// <summary>
        /// Clearing SelectedItem raises ItemSelected again with null. The early return stops that
        /// second call from doing anything.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Switches to the reviews tab. It recolours both tabs by child index, then replaces
        /// overviewContent with reviewsContent in innerGrid row 7, columns 0 to 2.
        /// </summary>
        private void ReviewsTgr_Tapped(object sender, EventArgs e)
        {
            overviewShown = false;
            ((Label)overviewTab.Children.First()).TextColor = Color.LightGray;
            ((BoxView)overviewTab.Children.ElementAt(1)).BackgroundColor = Color.LightGray;
            ((Label)reviewsTab.Children.First()).TextColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            ((BoxView)reviewsTab.Children.ElementAt(1)).BackgroundColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            innerGrid.Children.Remove(overviewContent);
            innerGrid.Children.Add(reviewsContent, 0, 3, 7, 8);
        }

        /// <summary>
        /// Mirror of ReviewsTgr_Tapped. It restores the tint colour on the overview tab and puts
        /// overviewContent back into row 7.
        /// </summary>
        private void OverviewTgr_Tapped(object sender, EventArgs e)
        {
            overviewShown = true;
            ((Label)overviewTab.Children.First()).TextColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            ((BoxView)overviewTab.Children.ElementAt(1)).BackgroundColor = Color.FromRgb(IniProperties.tintColor.Item1, IniProperties.tintColor.Item2, IniProperties.tintColor.Item3);
            ((Label)reviewsTab.Children.First()).TextColor = Color.LightGray;
            ((BoxView)reviewsTab.Children.ElementAt(1)).BackgroundColor = Color.LightGray;
            innerGrid.Children.Remove(reviewsContent);
            innerGrid.Children.Add(overviewContent, 0, 3, 7, 8);
        }

        /// <summary>
        /// Builds one review entry. Row 0 has the name on the left and the date right-aligned, then
        /// come the star bar, the bold title and the text. A light grey line in row 4 separates
        /// consecutive reviews.
        /// </summary>
        private Grid prepareReviewLayout(ReviewsModel review)
        {
            var layout = new Grid();
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.Text = review.CustomerName;
            nameLabel.FontSize = 16;
            layout.Children.Add(nameLabel, 0, 1, 0, 1);
            var dateLabel = new Label { TextColor = Color.Black };
            dateLabel.HorizontalOptions = LayoutOptions.End;
            dateLabel.Text = review.WrittenOnStr;
            dateLabel.FontSize = 14;
            layout.Children.Add(dateLabel, 1, 2, 0, 1);
            var ratingBar = new RatingBar
            {
                FillColor = Color.FromHex("#f0ad4e"),
                MaxRating = 5,
                HeightRequest = 20,
            };

            if (Device.RuntimePlatform == "Android")
            {
                ratingBar.WidthRequest = 100;
            }
            else
            {
                ratingBar.WidthRequest = 130;
                ratingBar.Image = "star_outline_big.png";
                ratingBar.FilledImage = "star_big.png";
                // Outside Android, the review's star bar is shifted 12 units left immediately,
                // like the product's rating row on iOS.
                ratingBar.TranslateTo(-12, 0, 0);
            }

            ratingBar.HorizontalOptions = LayoutOptions.Start;
            ratingBar.VerticalOptions = LayoutOptions.Center;
            ratingBar.Rating = review.Rating;
            ratingBar.IsEnabled = false;
            // The bar is first set to this review's Rating. It is then disabled and wired to the
            // same handler as the product's rating bar.
            ratingBar.PropertyChanged += RatingBar_PropertyChanged;

            layout.Children.Add(ratingBar, 0, 2, 1, 2);
            var titleLabel = new Label { TextColor = Color.Black };
            titleLabel.Text = review.Title;
            titleLabel.FontSize = 14;
            titleLabel.FontAttributes = FontAttributes.Bold;
            layout.Children.Add(titleLabel, 0, 2, 2, 3);
            var contentLabel = new Label { TextColor = Color.Black };
            contentLabel.Text = review.ReviewText;
            contentLabel.FontSize = 14;
            layout.Children.Add(contentLabel, 0, 2, 3, 4);
            layout.Children.Add(
                new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray },
                0, 2, 4, 5);
            return layout;
        }

        /// <summary>
        /// Appends a horizontal key/value row to layouts. The key label is child 0 and the
        /// end-aligned value label is child 1, which the specification loop depends on when it
        /// decodes the value.
        /// </summary>
        private void prepareLayout(String key, String value, List<View> layouts)
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
            layout.Children.Add(new Label { Text = key, VerticalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 15 });
            layout.Children.Add(new Label
            {
                Text = value,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                FontSize = 15
            });
            layouts.Add(layout);
        }

        /// <summary>
        /// Opens the review popup and waits for its result. On success it shows a toast, completes
        /// the caller's completion source, and rebuilds the reviews list. It then reloads the
        /// product so the star bar and review count reflect the new review.
        /// </summary>
        private async void AddReviewTgr_Tapped(object sender, EventArgs e)
        {
            bool reviewAdded = await waitForReviewToSubmit();
            if (reviewAdded)
            {
                Toast.ShowInfo(strings.get("xamarin.productreviewadded"));
                if (reviewAddedTcs != null)
                {
                    // TrySetResult returns false instead of throwing when the source is already
                    // completed, so a second review added from the same page is harmless.
                    reviewAddedTcs.TrySetResult(true);
                }

                // The reviews request runs on the current context before the rebuild is posted to
                // the main thread.
                var reviews = WebApiServices.getReviews(product.Id.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The old reviewsContent is removed and replaced by a new StackLayout, so the
                    // field and the grid stay in step.
                    innerGrid.Children.Remove(reviewsContent);
                    reviewsContent = new StackLayout();
                    if (!reviews.Any())
                    {
                        var newLabel = new Label
                        {
                            Text = strings.get("xamarin.thisproducthasnoreviews"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = 16
                        };
                        reviewsContent.Children.Add(newLabel);
                    }
                    else
                    {
                        foreach (var review in reviews)
                        {
                            reviewsContent.Children.Add(prepareReviewLayout(review));
                        }
                    }
                    // The new list is inserted only if the reviews tab is showing. Otherwise
                    // ReviewsTgr_Tapped inserts it later, since it reads the field.
                    if (!overviewShown)
                    {
                        innerGrid.Children.Add(reviewsContent, 0, 3, 7, 8);
                    }
                });
                // The product is reloaded after the new review so RatingSum and TotalReviews are
                // up to date. The rating-bar handler then resets the bar to this new sum.
                product = WebApiServices.getProductById(product.Id.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    ratingBar.Rating = product.ProductReviewOverview.RatingSum;
                    ratingLabel.Text = "(" + product.ProductReviewOverview.TotalReviews.ToString() + ")";
                });
            }
        }

        /// <summary>
        /// Completes only when AddReviewPopupPage sets the result on the completion source it
        /// receives. If the popup never sets one, the caller's await never resumes.
        /// </summary>
        private async Task<bool> waitForReviewToSubmit()
        {
            var tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(new AddReviewPopupPage(tcs, product.Id.ToString()));
            return await tcs.Task;
        }

        private async void AddToCartTgr_Tapped(object sender, EventArgs e)
        {
            // The tapped image dims to 0.6 opacity and fades back to full opacity before the add
            // runs, as visual feedback.
            var cachedImage = (CachedImage)sender;
            cachedImage.Opacity = 0.6;
            await cachedImage.FadeTo(1);
            // Products with attributes, gift cards or rentals need extra input, so they go through
            // ProductAttributesPopupPage. That page receives the toolbar items so it can update
            // their icons itself.
            if (product.ProductAttributes.Count > 0 || product.GiftCard.IsGiftCard || product.IsRental)
            {
                await Navigation.PushPopupAsync(new ProductAttributesPopupPage(ShoppingCartTypeModel.ShoppingCart, product, cart, wishlist));
            }
            else
            {
                // The quantity defaults to "1" and is replaced by EnteredQuantity's string
                // whenever that string is non-empty.
                var quantity = "1";
                if (!String.IsNullOrEmpty(product.AddToCart.EnteredQuantity.ToString()))
                    quantity = product.AddToCart.EnteredQuantity.ToString();
                // No attribute controls apply on this path, so an empty attribute list is sent.
                // Item2 of the result is the status and Item1 the message text.
                var result = WebApiServices.addToCart(ShoppingCartTypeModel.ShoppingCart, product, quantity, new List<Tuple<List<Tuple<View, string>>, AttributeControlType, String>>());
                if (result.Item2 == -1)
                {
                    // A status of -1 shows the returned messages, with each comma turned into a
                    // line break, so "A,B" is shown as two lines. Other statuses besides 0 show
                    // nothing.
                    await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + result.Item1.Replace(',', '\n'), strings.get("xamarin.ok"));
                }
                else if (result.Item2 == 0)
                {
                    // On status 0, the toolbar icons are refreshed and a toast names the product
                    // that was added.
                    WebApiServices.setIcons(cart, wishlist);
                    Toast.ShowInfo(product.Name + " " + strings.get("xamarin.producthasbeenaddedtocart"));
                }
            }
        }

        /// <summary>
        /// Same flow as AddToCartTgr_Tapped, but with the Wishlist cart type and the wishlist
        /// toast.
        /// </summary>
        private async void AddToWishlistTgr_Tapped(object sender, EventArgs e)
        {
            var cachedImage = (CachedImage)sender;
            cachedImage.Opacity = 0.6;
            await cachedImage.FadeTo(1);
            if (product.ProductAttributes.Count > 0 || product.GiftCard.IsGiftCard || product.IsRental)
            {
                await Navigation.PushPopupAsync(new ProductAttributesPopupPage(ShoppingCartTypeModel.Wishlist, product, cart, wishlist));
            }
            else
            {
                var quantity = "1";
                if (!String.IsNullOrEmpty(product.AddToCart.EnteredQuantity.ToString()))
                    quantity = product.AddToCart.EnteredQuantity.ToString();
                var result = WebApiServices.addToCart(ShoppingCartTypeModel.Wishlist, product, quantity, new List<Tuple<List<Tuple<View, string>>, AttributeControlType, String>>());
                if (result.Item2 == -1)
                {
                    await DisplayAlert("", strings.get("xamarin.pleasecorrectfollowingmistakes") + ":\n" + result.Item1.Replace(',','\n'), strings.get("xamarin.ok"));
                }
                else if (result.Item2 == 0)
                {
                    WebApiServices.setIcons(cart, wishlist);
                    Toast.ShowInfo(product.Name + " " + strings.get("xamarin.producthasbeenaddedtowishlist"));
                }
            }
        }

        /// <summary>
        /// Opens the platform share sheet with the product name as title and text. The link is the
        /// API base address, a slash, then the product's SeName.
        /// </summary>
        private async void ShareTgr_Tapped(object sender, EventArgs e)
        {
            var cachedImage = (CachedImage)sender;
            cachedImage.Opacity = 0.6;
            await cachedImage.FadeTo(1);
            ShareMessage sm = new ShareMessage();
            sm.Text = product.Name;
            sm.Url = IniProperties.Api_URL + "/" + product.SeName;
            sm.Title = product.Name;
            await CrossShare.Current.Share(sm);


        }
    }
}
