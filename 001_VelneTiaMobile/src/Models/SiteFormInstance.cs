/*
 * Keeps one filled-in form as a SQLite row, with the template's id and name stored on it. The
 * [Ignore] lists are not columns, so they stay null until a caller fills them from the answer and
 * signature tables.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A filled-in copy of a form; its answers and signatures are separate tables.
    /// </summary>
    public class SiteFormInstance : Base
    {
        public int FormId { get; set; }
        public string FormName { get; set; }
        public Guid? MobileFormId { get; set; }
        public int ProjectId { get; set; }
        public string Location { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime DateCompleted { get; set; }
        public bool Complete { get; set; }
        public bool Published { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }

        /// <summary>
        /// Gives FormName under the name Name, the same property name that SyncItem uses.
        /// </summary>
        [Ignore]
        public string Name => FormName;

        [Ignore]
        public List<SiteFormInstanceAnswer> Answers { get; set; }

        [Ignore]
        public List<SiteFormInstanceSignature> Signatures { get; set; }
    }
}
