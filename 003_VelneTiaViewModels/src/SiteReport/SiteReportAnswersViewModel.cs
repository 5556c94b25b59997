/*
 * One answer in a site report instance: the question text, a TimeSpan time, notes, a storage
 * reference string and image bytes.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportAnswersViewModel : BaseViewModel
    {
        public string SiteReportReference { get; set; }
        public string QuestionText { get; set; }
        public TimeSpan Time { get; set; }
        public string Notes { get; set; }
        public string AzureReference { get; set; }
        public int SiteReportInstanceId { get; set; }
        public byte[] Image { get; set; }
    }
}
