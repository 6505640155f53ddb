/*
 * Builds a calendar tree node whose tags and type come from the given Type, with an empty child
 * list ready for nested nodes.
 */
using System;
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class CalendarJsonVM
    {
        public string id { get; set; }
        public string text { get; set; }
        public string href { get; set; }
        public string[] tags { get; set; }
        public string type { get; set; }
        public List<CalendarJsonVM> nodes { get; set; }
        public CalendarJsonVM(string Text, string Href, string Type)
        {
            text = Text;
            href = Href;
            // Matching is exact and case-sensitive: "City" gives tag 0 and "National" gives tag 4.
            // Anything else, including null or "city", becomes Regional with tag 2.
            if (Type == "City")
            {
                tags = new[] { "0" };
                type = "City";
            }
            else if (Type == "National")
            {
                tags = new string[] { "4" };
                type = "National";
            }
            else
            {
                tags = new[] { "2" };
                type = "Regional";
            }
            nodes = new List<CalendarJsonVM>();
        }
    }
}
