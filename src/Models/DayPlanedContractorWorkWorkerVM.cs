/*
 * Describes one worker on a day plan: planned and assisted flags, photo file names, a status code
 * and the day-plan id. WorkerModel extends it.
 */
namespace rPlanControl.dal.Models
{
    public class DayPlanedContractorWorkWorkerVM
    {
        public int WorkerId { get; set; }
        public string WorkerName { get; set; }
        public bool Planned { get; set; }
        public string FrontPhotoName { get; set; }
        public string BackPhotoName { get; set; }
        public int WorkWorkerStatus { get; set; }
        public int DayWorkPlanId { get; set; }
        public bool AssistStatus { get; set; }
    }
}
