/*
 * Bundles the lists a security-document screen uses (works, subcontractors, workers, document
 * types, and the documents of subcontractors and workers) with the currently selected work.
 */
using System.Collections.Generic;
using rPlanControl.dal.Entities;
namespace rPlanControl.dal.Models
{
    public class SecurityDocumentModel
    {
        public List<Work> WorkList { get; set; }
        public List<SubContractor> SubContractorList { get; set; }
        public List<Worker> WorkerList { get; set; }
        public List<DocumentType> DocumentTypeList { get; set; }
        public List<SubContractorDocument> SubContractorDocumentList { get; set; }
        public List<WorkerDocument> WorkerDocumentList { get; set; }
        public Work SelectedWork { get; set; }
    }
}
