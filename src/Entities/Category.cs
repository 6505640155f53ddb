/*
 * A category with a stored key and a name.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{
    public class Category
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Id is not mapped, so it is never saved and stays zero unless code sets it.
        /// </summary>
        [NotMapped]
        public int Id { get; set; }
    }
}
