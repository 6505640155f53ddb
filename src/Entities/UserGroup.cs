/*
 * A permission group identified by its GroupName string, holding the permissions whose GroupName
 * matches it.
 */
using System.Collections.Generic;

namespace rPlanControl.dal.Entities
{
    public class UserGroup
    {
        public UserGroup()
        {
            Permission = new HashSet<Permission>();
        }

        public string GroupName { get; set; }

        public ICollection<Permission> Permission { get; set; }
    }
}
