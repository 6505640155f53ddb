/*
 * A work with its code, alias, display name, dates, status, colour id, location and creator,
 * linked to its email records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{
    public class Work
    {
        public Work()
        {
            Emailinfo = new HashSet<EmailInfo>();
        }

        public int WorkId { get; set; }
        public string Code { get; set; }
        public string Alias { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? Status { get; set; }
        public int? ColorId { get; set; }
        public string Abbreviation { get; set; }

        /// <summary>
        /// EmailConfigured and InitialAdd are nullable, so null means unset, which is distinct from
        /// false.
        /// </summary>
        public bool? EmailConfigured { get; set; }

        public bool? InitialAdd { get; set; }
        public int? CreatedBy { get; set; }
        public string DisplayName { get; set; }
        public DateTime? Expiration { get; set; }
        public string Location { get; set; }
        public virtual ICollection<EmailInfo> Emailinfo { get; set; }

        /// <summary>
        /// parentId and freelancer are unmapped, never saved, and null until other code sets them.
        /// </summary>
        [NotMapped]
        public int? parentId {get;set;}
        [NotMapped]
        public int? freelancer {get;set;}

    }
}
