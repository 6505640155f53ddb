/*
 * Identifies a worker, their subcontractor and the work-worker link for an authorization report.
 */
namespace rPlanControl.dal.Models
{
    public class ReportAuthorization
    {
        public int WorkerId { get; set; }
        public int SubContractorId { get; set; }
        public int WorkWorkerId { get; set; }
    }
}
