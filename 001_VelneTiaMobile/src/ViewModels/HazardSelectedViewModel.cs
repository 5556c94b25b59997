/*
 * Pairs a document question with a Selected flag that raises a change notification whenever it is
 * toggled.
 */
using Prism.Mvvm;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.ViewModels
{
    public class HazardSelectedViewModel : BindableBase
    {
        private DocumentQuestionViewModel _documentQuestion;
        public DocumentQuestionViewModel DocumentQuestion
        {
            get => _documentQuestion;
            set => SetProperty(ref _documentQuestion, value);
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }
}
