/*
 * One answer row per question, linked to its report through ReportId. The photo is kept both as
 * file paths and as bytes.
 */
using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// The answer to one site report question.
    /// </summary>
    public class SiteReportAnswer : Base
    {
        public int ReportId { get; set; }
        public string Question { get; set; }
        public string Notes { get; set; }
        public TimeSpan Time { get; set; }
        public string ImagePath { get; set; }
        public string AlbumPath { get; set; }
        public byte[] ImageBytes { get; set; }
    }
}
