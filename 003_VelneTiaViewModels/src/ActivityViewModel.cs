/*
 * Carries activity data and the request shapes used to filter, import, delete and reassign
 * activities, all as plain settable properties with no checks. ActivityViewModel derives from
 * BaseViewModel, so it also holds an id, row key, audit fields and a Deleted flag. Its only
 * computed member is Initials, which is rebuilt from Owner on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelneTia.ViewModels
{
    public class ActivityViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime? Completed { get; set; }
        public DateTime? Confirmed { get; set; }
        public decimal PlannedTotal { get; set; }
        public int ProjectId { get; set; }
        public ProjectViewModel Project { get; set; }
        public int? ShiftCalendarId { get; set; }
        public Pva.ShiftCalendarViewModel ShiftCalendar { get; set; }
        public string Duration { get; set; }
        public string Unit { get; set; }
        public List<Pva.ActivityDetailViewModel> Details { get; set; }
        public bool HasStarted { get; set; }
        public bool HasProgress { get; set; }
        public Guid? OwnerId { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Splits Owner on spaces, dropping empty pieces, then takes the first letter of the first
        /// word and the first letter of the last word and upper-cases them. For example, "jane van
        /// smith" gives "JS". A one-word owner "ada" gives "AA", because the first and last word
        /// are the same. A null, empty or whitespace-only owner gives an empty string.
        /// </summary>
        public string Initials
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Owner))
                {
                    var split = Owner.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return string.Format("{0}{1}", split.First()[0], split.Last()[0]).ToUpper();
                }

                return "";
            }
        }
    }
    public class ActivityFilter
    {
        /// <summary>
        /// Starts as true, so a filter that is built without setting it stays true unless the
        /// caller sets it to false.
        /// </summary>
        public bool IsExport { get; set; } = true;

        public string SearchTerm { get; set; }
        public int? ProjectId { get; set; }
        public DateTime? StartDateFrom { get; set; }
        public DateTime? StartDateTo { get; set; }
        public DateTime? EndDateFrom { get; set; }
        public DateTime? EndDateTo { get; set; }
        public int? ShiftCalendarId { get; set; }
        public bool? Complete { get; set; }
        public bool? Confirmed { get; set; }
        public string OwnerId { get; set; }
        public string Initials { get; set; }
        public DateTime? LastSynced { get; set; }
        /// <summary>
        /// Also starts as true unless the caller sets it to false.
        /// </summary>
        public bool IncludeDeleted { get; set; } = true;
        public string SortBy { get; set; }
        public bool SortAscending { get; set; }
    }
    public class ActivityImportViewModel
    {
        public int projectId { get; set; }
        public string csv { get; set; }
    }
    public class DeleteActivitiesViewModel
    {
        public int[] Ids { get; set; }
    }
    public class BulkOwnerActivityChange
    {
        public int[] actionKeys { get; set; }
        public Guid ownerId { get; set; }
        public string ownerName { get; set; }
    }
}
