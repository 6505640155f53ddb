/*
 * Holds email-list filter values. Each read of StartDate or EndDate parses DateRange, which is
 * text with two dates separated by '-'.
 */
using System;

namespace rPlanControl.dal.Models
{
    public class EmailFilterVM
    {
        public int EventType { get; set; }
        public int WorkId { get; set; }
        public int ContractorId { get; set; }
        public int DateType { get; set; }
        public string DateRange { get; set; }
        public DateTime StartDate {
            get {
                // A null or empty DateRange gives default(DateTime) for both ends.
                // Convert.ToDateTime uses the current culture and throws on text it cannot read.
                if (!string.IsNullOrEmpty(DateRange))
                {
                    return Convert.ToDateTime(DateRange.Split('-')[0].Trim());
                }
                else
                {
                    return new DateTime();
                }
            } 
        }

        public DateTime EndDate
        {
            get
            {
                if (!string.IsNullOrEmpty(DateRange))
                {
                    // Takes the piece after the first '-'. A range with no '-' throws
                    // IndexOutOfRangeException here.
                    return Convert.ToDateTime(DateRange.Split('-')[1].Trim());
                }
                else
                {
                    return new DateTime();
                }
            }
        }
        public int EmailStatus { get; set; }
    }
}
