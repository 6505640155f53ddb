/*
 * An application user with login data, a required role and an optional contractor id, linked to
 * email records.
 */
using System;
using System.Collections.Generic;

namespace rPlanControl.dal.Entities
{
    public class User
    {
        /// <summary>
        /// Starts the email set empty so it can be added to at once.
        /// </summary>
        public User()
        {
            Emailinfo = new HashSet<EmailInfo>();
        }

        public int UserId { get; set; }
        public bool? Activo { get; set; }
        public string Code { get; set; }
        public string Email { get; set; }
        public bool? IsLocked { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public DateTime? PasswordExpiryDate { get; set; }
        /// <summary>
        /// RoleId is required, so every user belongs to exactly one UserRole, reached through Role.
        /// </summary>
        public int RoleId { get; set; }
        public string Token { get; set; }

        public UserRole Role { get; set; }
        public int? ContractorId { get; set; }
        public virtual ICollection<EmailInfo> Emailinfo { get; set; }
    }
}
