/*
 * Records that a contractor on a work is authorized to pay. The authorization is kept as text,
 * with an optional date and the contractor's name.
 */
using System;

namespace rPlanControl.dal.Models
{
    public class ContractorAuthPayModel
    {
        public int Id { get; set; }
        public int ContractorId { get; set; }
        public string AuthorizedToPay { get; set; }
        public DateTime? Date { get; set; }
        public int WorkId { get; set; }
        public string ContrcatorName { get; set; }
    }
}
