/*
 * Assigns a worker to a work with a status and a category, holding that assignment's day plans and
 * worker documents. The unmapped members carry runtime data that is never saved, such as dropdown
 * lists, a Note and image bytes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Mvc.Rendering;
using rPlanControl.dal.Models;

namespace rPlanControl.dal.Entities
{
    public class WorkWorker
    {
        public WorkWorker()
        {
            WorkerDocument = new HashSet<WorkerDocument>();
        }

        public int WorkWorkerId { get; set; }
        public int? WorkId { get; set; }
        public int? WorkerId { get; set; }
        public int? Status { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName {get;set;}
        [NotMapped]
        public List<SelectListItem> CategoryItemList {get;set;}
        [NotMapped]
        public List<SelectListItem> MachinesList {get;set;}

        public Worker Worker { get; set; }
        /// <summary>
        /// The constructor does not initialize this, unlike WorkerDocument, so it is null on a new
        /// instance until it is loaded or assigned.
        /// </summary>
        public ICollection<DayWorkWorker> DayWorkWorker { get; set; }
        public Work Work { get; set; }
        [NotMapped]
        public Note Note {get;set;}
        public ICollection<WorkerDocument> WorkerDocument { get; set; }
        [NotMapped]
        public byte[] ImageByte {get;set;}
    }
}
