/*
 * Marks whether a work is planned on a given date; PlanDate, WorkId and Planned are required,
 * while IsPastPlan may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class DayPlan
    {
        [Key]
        public int DayPlanId { get; set; }
        public DateTime PlanDate { get; set; }
        public int WorkId { get; set; }
        public bool Planned { get; set; }
        public Work Work { get; set; }
        public Boolean? IsPastPlan { get; set; }
    }
}
