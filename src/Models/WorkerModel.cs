/*
 * Extends the day-plan worker view with names, identity number, subcontractor and note. It also
 * holds category and machine lists, each kept three ways: integer ids, ids as strings, and names.
 */
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class WorkerModel : DayPlanedContractorWorkWorkerVM
    {
        public string Names { get; set; }
        public string Surnames { get; set; }
        public string Dninumber { get; set; }
        public int? SubContractorId { get; set; }
        public string Note { get; set; }
        public List<int> CategoriesId { get; set; }
        public List<string> CategoriesIdS { get; set; }
        public List<string> CategoriesName { get; set; }
        public List<int> MachinesId { get; set; }
        public List<string> MachinesIdS { get; set; }
        public List<string> MachinesName { get; set; }
    }
}
