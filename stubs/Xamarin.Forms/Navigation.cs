// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// A page's Navigation is that of the nearest NavigationPage above it (looked up at each call, kept after a pop);
// the modal stack belongs to the Application. Tasks complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushAsync(Page page, bool animated);
        void RemovePage(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    internal sealed class NavigationProxy : INavigation
    {
        static readonly List<Page> s_noAppModals = new List<Page>();
        readonly Element _owner;
        NavigationPage _last;

        public NavigationProxy(Element owner) { _owner = owner; }

        // a page popped off a NavigationPage keeps its navigation, as on the device
        NavigationPage NavPage
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage np) return _last = np;
                return _last;
            }
        }

        NavigationPage Required => NavPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current;
        static List<Page> Modals => App?.ModalPages ?? s_noAppModals;

        public IReadOnlyList<Page> NavigationStack => NavPage?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Modals.ToList();

        public Task PushAsync(Page page) => Required.PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Required.PushAsync(page, animated);
        public Task<Page> PopAsync() => Required.PopAsync();
        public Task PopToRootAsync() => Required.PopToRootAsync();
        public void RemovePage(Page page) => Required.RemovePage(page);

        // the page on screen below the modal pages
        static Page Top => Modals.LastOrDefault() ?? App?.MainPage;

        /// <summary>
        /// animated is ignored here. Xamarin.Forms animates the change when it is true.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            var below = Top;
            Modals.Add(page);
            page.Parent = App;
            below?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = Modals.LastOrDefault();
            if (page == null) return Task.FromResult<Page>(null);
            Modals.RemoveAt(Modals.Count - 1);
            page.SendDisappearing();
            Top?.SendAppearing();
            page.Parent = null;
            return Task.FromResult(page);
        }
    }
}
