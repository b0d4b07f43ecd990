// Stand-in replacing the store's mobile plug-in (nopCommerce mobile API) for the fenveVan app: the web host (Kestrel on loopback) and its routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StoreApi
{
    public sealed class StoreHost : IDisposable
    {
        internal StoreHost(WebApplication app, string url, Store store) { App = app; Url = url; Store = store; }
        public WebApplication App { get; }
        public string Url { get; }
        public Store Store { get; }
        public void Stop() => App.StopAsync().GetAwaiter().GetResult();
        public void Dispose() { Stop(); App.DisposeAsync().AsTask().GetAwaiter().GetResult(); }
    }

    public static class StoreServer
    {
        public const string CookieName = ".Nop.Customer";
        static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static void Main(string[] args)
        {
            var host = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
            Console.WriteLine("Store API stand-in listening on " + host.Url);
            host.App.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        // Starts a fresh store (seeded from store.json) at url, e.g. "http://127.0.0.1:0" for a free port; host.Url is the bound address.
        public static StoreHost Start(string url)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var store = Store.Load();
            app.Run(ctx => Handle(ctx, store));
            app.StartAsync().GetAwaiter().GetResult();
            store.BaseUrl = app.Urls.First().TrimEnd('/');
            return new StoreHost(app, store.BaseUrl, store);
        }

        static async Task Handle(HttpContext ctx, Store store)
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            Reply r;
            lock (store) r = Route(ctx.Request, body, store);
            ctx.Response.StatusCode = r.Code;
            if (r.Location != null) ctx.Response.Headers.Location = r.Location;
            if (r.Body is byte[] bytes) { ctx.Response.ContentType = r.ContentType; await ctx.Response.Body.WriteAsync(bytes); }
            else if (r.Body is string s) { ctx.Response.ContentType = (r.ContentType ?? "text/plain") + "; charset=utf-8"; await ctx.Response.WriteAsync(s); }
            else if (r.Body != null) { ctx.Response.ContentType = "application/json; charset=utf-8"; await ctx.Response.WriteAsync(JsonSerializer.Serialize(r.Body, Json)); }
        }

        static Reply Route(HttpRequest req, string body, Store store)
        {
            var path = req.Path.Value ?? "/";
            bool Is(string p) => path.Equals(p, StringComparison.OrdinalIgnoreCase);
            if (path.StartsWith("/mobileapp/", StringComparison.OrdinalIgnoreCase))
            {
                var rest = path.Substring(11);
                int paren = rest.IndexOf('(');
                var fn = rest.Substring(rest.LastIndexOf('/', paren < 0 ? rest.Length - 1 : paren) + 1);
                var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (paren >= 0)
                {
                    int open = fn.IndexOf('(');
                    foreach (var part in fn.Substring(open + 1).TrimEnd(')').Split(','))
                    {
                        var kv = part.Split('=', 2);
                        if (kv.Length == 2) args[kv[0].Trim()] = kv[1].Trim().Trim('\'');
                    }
                    fn = fn.Substring(0, open);
                }
                foreach (var q in req.Query) args.TryAdd(q.Key, q.Value.ToString());
                JsonNode b = null;
                try { if (!string.IsNullOrWhiteSpace(body)) b = JsonNode.Parse(body); } catch (JsonException) { return new(400, new { Status = 400, Value = "Malformed JSON body" }); }
                var auth = req.Headers.Authorization.ToString();
                var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
                return store.Call(fn, args, b, token);
            }
            if (Is("/mobiletoken/create")) return new(200, store.NewGuestToken());
            if (Is("/mobiletoken/version")) return new(200, store.Version);
            if (Is("/Plugins/Mobile/UrlConfig")) { var e = store.Slug(req.Query["slug"].ToString()); return e == null ? new(404, new { }) : new(200, e); }
            if (Is("/checkout")) return store.Checkout(req.Cookies[CookieName]);
            if (path.StartsWith("/checkout/completed/", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(path.Substring(20), out var id) ? store.Completed(id) : new(404, null);
            // Every path under /images/ gets the same fixed PNG bytes, whereas the real store
            // serves the image file the path names.
            if (path.StartsWith("/images/", StringComparison.OrdinalIgnoreCase)) return new(200, Png, null, "image/png");
            return new(404, null);
        }
    }
}
