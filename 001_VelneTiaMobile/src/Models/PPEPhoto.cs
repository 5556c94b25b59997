namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// The PPE photo taken for a daily risk assessment.
    /// </summary>
    public class PPEPhoto : Base
    {
        public int DailyRiskAssessmentId { get; set; }
        public string ImagePath { get; set; }
        public string AlbumPath { get; set; }
    }
}
