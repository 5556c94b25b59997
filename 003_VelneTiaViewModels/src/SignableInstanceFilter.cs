/*
 * Filter for signable instances: a required project id plus an optional date range, brief id and
 * type id.
 */
using System;

namespace VelneTia.ViewModels
{
    public class SignableInstanceFilter
    {
        public DateTime? date { get; set; }
        public DateTime? dateTo { get; set; }
        public int? briefId { get; set; }
        public int ProjectId { get; set; }
        public int? typeId { get; set; }
    }
}
