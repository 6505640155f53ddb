/*
 * A role with a description that owns its permission grants and its users; both sets start empty
 * on construction.
 */
using System.Collections.Generic;

namespace rPlanControl.dal.Entities
{
    public class UserRole
    {
        public UserRole()
        {
            RolePermision = new HashSet<RolePermision>();
            User = new HashSet<User>();
        }

        public int RoleId { get; set; }
        public string Description { get; set; }

        public ICollection<RolePermision> RolePermision { get; set; }
        public ICollection<User> User { get; set; }
    }
}
