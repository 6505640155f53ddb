/*
 * A notification for a user, optionally tied to an email, with a title, a description and a
 * creation date. Byte flags hold its seen and deleted state, and it has an optional reschedule
 * date.
 */
using System;

namespace rPlanControl.dal.Entities
{
    public class Notifications
    {
        public int Id { get; set; }
        public int? UserId { get; set; }
        public int? EmailId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public byte? Seen { get; set; }
        public DateTime? RescheduledDate { get; set; }
        public byte? IsDeleted { get; set; }

        public virtual EmailInfo Email { get; set; }
    }
}
