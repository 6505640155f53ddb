/*
 * Wraps a worker with its work, date and contractor, a flag for all works, and an email subject,
 * body and recipients.
 */
using System;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class WorkerMV
    {
        public Worker Worker { get; set; }
        public int WorkId { get; set; }
        public bool ForAllWork { get; set; }
        public DateTime Date { get; set; }
        public int ContractorId { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public string Emails { get; set; }
    }
}
