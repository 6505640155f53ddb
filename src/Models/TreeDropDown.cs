/*
 * Describes one node of a flat tree list: its id, its parent id in pid, whether it has children
 * and is expanded, a label and a status.
 */
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class TreeDropDown
    {
        public int id { get; set; }
        public int pid { get; set; }
        public bool hasChild { get; set; }
        public bool expanded { get; set; }
        public string name { get; set; }
        public string status { get; set; }
    }
}
