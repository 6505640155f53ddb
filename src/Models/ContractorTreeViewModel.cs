/*
 * Carries one contractor's tree for display: the target div ids, the tree and date as strings, the
 * contractor name and two lists of day-work workers.
 */
using System.Collections.Generic;
using rPlanControl.dal.Entities;
namespace rPlanControl.dal.Models
{
    public class ContractorTreeViewModel
    {
        public string TreeDivId { get; set; }
        public string TreeString { get; set; }
        public string DateString { get; set; }
        public int WorkersDivId { get; set; }
        public string ContractorName { get; set; }
        public List<DayWorkWorker> DayWorkWorkers  { get; set; }
        public  List<DayWorkWorker> Workers { get; set; }
    }
}
