/*
 * Carries a password-reset request. Password and Token are marked Required for validation, but
 * Email is not.
 */
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Models
{
    public class PasswordReset
    {
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        [Required]
        public string Token { get; set; }
    }
}
