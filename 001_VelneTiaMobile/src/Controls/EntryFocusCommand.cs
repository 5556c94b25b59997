/*
 * Entry that runs a bound command each time it loses focus.
 */
using Prism.Commands;
using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    public class EntryFocusCommand : Entry
    {
		public static readonly BindableProperty LostFocusCommandProperty = BindableProperty.Create(nameof(LostFocusCommand), typeof(System.Windows.Input.ICommand), typeof(EntryFocusCommand));

		public EntryFocusCommand()
        {
			Unfocused += EntryFocusCommand_Unfocused;
        }

		private void EntryFocusCommand_Unfocused(object sender, FocusEventArgs e)
		{
			if(LostFocusCommand != null)
			{
				// The command runs on every unfocus without a parameter, and CanExecute is not
				// consulted.
				LostFocusCommand.Execute();
			}
		}

		public DelegateCommand LostFocusCommand
		{
			set { SetValue(LostFocusCommandProperty, value); }
			get { return (DelegateCommand)GetValue(LostFocusCommandProperty); }
		}
    }
}
