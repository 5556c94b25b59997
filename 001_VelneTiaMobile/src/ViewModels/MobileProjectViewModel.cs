/*
 * Holds a project's id and name plus a Selected flag; only Selected raises change notifications.
 */
using Prism.Mvvm;

namespace VelneTia.Mobile.ViewModels
{
    public class MobileProjectViewModel : BindableBase
    {
		public int Id { get; set; }
		public string Name { get; set; }

		private bool _selected;
		public bool Selected
		{
			get => _selected;
			set => SetProperty(ref _selected, value);
		}
    }
}
