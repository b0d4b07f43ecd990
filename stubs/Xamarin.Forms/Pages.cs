// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Pages, Application, toolbar items, dialogs; OnAppearing/OnDisappearing follow what is on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public class DialogRequest
    {
        public string Title, Message, Cancel, Accept;
        public string[] Buttons;
        public bool IsActionSheet;
    }

    // what DisplayAlert / DisplayActionSheet showed, and who answers them (the user)
    public static class Dialogs
    {
        public static List<DialogRequest> Shown = new List<DialogRequest>();
        public static Func<DialogRequest, string> Answer;

        internal static string Show(DialogRequest request)
        {
            lock (Shown) Shown.Add(request);
            if (Answer != null) return Answer(request);
            return request.IsActionSheet ? request.Buttons?.FirstOrDefault() ?? request.Cancel : request.Accept ?? request.Cancel;
        }
    }

    public class ToolbarItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarItem));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(ToolbarItem));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Clicked;

        // input handle: the user taps the item
        public void Activate()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        internal bool HasAppeared { get; private set; }

        // pages shown together with this one (current page of a container)
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        protected virtual void OnAppearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // the platform's calls: the page comes on / goes off the screen, the back button is pressed
        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            foreach (var p in ShownChildren.ToList()) p?.SendAppearing();
        }

        /// <summary>
        /// This stub has no OnDisappearing to override, so going off the screen runs no code in the
        /// page itself, only in its shown children. Xamarin.Forms calls OnDisappearing on the page
        /// here.
        /// </summary>
        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            foreach (var p in ShownChildren.ToList()) p?.SendDisappearing();
        }

        // a page shown in place of another: the old one goes off the screen if it was on, the new one comes on
        internal void Swap(Page oldPage, Page newPage)
        {
            if (!HasAppeared) return;
            oldPage?.SendDisappearing();
            newPage?.SendAppearing();
        }

        public Task<bool> DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        /// <summary>
        /// The dialog is never shown, and the task is already complete when it is returned. The
        /// answer comes at once from Dialogs.Show. In Xamarin.Forms the task completes only after
        /// the user dismisses the alert.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = Dialogs.Show(new DialogRequest { Title = title, Message = message, Accept = accept, Cancel = cancel });
            return Task.FromResult(accept != null && answer == accept);
        }

        /// <summary>
        /// The destruction argument is ignored and is never passed on to the request. Xamarin.Forms
        /// shows it as a separate button and returns its text when it is chosen.
        /// </summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Task.FromResult(Dialogs.Show(new DialogRequest { Title = title, Cancel = cancel, Buttons = buttons, IsActionSheet = true }));
    }

    public class ContentPage : Page
    {
        View _content;
        public View Content
        {
            get => _content;
            set
            {
                if (_content == value) return;
                OnPropertyChanging();
                RemoveLogical(_content);
                _content = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { _stack.Add(root); AddLogical(root); }

        public Page CurrentPage => _stack.LastOrDefault();
        public Color BarBackgroundColor { get; set; } = Color.Default;
        public Color BarTextColor { get; set; } = Color.Default;
        internal IReadOnlyList<Page> Stack => _stack;
        internal override IEnumerable<Page> ShownChildren => _stack.Count > 0 ? new[] { CurrentPage } : Enumerable.Empty<Page>();

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored, and the returned task is already complete. In
        /// Xamarin.Forms, true animates the push and the task finishes only after the transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            _stack.Add(page);
            AddLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
            Swap(old, page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            Swap(page, CurrentPage);
            RemoveLogical(page);
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            Swap(top, CurrentPage);
            foreach (var p in removed) RemoveLogical(p);
            return Task.CompletedTask;
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage) { PopAsync(); return; }
            _stack.Remove(page);
            RemoveLogical(page);
        }
    }

    public class TabbedPage : Page
    {
        Page _current;
        object _selected;
        readonly ElementCollection<Page> _children;

        public TabbedPage()
        {
            _children = new ElementCollection<Page>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (_current == null || !_children.Contains(_current)) CurrentPage = _children.FirstOrDefault();
            };
        }

        public IList<Page> Children => _children;
        internal override IEnumerable<Page> ShownChildren => _current != null ? new Page[] { _current } : Enumerable.Empty<Page>();

        public Page CurrentPage
        {
            get => _current;
            set
            {
                if (_current == value) return;
                OnPropertyChanging();
                var old = _current;
                _current = value;
                _selected = value;
                Swap(old, value);
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public object SelectedItem
        {
            get => _selected;
            set { if (value is Page page) CurrentPage = page; else _selected = value; }
        }

        public Color BarBackgroundColor { get; set; } = Color.Default;
        public Color BarTextColor { get; set; } = Color.Default;
        public Color SelectedTabColor { get; set; } = Color.Default;
        public Color UnselectedTabColor { get; set; } = Color.Default;
        public IPlatformElementConfiguration<T, TabbedPage> On<T>() => new PlatformElementConfiguration<T, TabbedPage>(this);
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false);

        Page _master, _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        internal override IEnumerable<Page> ShownChildren => new[] { _master, _detail }.Where(p => p != null);

        /// <summary>
        /// This stub accepts a Master page with no Title. Xamarin.Forms throws
        /// InvalidOperationException when the Master page's Title is not set.
        /// </summary>
        public Page Master { get => _master; set => SetPage(ref _master, value); }
        public Page Detail { get => _detail; set => SetPage(ref _detail, value); }

        void SetPage(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field == value) return;
            OnPropertyChanging(name);
            var old = field;
            field = value;
            AddLogical(value);
            Swap(old, value);
            RemoveLogical(old);
            OnPropertyChanged(name);
        }
    }

    public class Application : Element
    {
        Page _mainPage;
        internal readonly List<Page> ModalPages = new List<Page>();

        public Application()
        {
            Properties = new Dictionary<string, object>();
            Current = this;
        }

        public static Application Current { get; set; }

        /// <summary>
        /// This is a plain dictionary that lives only in memory and starts empty on each run. In
        /// Xamarin.Forms, Properties is loaded from the app's storage and can be saved back to it.
        /// </summary>
        public IDictionary<string, object> Properties { get; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (_mainPage == value) return;
                OnPropertyChanging();
                var old = _mainPage;
                _mainPage = value;
                AddLogical(value);
                old?.SendDisappearing();
                RemoveLogical(old);
                value?.SendAppearing();
                OnPropertyChanged();
            }
        }
    }
}
