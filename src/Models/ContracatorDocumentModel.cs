/*
 * Carries one document-type row joined with the contractor's copy and the worker's copy of that
 * document. Each side has its own ids, state, expiry date and stored document name, and the row
 * also holds the related workers and worker documents.
 */
using System;
using System.Collections.Generic;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class ContracatorDocumentModel
    {
        /// <summary>
        /// Every id and flag is a nullable int, so either the contractor side or the worker side
        /// can be absent from a row.
        /// </summary>
        public int? DocTypeId { get; set; }
        public int? ScDocumentTypeId { get; set; }
        public string DocTypeName { get; set; }
        public string Abreviation { get; set; }
        public int? SubContractorDocId { get; set; }
        public int? SubContractorId { get; set; }
        public int? SdWorkId { get; set; }
        public int? InSubContract { get; set; }
        public int? InWorker { get; set; }
        public int? SubContDocState { get; set; }
        public DateTime? SubContDocExpDate { get; set; }
        public string SubContDocDocument { get; set; }
        public int? WorkerDocumentId { get; set; }
        public int? WorkertId { get; set; }
        public int? wdWorkId { get; set; }
        public int? WorkerDocState { get; set; }
        public DateTime? WorkerDocExpDate { get; set; }
        public string WorkerDocDocument { get; set; }
        public int? WdDocumentTypeId { get; set; }
        public int? HasDocType { get; set; }
        public List<Worker> WorkerList { get; set; }
        public List<WorkerDocument> WorkerDocumentLis { get; set; }
    }
}
