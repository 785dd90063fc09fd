using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Scroll view that lays out one view per item of ItemsSource, made from ItemTemplate (a
    /// ViewCell template gives its View), in a stack along the scroll orientation. Render
    /// rebuilds the stack; it runs when ItemsSource or ItemTemplate is set and when the source
    /// collection changes.
    /// </summary>
    public class TLScrollView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TLScrollView), propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TLScrollView), propertyChanged: (b, o, n) => ((TLScrollView)b).Render());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (TLScrollView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= view.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += view.OnCollectionChanged;
            view.Render();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Render();

        public void Render()
        {
            var stack = new StackLayout
            {
                Spacing = 0,
                Orientation = Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal
            };
            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                    var content = template.CreateContent();
                    var itemView = content as Xamarin.Forms.View ?? (content as ViewCell)?.View;
                    if (itemView == null)
                        continue;
                    itemView.BindingContext = item;
                    stack.Children.Add(itemView);
                }
            }
            Content = stack;
        }
    }
}
