/*
 * Carries one worker photo as a string, with its photo type and day-plan id.
 */
namespace rPlanControl.dal.Models
{
    public class WorkerImageModel
    {
        public int WorkerId { get; set; }
        public string Img { get; set; }
        public string PhotoType { get; set; }
        public int DayWorkPlanId { get; set; }
    }
}
