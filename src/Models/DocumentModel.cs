/*
 * Gathers in one object everything a document screen uses: lists of contractors, document types,
 * contractor and worker documents, workers and works. It also holds the flat fields of a single
 * document type, contractor document and worker document. Ids and flags are nullable ints, so an
 * unset value stays null rather than 0. The document-type settings (General, Specific, AuthWork,
 * AuthPay, Subsanable, NeverExpired) and the approval and role fields are int? values rather than
 * bools.
 */
using System;
using System.Collections.Generic;
using rPlanControl.dal.Entities;
namespace rPlanControl.dal.Models
{
    public class DocumentModel
    {
        public List<SubContractor> ContractorList { get; set; }
        public List<DocumentType> DocumentTypeList { get; set; }
        public List<SubContractorDocument> ContractorDocumentList { get; set; }
        public List<WorkerDocument> WorkerDocumentList { get; set; }
        public List<Worker> WorkerList { get; set; }
        public List<Work> WorkList { get; set; }
        /// <summary>
        /// SelectedWork is a WorkContractor, not a Work like the entries of WorkList.
        /// </summary>
        public WorkContractor SelectedWork { get; set; }
        public SubContractor SubContractor { get; set; }
        public int? DocumentTypeId { get; set; }
        public string DocName { get; set; }
        public string DocAbreviation { get; set; }
        public int? InCompany { get; set; }
        public int? ContractorId { get; set; }
        public int? ContDocTypeId { get; set; }
        public int? ContState { get; set; }
        public string ContDoc { get; set; }
        public DateTime? ContExpirationDate { get; set; }
        public int? InWorker { get; set; }
        public int? WorkerId { get; set; }
        public int? WorkerDocTypeId { get; set; }
        public int? WorkerState { get; set; }
        public string WorkerDoc { get; set; }
        public DateTime? WorkerExpirationDate { get; set; }
        public int? SubContractorDocumentId { get; set; }
        public int? WorkerDocumentId { get; set; }
        public int? WorkId  { get; set; }
        public string ContractorName { get; set; }
        public string WorkAbreviation { get; set; }
        public string WorkAlias { get; set; }
        public int? General { get; set; }
        public int? Specific { get; set; }
        public int? AuthWork { get; set; }
        public int? AuthPay { get; set; }
        public int? Subsanable { get; set; }
        public int? NeverExpired { get; set; }
        public int? ContractorWorkId { get; set; }
        public int? WorkerWorkId { get; set; }
        public int? CommmonWorkid { get; set; }
        public int? CommmonWorkerid { get; set; }
        public int? CommmonSubcontractorId { get; set; }
        public int? InSubcontractor{ get; set; }
        public int? Freelancer { get; set; }
        public int? ContractorApproved { get; set; }
        public int? WorkerApproved { get; set; }
        public int? ContractorRole { get; set; }
        public int? WorkerRole { get; set; }
        /// <summary>
        /// active is the only non-nullable flag and is false until set.
        /// </summary>
        public bool active { get; set; }
    }
}
