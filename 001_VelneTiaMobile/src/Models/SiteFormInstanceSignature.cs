namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A signature given on a completed form.
    /// </summary>
    public class SiteFormInstanceSignature : Base
    {
        public int InstanceId { get; set; }
        public string Name { get; set; }
        public byte[] Signature { get; set; }
    }
}
