/*
 * Defines an email template for an event: its subject and body, which recipient groups receive it,
 * and when it fires, either at once or after a duration in the units of EmailTriggerTypes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace rPlanControl.dal.Entities
{
    /// <summary>
    /// Trigger units numbered 1 to 3, with no zero member, so a zero value has no name.
    /// </summary>
    public enum EmailTriggerTypes
    {
        Hores = 1,
        Dies = 2,
        Setmanes = 3,
    }

    public class EmailTemplate
    {
        public EmailTemplate()
        {
            Emailinfo = new HashSet<EmailInfo>();
        }

        public int TemplateId { get; set; }
        public int EventType { get; set; }
        public string Event { get; set; }
        public string Description { get; set; }
        public bool IsTechnical { get; set; }
        public bool IsSecurity { get; set; }
        public bool IsContractor { get; set; }
        public bool IsOtherEmails { get; set; }
        public string OtherEmails { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public bool IsTriggerNow { get; set; }
        /// <summary>
        /// TriggerType and TriggerDuration are both nullable, so readers must handle either one
        /// being missing.
        /// </summary>
        public EmailTriggerTypes? TriggerType { get; set; }
        public int? TriggerDuration { get; set; }
        public string TriggerDays { get; set; }
        /// <summary>
        /// IsActive is a nullable byte here, unlike the int used on DocumentType.
        /// </summary>
        public byte? IsActive { get; set; }
        public string Attachments { get; set; }
        /// <summary>
        /// TriggerDays2 and Variables are not saved; Variables holds key-value pairs built at
        /// runtime.
        /// </summary>
        [NotMapped]
        public string TriggerDays2 { get; set; }
        [NotMapped]
        public List<KeyValuePair<string, string>> Variables { get; set; }
        public virtual ICollection<EmailInfo> Emailinfo { get; set; }
        
    }
}
