/*
 * Rebuilds the layout's children from scratch whenever the item source, the template or the
 * contents of an observable source change. Both bindable properties share one change handler,
 * which moves the CollectionChanged subscription from the old collection to the new one and then
 * repopulates. Each repopulation creates a fresh view per item, with the item as its binding
 * context.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    /// <summary>
    /// A stack layout that makes one child from ItemDataTemplate for each item of ItemsSource.
    /// </summary>
    public class BindableStackLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(propertyName: nameof(ItemsSource), returnType: typeof(IEnumerable), declaringType: typeof(BindableStackLayout), propertyChanged: OnItemsChanged);
        public static readonly BindableProperty ItemDataTemplateProperty = BindableProperty.Create(propertyName: nameof(ItemDataTemplate), returnType: typeof(DataTemplate), declaringType: typeof(BindableStackLayout), propertyChanged: OnItemsChanged);

        public IEnumerable ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        }

        public DataTemplate ItemDataTemplate
        {
            set { SetValue(ItemDataTemplateProperty, value); }
            get { return (DataTemplate)GetValue(ItemDataTemplateProperty); }
        }

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (BindableStackLayout)bindable;
            // Unsubscribing from the replaced collection stops its later changes from rebuilding
            // this layout.
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= layout.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += layout.OnCollectionChanged;
            }
            // Also runs for template changes, where old and new values aren't collections and both
            // subscription steps are skipped.
            layout.Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Populate();

        private void Populate()
        {
            // Clearing first means an unset source or template leaves the layout empty rather than
            // showing stale views; every change, even a single added item, recreates all views.
            Children.Clear();
            if (ItemsSource == null || ItemDataTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                // The template's root must be a View, or the cast throws.
                var view = (View)ItemDataTemplate.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
