using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A form template synced from the form builder; its questions are in SiteFormQuestion.
    /// </summary>
    public class SiteForm : Base
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Version { get; set; }
        public int SignaturesRequired { get; set; }
        /// <summary>Comma-separated ids of the projects the form is assigned to.</summary>
        public string AssignedProjects { get; set; }

        [Ignore]
        public List<int> AssignedProjectIds => (AssignedProjects ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

        [Ignore]
        public string VersionName => $"{Name} v{Version}";

        [Ignore]
        public List<SiteFormQuestion> Questions { get; set; }
    }
}
