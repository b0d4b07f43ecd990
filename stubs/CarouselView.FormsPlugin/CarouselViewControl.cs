// Stand-in for CarouselView.FormsPlugin (CarouselViewControl). Not the real library: the pages are made from
// ItemTemplate on request (GetViews), Position is the page on screen; nothing is drawn or swiped.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0);
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        List<View> _views = new List<View>();
        DataTemplate _viewsTemplate;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        // the page on screen; the user's swipe sets it
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }

        // the pages for the current items, made from ItemTemplate (a page is kept while its item stays)
        public IList<View> GetViews()
        {
            var old = ReferenceEquals(_viewsTemplate, ItemTemplate) ? _views : new List<View>();
            var views = new List<View>();
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                views.Add(old.FirstOrDefault(v => ReferenceEquals(v.BindingContext, item) && !views.Contains(v)) ?? CreateView(item));
            foreach (var gone in _views.Except(views)) gone.Parent = null;
            _views = views;
            _viewsTemplate = ItemTemplate;
            return views.AsReadOnly();
        }

        View CreateView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            view.Parent = this;
            return view;
        }
    }

    public static class IEnumerableExtensions
    {
        public static object GetItem(this IEnumerable source, int index)
        {
            int i = 0;
            foreach (var item in source)
                if (i++ == index) return item;
            return null;
        }

        public static int GetCount(this IEnumerable source)
        {
            int count = 0;
            foreach (var item in source) count++;
            return count;
        }
    }
}
