// Stand-in replacing the store's mobile plug-in (nopCommerce mobile API) for the fenveVan app: the in-memory store (seeded from store.json) and the work behind each API function.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StoreApi
{
    public sealed record Reply(int Code, object Body, string Location = null, string ContentType = null);

    public class Store
    {
        public class StoreSettings
        {
            public string Version, RegistrationType;
            public bool AnonymousCheckoutAllowed, RewardPointsEnabled, AllowLoginFacebook, AllowAnonymousReviews;
            public decimal PointsForPurchasesAmount, PointsExchangeRate, DiscountPercent, DiscountMinSubtotal;
            public int PointsForPurchasesPoints;
            public bool CompanyEnabled, CompanyRequired, StreetAddressEnabled, StreetAddressRequired, StreetAddress2Enabled, StreetAddress2Required, CityEnabled, CityRequired,
                ZipPostalCodeEnabled, ZipPostalCodeRequired, CountryEnabled, StateProvinceEnabled, PhoneEnabled, PhoneRequired, FaxEnabled, FaxRequired;
            public bool GenderEnabled, DateOfBirthEnabled, CustomerCompanyEnabled, CustomerPhoneEnabled, NewsletterEnabled, AllowCustomerReviews, FreeShippingNotificationEnabled, EmailAFriendEnabled;
        }
        public class Language { public int Id; public string Name, DateFormat; }
        public class Currency { public int Id; public string Name, Symbol; public decimal Rate; }
        public class Country { public int Id; public string Name; }
        public class Category { public int Id, ParentId; public string Name, SeName, Picture; public bool ShowOnHomePage; }
        public class Manufacturer { public int Id; public string Name, SeName, Picture; public bool ShowOnHomePage; }
        public class Spec { public int Id; public string Name; public List<Option> Options = new(); }
        public class Option { public int Id; public string Name; }
        public class Tier { public int Quantity; public decimal Price; }
        public class AttrValue { public int Id; public string Name, Rgb; public decimal PriceAdjustment; public bool PreSelected; }
        public class Attr { public int Id, ControlType; public string Name, TextPrompt; public bool Required; public List<AttrValue> Values = new(); }
        public class Product
        {
            public int Id, ManufacturerId; public int? Stock;
            public string Name, SeName, Sku, ShortDescription, FullDescription, GiftCard;
            public decimal Price, DiscountPercent;
            public bool Featured, New, FreeShipping, Hidden, Rental;
            public DateTime CreatedOn;
            public List<int> CategoryIds = new(), SpecOptionIds = new(), Related = new(), Grouped = new();
            public List<Tier> TierPrices = new(); public List<string> Pictures = new(); public List<Attr> Attributes = new();
        }
        public class Review { public int Id, ProductId, CustomerId, Rating; public string CustomerName, Title, ReviewText; public DateTime WrittenOn; }
        public class Address { public int Id; public int? CountryId; public string FirstName, LastName, Email, Company, StateProvinceName, City, Address1, Address2, ZipPostalCode, PhoneNumber, FaxNumber; }
        public class PointsEntry { public int Points; public string Message; public DateTime CreatedOn; }
        public class CartItem
        {
            public int Id, ProductId, Type, Quantity; public Dictionary<int, string> Attributes = new();
            public string RecipientName, RecipientEmail, SenderName, SenderEmail, Message; public DateTime? RentalStart, RentalEnd;
        }
        public class Customer
        {
            public int Id, LanguageId = 1, CurrencyId = 1;
            public string Email, Password, FirstName, LastName, FacebookId;
            public bool Registered, Active = true;
            public List<Address> Addresses = new(); public List<PointsEntry> Points = new(); public List<CartItem> Cart = new();
        }
        public class OrderLine { public int Id, ProductId, Quantity; public decimal UnitPrice; public string AttributeInfo; }
        public class Order { public int Id, CustomerId, CurrencyId; public decimal Rate, Discount; public string Status; public DateTime CreatedOn; public List<OrderLine> Lines = new(); }

        public StoreSettings Settings;
        public List<Language> Languages; public List<Currency> Currencies; public List<Country> Countries;
        public Dictionary<string, Dictionary<string, string>> Strings, Topics;
        public List<Category> Categories; public List<Manufacturer> Manufacturers; public List<Spec> Specs; public List<Product> Products;
        public List<Review> Reviews; public List<Customer> Customers; public List<Order> Orders;
        public string BaseUrl = "";
        public Dictionary<string, int> Tokens = new(), Cookies = new();
        readonly Dictionary<string, int> seq = new();

        public bool RewardPointsEnabled { get => Settings.RewardPointsEnabled; set => Settings.RewardPointsEnabled = value; }
        public bool AnonymousCheckoutAllowed { get => Settings.AnonymousCheckoutAllowed; set => Settings.AnonymousCheckoutAllowed = value; }
        public bool AllowLoginFacebook { get => Settings.AllowLoginFacebook; set => Settings.AllowLoginFacebook = value; }
        public string Version { get => Settings.Version; set => Settings.Version = value; }
        public string RegistrationType { get => Settings.RegistrationType; set => Settings.RegistrationType = value; }

        /// <summary>
        /// Reads the whole store from the embedded store.json into memory and writes nothing back,
        /// so every change lasts only as long as this object, unlike a nopCommerce store, which
        /// keeps its data in a database.
        /// </summary>
        public static Store Load()
        {
            using var s = typeof(Store).Assembly.GetManifestResourceStream("StoreApi.store.json");
            var st = JsonSerializer.Deserialize<Store>(s, new JsonSerializerOptions { IncludeFields = true });
            foreach (var l in st.Orders.SelectMany(o => o.Lines)) l.Id = st.NewId("line", 0);
            return st;
        }

        int NewId(string kind, int floor) { seq.TryGetValue(kind, out var n); seq[kind] = n = Math.Max(n, floor) + 1; return n; }
        static int MaxId(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max();

        public string NewToken(Customer c) { var t = Guid.NewGuid().ToString("N"); Tokens[t] = c.Id; return t; }
        public string NewGuestToken() { var c = new Customer { Id = NewId("customer", MaxId(Customers.Select(x => x.Id))) }; Customers.Add(c); return NewToken(c); }
        public Customer CustomerByToken(string token) => token != null && Tokens.TryGetValue(token, out var id) ? Customers.FirstOrDefault(c => c.Id == id) : null;
        public Customer CustomerByCookie(string cookie) => cookie != null && Cookies.TryGetValue(cookie, out var id) ? Customers.FirstOrDefault(c => c.Id == id) : null;
        Product P(int id) => Products.FirstOrDefault(p => p.Id == id);

        #region json and text helpers
        static string Str(JsonNode n) => n is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;
        static int Int(JsonNode n) => int.TryParse(Str(n), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
        static bool Bool(JsonNode n) => string.Equals(Str(n), "true", StringComparison.OrdinalIgnoreCase);
        static List<int> Ints(JsonNode n) => n is JsonArray a ? a.Select(Int).ToList() : new List<int>();
        static bool Empty(string s) => string.IsNullOrWhiteSpace(s);
        static bool Eq(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        static bool IsEmail(string s) => s != null && Regex.IsMatch(s.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        static string Html(string s) => WebUtility.HtmlEncode(s ?? "");
        static object Val(int status, string value) => new { Status = status, Value = value };
        static Reply Ok(object body) => new(200, body);
        static Reply Bad(string value) => new(200, Val(400, value));
        static Reply Done(string value) => new(200, Val(200, value));
        public static string HtmlPage(string title, string body) => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Html(title)}</title></head><body><h1>{Html(title)}</h1>{body}</body></html>";
        #endregion

        #region money, pictures, models
        Currency Cur(Customer c) => Currencies.FirstOrDefault(x => x.Id == c.CurrencyId) ?? Currencies[0];
        Language Lang(Customer c) => Languages.FirstOrDefault(x => x.Id == c.LanguageId) ?? Languages[0];
        static string Fmt(decimal usd, Currency cur, decimal rate) { var v = Math.Round(usd * rate, 2); return (v < 0 ? "-" : "") + cur.Symbol + Math.Abs(v).ToString("#,##0.00", CultureInfo.InvariantCulture); }
        string Fmt(decimal usd, Customer c) => Fmt(usd, Cur(c), Cur(c).Rate);
        string Url(string path) => path.Contains("://") ? path : BaseUrl + "/" + path;
        object Pic(string path) => new { ImageUrl = Url(path ?? "images/default.png"), FullSizeImageUrl = Url(path ?? "images/default.png") };
        IEnumerable<Product> Assoc(Product p) => p.Grouped.Select(P).Where(x => x != null);
        decimal Base(Product p) => p.Grouped.Count > 0 ? Assoc(p).Select(Base).DefaultIfEmpty(0).Min()
            : p.DiscountPercent > 0 ? Math.Round(p.Price * (100 - p.DiscountPercent) / 100, 2) : p.Price;
        string ManName(Product p) => Manufacturers.FirstOrDefault(m => m.Id == p.ManufacturerId)?.Name;
        string Stock(Product p) => p.Stock == null ? "" : p.Stock == 0 ? "Out of stock" : $"{p.Stock} in stock";

        object PriceModel(Product p, Customer c)
        {
            var per = p.Rental ? " per day" : "";
            if (p.Grouped.Count > 0) return new { Price = "From " + Fmt(Base(p), c), PriceWithDiscount = (string)null };
            return new
            {
                Price = Fmt(p.Price, c) + per,
                PriceWithDiscount = p.DiscountPercent > 0 ? Fmt(Base(p), c) + per : null
            };
        }

        object ReviewOverview(Product p)
        {
            var r = Reviews.Where(x => x.ProductId == p.Id).ToList();
            // RatingSum: the average rating 0..5 (the app draws it against MaxRating 5)
            return new { RatingSum = r.Count == 0 ? 0 : (int)Math.Round(r.Average(x => x.Rating), MidpointRounding.AwayFromZero), TotalReviews = r.Count, Settings.AllowCustomerReviews };
        }

        object Overview(Product p, Customer c) => new
        {
            p.Id, p.Name, MarkAsNew = p.New, ProductPrice = PriceModel(p, c), DefaultPictureModel = Pic(p.Pictures.FirstOrDefault()),
            ReviewOverviewModel = ReviewOverview(p), IsPlaceHolder = false, Manufacturer = ManName(p), DisplayAddToCart = p.Grouped.Count == 0, DisplayAddToWishlist = p.Grouped.Count == 0
        };

        object Details(Product p, Customer c) => new
        {
            p.Id, p.Name, p.SeName, p.ShortDescription, p.FullDescription, StockAvailability = Stock(p), IsRental = p.Rental, IsFreeShipping = p.FreeShipping,
            Settings.FreeShippingNotificationEnabled, Settings.EmailAFriendEnabled,
            DefaultPictureModel = Pic(p.Pictures.FirstOrDefault()),
            PictureModels = p.Pictures.Select(Pic).ToList(),
            ProductPrice = PriceModel(p, c),
            AddToCart = new { EnteredQuantity = 1, DisableBuyButton = p.Grouped.Count > 0 || p.Stock == 0, DisableWishlistButton = p.Grouped.Count > 0 },
            GiftCard = new { IsGiftCard = p.GiftCard != null, GiftCardType = p.GiftCard },
            ProductAttributes = p.Attributes.Select(a => new
            {
                a.Id, a.Name, a.TextPrompt,
                AttributeControlType = a.ControlType,
                Values = a.Values.Select(v => new { v.Id, v.Name, ColorSquaresRgb = v.Rgb, PriceAdjustment = v.PriceAdjustment == 0 ? null : "+" + Fmt(v.PriceAdjustment, c), IsPreSelected = v.PreSelected }).ToList()
            }).ToList(),
            ProductSpecifications = p.SpecOptionIds.Select(SpecOf).Where(x => x.s != null)
                .Select(x => new { SpecificationAttributeName = x.s.Name, ValueRaw = x.o.Name }).ToList(),
            TierPrices = p.TierPrices.Select(t => new { Price = Fmt(t.Price, c), t.Quantity }).ToList(),
            ProductReviewOverview = ReviewOverview(p),
            Manufacturers = ManName(p) == null ? new List<string>() : new List<string> { ManName(p) },
            AssociatedProductsIds = p.Grouped.Select(i => i.ToString()).ToList()
        };

        (Spec s, Option o) SpecOf(int optionId) { var s = Specs.FirstOrDefault(x => x.Options.Any(o => o.Id == optionId)); return (s, s?.Options.First(o => o.Id == optionId)); }

        object CategoryOut(Category x) => new
        {
            x.Id, x.Name, ImageUrl = Url(x.Picture ?? "images/default.png"), FullSizeImageUrl = Url(x.Picture ?? "images/default.png"),
            HasChildren = Categories.Any(k => k.ParentId == x.Id), IsPlaceHolder = false
        };
        #endregion

        #region search
        HashSet<int> WithChildren(IEnumerable<int> ids)
        {
            var all = new HashSet<int>(ids); int n;
            do { n = all.Count; foreach (var k in Categories.Where(k => all.Contains(k.ParentId)).ToList()) all.Add(k.Id); } while (all.Count != n);
            return all;
        }

        IEnumerable<Product> Find(JsonNode s, bool specs)
        {
            var q = Products.Where(p => !p.Hidden);
            var kw = Str(s?["Keywords"])?.Trim();
            if (!Empty(kw))
            {
                bool d = Bool(s["SearchDescriptions"]);
                bool Has(string t) => t != null && t.Contains(kw, StringComparison.OrdinalIgnoreCase);
                q = q.Where(p => Has(p.Name) || Eq(p.Sku, kw) || d && (Has(p.ShortDescription) || Has(p.FullDescription)));
            }
            var cats = Ints(s?["CategoryIds"]);
            if (cats.Count > 0 && !cats.Contains(0)) { var all = WithChildren(cats); q = q.Where(p => p.CategoryIds.Any(all.Contains)); }
            int man = Int(s?["ManufacturerId"]);
            if (man > 0) q = q.Where(p => p.ManufacturerId == man);
            if (Bool(s?["MarkedAsNewOnly"])) q = q.Where(p => p.New);
            if (Bool(s?["FeaturedProducts"])) q = q.Where(p => p.Featured);
            var picked = specs ? Ints(s?["FilteredSpecIds"]) : new List<int>();
            if (picked.Count > 0) q = q.Where(p => picked.All(p.SpecOptionIds.Contains));
            return q;
        }

        List<Product> Search(JsonNode s)
        {
            var q = Find(s, true);
            q = (Str(s?["OrderBy"]) ?? "") switch
            {
                "NameAsc" or "5" => q.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase),
                "NameDesc" or "6" => q.OrderByDescending(p => p.Name, StringComparer.OrdinalIgnoreCase),
                "PriceAsc" or "10" => q.OrderBy(Base).ThenBy(p => p.Id),
                "PriceDesc" or "11" => q.OrderByDescending(Base).ThenBy(p => p.Id),
                "CreatedOn" or "15" => q.OrderByDescending(p => p.CreatedOn).ThenBy(p => p.Id),
                _ => q.OrderBy(p => p.Id)
            };
            int size = Int(s?["PageSize"]), index = Int(s?["PageIndex"]);
            return (size > 0 ? q.Skip(Math.Max(0, index) * size).Take(size) : q).ToList();
        }

        object Filters(JsonNode s) => new
        {
            value = Find(s, false).SelectMany(p => p.SpecOptionIds).Distinct().Select(SpecOf).Where(x => x.s != null).OrderBy(x => x.s.Id).ThenBy(x => x.o.Id)
                .Select(x => new { SpecificationAttributeId = x.s.Id, SpecificationAttributeName = x.s.Name, SpecificationAttributeOptionId = x.o.Id.ToString(), SpecificationAttributeOptionName = x.o.Name }).ToList()
        };
        #endregion

        #region cart
        int Days(CartItem i) => i.RentalStart.HasValue && i.RentalEnd.HasValue ? Math.Max(1, (i.RentalEnd.Value - i.RentalStart.Value).Days) : 1;

        decimal Unit(CartItem i, Product p)
        {
            var price = Base(p);
            var tier = p.TierPrices.Where(t => t.Quantity <= i.Quantity).OrderByDescending(t => t.Quantity).FirstOrDefault();
            if (tier != null && tier.Price < price) price = tier.Price;
            foreach (var a in p.Attributes)
                if (a.ControlType is not (4 or 10) && i.Attributes.TryGetValue(a.Id, out var raw))
                    price += a.Values.Where(v => raw.Split(',').Contains(v.Id.ToString())).Sum(v => v.PriceAdjustment);
            return p.Rental ? price * Days(i) : price;
        }

        string Info(CartItem i, Product p, Func<decimal, string> fmt)
        {
            var parts = new List<string>();
            foreach (var a in p.Attributes)
            {
                if (!i.Attributes.TryGetValue(a.Id, out var raw)) continue;
                if (a.ControlType is 4 or 10) { parts.Add($"{Html(a.Name)}: {Html(raw)}"); continue; }
                foreach (var v in a.Values.Where(v => raw.Split(',').Contains(v.Id.ToString())))
                    parts.Add($"{Html(a.Name)}: {Html(v.Name)}" + (v.PriceAdjustment != 0 ? $" [+{fmt(v.PriceAdjustment)}]" : ""));
            }
            if (p.GiftCard == "Virtual") { parts.Add($"From: {Html(i.SenderName)} &lt;{Html(i.SenderEmail)}&gt;"); parts.Add($"For: {Html(i.RecipientName)} &lt;{Html(i.RecipientEmail)}&gt;"); }
            else if (p.GiftCard != null) { parts.Add($"From: {Html(i.SenderName)}"); parts.Add($"For: {Html(i.RecipientName)}"); }
            if (p.Rental && i.RentalStart.HasValue)
            {
                parts.Add("Start date: " + i.RentalStart.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                parts.Add("End date: " + i.RentalEnd.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            }
            return string.Join("<br />", parts);
        }

        static List<string> Warnings(CartItem i, Product p) =>
            p.Stock == 0 ? new List<string> { "Out of stock" }
            : p.Stock < i.Quantity ? new List<string> { $"Your quantity exceeds stock on hand. The maximum quantity that can be added is {p.Stock}." } : new List<string>();

        static string Key(CartItem i) => $"{i.Type}|{i.ProductId}|{string.Join(";", i.Attributes.OrderBy(k => k.Key).Select(k => k.Key + "=" + k.Value))}|{i.RecipientName}|{i.RecipientEmail}|{i.SenderName}|{i.SenderEmail}|{i.Message}|{i.RentalStart}|{i.RentalEnd}";

        void Put(Customer c, CartItem item)
        {
            var same = c.Cart.FirstOrDefault(x => x != item && Key(x) == Key(item));
            if (same != null) { same.Quantity += item.Quantity; c.Cart.Remove(item); return; }
            if (item.Id == 0) item.Id = NewId("item", MaxId(Customers.SelectMany(x => x.Cart).Select(x => x.Id)));
            if (!c.Cart.Contains(item)) c.Cart.Add(item);
        }

        Reply AddToCart(Customer c, JsonNode cart)
        {
            var p = P(Int(cart?["ProductId"])); int type = Int(cart?["ShoppingCartTypeId"]);
            if (p == null) return Bad("Product not found");
            if (type != 1 && type != 2) return Bad("Unknown shopping cart type");
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in cart["Form"] as JsonArray ?? new JsonArray()) form[Str(f?["Key"]) ?? ""] = Str(f?["Value"])?.Trim();
            string F(string k) => form.TryGetValue(k, out var v) ? v : null;
            var errors = new List<string>();
            var item = new CartItem { ProductId = p.Id, Type = type };
            if (p.Grouped.Count > 0) errors.Add("This is a grouped product: add one of its products instead.");
            var q = F($"addtocart_{p.Id}.EnteredQuantity");
            item.Quantity = Empty(q) ? 1 : int.TryParse(q, out var qi) ? qi : 0;
            if (item.Quantity <= 0) errors.Add("Quantity should be positive");
            foreach (var a in p.Attributes)
            {
                var raw = F("product_attribute_" + a.Id) ?? "";
                if (a.ControlType is 4 or 10) { if (raw != "") item.Attributes[a.Id] = raw; else if (a.Required) errors.Add($"Please enter {a.Name}"); continue; }
                var ids = raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
                if (a.ControlType != 3) ids = ids.Take(1).ToList();
                if (ids.Any(x => !a.Values.Any(v => v.Id.ToString() == x))) errors.Add($"{a.Name}: the selected value does not exist");
                else if (ids.Count > 0) item.Attributes[a.Id] = string.Join(",", ids);
                else if (a.Required) errors.Add($"Please select {a.Name}");
            }
            if (p.GiftCard != null)
            {
                item.RecipientName = F($"giftcard_{p.Id}.RecipientName"); item.RecipientEmail = F($"giftcard_{p.Id}.RecipientEmail");
                item.SenderName = F($"giftcard_{p.Id}.SenderName"); item.SenderEmail = F($"giftcard_{p.Id}.SenderEmail"); item.Message = F($"giftcard_{p.Id}.Message");
                if (Empty(item.RecipientName)) errors.Add("Enter valid recipient name");
                if (p.GiftCard == "Virtual" && !IsEmail(item.RecipientEmail)) errors.Add("Enter valid recipient email");
                if (Empty(item.SenderName)) errors.Add("Enter valid sender name");
                if (p.GiftCard == "Virtual" && !IsEmail(item.SenderEmail)) errors.Add("Enter valid sender email");
            }
            if (p.Rental)
            {
                bool D(string k, out DateTime d) => DateTime.TryParseExact(F(k + p.Id), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
                bool hs = D("rental_start_date_", out var s), he = D("rental_end_date_", out var e);
                if (!hs) errors.Add("Enter rental start date");
                if (!he) errors.Add("Enter rental end date");
                if (hs && he && s > e) errors.Add("Rental start date should be less than end date");
                if (hs && s < DateTime.Today) errors.Add("Rental start date should be the future date");
                if (hs) item.RentalStart = s;
                if (he) item.RentalEnd = e;
            }
            if (type == 1 && p.Stock == 0) errors.Add("Out of stock");
            if (errors.Count > 0) return Bad(string.Join(",", errors));
            Put(c, item);
            return Done(type == 1 ? "The product has been added to your shopping cart" : "The product has been added to your wishlist");
        }

        object CartItems(Customer c, int type) => new
        {
            Items = c.Cart.Where(i => i.Type == type).Select(i =>
            {
                var p = P(i.ProductId); var u = Unit(i, p);
                return new
                {
                    i.Id, ProductId = p.Id, ProductName = p.Name, Picture = Pic(p.Pictures.FirstOrDefault()), UnitPrice = Fmt(u, c), SubTotal = Fmt(u * i.Quantity, c),
                    i.Quantity, AllowedQuantities = new object[0], AttributeInfo = Info(i, p, x => Fmt(x, c)), Warnings = Warnings(i, p)
                };
            }).ToList()
        };

        (decimal sub, decimal discount) Totals(Customer c)
        {
            var sub = c.Cart.Where(i => i.Type == 1).Sum(i => Unit(i, P(i.ProductId)) * i.Quantity);
            var d = Settings.DiscountPercent > 0 && sub > 0 && sub >= Settings.DiscountMinSubtotal ? Math.Round(sub * Settings.DiscountPercent / 100, 2) : 0;
            return (sub, d);
        }

        void Migrate(Customer from, Customer to)
        {
            if (from == to || from.Registered) return;
            foreach (var i in from.Cart.ToList()) { from.Cart.Remove(i); Put(to, i); }
        }

        // The store's web checkout: confirms the cart of the cookie's customer as an order.
        public Reply Checkout(string cookie)
        {
            var c = CustomerByCookie(cookie);
            if (c == null) return new(401, HtmlPage("Checkout", "<p>Your session has expired. Please start the checkout from the app again.</p>"), null, "text/html");
            if (!c.Registered && !Settings.AnonymousCheckoutAllowed) return new(403, HtmlPage("Checkout", "<p>Anonymous checkout is not allowed. Please log in.</p>"), null, "text/html");
            var items = c.Cart.Where(i => i.Type == 1).ToList();
            if (items.Count == 0) return new(200, HtmlPage("Shopping cart", "<p>Your Shopping Cart is empty!</p>"), null, "text/html");
            var warn = items.SelectMany(i => Warnings(i, P(i.ProductId))).ToList();
            if (warn.Count > 0) return new(200, HtmlPage("Shopping cart", string.Concat(warn.Select(w => $"<p class=\"warning\">{Html(w)}</p>"))), null, "text/html");
            var (sub, d) = Totals(c); var cur = Cur(c);
            // The order is placed at once from the cart, with no billing or shipping address,
            // shipping method or payment step, unlike nopCommerce's web checkout.
            var o = new Order { Id = NewId("order", MaxId(Orders.Select(x => x.Id))), CustomerId = c.Id, CurrencyId = cur.Id, Rate = cur.Rate, Discount = d, Status = "Pending", CreatedOn = DateTime.Now };
            foreach (var i in items)
            {
                var p = P(i.ProductId);
                o.Lines.Add(new OrderLine { Id = NewId("line", 0), ProductId = p.Id, Quantity = i.Quantity, UnitPrice = Unit(i, p), AttributeInfo = Info(i, p, x => Fmt(x, cur, cur.Rate)) });
                if (p.Stock.HasValue) p.Stock -= i.Quantity;
            }
            Orders.Add(o);
            c.Cart.RemoveAll(i => i.Type == 1);
            if (c.Registered && Settings.RewardPointsEnabled && Settings.PointsForPurchasesAmount > 0)
            {
                int pts = (int)Math.Floor((sub - d) / Settings.PointsForPurchasesAmount) * Settings.PointsForPurchasesPoints;
                if (pts > 0) c.Points.Add(new PointsEntry { Points = pts, Message = $"Earned reward points for order #{o.Id}", CreatedOn = DateTime.Now });
            }
            return new(302, null, "/checkout/completed/" + o.Id);
        }

        public Reply Completed(int id) => Orders.Any(o => o.Id == id)
            ? new(200, HtmlPage("Thank you", $"<p>Your order has been successfully processed!</p><p>Order number: {id}</p>"), null, "text/html")
            : new(404, HtmlPage("Not found", "<p>No such order.</p>"), null, "text/html");
        #endregion

        #region customers
        Reply Login(Customer c, JsonNode b)
        {
            string pwd;
            try { pwd = Encoding.UTF8.GetString(Convert.FromBase64String(Str(b?["Password"]) ?? "")); } catch (FormatException) { return Bad("The credentials provided are incorrect"); }
            var u = Customers.FirstOrDefault(x => x.Registered && Eq(x.Email, Str(b?["Login"])));
            if (u == null) return Bad("No customer account found");
            if (!u.Active) return Bad("Customer account is not active");
            if (u.Password != pwd) return Bad("The credentials provided are incorrect");
            Migrate(c, u);
            return Done(NewToken(u));
        }

        static int RegType(string s) => s switch { "EmailValidation" => 2, "AdminApproval" => 3, "Disabled" => 4, _ => 1 };

        Reply Register(Customer c, JsonNode r)
        {
            int type = RegType(Settings.RegistrationType);
            var e = new List<string>();
            string email = Str(r?["Email"])?.Trim(), pwd = Str(r?["Password"]);
            if (type == 4) e.Add("Registration not allowed.");
            if (Empty(Str(r?["FirstName"]))) e.Add("First name is required.");
            if (Empty(Str(r?["LastName"]))) e.Add("Last name is required.");
            if (Empty(email)) e.Add("Email is required.");
            else if (!IsEmail(email)) e.Add("Wrong email");
            else if (Customers.Any(x => x.Registered && Eq(x.Email, email))) e.Add("The specified email already exists");
            if (Empty(pwd)) e.Add("Password is required.");
            else if (pwd.Length < 6) e.Add("Password must have at least 6 characters.");
            if (pwd != Str(r?["ConfirmPassword"])) e.Add("The password and confirmation password do not match.");
            if (e.Count > 0) return Ok(new { Success = false, RegistrationType = type, Token = (string)null, Errors = e });
            var u = c.Registered ? new Customer { Id = NewId("customer", MaxId(Customers.Select(x => x.Id))) } : c;
            if (u != c) Customers.Add(u);
            // With EmailValidation or AdminApproval the account is left inactive and no activation
            // email goes out, unlike nopCommerce, which emails the activation link for email
            // validation.
            u.Registered = true; u.Active = type == 1; u.Email = email; u.Password = pwd;
            u.FirstName = Str(r["FirstName"]).Trim(); u.LastName = Str(r["LastName"]).Trim();
            return Ok(new { Success = true, RegistrationType = type, Token = type == 1 ? NewToken(u) : null, Errors = new List<string>() });
        }

        Reply Facebook(Customer c, JsonNode f)
        {
            object Fail(string m) => new { SuccessLogin = false, Token = (string)null, Errors = m };
            if (!Settings.AllowLoginFacebook) return Ok(Fail("Facebook login is not allowed"));
            string fid = Str(f?["FacebookId"]), email = Str(f?["Email"])?.Trim();
            if (Empty(fid)) return Ok(Fail("Facebook id is required"));
            var u = Customers.FirstOrDefault(x => x.FacebookId == fid) ?? Customers.FirstOrDefault(x => x.Registered && Eq(x.Email, email));
            if (u == null)
            {
                if (!IsEmail(email)) return Ok(Fail("Email is required"));
                u = c.Registered ? new Customer { Id = NewId("customer", MaxId(Customers.Select(x => x.Id))) } : c;
                if (u != c) Customers.Add(u);
                u.Registered = true; u.Email = email;
            }
            else if (!u.Active) return Ok(Fail("Customer account is not active"));
            else Migrate(c, u);
            u.FacebookId = fid;
            if (Empty(u.FirstName)) u.FirstName = Str(f["FirstName"]);
            if (Empty(u.LastName)) u.LastName = Str(f["LastName"]);
            return Ok(new { SuccessLogin = true, Token = NewToken(u), Errors = (string)null });
        }

        Reply ChangePassword(Customer c, JsonNode p)
        {
            if (!c.Registered) return Bad("Customer is not registered");
            var e = new List<string>();
            string np = Str(p?["NewPassword"]);
            if (c.Password != Str(p?["OldPassword"])) e.Add("Old password doesn't match");
            if (Empty(np) || np.Length < 6) e.Add("Password must have at least 6 characters.");
            if (np != Str(p?["ConfirmNewPassword"])) e.Add("The new password and confirmation password do not match.");
            if (e.Count > 0) return Bad(string.Join("\n", e));
            c.Password = np;
            return Done("Password was changed");
        }

        Reply InfoEdit(Customer c, JsonNode m)
        {
            if (!c.Registered) return Bad("Customer is not registered");
            var e = new List<string>();
            string email = Str(m?["Email"])?.Trim();
            if (Empty(Str(m?["FirstName"]))) e.Add("First name is required.");
            if (Empty(Str(m?["LastName"]))) e.Add("Last name is required.");
            if (!IsEmail(email)) e.Add("Wrong email");
            else if (Customers.Any(x => x != c && x.Registered && Eq(x.Email, email))) e.Add("The e-mail address is already in use");
            if (e.Count > 0) return Bad(string.Join("\n", e));
            c.FirstName = Str(m["FirstName"]).Trim(); c.LastName = Str(m["LastName"]).Trim(); c.Email = email;
            return Done("Customer info was changed");
        }

        object AddressOut(Address d)
        {
            var s = Settings;
            return new
            {
                d.Id, d.FirstName, d.LastName, d.Email, s.CompanyEnabled, s.CompanyRequired, d.Company, s.CountryEnabled, d.CountryId,
                CountryName = Countries.FirstOrDefault(x => x.Id == d.CountryId)?.Name, s.StateProvinceEnabled, d.StateProvinceName, s.CityEnabled, s.CityRequired, d.City,
                s.StreetAddressEnabled, s.StreetAddressRequired, d.Address1, s.StreetAddress2Enabled, s.StreetAddress2Required, d.Address2,
                s.ZipPostalCodeEnabled, s.ZipPostalCodeRequired, d.ZipPostalCode, s.PhoneEnabled, s.PhoneRequired, d.PhoneNumber, s.FaxEnabled, s.FaxRequired, d.FaxNumber,
                AvailableCountries = Countries.Select(x => new { Text = x.Name, Value = x.Id.ToString() }).ToList()
            };
        }

        Reply SaveAddress(Customer c, JsonNode a, bool add)
        {
            var s = Settings; var e = new List<string>();
            void Req(bool on, string key, string label) { if (on && Empty(Str(a?[key]))) e.Add(label + " is required."); }
            Address d = null;
            if (!add && (d = c.Addresses.FirstOrDefault(x => x.Id == Int(a?["Id"]))) == null) return Bad("Address not found");
            Req(true, "FirstName", "First name"); Req(true, "LastName", "Last name"); Req(true, "Email", "Email");
            if (!Empty(Str(a?["Email"])) && !IsEmail(Str(a["Email"]))) e.Add("Wrong email");
            Req(s.CompanyEnabled && s.CompanyRequired, "Company", "Company");
            Req(s.StreetAddressEnabled && s.StreetAddressRequired, "Address1", "Street address");
            Req(s.StreetAddress2Enabled && s.StreetAddress2Required, "Address2", "Street address 2");
            Req(s.CityEnabled && s.CityRequired, "City", "City");
            Req(s.ZipPostalCodeEnabled && s.ZipPostalCodeRequired, "ZipPostalCode", "Zip / postal code");
            Req(s.PhoneEnabled && s.PhoneRequired, "PhoneNumber", "Phone number");
            Req(s.FaxEnabled && s.FaxRequired, "FaxNumber", "Fax number");
            if (s.CountryEnabled && !Countries.Any(x => x.Id == Int(a?["CountryId"]))) e.Add("Country is required.");
            if (e.Count > 0) return Bad(string.Join("\n", e));
            if (add) { d = new Address { Id = NewId("address", MaxId(Customers.SelectMany(x => x.Addresses).Select(x => x.Id))) }; c.Addresses.Add(d); }
            d.FirstName = Str(a["FirstName"]); d.LastName = Str(a["LastName"]); d.Email = Str(a["Email"]); d.Company = Str(a["Company"]);
            d.CountryId = Int(a["CountryId"]) > 0 ? Int(a["CountryId"]) : null; d.StateProvinceName = Str(a["StateProvinceName"]); d.City = Str(a["City"]);
            d.Address1 = Str(a["Address1"]); d.Address2 = Str(a["Address2"]); d.ZipPostalCode = Str(a["ZipPostalCode"]); d.PhoneNumber = Str(a["PhoneNumber"]); d.FaxNumber = Str(a["FaxNumber"]);
            return Done(d.Id.ToString());
        }

        object RewardPoints(Customer c)
        {
            int bal = 0; var hist = new List<object>();
            foreach (var e in c.Points) { bal += e.Points; hist.Add(new { e.Points, PointsBalance = bal, e.Message, e.CreatedOn }); }
            hist.Reverse();
            return new { RewardPointsBalance = bal, RewardPointsAmount = Fmt(bal * Settings.PointsExchangeRate, c), RewardPoints = hist };
        }

        string OF(Order o, decimal usd) => Fmt(usd, Currencies.FirstOrDefault(x => x.Id == o.CurrencyId) ?? Currencies[0], o.Rate);
        decimal Sub(Order o) => o.Lines.Sum(l => l.UnitPrice * l.Quantity);

        object OrderOut(Order o) => new
        {
            o.Id, CustomOrderNumber = o.Id.ToString(), OrderStatus = o.Status, o.CreatedOn,
            Items = o.Lines.Select(l => new { l.Id, ProductName = P(l.ProductId)?.Name, l.AttributeInfo, UnitPrice = OF(o, l.UnitPrice), l.Quantity, SubTotal = OF(o, l.UnitPrice * l.Quantity) }).ToList(),
            OrderSubtotal = OF(o, Sub(o)), OrderTotalDiscount = o.Discount > 0 ? OF(o, -o.Discount) : null, OrderTotal = OF(o, Sub(o) - o.Discount)
        };
        #endregion

        public object Slug(string slug)
        {
            var p = Products.FirstOrDefault(x => Eq(x.SeName, slug));
            if (p != null) return new { EntityId = p.Id, EntityName = p.Name, EntityType = "Product" };
            var k = Categories.FirstOrDefault(x => Eq(x.SeName, slug));
            if (k != null) return new { EntityId = k.Id, EntityName = k.Name, EntityType = "Category" };
            var m = Manufacturers.FirstOrDefault(x => Eq(x.SeName, slug));
            return m == null ? null : new { EntityId = m.Id, EntityName = m.Name, EntityType = "Manufacturer" };
        }

        // One mobile API function: fn is e.g. "Customer.GetOrderById", args its (...) arguments and query values, b the JSON body.
        public Reply Call(string fn, Dictionary<string, string> args, JsonNode b, string token)
        {
            var c = CustomerByToken(token);
            if (c == null) return new(401, null);
            string A(string k) => args.TryGetValue(k, out var v) ? v : null;
            int AI(string k) => int.TryParse(A(k), out var v) ? v : 0;
            switch (fn)
            {
                case "Customer.Login": return Login(c, b);
                case "Customer.LoginByFacebook": return Facebook(c, b?["facebook"]);
                case "Common.AllowLoginFacebook": return Ok(new { value = Settings.AllowLoginFacebook });
                case "Common.RewardPointsEnabled": return Ok(new { value = Settings.RewardPointsEnabled });
                case "ShoppingCart.AnonymousCheckoutAllowed": return Ok(new { value = Settings.AnonymousCheckoutAllowed });
                case "Customer.CurrentCustomerIsRegister": return Ok(new { value = c.Registered });
                case "Customer.PrepareRegister":
                    return Ok(new
                    {
                        FirstName = "", LastName = "", Email = "", Password = (string)null, ConfirmPassword = (string)null, Settings.GenderEnabled, Gender = (string)null,
                        Settings.DateOfBirthEnabled, DateOfBirthDay = (int?)null, DateOfBirthMonth = (int?)null, DateOfBirthYear = (int?)null,
                        CompanyEnabled = Settings.CustomerCompanyEnabled, Company = (string)null, PhoneEnabled = Settings.CustomerPhoneEnabled, Phone = (string)null, Settings.NewsletterEnabled, Newsletter = false
                    });
                case "Default.Register": return Register(c, b?["register"]);
                case "Default.PasswordRecovery":
                    // Only checks that a registered customer has this email and sends no message,
                    // unlike nopCommerce, which emails a password recovery link.
                    return Customers.Any(x => x.Registered && Eq(x.Email, Str(b?["email"]))) ? Done("Email with instructions has been sent to you.") : Bad("Email not found.");
                case "Default.ChangePassword": return ChangePassword(c, b?["password"]);
                case "Info": return Ok(new { c.FirstName, c.LastName, c.Email });
                case "Default.InfoEdit": return InfoEdit(c, b);
                case "Customer.PrepareAddress": return Ok(new { Address = AddressOut(new Address()) });
                case "Customer.Addresses": return Ok(new { Addresses = c.Addresses.Select(AddressOut).ToList() });
                case "Default.AddressAdd": return SaveAddress(c, b?["address"]?["Address"], true);
                case "Default.AddressEdit": return SaveAddress(c, b?["address"]?["Address"], false);
                case "Default.AddressDelete":
                    var ad = c.Addresses.FirstOrDefault(x => x.Id == Int(b?["addressId"]));
                    if (ad == null) return new(404, Val(404, "Address not found"));
                    c.Addresses.Remove(ad); return Done("Address deleted");
                case "Common.GetLanguages": return Ok(new { value = Languages.Select(l => new { l.Id, l.Name }).ToList() });
                case "Customer.GetWorkingLanguage": return Ok(new { value = Lang(c).Id.ToString() });
                case "Common.SetLanguage":
                    var lang = Languages.FirstOrDefault(l => l.Id == Int(b?["langid"]));
                    if (lang == null) return Bad("Language not found");
                    c.LanguageId = lang.Id; return Done(lang.Name);
                case "Common.GetResourceString":
                    return Ok(new { value = (Strings.TryGetValue(A("langid") ?? "", out var rs) ? rs : new Dictionary<string, string>()).Select(x => new { Name = x.Key, Value = x.Value }).ToList() });
                case "Common.GetCurrencies": return Ok(new { value = Currencies.Select(x => new { x.Id, x.Name }).ToList() });
                case "Customer.GetWorkingCurrency": return Ok(new { value = Cur(c).Id.ToString() });
                case "Common.SetCurrency":
                    var cur = Currencies.FirstOrDefault(x => x.Id == Int(b?["currencyid"]));
                    if (cur == null) return Bad("Currency not found");
                    c.CurrencyId = cur.Id; return Done(cur.Name);
                case "Common.GetTopicBySystemName":
                    if (!Topics.TryGetValue(A("systemname") ?? "", out var t)) return new(404, new { value = (string)null });
                    return Ok(new { value = t.TryGetValue(Lang(c).Id.ToString(), out var h) ? h : t.Values.First() });
                case "Categories.HomepageCategories": return Ok(new { value = Categories.Where(x => x.ShowOnHomePage).Select(CategoryOut).ToList() });
                case "Categories.CategoriesByParentId": return Ok(new { value = Categories.Where(x => x.ParentId == Int(b?["parentId"])).Select(CategoryOut).ToList() });
                case "Categories.HomepageManufacturers":
                    return Ok(new { value = Manufacturers.Where(m => m.ShowOnHomePage).Select(m => new { Id = m.Id.ToString(), m.Name, FullSizeImageUrl = Url(m.Picture ?? "images/default.png"), IsPlaceHolder = false }).ToList() });
                case "Categories.GetAllManufacturers": return Ok(new { value = Manufacturers.Select(m => new { m.Id, m.Name, ImageUrl = Url(m.Picture ?? "images/default.png") }).ToList() });
                case "Products.HomepageProducts": return Ok(new { value = Products.Where(p => p.Featured && !p.Hidden).Select(p => Overview(p, c)).ToList() });
                case "Products.GetProductById":
                    var pr = P(AI("productId"));
                    return pr == null ? new(404, new { }) : Ok(Details(pr, c));
                case "Products.GetProductBySku":
                    var ps = Products.FirstOrDefault(p => !Empty(A("sku")) && Eq(p.Sku, A("sku")));
                    return ps == null ? new(404, "") : Ok(Details(ps, c));
                case "Products.RelatedProducts":
                    return Ok(new { value = (P(AI("Id"))?.Related ?? new List<int>()).Select(P).Where(p => p != null && !p.Hidden).Select(p => Overview(p, c)).ToList() });
                case "Products.SearchProducts": return Ok(new { value = Search(b?["search"]).Select(p => Overview(p, c)).ToList() });
                case "Categories.GetFilterProducts": return Ok(Filters(b?["search"]));
                case "Products.ProductReviews":
                    var df = Lang(c).DateFormat ?? "d";
                    return Ok(new
                    {
                        value = Reviews.Where(r => r.ProductId == Int(b?["productId"])).OrderByDescending(r => r.WrittenOn).ThenByDescending(r => r.Id)
                            .Select(r => new { r.Id, r.CustomerName, r.Title, r.ReviewText, r.Rating, WrittenOnStr = r.WrittenOn.ToString(df, CultureInfo.InvariantCulture) }).ToList()
                    });
                case "Products.AddProductReview":
                    var rp = P(Int(b?["ProductId"])); var re = new List<string>();
                    if (rp == null) return new(200, Val(400, "Product not found"));
                    if (!c.Registered && !Settings.AllowAnonymousReviews) re.Add("Only registered customers can write reviews");
                    if (Empty(Str(b?["Title"]))) re.Add("Review title is required.");
                    if (Empty(Str(b?["ReviewText"]))) re.Add("Review text is required.");
                    if (Int(b?["Rating"]) is < 1 or > 5) re.Add("Rating must be between 1 and 5.");
                    if (re.Count > 0) return Bad(string.Join("\n", re));
                    Reviews.Add(new Review
                    {
                        Id = NewId("review", MaxId(Reviews.Select(x => x.Id))), ProductId = rp.Id, CustomerId = c.Id, CustomerName = c.Registered ? $"{c.FirstName} {c.LastName}".Trim() : "Guest",
                        Title = Str(b["Title"]).Trim(), ReviewText = Str(b["ReviewText"]).Trim(), Rating = Int(b["Rating"]), WrittenOn = DateTime.Now
                    });
                    return Done("Product review is successfully added.");
                case "ShoppingCart.AddProductToCart": return AddToCart(c, b?["cart"]);
                case "ShoppingCart.GetShoppingCartItems": return Ok(CartItems(c, 1));
                case "ShoppingCart.GetWishlistItems": return Ok(CartItems(c, 2));
                case "ShoppingCart.UpdateCart":
                    var ui = c.Cart.FirstOrDefault(i => i.Id == AI("id"));
                    if (ui == null) return Bad("Shopping cart item not found");
                    if (AI("quantity") <= 0) c.Cart.Remove(ui); else ui.Quantity = AI("quantity");
                    return Done("");
                case "ShoppingCart.RemoveProductfromCart":
                    var ri = c.Cart.FirstOrDefault(i => i.Id == AI("id"));
                    if (ri == null) return Ok(new { Value = "Shopping cart item not found" });
                    c.Cart.Remove(ri); return Ok(new { Value = "" });
                case "ShoppingCart.MoveFromWishlistToShoppingCart":
                    var wi = c.Cart.FirstOrDefault(i => i.Id == AI("id") && i.Type == 2);
                    if (wi == null) return Bad("Wishlist item not found");
                    wi.Type = 1; Put(c, wi);
                    return Done("The product has been moved to your shopping cart");
                case "ShoppingCart.OrderTotals":
                    var (sub, d) = Totals(c);
                    return Ok(new { SubTotal = Fmt(sub, c), Discount = d > 0 ? Fmt(-d, c) : null, OrderTotal = Fmt(sub - d, c) });
                case "Customer.GetCookieAuth":
                    var ck = Guid.NewGuid().ToString("N"); Cookies[ck] = c.Id;
                    return Ok(new { value = ck });
                case "Default.Orders":
                    return Ok(new { Orders = Orders.Where(o => o.CustomerId == c.Id).OrderByDescending(o => o.Id).Select(o => new { o.Id, CustomOrderNumber = o.Id.ToString(), OrderStatus = o.Status, o.CreatedOn, OrderTotal = OF(o, Sub(o) - o.Discount) }).ToList() });
                case "Customer.GetOrderById":
                    var od = Orders.FirstOrDefault(o => o.Id == AI("orderid") && o.CustomerId == c.Id);
                    return od == null ? new(404, new { }) : Ok(OrderOut(od));
                case "Customer.GetRewardPoints": return Ok(RewardPoints(c));
            }
            return new(404, new { Status = 404, Value = "Unknown function " + fn });
        }
    }
}
