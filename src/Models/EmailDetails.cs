/*
 * Pairs SMTP server settings (host, user, password and port) with an EmailInfo message.
 */
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.Models
{
    public class EmailDetails
    {
        public SmtpDetails Smtp { get; set; }
        public EmailInfo Email { get; set; }
    }

    public class SmtpDetails
    {
        public string Server { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        /// <summary>
        /// Port is 0 when not assigned.
        /// </summary>
        public int Port { get; set; }
    }
}
