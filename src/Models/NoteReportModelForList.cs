/*
 * Carries one note-report row as strings (plan date, worker, contractor and note) together with a
 * list of per-contractor assistance entries.
 */
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.ManagersDAO;
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class NoteReportModelForList
    {
       
        public string PlanDate { get; set; }
        
        public string Worker { get; set; }

        public string Contractor { get; set; }

        public string Note { get; set; }

        
        public List<WorkersAssistanceModelForList> WorkersCountByContractors { get; set; }
    }
   
}
