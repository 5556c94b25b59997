using System;
using System.Collections.Generic;

namespace VelneTia.ViewModels.FormBuilder
{
    /// <summary>
    /// A site form as built on the server, with the projects it is assigned to and its questions.
    /// </summary>
    public class FormBuilderFormViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public int Version { get; set; }
        public int SignaturesRequired { get; set; }
        public IEnumerable<FormBuilderFormProjectViewModel> FormProjects { get; set; }
        public IEnumerable<FormBuilderFormQuestionViewModel> FormQuestions { get; set; }
    }

    public class FormBuilderFormProjectViewModel
    {
        public int ProjectId { get; set; }
    }

    /// <summary>
    /// A question of a form; the flags say which kinds of answer it takes.
    /// </summary>
    public class FormBuilderFormQuestionViewModel
    {
        public int Id { get; set; }
        public int FormId { get; set; }
        public string Question { get; set; }
        public int Order { get; set; }
        public bool Header { get; set; }
        public bool YesNoNa { get; set; }
        public bool Notes { get; set; }
        public bool Images { get; set; }
        public bool DateTime { get; set; }
        public bool Signature { get; set; }
    }

    /// <summary>
    /// A completed form sent from the mobile app.
    /// </summary>
    public class FormBuilderFormInstanceViewModel
    {
        public int FormId { get; set; }
        public string FormName { get; set; }
        public Guid? MobileFormId { get; set; }
        public int CompletedProjectId { get; set; }
        public string Location { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime? DateCompleted { get; set; }
        public IEnumerable<FormBuilderFormInstanceAnswerViewModel> Answers { get; set; }
        public IEnumerable<FormBuilderFormInstanceSignatureViewModel> Signatures { get; set; }
    }

    public class FormBuilderFormInstanceAnswerViewModel
    {
        public int QuestionId { get; set; }
        public string Question { get; set; }
        public bool Yes { get; set; }
        public bool No { get; set; }
        public bool NA { get; set; }
        public string NotesText { get; set; }
        public IEnumerable<FormBuilderFormInstanceAnswerPhotoViewModel> PhotosTaken { get; set; }
        public byte[] SignatureBytes { get; set; }
        public string SignatureName { get; set; }
        public DateTime? Date { get; set; }
        public TimeSpan? Time { get; set; }
        public bool DateTime { get; set; }
        public bool Notes { get; set; }
        public bool Photos { get; set; }
        public bool Signature { get; set; }
        public bool YesNoNa { get; set; }
    }

    public class FormBuilderFormInstanceAnswerPhotoViewModel
    {
        public byte[] Photo { get; set; }
    }

    public class FormBuilderFormInstanceSignatureViewModel
    {
        public string Name { get; set; }
        public byte[] Signature { get; set; }
    }

    /// <summary>
    /// Emails a completed form, found by the id the mobile app gave it, to the recipients chosen.
    /// </summary>
    public class FormBuilderEmailFormViewModel
    {
        public int ProjectId { get; set; }
        public string FromEmail { get; set; }
        public Guid MobileFormId { get; set; }
        public string UserId { get; set; }
        public RecipientTypeViewModel Recipients { get; set; }
    }

    /// <summary>
    /// The ids of the forms to fetch whole.
    /// </summary>
    public class SyncFormBuilderFormsViewModel
    {
        public List<int> FormIds { get; set; }
    }
}
