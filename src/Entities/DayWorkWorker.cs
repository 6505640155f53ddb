/*
 * Holds a worker assignment's plan for one day of a work: the planned flag, categories and
 * machines as strings, notes and assist data. The members marked NotMapped live only in memory and
 * are never saved, for instance select list items for views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace rPlanControl.dal.Entities
{
    public class DayWorkWorker
    {
        [Key]
        public int DayWorkPlanId { get; set; }
        public int? WorkId { get; set; }
        public DateTime? PlanDate { get; set; }
        public int? WorkWorkerId { get; set; }
        public bool? Planned { get; set; }
        public string Categories { get; set; }
        public string Machines { get; set; }
        public bool? AssistStatus { get; set; }
        public string WorkerNote { get; set; }
        public string PlanNote { get; set; }
        public string AssistedBy { get; set; }

        /// <summary>
        /// A nullable byte rather than a bool, so null, zero and other values can all be stored.
        /// </summary>
        public byte? AssistFromMobile { get; set; }

        /// <summary>
        /// ASP.NET Core dropdown item lists that start null and must be filled before a view uses
        /// them.
        /// </summary>
        [NotMapped]
        public List<SelectListItem> CategoryItemList { get; set; }
        [NotMapped]
        public List<SelectListItem> MachinesList { get; set; }

        /// <summary>
        /// Runtime-only display fields; WorkerId here is separate from the stored WorkWorkerId and
        /// is not saved.
        /// </summary>
        [NotMapped]
        public string Name { get; set; }
        [NotMapped]
        public int WorkerId { get; set; }
        [NotMapped]
        public bool FrontPhoto { get; set; }
        [NotMapped]
        public int? Status { get; set; }
        [NotMapped]
        public bool BackPhoto { get; set; }

    }

}
