/*
 * Builds a holiday entry from an id, a title and a start date string, and splits the parsed date
 * into month, day and year strings. Each of the other two constructors runs that one first and
 * then either overwrites name with its type argument or keeps a calendar id.
 */
using System;

namespace rPlanControl.dal.Models
{
    public class CalendarHolidayJsonVM
    {
        public int id { get; set; }
        public string name { get; set; }
        public string location { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string month { get; set; }
        public string day { get; set; }
        public string year { get; set; }
        private string type;
        public string Type { get { return type; } set { type = value; } }
        private int? calendarId;
        public CalendarHolidayJsonVM(int Id, string Title, string Start)
        {
            id = Id;
            name = Title;
            location = Title;
            // DateTime.Parse reads Start with the current culture and throws FormatException when
            // the text is not a date.
            var startDate = DateTime.Parse(Start);
            month = startDate.Month.ToString();
            day = startDate.Day.ToString();
            year = startDate.Year.ToString();
        }
        public CalendarHolidayJsonVM(int Id, string Title, string Start, string type) : this(Id, Title, Start)
        {
            this.name = type;
        }
        public CalendarHolidayJsonVM(int Id, string Title, string Start, int? calendarId) : this(Id, Title, Start)
        {
            this.calendarId = calendarId;
        }
    }
}
