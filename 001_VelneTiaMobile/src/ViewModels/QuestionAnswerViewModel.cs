/*
 * Holds one question's answer state for binding: a Yes, No or N/A choice, free-text notes, an
 * optional image and a list of selected control measures. The three answer commands set all three
 * flags together, so each press leaves only the pressed choice true. NotesCommand toggles whether
 * the notes area is shown. The other properties, such as NotesAvailable, ControlMeasuresAvailable,
 * NotesOverNA, the column width and the button title, are only stored here and raise change
 * notifications; nothing in this class sets them.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using VelneTia.Mobile.Models;
using Prism.Commands;
using VelneTia.ViewModels;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class QuestionAnswerViewModel : BindableBase
    {
        /// <summary>
        /// A plain auto-property, so changes to it are not announced to bindings.
        /// </summary>
        public Guid DocumentAnswerId { get; set; }

        private DocumentQuestionViewModel _documentQuestion;
        public DocumentQuestionViewModel DocumentQuestion
        {
            get { return _documentQuestion; }
            set { SetProperty(ref _documentQuestion, value); }
        }

        private bool _yes;
        public bool Yes
        {
            get { return _yes; }
            set { SetProperty(ref _yes, value); }
        }

        private bool _no;
        public bool No
        {
            get { return _no; }
            set { SetProperty(ref _no, value); }
        }

        private bool _na;
        public bool NA
        {
            get { return _na; }
            set { SetProperty(ref _na, value); }
        }

        private bool _showNotes;
        public bool ShowNotes
        {
            get { return _showNotes; }
            set { SetProperty(ref _showNotes, value); }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        private bool _notesAvailable;
        public bool NotesAvailable
        {
            get { return _notesAvailable; }
            set
            {
                SetProperty(ref _notesAvailable, value);
            }
        }


        private bool _controlMeasuresAvailable;
        public bool ControlMeasuresAvailable
        {
            get { return _controlMeasuresAvailable; }
            set
            {
                SetProperty(ref _controlMeasuresAvailable, value);
            }
        }

        private bool _notesOverNA;
        public bool NotesOverNA
        {
            get { return _notesOverNA; }
            set
            {
                SetProperty(ref _notesOverNA, value);
            }
        }


        /// <summary>
        /// A Xamarin.Forms GridLength, so it can hold an absolute, star or auto width for the
        /// column.
        /// </summary>
        private GridLength _notesControlMeasuresColumnWidth;
        public GridLength NotesControlMeasuresColumnWidth
        {
            get { return _notesControlMeasuresColumnWidth; }
            set
            {
                SetProperty(ref _notesControlMeasuresColumnWidth, value);
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get { return _image; }
            set
            {
                SetProperty(ref _image, value);
            }
        }

        private bool _hasImage;
        public bool HasImage
        {
            get { return _hasImage; }
            set
            {
                SetProperty(ref _hasImage, value);
            }
        }

        private string _notesButtonTitle;
        public string NotesButtonTitle
        {
            get { return _notesButtonTitle; }
            set
            {
                SetProperty(ref _notesButtonTitle, value);
            }
        }

        /// <summary>
        /// A plain list with no change notification, so replacing it or editing its items does not
        /// update bound views.
        /// </summary>
        public List<ControlMeasureSelectedViewModel> ControlMeasures { get; set; }

        public DelegateCommand YesCommand { get; }
        public DelegateCommand NoCommand { get; }
        public DelegateCommand NACommand { get; }
        public DelegateCommand NotesCommand { get; }

        /// <summary>
        /// The commands have no CanExecute guard, so they always run when invoked.
        /// </summary>
        public QuestionAnswerViewModel()
        {
            YesCommand = new DelegateCommand(YesPressed);
            NoCommand = new DelegateCommand(NoPressed);
            NACommand = new DelegateCommand(NAPressed);
            NotesCommand = new DelegateCommand(NotesPressed);
        }

        private void NotesPressed()
        {
            // Toggles the flag, so a second press hides the notes again.
            ShowNotes = !ShowNotes;
        }

        /// <summary>
        /// All three flags are written on every press, e.g. Yes after No leaves Yes true, No false
        /// and NA false.
        /// </summary>
        private void YesPressed()
        {
            Yes = true;
            No = false;
            NA = false;
        }

        private void NoPressed()
        {
            Yes = false;
            No = true;
            NA = false;
        }

        private void NAPressed()
        {
            Yes = false;
            No = false;
            NA = true;
        }
    }
}
