/*
 * Holds a code together with the old and new passwords for a password change.
 */
namespace rPlanControl.dal.Models
{
    public class PasswordUpdate
    {
        public string Codigo { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
