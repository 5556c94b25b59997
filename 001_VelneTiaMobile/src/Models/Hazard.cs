namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A hazard added by hand to a work activity.
    /// </summary>
    public class Hazard : Base
    {
        public int ActivityId { get; set; }
        public string HazardQuestion { get; set; }
    }
}
