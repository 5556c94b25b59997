using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An open snag of the project, synced from the server and closed out on site.
    /// </summary>
    public class OpenSnag : Base
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string Reference { get; set; }
        public DateTime DateTaken { get; set; }
        public string Location { get; set; }
        public string Detail { get; set; }
        public string Notes { get; set; }
        /// <summary>0 = Low, 1 = Medium, 2 = High.</summary>
        public int Priority { get; set; }
        public byte[] Image { get; set; }
        public DateTime CloseDate { get; set; }
        public string CloseDetail { get; set; }
        public string ClosedOutBy { get; set; }
        public Guid ClosedOutById { get; set; }
        public byte[] ClosePhotoReference { get; set; }
        public byte[] CloseSignatureReference { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }
    }
}
