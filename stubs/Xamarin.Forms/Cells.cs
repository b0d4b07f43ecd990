// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Templates, cells, ListView and TableView (cells are made from the templates on request, nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> _load;
        public DataTemplate() { }
        public DataTemplate(Type type) { _load = () => Activator.CreateInstance(type); }
        public object CreateContent() => _load();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// The chosen template is returned as it is. Xamarin.Forms throws NotSupportedException
        /// when OnSelectTemplate returns another DataTemplateSelector.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        bool _appeared;
        public double Height { get; set; } = -1;
        public bool IsEnabled { get; set; } = true;
        protected virtual void OnAppearing() { }

        /// <summary>
        /// A second call before SendDisappearing does nothing, and no ListView ItemAppearing event
        /// is raised here. In Xamarin.Forms each call runs OnAppearing, and a ListView parent
        /// raises ItemAppearing for the cell.
        /// </summary>
        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            OnAppearing();
        }

        /// <summary>
        /// This only clears the flag: no OnDisappearing hook or Disappearing event runs, unlike
        /// Xamarin.Forms.
        /// </summary>
        public void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
        }
    }

    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                OnPropertyChanging();
                RemoveLogical(_view);
                _view = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => { var l = (ListView)b; l.ItemSelected?.Invoke(l, new SelectedItemChangedEventArgs(n)); });
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);

        List<Cell> _cells = new List<Cell>();
        DataTemplate _cellsTemplate;

        public ListView() { }
        /// <summary>
        /// The caching strategy is ignored. Cells are kept or made only by GetCells below, not
        /// recycled as Xamarin.Forms does under RecycleElement.
        /// </summary>
        public ListView(ListViewCachingStrategy strategy) { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public int RowHeight { get; set; } = -1;
        public bool HasUnevenRows { get; set; }
        public object Footer { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler Refreshing;

        // the rows for the current items, made from ItemTemplate (a row keeps its cell while its item stays in the list)
        public IList<Cell> GetCells()
        {
            var old = ReferenceEquals(_cellsTemplate, ItemTemplate) ? _cells : new List<Cell>();
            var cells = new List<Cell>();
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var cell = old.FirstOrDefault(c => ReferenceEquals(c.BindingContext, item) && !cells.Contains(c)) ?? CreateCell(item);
                cells.Add(cell);
            }
            foreach (var gone in _cells.Except(cells)) { gone.SendDisappearing(); gone.Parent = null; }
            _cells = cells;
            _cellsTemplate = ItemTemplate;
            foreach (var c in cells) c.SendAppearing();
            return cells.AsReadOnly();
        }

        Cell CreateCell(object item)
        {
            var template = ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : ItemTemplate;
            var cell = (Cell)template.CreateContent();
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }

        // input handles: a row scrolls into view, the user pulls to refresh

        public void SendItemAppearing(object item) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item));

        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled) return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TableSection : ObservableCollection<Cell>
    {
        public TableSection() { }
        public TableSection(string title) { Title = title; }
        public string Title { get; set; }
    }

    public class TableRoot : ObservableCollection<TableSection>
    {
        public TableRoot() { }
        public TableRoot(string title) { Title = title; }
        public string Title { get; set; }
    }

    public class TableView : View
    {
        TableRoot _root;
        public TableView() { }
        public TableView(TableRoot root) { Root = root; }
        public TableIntent Intent { get; set; } = TableIntent.Data;
        public bool HasUnevenRows { get; set; }

        // cells of the root's sections are children of the table (also when added later)
        public TableRoot Root
        {
            get => _root;
            set
            {
                if (_root != null) _root.CollectionChanged -= OnRootChanged;
                _root = value;
                if (_root != null) { _root.CollectionChanged += OnRootChanged; OnRootChanged(null, null); }
                OnPropertyChanged();
            }
        }

        void OnRootChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var section in _root)
            {
                section.CollectionChanged -= OnSectionChanged;
                section.CollectionChanged += OnSectionChanged;
            }
            OnSectionChanged(null, null);
        }

        void OnSectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var cell in _root.SelectMany(s => s))
                if (cell.Parent != this) AddLogical(cell);
        }
    }
}
