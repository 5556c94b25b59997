/*
 * Defines a named question category that holds its questions, and a creation payload that carries
 * only the name.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DocumentQuestionCategoryViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public ICollection<DocumentQuestionViewModel> DocumentQuestions { get; set; }
    }

    public class NewDocumentQuestionCategoryViewModel
    {
        public string Name { get; set; }
    }
}
