namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A question of a form template, with flags for the parts of the answer it asks for.
    /// </summary>
    public class SiteFormQuestion : Base
    {
        public int Id { get; set; }
        public int FormId { get; set; }
        public int Order { get; set; }
        public string Question { get; set; }
        public bool Header { get; set; }
        public bool YesNoNa { get; set; }
        public bool Notes { get; set; }
        public bool Images { get; set; }
        public bool DateTime { get; set; }
        public bool Signature { get; set; }
    }
}
