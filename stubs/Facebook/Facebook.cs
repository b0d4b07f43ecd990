// Stand-in for the Xamarin.Facebook SDK's login and the Facebook Graph API "me" endpoint.
// Not the real SDK: who signs in is LoginManager.Account (the user's part); each login issues a new random token
// that the Graph stand-in (FacebookGraph.Start) answers for. As on Android, the login dialog's result returns to the
// activity (OnActivityResult), which hands it to the callback manager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public class FacebookAccount
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class AccessToken
    {
        internal static readonly ConcurrentDictionary<string, FacebookAccount> Issued = new ConcurrentDictionary<string, FacebookAccount>();

        internal AccessToken(string token) { Token = token; }

        public string Token { get; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface IFacebookCallback
    {
        void OnSuccess(LoginResult result);
        void OnCancel();
        void OnError(FacebookException error);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    // hands an activity result to what was registered for its request code
    class CallbackManager : ICallbackManager
    {
        internal readonly Dictionary<int, Func<int, Intent, bool>> Callbacks = new Dictionary<int, Func<int, Intent, bool>>();

        public bool OnActivityResult(int requestCode, int resultCode, Intent data) =>
            Callbacks.TryGetValue(requestCode, out var callback) && callback(resultCode, data);
    }

    // the Graph API: GET .../me?fields=a,b&access_token=T
    public sealed class FacebookGraph : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        FacebookGraph(string url)
        {
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static FacebookGraph Start(string url) => new FacebookGraph(url);

        public void Dispose() => listener.Close();

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                Answer(context);
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var token = query["access_token"];
            FacebookAccount account = null;
            string body;
            if (context.Request.HttpMethod != "GET" || !context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/me"))
            {
                context.Response.StatusCode = 404;
                body = Error("Unknown path components");
            }
            else if (token == null || !AccessToken.Issued.TryGetValue(token, out account))
            {
                context.Response.StatusCode = 401;
                body = Error("Invalid OAuth access token.");
            }
            else
            {
                var all = new Dictionary<string, string>
                {
                    ["id"] = account.Id, ["name"] = account.Name, ["email"] = account.Email,
                    ["first_name"] = account.FirstName, ["last_name"] = account.LastName
                };
                var fields = (query["fields"] ?? "name").Split(',').Select(f => f.Trim()).Where(all.ContainsKey);
                var profile = new Dictionary<string, string> { ["id"] = account.Id };
                foreach (var f in fields)
                    profile[f] = all[f];
                body = JsonSerializer.Serialize(profile);
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Error(string message) =>
            JsonSerializer.Serialize(new { error = new { message, type = "OAuthException", code = 190 } });
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult
    {
        internal LoginResult(AccessToken token) { AccessToken = token; }
        public AccessToken AccessToken { get; }
    }

    public class LoginManager
    {
        public static LoginManager Instance { get; } = new LoginManager();

        // the user's part: the Facebook account that signs in (null: the user cancels the sign-in)
        public static FacebookAccount Account { get; set; }

        const int LoginRequestCode = 64206;

        // the login dialog's result reaches callback when the activity hands it to callbackManager
        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).Callbacks[LoginRequestCode] = (resultCode, data) =>
            {
                // Every result other than Ok with a login intent goes to OnCancel. This stub never
                // calls OnError, which the real SDK calls when a login fails.
                if (resultCode == (int)Result.Ok && data is LoginIntent login)
                {
                    AccessToken.CurrentAccessToken = login.Token;
                    callback.OnSuccess(new LoginResult(login.Token));
                }
                else
                    callback.OnCancel();
                return true;
            };
        }

        // the login dialog, started for a result: Account signs in (or cancels) and the dialog finishes
        public void LogInWithReadPermissions(Activity activity, IEnumerable<string> permissions)
        {
            // The real SDK's dialog finishes after this call returns. Here the result goes back
            // through the activity's OnActivityResult before this method returns, so the
            // registered callback has already run by then.
            var account = Account;
            if (account == null)
            {
                ActivityHost.Finish(activity, LoginRequestCode, Result.Canceled, null);
                return;
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            AccessToken.Issued[token] = account;
            ActivityHost.Finish(activity, LoginRequestCode, Result.Ok, new LoginIntent(new AccessToken(token)));
        }

        sealed class LoginIntent : Intent
        {
            internal LoginIntent(AccessToken token) { Token = token; }
            internal AccessToken Token { get; }
        }

        public void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
