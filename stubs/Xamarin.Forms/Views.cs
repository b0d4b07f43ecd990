// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Controls hold plain values; input handles (SendClicked, SendNavigated...) stand in for the user's finger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; } = Color.Default;
        public Color BorderColor { get; set; } = Color.Default;
        public double BorderWidth { get; set; } = -1;
        public double FontSize { get; set; } = 14;
        public event EventHandler Clicked;

        // input handle: the user taps the button (nothing happens while it is disabled)
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public double FontSize { get; set; } = 14;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
    }

    public class Editor : InputView
    {
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar));
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public Color CancelButtonColor { get; set; } = Color.Default;
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker),
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1,
            coerceValue: (b, v) => Math.Min(Math.Max((int)v, -1), ((Picker)b).Items.Count - 1),
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));

        readonly ObservableCollection<string> _items = new ObservableCollection<string>();

        public Picker()
        {
            _items.CollectionChanged += (s, e) => { SetValueCore(SelectedIndexProperty, SelectedIndex); UpdateSelectedItem(); };
        }

        public string Title { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14;
        public IList<string> Items => _items;
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public event EventHandler SelectedIndexChanged;

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnSourceChanged;
            OnSourceChanged(null, null);
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _items.Clear();
            if (ItemsSource != null) foreach (var item in ItemsSource) _items.Add(item?.ToString());
        }

        void UpdateSelectedItem()
        {
            var i = SelectedIndex;
            SetValueCore(SelectedItemProperty, i < 0 ? null : ItemsSource != null ? ItemsSource[i] : Items[i]);
        }

        void OnSelectedIndexChanged()
        {
            UpdateSelectedItem();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item)
            => SetValueCore(SelectedIndexProperty, ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string));
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Date has no coercion here, and there is no MaximumDate. Any DateTime is stored as given,
        /// time of day included. Xamarin.Forms clamps Date between MinimumDate and MaximumDate and
        /// keeps only its date part.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), DateTime.Today);
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);
        public Color TextColor { get; set; } = Color.Default;
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get; set; } = Color.Default;
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Switch : View
    {
        /// <summary>
        /// Setting IsToggled raises no event, because this stub has no Toggled event. Xamarin.Forms
        /// raises Toggled with the new value whenever IsToggled changes.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public enum WebNavigationEvent { NewPage = 3 }
    public enum WebNavigationResult { Success = 1 }

    public class WebNavigatedEventArgs : EventArgs
    {
        /// <summary>
        /// The navigationEvent argument is dropped, and these args have no NavigationEvent
        /// property. Xamarin.Forms keeps it and exposes it as NavigationEvent.
        /// </summary>
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) { Source = source; Url = url; Result = result; }
        public WebViewSource Source { get; }
        public string Url { get; }
        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public CookieContainer Cookies { get; set; }
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        // input handle: the page (the store's site) finishes loading a URL
        public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
    }
}
