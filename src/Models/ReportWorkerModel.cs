/*
 * Describes one worker line in a report: the worker name, a contractor type code and a list of
 * string key-value pairs.
 */
using System.Collections.Generic;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class ReportWorkerModel
    {
        public int ContractorType { get; set; }
        public string WorkerName { get; set; }
        public List<KeyValuePair<string, string>> KVPList { get; set; }
    }
}
