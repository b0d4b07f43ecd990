// Stand-in for Rg.Plugins.Popup. Not the real library: popups are kept on PopupNavigation.Instance.PopupStack above
// the page on screen; a pushed popup appears (OnAppearing), a removed one disappears; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

            /// <summary>
            /// animate is ignored and nothing is animated, unlike Rg.Plugins.Popup.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                    return Task.FromException(new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again"));
                page.Parent ??= Application.Current?.MainPage;
                stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count == 0)
                    return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
                var page = stack.Last();
                stack.Remove(page);
                page.SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        // the popup navigates like the page it is pushed from (that page's NavigationPage)
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            page.Parent ??= sender.NavigationStack.LastOrDefault() ?? sender.ModalStack.LastOrDefault();
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}
