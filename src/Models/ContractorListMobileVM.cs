/*
 * Groups a contractor list with one note and the names of that note's properties, for a mobile
 * view.
 */
using rPlanControl.dal.Entities;
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class ContractorListMobileVM
    {
        public List<SiteContractor> ContractorsList { get; set; }
        public Note Note { get; set; }
        public List<string> NoteProperties { get; set; }
    }
}
