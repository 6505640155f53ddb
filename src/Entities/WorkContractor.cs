/*
 * Links a contractor to a work, optionally under a parent id, with an active flag and the
 * documents uploaded for that pairing.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class WorkContractor
    {
      
        public WorkContractor()
        {
            SubContractorDocument = new HashSet<SubContractorDocument>();
        }
        [Key]
        public int WorkSubcontractorId { get; set; }
        public int? WorkId { get; set; }
        public int? ContractorId { get; set; }
        public int? ParentId { get; set; }
        /// <summary>
        /// Non-nullable and false by default, so new links start inactive unless it is set.
        /// </summary>
        public bool isactive { get; set; }

        public Work Work { get; set; }

        public ICollection<SubContractorDocument> SubContractorDocument { get; set; }
        
    }
}
