using Prism.Commands;
using Prism.Mvvm;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// One row of the site form list, copied from a stored SiteFormInstance; the row's ellipsis
    /// toggles ShowOptions, which swaps the status icons for the email and delete options.
    /// </summary>
    public class SiteFormInstanceViewModel : BindableBase
    {
        private bool _showOptions;

        public int LocalId { get; set; }
        public string Name { get; set; }
        public bool Published { get; set; }
        public bool Pending { get; set; }

        public bool ShowOptions
        {
            get { return _showOptions; }
            set
            {
                SetProperty(ref _showOptions, value);
                RaisePropertyChanged(nameof(LineBreakMode));
            }
        }

        /// <summary>
        /// The name is cut short while the options take up the row.
        /// </summary>
        public LineBreakMode LineBreakMode => ShowOptions ? LineBreakMode.TailTruncation : LineBreakMode.WordWrap;

        public DelegateCommand ShowOptionsCommand { get; }

        public SiteFormInstanceViewModel()
        {
            ShowOptionsCommand = new DelegateCommand(ToggleOptions);
        }

        private void ToggleOptions()
        {
            ShowOptions = !ShowOptions;
        }
    }
}
