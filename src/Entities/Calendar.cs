/*
 * A named calendar with an optional parent id and a type string, owning a collection of holiday
 * rows.
 */
using System;
using System.Collections.Generic;

namespace rPlanControl.dal.Entities
{
    public class Calendar
    {
        /// <summary>
        /// Starts the holiday set empty, so holidays can be added to a new calendar without a null
        /// check.
        /// </summary>
        public Calendar()
        {
            CalendarHoliday = new HashSet<CalendarHoliday>();
        }

        public int CalendarId { get; set; }
        public int? ParentId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }

        public ICollection<CalendarHoliday> CalendarHoliday { get; set; }
    }
}
