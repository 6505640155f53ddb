/*
 * A document uploaded for a worker's assignment, tied to its DocumentType and WorkWorker, with the
 * same state, approval, date and file fields as SubContractorDocument.
 */
using System;

#nullable disable

namespace rPlanControl.dal.Entities
{
    public class WorkerDocument
    {
    
        public int WorkerDocumentId { get; set; }
        public int? WorkId { get; set; }
        public int? WorkerId { get; set; }
        public int? DocumentTypeId { get; set; }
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

        public virtual WorkWorker WorkWorker {get;set;}
        public virtual DocumentType DocumentType {get;set;}
    }
}
