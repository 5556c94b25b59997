namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A signature row of a form answer.
    /// </summary>
    public class SiteFormInstanceAnswerSignature : Base
    {
        public int InstanceAnswerId { get; set; }
    }
}
