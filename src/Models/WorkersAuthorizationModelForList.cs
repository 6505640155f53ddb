/*
 * Holds one contractor's authorization counts for a plan date: authorized, not authorized,
 * incidence-authorized and planned workers. The total is stored separately, not summed.
 */
namespace rPlanControl.dal.Models
{
    public class WorkersAuthorizationModelForList
    {
        public string PlanDate { get; set; }

        public int SubContractorId { get; set; }

        public string ContractorName { get; set; }

        public int AuthorizedWorkers { get; set; }

        public int NonAuthorizedWorkers { get; set; }

        public int IncidenceAuthorizedWorkers { get; set; }

        public int PlannedWorkers { get; set; }
        public int TotalCount { get; set; }
    }
}
