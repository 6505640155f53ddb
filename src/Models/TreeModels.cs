/*
 * JSTreeNode links a node to its parent by id and carries text, an icon and a state object.
 * FlatTreeAttribute holds that state's flags.
 */
namespace rPlanControl.dal.Models
{
    public class JSTreeNode
    {
        public string id { get; set; }
        public string parent { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
        public FlatTreeAttribute state { get; set; }
    }

    public class FlatTreeAttribute
    {
        public bool disabled { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword checked serve as the property name.
        /// </summary>
        public bool @checked { get; set; }
        public bool selected { get; set; }
    }
}
