/*
 * Holds one logged action: its category, action text, optional date, user id and name, URL, status
 * and type.
 */
using System;

namespace rPlanControl.dal.Entities
{
    public class ActionsLog
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Actions { get; set; }
        public DateTime? Date { get; set; }
        public int? User { get; set; }
        public string Url { get; set; }
        public bool? Status { get; set; }
        public int? Type { get; set; }
        public string UserName { get; set; }
    }
}
