/*
 * Renders one view per item of a bound collection inside a wrap layout, building each view from
 * TemplateSelector when it yields a template and from ItemTemplate otherwise. Assigning
 * ItemsSource runs OnItemsSourceChanged, which calls SetItems to rebuild every child. For an
 * ObservableCollection<T>, SetItems also subscribes ObservableCollectionChanged, so later adds,
 * removes, replaces and moves are copied onto Children by index. The handlers rely on each child's
 * index equalling its item's index in the source.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    public class CardsView : WrapLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), Enumerable.Empty<object>(), BindingMode.TwoWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView));

        public static readonly BindableProperty TemplateSelectorProperty =
            BindableProperty.Create(nameof(TemplateSelector), typeof(DataTemplateSelector), typeof(RepeaterView));

        /// <summary>
        /// Holds the single collection whose CollectionChanged is currently subscribed, or null
        /// when nothing is tracked.
        /// </summary>
        private INotifyCollectionChanged _observableSource = null;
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

        /// <summary>
        /// The setter unsubscribes the old collection before subscribing the new one. Assigning
        /// null, as SetItems does first, therefore detaches the previous source, and the view never
        /// listens to two sources at once.
        /// </summary>
        private INotifyCollectionChanged ObservableSource
        {
            get => _observableSource;
            set
            {
                if (_observableSource != null)
                {
                    _observableSource.CollectionChanged -= ObservableCollectionChanged;
                }

                _observableSource = value;

                if (_observableSource != null)
                {
                    _observableSource.CollectionChanged += ObservableCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Mirrors collection changes onto Children at the same indices. New views come from
        /// GetItemView, so their templates and binding context match the initial build.
        /// </summary>
        private void ObservableCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Inserting at consecutive indices keeps a batch in source order. Adding two
                    // items at index 3 places them at 3 and 4 and shifts the old child at 3 to 5.
                    var i = args.NewStartingIndex;
                    foreach (var new_item in args.NewItems)
                    {
                        Children.Insert(i++, GetItemView(new_item));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    Children.RemoveAt(args.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    for (var r = 0; r < args.OldItems.Count; r++)
                    {
                        // Removing at the same index repeatedly works because each removal shifts
                        // the next old child into that slot. Replacing two items at index 1
                        // removes index 1 twice.
                        Children.RemoveAt(args.OldStartingIndex);
                    }
                    var n = args.NewStartingIndex;
                    foreach (var replaced_item in args.NewItems)
                    {
                        Children.Insert(n++, GetItemView(replaced_item));
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // The child is taken out and then reinserted, so NewStartingIndex is applied
                    // to the shortened list, as ObservableCollection<T>.Move does.
                    var moved = Children[args.OldStartingIndex];
                    Children.RemoveAt(args.OldStartingIndex);
                    Children.Insert(args.NewStartingIndex, moved);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset events carry no item lists, so the children are rebuilt from
                    // ItemsSource itself.
                    Children.Clear();

                    foreach (var item in ItemsSource)
                    {
                        Children.Add(GetItemView(item));
                    }

                    break;
            }
        }

        public CardsView()
        {
        }

        /// <summary>
        /// Runs on every new ItemsSource value, null included, and hands the rebuild to SetItems.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // check if the bindable we're given is a CardsView
            if (!(bindable is CardsView repeater))
                throw new Exception("Invalid bindable object passed to CardsView::ItemsChanged expected a RepeaterView but received a " + bindable.GetType().Name + ".");

            repeater.SetItems();
        }

        private void SetItems()
        {
            // clear the view first, it's the easiest way to remove
            // any additional or excess child items.
            Children.Clear();
            // Dropping the old subscription first means a replaced collection can no longer change
            // this view.
            ObservableSource = null;

            // check if it's null and return we don't have anything to create
            if (ItemsSource == null)
                return;

            // enumerate the list of items in the collection
            foreach (var item in ItemsSource)
            {
                Children.Add(GetItemView(item));
            }

            // Only a constructed ObservableCollection<T> itself is tracked. A subclass has a
            // different generic definition, so its items are rendered once but its later changes
            // are not followed.
            if (ItemsSource.GetType().IsConstructedGenericType)
            {
                if (ItemsSource.GetType().GetGenericTypeDefinition() == typeof(ObservableCollection<>))
                {
                    ObservableSource = ItemsSource as INotifyCollectionChanged;
                }
            }
        }

        /// <summary>
        /// A ViewCell template is unwrapped to its View, so cell templates can be used here. Any
        /// other content type throws.
        /// </summary>
        private View GetItemView(object item)
        {
            // get the data template that we can construct the visual objects from.
            var visual = GetTemplateFor(item).CreateContent();

            // check if we have a view type, if we don't we can't add the item to the
            // layout in a sensible way.
            if (!(visual is View) && !(visual is ViewCell))
                throw new Exception("Invalid Visual Object. Expected View or ViewCell but received " + visual.GetType().Name + ".");

            var view = (visual is View) ? visual as View : (visual as ViewCell).View;

            // set the binding context for the view.
            view.BindingContext = item;

            return view;
        }

        /// <summary>
        /// The selector wins when it returns a template. If there is no selector or it returns
        /// null, ItemTemplate is used.
        /// </summary>
        private DataTemplate GetTemplateFor(object item)
        {
            DataTemplate template = null;

            if (TemplateSelector != null)
            {
                template = TemplateSelector.SelectTemplate(item, this);
            }

            return template ?? ItemTemplate;
        }
    }
}
