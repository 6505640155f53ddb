/*
 * Describes a contractor in a site list by its id and names, a status code, a planned flag and a
 * not-assisted flag.
 */
namespace rPlanControl.dal.Models
{
    public class SiteContractor
    {
        public int ContractorId { get; set; }
        public string ContractorName { get; set; }
        public int Status { get; set; }
        public bool Planned { get; set; }
        public string BusinessName { get; set; }
        public bool NotAssist { get; set; }
    }
}
