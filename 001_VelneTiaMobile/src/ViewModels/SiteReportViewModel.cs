using System;
using Prism.Commands;
using Prism.Mvvm;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// One row of the site report list, copied from a stored SiteReport. Only ShowOptions raises
    /// change notifications; the row's tap on the ellipsis toggles it.
    /// </summary>
    public class SiteReportViewModel : BindableBase
    {
        private bool _showOptions;

        public int LocalId { get; set; }
        public DateTime Date { get; set; }
        public Guid MobileReference { get; set; }
        public string Name { get; set; }
        public int ProjectId { get; set; }
        public string Reference { get; set; }
        public byte[] Signature { get; set; }
        public int Type { get; set; }
        public bool Published { get; set; }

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

        public SiteReportViewModel()
        {
            ShowOptionsCommand = new DelegateCommand(ToggleOptions);
        }

        /// <summary>
        /// Swaps the status icons for the email and delete options, and back.
        /// </summary>
        private void ToggleOptions()
        {
            ShowOptions = !ShowOptions;
        }
    }
}
