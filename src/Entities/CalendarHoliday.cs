/*
 * One holiday entry: an optional date and description, tied to a calendar by both CalendarId and
 * the Calendar navigation.
 */
using System;

namespace rPlanControl.dal.Entities
{
    public class CalendarHoliday
    {
        public int HolidayId { get; set; }
        public int? CalendarId { get; set; }
        public DateTime? Date { get; set; }
        public string Description { get; set; }

        public Calendar Calendar { get; set; }
    }
}
