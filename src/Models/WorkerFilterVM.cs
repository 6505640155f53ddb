/*
 * Carries one worker row for a work filter: the link, work and worker ids, the names, the identity
 * document number and photos, and a status code.
 */
namespace rPlanControl.dal.Models
{
    public class WorkerFilterVM
    {
        public int WorkWorkerId { get; set; }
        public int WorkId { get; set; }
        public int WorkerId { get; set; }
        public string Names { get; set; }
        public string Surnames { get; set; }
        public string DNINumber { get; set; }
        public string DNIPhotos { get; set; }
        public int Status { get; set; }
    }
}
