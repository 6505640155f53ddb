/*
 * A subcontractor with identity and contact data, a nullable type and a required owner id, related
 * to its workers and email records.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{
    public class SubContractor
    {
        /// <summary>
        /// The worker and email sets start empty, but SubContractorDocumentList is not initialized
        /// here.
        /// </summary>
        public SubContractor()
        {
            Worker = new HashSet<Worker>();
            Emailinfo = new HashSet<EmailInfo>();
        }

        public int SubContractorId { get; set; }
        public string Name { get; set; }
        public string CommercialName { get; set; }
        public string Abbreviation { get; set; }
        public string Cif { get; set; }
        public string ContactPerson { get; set; }
        public string ContactPhone { get; set; }
        public string Email { get; set; }
        public int? SubContractorType { get; set; }
        public int Owner { get; set; }
        public virtual ICollection<EmailInfo> Emailinfo { get; set; }

        public ICollection<Worker> Worker { get; set; }
        /// <summary>
        /// Unmapped, so it stays null until other code loads documents and assigns them.
        /// </summary>
        [NotMapped]
        public List<SubContractorDocument> SubContractorDocumentList {get;set;}
    }
}
