/*
 * Keeps a StackLayout's children in the same order as a bound collection. Assigning ItemsSource
 * moves the CollectionChanged subscription from the old source to the new one and rebuilds.
 * Assigning either template rebuilds. Collection events that carry an index insert or remove only
 * the children affected, and all other events rebuild. Each child comes from GetItemView, which
 * makes the item the child's BindingContext. Indexed edits depend on children and source staying
 * aligned one to one.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// A stack of one view per item of ItemsSource, built from ItemTemplate or from the template
    /// TemplateSelector picks. A ViewCell template gives its View. A source that raises
    /// CollectionChanged is followed.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), null, BindingMode.OneWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), null, BindingMode.OneWay, null, OnTemplateChanged);

        public static readonly BindableProperty TemplateSelectorProperty =
            BindableProperty.Create(nameof(TemplateSelector), typeof(DataTemplateSelector), typeof(RepeaterView), null, BindingMode.OneWay, null, OnTemplateChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplateSelector TemplateSelector
        {
            get => (DataTemplateSelector)GetValue(TemplateSelectorProperty);
            set => SetValue(TemplateSelectorProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView)bindable;

            // Unsubscribing means a collection that has been replaced can no longer insert or
            // remove children here.
            if (oldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= repeater.ItemsSourceCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += repeater.ItemsSourceCollectionChanged;
            }

            repeater.SetItems();
        }

        private static void OnTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RepeaterView)bindable).SetItems();
        }

        private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                // New items go in at consecutive positions. For example, two items added at index
                // 3 become children 3 and 4.
                case NotifyCollectionChangedAction.Add when args.NewStartingIndex >= 0:
                    var index = args.NewStartingIndex;
                    foreach (var item in args.NewItems)
                    {
                        Children.Insert(index++, GetItemView(item));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove when args.OldStartingIndex >= 0:
                    // Each removal shifts the later children down, so the same index is removed
                    // once per item. For example, three items removed from index 2 means
                    // RemoveAt(2) three times.
                    for (var i = 0; i < args.OldItems.Count; i++)
                    {
                        Children.RemoveAt(args.OldStartingIndex);
                    }
                    break;

                // Replace, Move, Reset and changes without an index rebuild from the source.
                default:
                    SetItems();
                    break;
            }
        }

        private void SetItems()
        {
            Children.Clear();

            // With no source, or with neither a template nor a selector, the layout stays empty.
            if (ItemsSource == null || (ItemTemplate == null && TemplateSelector == null))
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                Children.Add(GetItemView(item));
            }
        }

        private View GetItemView(object item)
        {
            // The selector's choice wins. If it has none or picks null, ItemTemplate is used.
            var template = TemplateSelector?.SelectTemplate(item, this) ?? ItemTemplate;
            var content = template.CreateContent();
            // A ViewCell template is unwrapped to its View. Any other content must itself be a
            // View, or the cast throws.
            var view = content is ViewCell cell ? cell.View : (View)content;

            // Bindings in the template are resolved against the item.
            view.BindingContext = item;
            return view;
        }
    }
}
