/*
 * Keeps one answer as a SQLite row, tied to its instance by InstanceId and to the template
 * question by QuestionId, with the question text held on the row. SiteFormQuestion has Images
 * where this row has Photos. PhotosTaken is [Ignore], so it is not a column and stays null until
 * filled.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// The answer to one question of a form instance; the question's flags are copied onto it.
    /// </summary>
    public class SiteFormInstanceAnswer : Base
    {
        public int InstanceId { get; set; }
        public int QuestionId { get; set; }
        public string Question { get; set; }
        public bool YesNoNa { get; set; }
        public bool Notes { get; set; }
        public bool Photos { get; set; }
        /// <summary>
        /// A bool named DateTime. Type positions such as the Date property's still mean
        /// System.DateTime, but inside this class an expression like DateTime.Now would bind to
        /// this bool.
        /// </summary>
        public bool DateTime { get; set; }
        public bool Signature { get; set; }
        public bool Yes { get; set; }
        public bool No { get; set; }
        public bool NA { get; set; }
        public string NotesText { get; set; }
        public bool ShowDateTime { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }
        public string SignatureName { get; set; }
        public byte[] SignatureBytes { get; set; }

        [Ignore]
        public List<SiteFormInstanceAnswerPhoto> PhotosTaken { get; set; }
    }
}
