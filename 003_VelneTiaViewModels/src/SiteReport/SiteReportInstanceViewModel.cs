/*
 * A site report instance with its project, signature bytes, child collections of answers, close
 * calls, notes, resources and snags, and linked activity detail ids. Six read-only count
 * properties give the size of each collection. Each count returns 0 when its collection is null
 * instead of throwing, so callers get a number even when a collection was never set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportInstanceViewModel : BaseViewModel
    {
        public Guid MobileReference { get; set; }

        public string Reference { get; set; }
        public int Type { get; set; }
        public DateTime ReportDate { get; set; }
        public int ProjectId { get; set; }
        /// <summary>
        /// Checked only by data annotation validation, such as model binding. A 31-character
        /// location fails validation there, but the setter itself still accepts it.
        /// </summary>
        [StringLength(30)]
        public string Location { get; set; }

        public byte[] Signature { get; set; }

        public ProjectViewModel Project { get; set; }
        public IEnumerable<SiteReportAnswersViewModel> Answers { get; set; }
        public IEnumerable<SiteReportCloseCallsViewModel> CloseCalls { get; set; }
        public IEnumerable<SiteReportNotesViewModel> Notes { get; set; }
        public IEnumerable<SiteReportResourcesViewModel> Resources { get; set; }
        public IEnumerable<SiteReportSnagsViewModel> Snags { get; set; }

        public IEnumerable<int> ActivityDetailIds { get; set; }

        /// <summary>
        /// LINQ Count() uses the collection's own count when the value implements ICollection.
        /// Otherwise it walks the whole sequence on every read, so a lazily built sequence is
        /// enumerated again each time any of these counts is read.
        /// </summary>
        public int AnswersCount
        {
            get
            {
                if (Answers == null)
                    return 0;

                return Answers.Count();
            }
        }

        public int CloseCallsCount
        {
            get
            {
                if (CloseCalls == null)
                    return 0;

                return CloseCalls.Count();
            }
        }

        public int NotesCount
        {
            get
            {
                if (Notes == null)
                    return 0;

                return Notes.Count();
            }
        }

        public int ResourcesCount
        {
            get
            {
                if (Resources == null)
                    return 0;

                return Resources.Count();
            }
        }

        public int SnagCount
        {
            get
            {
                if (Snags == null)
                    return 0;

                return Snags.Count();
            }
        }

        /// <summary>
        /// Counts ids, not distinct activities, so a repeated id is counted each time it appears.
        /// </summary>
        public int ActivityCount
        {
            get
            {
                if (ActivityDetailIds == null)
                    return 0;

                return ActivityDetailIds.Count();
            }
        }
    }
}
