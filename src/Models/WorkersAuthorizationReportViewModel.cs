/*
 * Holds report-wide authorization totals next to the per-contractor rows. The totals are plain
 * fields and are not summed from the list.
 */
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class WorkersAuthorizationReportViewModel
    {
        public int TotalAuthorized { get; set; }
        public int TotalNonAuthorized { get; set; }
        public int TotalIncidenceAuthorized { get; set; }
        public int TotalPlanned { get; set; }
        public int DateByTotal { get; set; }
        public List<WorkersAuthorizationModelForList> WorkersCountByContractors { get; set; }
    }
}
