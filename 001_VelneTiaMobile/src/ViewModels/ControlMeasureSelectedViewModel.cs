/*
 * Wraps one document question with a Selected flag so a list can show and toggle it. Both
 * properties raise change notifications through SetProperty.
 */
namespace VelneTia.Mobile.ViewModels
{
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Navigation;
    using Prism.Services;
    using VelneTia.Mobile.Models;
    using VelneTia.ViewModels;

    public class ControlMeasureSelectedViewModel : BindableBase
    {
        private DocumentQuestionViewModel _documentQuestion;
        /// <summary>
        /// Toggled by the control measures page; only entries with this set are saved.
        /// </summary>
        private bool _selected;

        public DocumentQuestionViewModel DocumentQuestion
        {
            get => _documentQuestion;
            set => SetProperty(ref _documentQuestion, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }
}
