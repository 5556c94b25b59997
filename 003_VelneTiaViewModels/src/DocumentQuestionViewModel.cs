/*
 * Defines a stored question linked by id to its category, with image bytes and a default image
 * string, and a creation payload without the image fields.
 */
namespace VelneTia.ViewModels
{
    public class DocumentQuestionViewModel : BaseViewModel
    {
        public string Question { get; set; }
        public int DocumentQuestionCategoryId { get; set; }
        public byte[] Image { get; set; }
        public string DefaultImage { get; set; }
    }

    public class NewDocumentQuestionViewModel
    {
        public string Question { get; set; }
        public int DocumentQuestionCategoryId { get; set; }
    }
}
