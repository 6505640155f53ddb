/*
 * Describes one report row: names, an abbreviation, a plan date and a list of string keys paired
 * with integer values.
 */
using System.Collections.Generic;
using System;
namespace rPlanControl.dal.Models
{
    public class ReportRowData
    {
        public List<KeyValuePair<string, int>> KVP { get; set; }
        public string Names { get; set; }
        public DateTime PlanDate { get; set; }
        public string Abbr { get; set; }
    }
}
