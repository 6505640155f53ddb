/*
 * Reads and writes email templates, queued email records and their reminder notifications through
 * the db context inherited from BaseDAO. Templates are fetched by id or event type, edited and
 * switched on or off, and email records are listed, filtered, edited and soft-deleted by setting
 * Status to 10. When email lists are read, status 1 emails get a reschedule date copied in memory
 * from a matching notification that is still unseen and undeleted. Notifications are dismissed by
 * setting Seen and soft-deleted by setting IsDeleted. Each write method calls SaveChanges itself
 * and returns whether any row was affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// All queries go through the db context inherited from BaseDAO, which is built from the
    /// configuration given to the constructor.
    /// </summary>
    public class EmailDAO : BaseDAO
    {
        public EmailDAO(IConfiguration configuration)
           : base(configuration)
        {
        }

        /// <summary>
        /// Event type 5 is always left out, and the rest are sorted by event type, so templates for
        /// types 3, 1, 5 and 2 come back as 1, 2, 3.
        /// </summary>
        public List<EmailTemplate> GetAllEmailTemplate()
        {
            try
            {
                return db.EmailTemplate.Where(m=>m.EventType!=5).OrderBy(m => m.EventType).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no template has this id.
        /// </summary>
        public EmailTemplate GetEmailTemplate(int id)
        {
            try
            {
                var getTempalte = db.EmailTemplate.FirstOrDefault(m => m.TemplateId == id);
                return getTempalte;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The query has no ordering, so if several templates share an event type, the database
        /// decides which one is returned; returns null when none match.
        /// </summary>
        public EmailTemplate GetEmailTemplateByEventType(int eventType)
        {
            try
            {
                var getTempalte = db.EmailTemplate.FirstOrDefault(m => m.EventType == eventType);
                return getTempalte;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies only the editable fields onto the stored template, so TemplateId, EventType and
        /// IsActive keep their stored values. Any failure, including an id with no template,
        /// returns false rather than throwing.
        /// </summary>
        public Boolean UpdateEmailTemplate(EmailTemplate item)
        {
            try
            {
                var getTempalte = db.EmailTemplate.FirstOrDefault(m => m.TemplateId == item.TemplateId);
                getTempalte.EmailBody = item.EmailBody;
                getTempalte.EmailSubject = item.EmailSubject;
                getTempalte.IsContractor = item.IsContractor;
                getTempalte.IsOtherEmails = item.IsOtherEmails;
                getTempalte.IsSecurity = item.IsSecurity;
                getTempalte.IsTechnical = item.IsTechnical;
                getTempalte.IsTriggerNow = item.IsTriggerNow;
                getTempalte.OtherEmails = item.OtherEmails;
                getTempalte.TriggerDays = item.TriggerDays;
                getTempalte.TriggerDuration = item.TriggerDuration;
                getTempalte.TriggerType = item.TriggerType;
                getTempalte.Attachments = item.Attachments;
                db.SaveChanges();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The flag is stored as a byte: true becomes 1 and false becomes 0. An unknown id throws
        /// on the null template, and if the value is unchanged EF may save no rows, so the result
        /// is false.
        /// </summary>
        public bool ChangeTemplateStatus(int id, bool status)
        {
            try
            {
                var getTempalte = db.EmailTemplate.FirstOrDefault(m => m.TemplateId == id);
                getTempalte.IsActive = Convert.ToByte(status);
                return db.SaveChanges() > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts four templates with default values and returns true if the save wrote any row.
        /// </summary>
        public bool GenerateEmailTemplates()
        {
            db.EmailTemplate.Add(new EmailTemplate());
            db.EmailTemplate.Add(new EmailTemplate());
            db.EmailTemplate.Add(new EmailTemplate());
            db.EmailTemplate.Add(new EmailTemplate());
            return db.SaveChanges() > 0;
        }

        /// <summary>
        /// Template is loaded eagerly so callers can read it without another query.
        /// </summary>
        public List<EmailInfo> GetAllEmailsByUser(int userId)
        {
            try
            {
               
                return db.EmailInfo.Where(e=>e.UserId == userId).Include(e => e.Template).OrderBy(e=> e.WorkStartDate).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Drops status 10, the soft-deleted marker set by DeleteEmailInfo, and loads Contractor
        /// only for emails that have a ContractorId.
        /// </summary>
        public List<EmailInfo> GetEmails()
        {
            try
            {
                List<EmailInfo> emails = new List<EmailInfo>();

                var adminEmails = db.EmailInfo.Where(e=> e.ContractorId == null && e.Status !=10).Include(e=> e.Template).OrderBy(e => e.WorkStartDate).ToList();
                var contractorEmails = db.EmailInfo.Where(e => e.ContractorId != null && e.Status != 10).Include(e=>e.Contractor).Include(e=>e.Template).OrderBy(e => e.WorkStartDate).ToList();
                emails.AddRange(adminEmails);
                emails.AddRange(contractorEmails);

                // Notifications are loaded once into memory so the loop below does not query once
                // per email.
                var notifications = db.Notifications.Where(n=> n.IsDeleted ==0 && n.Seen == 0).ToList();
                foreach (var email in emails)
                {
                    // Only status 1 emails get a reschedule date, taken from the first matching
                    // notification. The value is set on the loaded entity and not saved here.
                    if(email.Status == 1)
                    {
                        var reScheduleDate = notifications.Where(n => n.EmailId == email.EmailId).Select(n => n.RescheduledDate).FirstOrDefault();
                        if (reScheduleDate != null)
                            email.RescheduleDate = (DateTime)reScheduleDate;

                    }
                }
                // Merges the admin and contractor lists by WorkStartDate; OrderBy is stable, so on
                // equal dates admin emails stay ahead of contractor emails.
                return emails.OrderBy(e => e.WorkStartDate).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for an unknown id. Unlike GetEmails, this reschedule lookup ignores Seen,
        /// IsDeleted and the email's status, so any notification for the email can supply the date.
        /// </summary>
        public EmailInfo GetEmailInfo(int emailId)
        {
            try
            {
                EmailInfo emailInfo = db.EmailInfo.Find(emailId);
                if(emailInfo != null)
                {
                    var reScheduleDate = db.Notifications.Where(n => n.EmailId == emailInfo.EmailId).Select(n => n.RescheduledDate).FirstOrDefault();
                    if (reScheduleDate != null)
                        emailInfo.RescheduleDate = (DateTime)reScheduleDate;

                }
                return emailInfo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Soft delete: the row stays and is only marked with status 10, which the list methods
        /// exclude. An unknown id throws on the null entity.
        /// </summary>
        public bool DeleteEmailInfo(int emailId)
        {
            try
            {
                EmailInfo emailInfo = db.EmailInfo.Find(emailId);
                emailInfo.Status = 10;
                db.EmailInfo.Update(emailInfo);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only the listed fields are copied, so WorkStartDate, ContractorId, Template and
        /// Attachements keep their stored values.
        /// </summary>
        public bool UpdateEmailInfo(EmailInfo emailInfo)
        {
            try
            {
                EmailInfo email = db.EmailInfo.Find(emailInfo.EmailId);
                email.Subject = emailInfo.Subject;
                email.Recipients = emailInfo.Recipients;
                email.CcRecipients = emailInfo.CcRecipients;
                email.HtmlBody = emailInfo.HtmlBody;
                email.Status = emailInfo.Status;
                email.SentDate = emailInfo.SentDate;
                db.EmailInfo.Update(email);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool SaveEmailInfo(EmailInfo emailInfo)
        {
            try
            {
                db.EmailInfo.Add(emailInfo);
                return db.SaveChanges() > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces only the attachments string of an existing email; an unknown id throws.
        /// </summary>
        public bool UpdateEmailAttachmentInfo(int emailId, string attachments)
        {
            try
            {
                EmailInfo email = db.EmailInfo.Find(emailId);
                email.Attachements= attachments;
                db.EmailInfo.Update(email);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex )
            {
                throw ex;
            }
        }

        /// <summary>
        /// When no template has this event type, FirstOrDefault yields the default value, which is
        /// not 1, so the event counts as inactive.
        /// </summary>
        public bool IsEventActive(int eventType)
        {
            try
            {
                var isActive = db.EmailTemplate.Where(e => e.EventType == eventType).Select(e=>e.IsActive).FirstOrDefault();
                return isActive == 1;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Each numeric filter applies only when it is above zero, so a filter with EventType 3 and
        /// WorkId 0 narrows by event type only.
        /// </summary>
        public List<EmailInfo> FilterEmails(EmailFilterVM emailFilterVM)
        {
            try
            {
                List<EmailInfo> emails = new List<EmailInfo>();
                IQueryable<EmailInfo> query = db.EmailInfo.AsQueryable();
                if(emailFilterVM.EventType >0)
                {
                    // Filtering on the Template navigation makes EF join the template table in the
                    // generated SQL.
                    query = query.Where(e => e.Template.EventType == emailFilterVM.EventType);
                }
                if(emailFilterVM.WorkId > 0)
                {
                    query = query.Where(e => e.WorkId == emailFilterVM.WorkId);
                }
                if (emailFilterVM.ContractorId > 0)
                {
                    query = query.Where(e => e.ContractorId == emailFilterVM.ContractorId);
                }
                // DateRange is checked only for presence. The bounds come from StartDate and
                // EndDate, and both ends are included.
                if (!string.IsNullOrEmpty(emailFilterVM.DateRange))
                {
                    // DateType 0 compares WorkStartDate; any other value compares SentDate.
                    if(emailFilterVM.DateType == 0)
                    {
                        query = query.Where(e => e.WorkStartDate >= emailFilterVM.StartDate && e.WorkStartDate <= emailFilterVM.EndDate);
                    }else
                    {
                        query = query.Where(e => e.SentDate >= emailFilterVM.StartDate && e.SentDate <= emailFilterVM.EndDate);
                    }
                    
                }
                // Only 0, 1 and 10 count as a status filter; any other value leaves every status
                // in.
                if (emailFilterVM.EmailStatus == 0 || emailFilterVM.EmailStatus == 1 || emailFilterVM.EmailStatus == 10)
                {
                    query = query.Where(e => e.Status == emailFilterVM.EmailStatus);
                }
                // The same filtered query is split in two, and each ToList runs its own database
                // query.
                var adminEmails = query.Where(e => e.ContractorId == null && e.Status != 10).Include(e => e.Template).OrderBy(e => e.WorkStartDate).ToList();
                var contractorEmails = query.Where(e => e.ContractorId != null && e.Status != 10).Include(e => e.Contractor).Include(e => e.Template).OrderBy(e => e.WorkStartDate).ToList();
                emails.AddRange(adminEmails);
                emails.AddRange(contractorEmails);

                // Reschedule dates are filled in the same way as in GetEmails, from unseen,
                // undeleted notifications and only for status 1 emails.
                var notifications = db.Notifications.Where(n => n.IsDeleted == 0 && n.Seen == 0).ToList();
                foreach (var email in emails)
                {
                    if (email.Status == 1)
                    {
                        var reScheduleDate = notifications.Where(n => n.EmailId == email.EmailId).Select(n => n.RescheduledDate).FirstOrDefault();
                        if (reScheduleDate != null)
                            email.RescheduleDate = (DateTime)reScheduleDate;

                    }
                }
                return emails.OrderBy(e => e.WorkStartDate).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Includes the related Email; returns null when the id does not exist.
        /// </summary>
        public Notifications GetNotification(int id)
        {
            try
            {
                var notification = db.Notifications.Where(m => m.Id == id).Include(m=> m.Email).FirstOrDefault();
                return notification;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns notifications that are still unseen and undeleted and are due no later than
        /// midnight at the start of tomorrow. For example, on day D a reschedule at D+1 00:00 is
        /// included and one at D+1 09:00 is not. Newest created come first.
        /// </summary>
        public List<Notifications> GetNotifications()
        {
            try
            {
                var notifications = db.Notifications.Where(m=> m.Seen ==0 && m.IsDeleted ==0  
                                                            && m.RescheduledDate.Value <= DateTime.Today.AddDays(1)).Include(m=> m.Email).OrderByDescending(m=> m.CreatedDate).ToList();
                return notifications;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Dismisses rather than deletes: Seen = 1 removes it from GetNotifications and from the
        /// list enrichment, but GetEmailInfo can still read its date. An unknown id throws.
        /// </summary>
        public bool RemoveNotification(int id)
        {
            try
            {
                var notification = db.Notifications.Where(m => m.Id == id).FirstOrDefault();
                notification.Seen = 1;
                
                return db.SaveChanges() > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts the notification as given; the caller sets EmailId, RescheduledDate and the
        /// flags.
        /// </summary>
        public bool SaveNotification(Notifications notification)
        {
            try
            {
                db.Notifications.Add(notification);
                return db.SaveChanges() > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the first live notification for the email, or null when there is none.
        /// </summary>
        public Notifications GetActiveNotificationsByEmail(int emailId)
        {
            try
            {
                var notifications = db.Notifications.Where(n=>n.EmailId == emailId && n.Seen == 0 && n.IsDeleted == 0).FirstOrDefault();
                return notifications;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Soft delete. Update marks the whole entity as modified, so every property the caller
        /// changed on this object is also written.
        /// </summary>
        public bool DeleteNotification(Notifications notification)
        {
            try
            {
                notification.IsDeleted = 1;
                db.Notifications.Update(notification);
                return db.SaveChanges() > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
