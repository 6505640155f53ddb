/*
 * Holds one day's planning state: the date as a value and as text, the works and workers, the
 * selected work and note, and values kept as strings, such as the tree, the notes and the
 * contractor lists.
 */
using System;
using System.Collections.Generic;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class DayWorksVM
    {
        public DateTime Date { get; set; }
        public string DateStr { get; set; }
        public List<Work> Works { get; set; }
        public List<DayWorkWorker> Workers { get; set; }
        public string Tree { get; set; }
        public Work Work { get; set; }
        public Note Note { get; set; }
        public string Notes { get; set; }
        public string Contractors { get; set; }
        public int WorkId { get; set; }
        public string UnplanContractors { get; set; }
        public string NewContractors { get; set; }
        public bool InitialState { get; set; }
    }
}
