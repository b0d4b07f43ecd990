// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Element tree (Parent, logical children), VisualElement, View, gesture recognizers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element _parent;
        readonly List<Element> _logical = new List<Element>();

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging();
                _parent = value;
                // Setting Parent to null keeps the inherited BindingContext the element last had.
                // Xamarin.Forms resets an inherited context to null when the element is
                // unparented.
                if (value != null) SetInheritedBindingContext(value.BindingContext);
                OnPropertyChanged();
            }
        }

        internal void AddLogical(Element child)
        {
            if (child == null) return;
            _logical.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null) return;
            _logical.Remove(child);
            if (child.Parent == this) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in _logical.ToArray()) child.SetInheritedBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }
    }

    // ordered children whose Parent is the owner
    internal class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.AddLogical(item); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); _owner.RemoveLogical(item); }
        protected override void SetItem(int index, T item) { _owner.RemoveLogical(this[index]); base.SetItem(index, item); _owner.AddLogical(item); }
        protected override void ClearItems() { var items = new List<T>(this); base.ClearItems(); foreach (var i in items) _owner.RemoveLogical(i); }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty AnchorXProperty = BindableProperty.Create(nameof(AnchorX), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty AnchorYProperty = BindableProperty.Create(nameof(AnchorY), typeof(double), typeof(VisualElement), .5d);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }

        // nothing is laid out: no size, no position
        public double X => 0;
        public double Y => 0;
        public double Width => -1;
        public double Height => -1;

        NavigationProxy _navigation;
        public INavigation Navigation => _navigation ??= new NavigationProxy(this);

        /// <summary>
        /// This always gives true and changes no focus state and raises no Focused event.
        /// Xamarin.Forms returns false when no platform renderer handles the focus request.
        /// </summary>
        public bool Focus() => true;
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public View() { GestureRecognizers = new GestureCollection(this); }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        sealed class GestureCollection : ObservableCollection<IGestureRecognizer>
        {
            readonly View _owner;
            public GestureCollection(View owner) { _owner = owner; }
            protected override void InsertItem(int index, IGestureRecognizer item) { base.InsertItem(index, item); _owner.AddLogical(item as Element); }
            protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); _owner.RemoveLogical(item as Element); }
        }
    }

    public interface IGestureRecognizer { }

    public sealed class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        // input handle: a tap on the view this recognizer is attached to
        public void SendTapped(View view) => Tapped?.Invoke(view, EventArgs.Empty);
    }

    public enum GestureStatus { Started = 0, Running = 1, Completed = 2 }

    /// <summary>
    /// There is no constructor taking values, so every instance reports Started, a scale of 1 and a
    /// default origin. The Xamarin.Forms class has constructors that set these.
    /// </summary>
    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public GestureStatus Status { get; }
        public double Scale { get; } = 1;
        public Point ScaleOrigin { get; }
    }

    public sealed class PinchGestureRecognizer : Element, IGestureRecognizer
    {
        /// <summary>
        /// Nothing in this stub raises PinchUpdated, so pinch handlers never run. Xamarin.Forms
        /// raises it as a pinch starts, runs and completes.
        /// </summary>
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
    }
}
