/*
 * A date range for one work, with optional start and end dates, plus an optional user id and
 * creation date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class Plan
    {
        [Key]
        public int PlanId { get; set; }
        public int WorkId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Work Work { get; set; }
        public int? UserId { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
