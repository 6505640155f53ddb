/*
 * Holds one email with its sender, recipients, subject, HTML body, attachments, send date and
 * status. It is tied to a required template and optionally to a contractor, work and user.
 * Recipients are stored as single strings, while the unmapped list properties exist only in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{

    public class EmailInfo
    {

        [Key]
        public int EmailId { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string CcRecipients { get; set; }
        public string BccRecipients { get; set; }
        public string Subject { get; set; }
        public string HtmlBody { get; set; }
        public string Attachements { get; set; }
        public DateTime? SentDate { get; set; }
        public int? Status { get; set; }



        public DateTime? WorkStartDate { get; set; }
        public int? UserId { get; set; }

        /// <summary>
        /// TemplateId is a non-nullable int, so every email must reference a template, unlike the
        /// optional contractor, work and user ids.
        /// </summary>
        public int TemplateId { get; set; }
        public int? ContractorId { get; set; }
        public int? WorkId { get; set; }

        public virtual SubContractor Contractor { get; set; }
        public virtual Work Work { get; set; }
        public virtual EmailTemplate Template { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<Notifications> Notifications { get; set; }

        /// <summary>
        /// These lists are not filled from the stored Recipients, CcRecipients and BccRecipients
        /// strings by this class; code that needs them must build them.
        /// </summary>
        [NotMapped]
        public List<string> RecipientsList { get; set; }
        [NotMapped]
        public List<string> CcRecipientsList { get; set; }
        [NotMapped]
        public List<string> BccRecipientsList { get; set; }
        /// <summary>
        /// Neither field is saved; RescheduleDate is DateTime.MinValue until it is set.
        /// </summary>
        [NotMapped]
        public DateTime RescheduleDate { get; set; }
        [NotMapped]
        public int WorkerId { get; set; }
    }
}
