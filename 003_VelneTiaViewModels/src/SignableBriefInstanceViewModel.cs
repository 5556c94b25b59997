using System;
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    /// <summary>
    /// One delivery of a briefing, with the signatures collected while it was given.
    /// </summary>
    public class SignableBriefInstanceViewModel : BaseViewModel
    {
        public int SignableBriefId { get; set; }
        public DateTime BriefingDate { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public List<SignableBriefSignatureViewModel> SignableBriefSignatures { get; set; }
    }
}
