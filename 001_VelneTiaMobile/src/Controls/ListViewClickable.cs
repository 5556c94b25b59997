/*
 * ListView that sends each tapped item to a bound command instead of relying on the selection.
 * Both constructors subscribe the same tap handler, so the caching-strategy overload behaves the
 * same way.
 */
using Prism.Commands;
using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    public class ListViewClickable : ListView
    {
        public static readonly BindableProperty ItemClickCommandProperty = BindableProperty.Create(nameof(ItemClickCommand), typeof(System.Windows.Input.ICommand), typeof(ListViewClickable));

        public ListViewClickable(ListViewCachingStrategy strategy) : base(strategy)
        {
            ItemTapped += OnItemTapped;
        }

        public ListViewClickable()
        {
            ItemTapped += OnItemTapped;
        }
        public DelegateCommand<object> ItemClickCommand
        {
            set { SetValue(ItemClickCommandProperty, value); }
            get { return (DelegateCommand<object>)GetValue(ItemClickCommandProperty); }
        }
        /// <summary>
        /// Null items are ignored. The command runs only when CanExecute accepts the item. The
        /// selection is cleared only after the command runs, so a rejected tap leaves the row
        /// selected.
        /// </summary>
        void OnItemTapped(object sender, ItemTappedEventArgs e )
        {
            if (e.Item == null)
                return;
            if (ItemClickCommand != null && ItemClickCommand.CanExecute(e.Item))
            {
                ItemClickCommand.Execute(e.Item);
                SelectedItem = null; // de-select the row
            }
        }
           

       
    }
}
