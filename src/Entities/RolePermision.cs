/*
 * A join row granting one permission to one role; both ids are required ints backed by
 * navigations.
 */
namespace rPlanControl.dal.Entities
{
    public class RolePermision
    {
        public int Id { get; set; }
        public int PermissionId { get; set; }
        public int RoleId { get; set; }

        public Permission Permission { get; set; }
        public UserRole Role { get; set; }
    }
}
