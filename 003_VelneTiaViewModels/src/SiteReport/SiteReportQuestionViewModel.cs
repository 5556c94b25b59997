/*
 * Question text with an integer type, defined per project and linked by id and by navigation
 * property.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportQuestionViewModel : BaseViewModel
    {
        public string Text { get; set; }
        public int Type { get; set; }
        public int ProjectId { get; set; }
        public ProjectViewModel Project { get; set; }
    }
}
