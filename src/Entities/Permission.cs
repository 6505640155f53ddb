/*
 * A permission with a description, placed in a UserGroup through its GroupName string and granted
 * to roles through RolePermision rows.
 */
using System.Collections.Generic;

namespace rPlanControl.dal.Entities
{
    public class Permission
    {
        public Permission()
        {
            RolePermision = new HashSet<RolePermision>();
        }

        public int PermissionId { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }

        public UserGroup GroupNameNavigation { get; set; }
        public ICollection<RolePermision> RolePermision { get; set; }
    }
}
