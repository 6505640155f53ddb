/*
 * Covers user email addresses and delayed work emails. Addresses can be listed, added already
 * marked as assigned, and have their Assigned flag set by a raw UPDATE. A delayed email is stored
 * as an EmailInfo row, and its work row is then flagged EmailConfigured=1. CheckSendLaterEmails
 * returns the stored emails whose work start falls near a given number of days from now, and
 * DeleteEmailInfoAfterSending removes one once it is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using rPlanControl.dal.Entities;
using System.Data;
using Microsoft.Extensions.Configuration;

namespace rPlanControl.dal.ManagersDAO
{
    public class CommonDAO : BaseDAO
    {
        public CommonDAO(IConfiguration configuration) : base(configuration)
        {
        }
        public List<UserEmail> GetAllEmails()
        {
            try
            {
                return db.UserEmail.ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool AssignUserEmail(int emailid, bool assigned)
        {
            try
            {
                string cmdUpdateEmail = "UPDATE useremail SET Assigned={0} WHERE EmailId={1}";
                // The placeholders become parameters. The method returns true only when the update
                // changed at least one row.
                return db.Database.ExecuteSqlRaw(cmdUpdateEmail, assigned, emailid) > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool AddUserEmail(string email)
        {
            try
            {
                var newEmailUser = new UserEmail()
                {
                    Email = email,
                    Assigned = true
                };
                db.UserEmail.Add(newEmailUser);
                // SaveChanges returns the number of entries written, so true means the new address
                // was inserted.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //email scheduling
        public bool SendEmailLater(EmailInfo emailinfo)
        {
            try
            {
                db.EmailInfo.Add(emailinfo);
                // The work row is flagged only after the EmailInfo insert succeeded. The result is
                // false if either step affected no rows.
                bool hasBeenSaved = db.SaveChanges() > 0;
                if (hasBeenSaved)
                    hasBeenSaved = SetEmailSent((int)emailinfo.WorkId);
                return hasBeenSaved;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public List<EmailInfo> CheckSendLaterEmails(int days)
        {
            try
            {
                // Example: with days=3, the window runs from two to four days after the current
                // moment, inclusive at both ends, keeping the time of day.
                var startDate = DateTime.Now.AddDays(days - 1);
                var endDate = DateTime.Now.AddDays(days + 1);
                return db.EmailInfo
                    .Where(m => m.WorkStartDate >= startDate && m.WorkStartDate <= endDate).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool DeleteEmailInfoAfterSending(EmailInfo emailinfo)
        {
            try
            {
                db.EmailInfo.Remove(emailinfo);
                // True when the delete removed the row.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetEmailSent(int workId)
        {
            try
            {
                // Runs directly against the work table and sets EmailConfigured to 1. The result
                // is true when a row with this WorkId was updated.
                string cmdUpdateEmail = "UPDATE work SET EmailConfigured=1 WHERE WorkId={0}";
                return (db.Database.ExecuteSqlRaw(cmdUpdateEmail, workId) > 0);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
    }
}
