/*
 * Stores one contractor's status for one work on one plan date; every field is non-nullable, so
 * each row carries every value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class DayWorkContractor
    {
        [Key]
        public int DayWorkContractorId { get; set; }
        public int WorkId { get; set; }
        public DateTime PlanDate { get; set; }
        public int ContractorId { get; set; }
        public int Status { get; set; }
    }
}
