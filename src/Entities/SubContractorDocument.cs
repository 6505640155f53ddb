/*
 * A document uploaded for a subcontractor, tied to its DocumentType and to a WorkContractor row.
 * It carries state, approval, expiration and upload dates, a document string and a file name.
 */
using System;

namespace rPlanControl.dal.Entities
{
    public class SubContractorDocument
    {
        public int SubContractorDocumentId { get; set; }
        public int? WorkId { get; set; }
        public int? SubContractorId { get; set; }
        public int? DocumentTypeId { get; set; }
        public int? InSubContractor { get; set; }
        public int? InWorker { get; set; }
        public int? State { get; set; }
        public string Document { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? UploadedDate { get; set; }
        public int? Approved { get; set; }
        public int? RoleId { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// A non-nullable bool, so it is false on a new instance.
        /// </summary>
        public bool active { get; set; }
        public string FileName { get; set; }
        public virtual WorkContractor WorkContractor {get;set;}
        public virtual DocumentType DocumentType {get;set;}
    }
}
