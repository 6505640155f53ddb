/*
 * Defines two shapes of a work-worker link. WorkWorkerContractorModel adds the work, a note, the
 * worker's documents and image bytes, while WorkWorkerModel keeps only the ids and status.
 */
using rPlanControl.dal.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Models
{
    public class WorkWorkerContractorModel
    {
        public int WorkWorkerId { get; set; }
        public int? WorkId { get; set; }
        public int? WorkerId { get; set; }
        public int? Status { get; set; }
        public Work Work { get; set; }
        /// <summary>
        /// NotMapped makes Entity Framework leave Note and ImageByte out of the database mapping.
        /// </summary>
        [NotMapped]
        public Note Note { get; set; }
        public ICollection<WorkerDocument> WorkerDocument { get; set; }
        [NotMapped]
        public Byte[] ImageByte { get; set; }
    }

    public class WorkWorkerModel
    {
        public int WorkWorkerId { get; set; }
        public int? WorkId { get; set; }
        public int? WorkerId { get; set; }
        public int? Status { get; set; }
    }
}
