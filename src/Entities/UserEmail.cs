/*
 * An email address keyed by EmailId, with a nullable Assigned flag.
 */
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class UserEmail
    {
        [Key]
        public int EmailId { get; set; }
        public string Email { get; set; }
        public bool? Assigned { get; set; }
    }
}
