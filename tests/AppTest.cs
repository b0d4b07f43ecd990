using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using FFImageLoading.Forms;
using fenveVan;
using fenveVan.Droid;
using fenveVan.Pages;
using Plugin.Connectivity;
using Plugin.Share;
using Rg.Plugins.Popup.Services;
using StoreApi;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenveVan.Tests
{
    // Each test gets a fresh store API replacement on a free loopback port, the app's static state as a
    // new process has it, and starts the app the way Android does (MainActivity -> App).
    public abstract class AppTest : IDisposable
    {
        protected readonly StoreHost Server;
        protected Store Store => Server.Store;

        static AppTest()
        {
            // On Unix .NET derives LocalApplicationData from XDG_DATA_HOME, so files the app saves
            // go to a per-process temp folder. It is set in the static constructor, before any
            // test asks for that folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fenveVan-tests-" + Environment.ProcessId));
        }

        protected AppTest()
        {
            // Port 0 lets the system pick a free port. Server.Url holds the address actually
            // bound.
            Server = StoreServer.Start("http://127.0.0.1:0");
            IniProperties.Api_URL = Server.Url;
            // Deletes resource strings that an earlier test saved, so every test starts without
            // them.
            var saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ResourceStrings");
            if (Directory.Exists(saved)) Directory.Delete(saved, true);
            // Static fields outlive a test within one process, so each is reset here before the
            // next Launch.
            strings.resourceStrings = null;
            WebApiServices.Token = null;
            WebApiServices.loggedIn = WebApiServices.loggedInWithFacebook = false;
            WebApiServices.tokenRefreshCounter = 0;
            IniProperties.categoryList = null;
            IniProperties.manufacturerList = null;
            ProductsPage.sort = default;
            ProductsPage.filteredSpecIds = null;
            ProductsPage.downloadedAll = false;
            AccountPage.shouldReload = AccountPage.shouldUpdateCustomerinfo = false;
            Dialogs.Shown.Clear();
            Dialogs.Answer = null;
            UserDialogs.Toasts.Clear();
            CrossShare.Shared.Clear();
            Device.OpenedUris.Clear();
            Device.Idiom = TargetIdiom.Phone;
            CrossConnectivity.Current.IsConnected = true;
            while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync().Wait();
        }

        public void Dispose()
        {
            // until the app's pending handlers stay the same for 300 ms (5 s at most)
            int last = -1, steady = 0;
            // Polls every 20 ms. 15 unchanged readings make 300 ms steady, and 250 polls cap the
            // wait at 5 s.
            for (int t = 0; t < 250 && steady < 15; t++)
            {
                Thread.Sleep(20);
                if (ui.Pending == last) steady++;
                else { last = ui.Pending; steady = 0; }
            }
            // The error is taken before the server stops and thrown only afterwards, so the store
            // shuts down even when the app failed.
            var error = ui.Error;
            Server.Dispose();
            if (error != null) throw new Exception("the app threw in the background", error);
        }

        // The Android system starts the launcher activity, on the app's UI context.
        protected void Launch()
        {
            // Set on the test thread before the activity starts, so the app's awaits and async
            // void handlers report to ui and Dispose can wait on them.
            SynchronizationContext.SetSynchronizationContext(ui);
            ActivityHost.Launch<MainActivity>();
        }

        readonly UiContext ui = new UiContext();

        // Stands for the UI thread's loop: runs the app's async continuations, counts its pending async void
        // handlers and keeps the first exception one of them throws. Some handlers await pages that a test
        // leaves open (e.g. a product page's "review added"), so the end of a test waits only until the
        // count settles.
        sealed class UiContext : SynchronizationContext
        {
            int pending;
            public Exception Error;
            public int Pending => pending;
            public override void OperationStarted() => Interlocked.Increment(ref pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref pending);
            /// <summary>
            /// Posted work runs on pool threads, not on one UI thread. Each callback sets this
            /// context again so that its next await comes back here too.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                // Only the first exception is kept, and Dispose rethrows it.
                try { d(state); } catch (Exception e) { Error ??= e; }
            });
        }

        protected static NavigationPage Nav => (NavigationPage)App.masterDetailPage.Detail;
        /// <summary>
        /// The main page is the root of the detail NavigationPage's stack.
        /// </summary>
        protected static MainPage Main => (MainPage)Nav.Navigation.NavigationStack[0];
        protected static Page Top => Nav.CurrentPage;
        protected static T TopPopup<T>() where T : Page => (T)(object)PopupNavigation.Instance.PopupStack.Last();

        // Waits for what the app loads in the background (async page loads, Task.Run).
        protected static void Until(Func<bool> done, string what = "condition", int ms = 10000)
        {
            for (var t = 0; t < ms; t += 20)
            {
                // A check that throws counts as not done yet and is retried.
                try { if (done()) return; } catch { }
                Thread.Sleep(20);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        // Waits for a page that loads in the background to replace its activity indicator.
        protected static T Loaded<T>(T page) where T : ContentPage
        {
            Until(() => !(page.Content is CustomizedActivityIndicator), page.GetType().Name + " loaded");
            return page;
        }

        // A user opens a page while the store holds its answers back: the page is on screen at once with its indicator.
        protected void WhileStoreWaits(Action open)
        {
            // StoreServer answers every request under this same lock, so the app's store calls
            // wait until it is released. open runs on another thread with the ui context and must
            // return within 3 s, which shows the page does not block on the store. The indicator
            // check runs while the answers are still held.
            lock (Store)
            {
                Assert.True(Task.Run(() => { SynchronizationContext.SetSynchronizationContext(ui); open(); }).Wait(3000), "the app waited for the store");
                Assert.IsType<CustomizedActivityIndicator>(((ContentPage)Top).Content);
            }
        }

        // Every element below root: page content, layouts, cells of lists.
        protected static IEnumerable<Element> All(Element root)
        {
            yield return root;
            // ListView cells are taken only when both template and source are set. Table sections
            // are flattened into their cells.
            IEnumerable<Element> kids = root switch
            {
                ContentPage p => new Element[] { p.Content },
                ScrollView s => new Element[] { s.Content },
                ContentView c => new Element[] { c.Content },
                Layout<View> l => l.Children,
                ViewCell vc => new Element[] { vc.View },
                ListView lv => lv.ItemTemplate != null && lv.ItemsSource != null ? lv.GetCells() : Enumerable.Empty<Element>(),
                TableView tv => tv.Root.SelectMany(s => s),
                _ => Enumerable.Empty<Element>()
            };
            // Empty slots, such as a page without content, are skipped.
            foreach (var k in kids.Where(k => k != null))
                foreach (var e in All(k)) yield return e;
        }

        /// <summary>
        /// Throws rather than returning null, so a failed lookup names the type it missed.
        /// </summary>
        protected static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            All(root).OfType<T>().FirstOrDefault(x => match == null || match(x)) ?? throw new InvalidOperationException("no " + typeof(T).Name + " found");

        protected static Label Label(Element root, string text) => Find<Label>(root, l => l.Text == text);
        protected static Button Button(Element root, string text) => Find<Button>(root, b => b.Text == text);

        // A user's tap on a view: the first tap recognizer on it or on one of its parents.
        protected static void Tap(View view)
        {
            // Walks up the parents, so a tap on a label inside a tappable layout reaches the
            // layout's recognizer. Only the first recognizer found fires.
            for (Element e = view; e != null; e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t)
                {
                    t.SendTapped(v);
                    return;
                }
            throw new InvalidOperationException("nothing to tap");
        }

        protected static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(o);

        protected static DialogRequest LastDialog => Dialogs.Shown.Last();

        /// <summary>
        /// Any source other than a file gives null.
        /// </summary>
        protected static string File(ImageSource s) => (s as FileImageSource)?.File;
        protected static CachedImage Icon(Element root, string file) => Find<CachedImage>(root, i => File(i.Source) == file);

        // The menu's Login entry with the seed's customer.
        protected static void LogIn(string password = "secret1")
        {
            // Needs a launched app: it taps the menu's login label and expects LoginPage on top of
            // the detail stack.
            Tap(HamburgerPage.loginLabel);
            var page = (LoginPage)Top;
            Find<Entry>(page, e => e.Placeholder == Text("xamarin.email")).Text = "john@shop.example";
            Find<Entry>(page, e => e.Placeholder == Text("xamarin.password")).Text = password;
            Button(page, Text("xamarin.login")).SendClicked();
        }

        protected static string Text(string key) => strings.get(key);
    }
}
