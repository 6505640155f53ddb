/*
 * A worker with names, an ID number, photo file names, a type and an owning subcontractor,
 * assigned to works through WorkWorker rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using rPlanControl.dal.Models;

namespace rPlanControl.dal.Entities
{
    public class Worker
    {
        /// <summary>
        /// New workers start not deleted and with an empty assignment set; the two unmapped
        /// document lists stay null until code assigns them.
        /// </summary>
        public Worker()
        {
            WorkWorker = new HashSet<WorkWorker>();
            IsDeleted = false;
        }

        public int WorkerId { get; set; }
        public string Names { get; set; }
        public string Surnames { get; set; }
        public string Dninumber { get; set; }
        public int? SubContractorId { get; set; }
        public string FrontPhotoName { get; set; }
        public string BackPhotoName { get; set; }
        /// <summary>
        /// A nullable int, not the WorkerType enum type, so values must be compared as numbers.
        /// </summary>
        public int? WorkerType { get; set; }
        public bool IsDeleted { get; set; }

        public SubContractor SubContractor { get; set; }
        public ICollection<WorkWorker> WorkWorker { get; set; }
        [NotMapped]
        public List<DocumentModel> DocumentModelList { get; set; }
        [NotMapped]
        public List<WorkerDocument> WorkerDocumentList { get; set; }
    }
}
