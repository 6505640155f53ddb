/*
 * Holds one contractor's assistance counts for a plan date and loads its worker lists on demand.
 * Each read of AssistedWorkers or WorkersNote builds a new ReportDAO from the stored configuration
 * and passes it SubContractorId, PlanDate and WorkId. AssistedWorkersModel is the row shape those
 * calls return.
 */
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.ManagersDAO;
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class WorkersAssistanceModelForList
    {
        public IConfiguration _configuration { get; set; }
        public WorkersAssistanceModelForList(IConfiguration configuration)
        {
            _configuration = configuration;
            // WorkId starts at 1, so a list read made before WorkId is set uses work 1.
            WorkId = 1;
        }
        public string PlanDate { get; set; }

        public int SubContractorId { get; set; }

        public string ContractorName { get; set; }

        public int PlannedWorkers { get; set; }

        public int NonPlannedWorkers { get; set; }
        public int TotalCount { get; set; }
        public int WorkId { get; set; }
        public List<AssistedWorkersModel> AssistedWorkers
        {
            get => new ReportDAO(_configuration).GetAssistedWorkers(SubContractorId, PlanDate, WorkId);
            // The setter discards any value, and each get fetches the list again with no caching.
            set { }
        }
        public List<AssistedWorkersModel> WorkersNote
        {
            get => new ReportDAO(_configuration).GetWorkersWithNotes(SubContractorId, PlanDate, WorkId);
            set { }
        }
    }


    public class AssistedWorkersModel
    {
        public string WorkerName { get; set; }

        public string AssistedBy { get; set; }

        public string Categories { get; set; }

        public string Machines { get; set; }

        public string PlanNote { get; set; }

        public string WorkerNote { get; set; }
    }
}
