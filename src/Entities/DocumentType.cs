/*
 * Describes a document type with nullable int flags for which parties it applies to and what it
 * affects, plus its contractor and worker documents. Some unmapped properties are aliases that
 * read and write other stored columns, so one stored value appears under two names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{
    public class DocumentType
    {
        /// <summary>
        /// New types start active, with IsActive set to 1, and with empty document sets.
        /// </summary>
        public DocumentType()
        {
            SubContractorDocument = new HashSet<SubContractorDocument>();
            WorkerDocument = new HashSet<WorkerDocument>();
            IsActive=1;
        }

        public int DocumentTypeId { get; set; }
        public string Name { get; set; }
        public string Abreviation { get; set; }
        public int? Company { get; set; }
        /// <summary>
        /// Autonoma stores nothing itself: reading or writing it goes straight to AuthPay, just as
        /// CompanyIndi does for Subsanable.
        /// </summary>
        [NotMapped]
        public int? Autonoma { get {return AuthPay;}set {AuthPay = value; } }
        [NotMapped]
        public int? CompanyIndi { get {return Subsanable;} set {Subsanable = value; } }
        public int? Worker { get; set; }
        public int? Freelancer { get; set; }
        public int? FreelancerCompany { get; set; }
        public int? Subcontractor { get; set; }
        public int? General { get; set; }
        public int? Specific { get; set; }
        public int? NeverExpired { get; set; }
        /// <summary>
        /// An inverse view of NeverExpired: it reads 0 only when NeverExpired is 1 and reads 1
        /// otherwise, null included. Setting it to 1 stores 0, and any other value, including null,
        /// stores 1.
        /// </summary>
        [NotMapped]
        public int? Expired { get => (NeverExpired==1 ? 0 : 1) ; set => NeverExpired = (value==1 ? 0 : 1) ; }
        public int? AuthWork { get; set; }
        public int? AuthPay { get; set; }
        public int? Subsanable { get; set; }
        public string Note { get; set; }
        public int IsActive {get;set;}
        public string Attachments {get;set;}

        public virtual ICollection<SubContractorDocument> SubContractorDocument { get; set; }
        public virtual ICollection<WorkerDocument> WorkerDocument { get; set; }
    }
}
