// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Layouts keep ordered children (no measuring, no arranging).
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        // single-content layouts (ContentView, ScrollView)
        internal void SwapContent(ref View field, View value, string name)
        {
            if (field == value) return;
            OnPropertyChanging(name);
            RemoveLogical(field);
            field = value;
            AddLogical(value);
            OnPropertyChanged(name);
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementCollection<T>(this); }
        public IList<T> Children { get; }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

        public Grid() { Children = new GridChildren(this); }

        public new IGridList<View> Children { get; }
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        // Grid.Children is the same ordered list as Layout<View>.Children
        sealed class GridChildren : IGridList<View>
        {
            readonly Grid _grid;
            public GridChildren(Grid grid) { _grid = grid; }
            IList<View> L => ((Layout<View>)_grid).Children;

            public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);
            /// <summary>
            /// Ranges are not checked here: right equal to left gives a ColumnSpan of 0, and
            /// negative indices are stored as they are. Xamarin.Forms throws
            /// ArgumentOutOfRangeException for a negative left or top, or when right or bottom does
            /// not exceed left or top.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                view.SetValue(ColumnProperty, left); view.SetValue(ColumnSpanProperty, right - left);
                view.SetValue(RowProperty, top); view.SetValue(RowSpanProperty, bottom - top);
                L.Add(view);
            }

            public View this[int index] { get => L[index]; set => L[index] = value; }
            public int Count => L.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => L.Add(item);
            public void Clear() => L.Clear();
            public bool Contains(View item) => L.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => L.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => L.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => L.GetEnumerator();
            public int IndexOf(View item) => L.IndexOf(item);
            public void Insert(int index, View item) => L.Insert(index, item);
            public bool Remove(View item) => L.Remove(item);
            public void RemoveAt(int index) => L.RemoveAt(index);
        }
    }

    public class ContentView : Layout
    {
        View _content;
        public View Content { get => _content; set => SwapContent(ref _content, value, nameof(Content)); }
    }

    public class Frame : ContentView
    {
        public Frame() { Padding = 20; }
        public bool HasShadow { get; set; } = true;
        public Color BorderColor { get; set; } = Color.Default;
        public float CornerRadius { get; set; } = -1;
    }

    public class ScrollView : Layout
    {
        View _content;
        public View Content { get => _content; set => SwapContent(ref _content, value, nameof(Content)); }
    }
}
