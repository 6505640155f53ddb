/*
 * Records a dated entry linking optional contractor, worker and work ids with an authorized-to-pay
 * value and a last-changed-by id.
 */
using System;

namespace rPlanControl.dal.Entities
{
    public class AuthPayLog
    {
        public int Id { get; set; }
        public int? ContractorId { get; set; }
        public int? WorkerId { get; set; }
        public int? AuthorizedToPay { get; set; }
        public int? WorkId { get; set; }
        public DateTime Date { get; set; }
        public int? LastChangedBy { get; set; }
    }
}
