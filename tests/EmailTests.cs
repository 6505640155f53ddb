/*
 * Runs database tests of the e-mail layer: the pool of user addresses, e-mails queued until a work
 * starts, templates and their event types, the e-mail log with its filters, and notifications tied
 * to logged e-mails. Templates() is the shared setup; it generates the templates and numbers their
 * event types before the tests that need them. Saves fill ids such as EmailId and notification Id
 * on the passed objects, and the later steps key on them. Reads are mostly made through a new DAO
 * instance rather than the one that wrote.
 */
using System;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using rPlanControl.dal.Models;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>E-mail pool, scheduled e-mails, templates, e-mail log and notifications.</summary>
    public class EmailTests : DbTest
    {
        /// <summary>Generates the templates and gives them the event types 1 to 4 that the back office sets.</summary>
        static int[] Templates()
        {
            Assert.True(new EmailDAO(Config).GenerateEmailTemplates());
            // Numbers the event types from the lowest template id up, so ids 7, 8, 9, 10 become
            // types 1, 2, 3, 4, and gaps in the ids would leave gaps in the types. The derived
            // table t lets MySQL read emailtemplate inside an UPDATE of the same table. Every
            // template is also switched on.
            Exec("UPDATE emailtemplate SET EventType = TemplateId - (SELECT MIN(TemplateId) FROM (SELECT TemplateId FROM emailtemplate) t) + 1, IsActive = 1");
            // Ids come back in GetAllEmailTemplate's order, and the tests index up to ids[3], so
            // at least four templates are expected.
            return new EmailDAO(Config).GetAllEmailTemplate().Select(t => t.TemplateId).ToArray();
        }

        [Fact]
        public void PoolAddressesAreAddedAndAssigned()
        {
            var dao = new CommonDAO(Config);
            // A newly added address is expected to come out assigned, since the first one is never
            // assigned explicitly yet reads true at the end.
            Assert.True(dao.AddUserEmail("obra1@syvinor.test"));
            Assert.True(dao.AddUserEmail("obra2@syvinor.test"));
            int free = dao.GetAllEmails().Single(e => e.Email == "obra2@syvinor.test").EmailId;

            // Passing false releases the second address; an id that matches no row, -1, makes
            // AssignUserEmail report false.
            Assert.True(new CommonDAO(Config).AssignUserEmail(free, false));
            Assert.False(new CommonDAO(Config).AssignUserEmail(-1, true));

            Assert.Equal(new[] { ("obra1@syvinor.test", true), ("obra2@syvinor.test", false) },
                new CommonDAO(Config).GetAllEmails().Select(e => (e.Email, e.Assigned.Value)));
        }

        [Fact]
        public void ScheduledEmailsAreQueuedFoundByWorkStartAndDeletedAfterSending()
        {
            int template = Templates()[0];
            // Works starting three and ten days from today put one queued e-mail inside each
            // horizon checked below.
            var soon = NewWork("OB1", DateTime.Today.AddDays(3));
            var later = NewWork("OB2", DateTime.Today.AddDays(10));
            var dao = new CommonDAO(Config);
            Assert.True(dao.SendEmailLater(new EmailInfo { TemplateId = template, WorkId = soon.WorkId, WorkStartDate = soon.StartDate, Subject = "Inicio OB1", Status = 0 }));
            Assert.True(dao.SendEmailLater(new EmailInfo { TemplateId = template, WorkId = later.WorkId, WorkStartDate = later.StartDate, Subject = "Inicio OB2", Status = 0 }));
            // Queuing an e-mail also flags its work as having e-mail configured.
            Assert.True(new WorkDAO(Config).GetWorkById(soon.WorkId).EmailConfigured);
            Assert.False(new CommonDAO(Config).SetEmailSent(-1));

            dao = new CommonDAO(Config);
            // With 3, only the e-mail of the work starting in three days is due.
            var due = dao.CheckSendLaterEmails(3);
            Assert.Equal("Inicio OB1", due.Single().Subject);
            // Deleting the sent e-mail takes it out of the queue, so 3 then finds nothing while 10
            // finds the remaining one.
            Assert.True(dao.DeleteEmailInfoAfterSending(due.Single()));
            Assert.Empty(new CommonDAO(Config).CheckSendLaterEmails(3));
            Assert.Single(new CommonDAO(Config).CheckSendLaterEmails(10));
        }

        [Fact]
        public void TemplatesAreListedUpdatedAndSwitchedOnAndOff()
        {
            var ids = Templates();
            // Moves the fourth template to event type 5, outside the 1 to 4 that Templates() sets.
            Exec("UPDATE emailtemplate SET EventType = 5 WHERE TemplateId = @p0", ids[3]);
            var dao = new EmailDAO(Config);
            Assert.True(dao.ChangeTemplateStatus(ids[1], false));
            Assert.True(dao.UpdateEmailTemplate(new EmailTemplate { TemplateId = ids[0], EmailSubject = "Alta de obra", EmailBody = "<p>{obra}</p>", IsContractor = true, TriggerType = EmailTriggerTypes.Dies, TriggerDuration = 3 }));
            // An id that matches no template makes the update report false.
            Assert.False(dao.UpdateEmailTemplate(new EmailTemplate { TemplateId = -1 }));

            dao = new EmailDAO(Config);
            // The switched-off template, type 2, is still listed, while the one moved to type 5 is
            // not.
            Assert.Equal(new[] { 1, 2, 3 }, dao.GetAllEmailTemplate().Select(t => t.EventType));
            var first = dao.GetEmailTemplate(ids[0]);
            Assert.Equal(("Alta de obra", true, EmailTriggerTypes.Dies, 3), (first.EmailSubject, first.IsContractor, first.TriggerType.Value, first.TriggerDuration.Value));
            // Lookup by event type still finds the template that the full list leaves out.
            Assert.Equal(ids[3], dao.GetEmailTemplateByEventType(5).TemplateId);
            Assert.True(dao.IsEventActive(1));
            // Type 2 reads inactive because its template was switched off; 9, expected to match no
            // template, reads inactive too.
            Assert.False(dao.IsEventActive(2));
            Assert.False(dao.IsEventActive(9));
        }

        [Fact]
        public void EmailLogIsSavedFilteredUpdatedAndSoftDeleted()
        {
            var ids = Templates();
            var contractor = NewContractor("Excavaciones Norte");
            var work = NewWork("OB1");
            // The value Exec returns is used as the new user's id.
            int user = Exec("INSERT INTO user (Code, RoleId) VALUES ('mpuig', 1)");
            var dao = new EmailDAO(Config);
            // Status, work, user, contractor and start date differ across the three entries, so
            // each filter below selects a different subset.
            var admin = new EmailInfo { TemplateId = ids[0], WorkId = work.WorkId, UserId = user, Subject = "Admin", Status = 1, WorkStartDate = new DateTime(2027, 3, 2) };
            var toContractor = new EmailInfo { TemplateId = ids[1], WorkId = work.WorkId, ContractorId = contractor.SubContractorId, Subject = "Contratista", Status = 0, WorkStartDate = new DateTime(2027, 3, 1) };
            var other = new EmailInfo { TemplateId = ids[1], Subject = "Otra obra", Status = 0, WorkStartDate = new DateTime(2027, 4, 1) };
            Assert.True(dao.SaveEmailInfo(admin));
            Assert.True(dao.SaveEmailInfo(toContractor));
            Assert.True(dao.SaveEmailInfo(other));
            // The notification's 5 March date comes back as the admin e-mail's RescheduleDate.
            new EmailDAO(Config).SaveNotification(new Notifications { EmailId = admin.EmailId, CreatedDate = DateTime.Now, RescheduledDate = new DateTime(2027, 3, 5), Seen = 0, IsDeleted = 0 });

            dao = new EmailDAO(Config);
            var all = dao.GetEmails();
            // The expected order follows the work start dates, 1 March, 2 March and 1 April, not
            // the order of saving.
            Assert.Equal(new[] { "Contratista", "Admin", "Otra obra" }, all.Select(e => e.Subject));
            Assert.Equal(("Excavaciones Norte", new DateTime(2027, 3, 5)), (all[0].Contractor.Name, all[1].RescheduleDate));
            Assert.Equal(new DateTime(2027, 3, 5), dao.GetEmailInfo(admin.EmailId).RescheduleDate);
            Assert.Equal("Admin", dao.GetAllEmailsByUser(user).Single().Subject);
            // EmailStatus -1 lets both statuses through, so the work filter returns the status 0
            // and status 1 e-mails.
            Assert.Equal(new[] { "Contratista", "Admin" }, dao.FilterEmails(new EmailFilterVM { WorkId = work.WorkId, EmailStatus = -1 }).Select(e => e.Subject));
            Assert.Equal(new[] { "Contratista", "Otra obra" }, dao.FilterEmails(new EmailFilterVM { EmailStatus = 0 }).Select(e => e.Subject));
            // Event type 1 belongs to ids[0], which only the admin e-mail uses.
            Assert.Equal(new[] { "Admin" }, dao.FilterEmails(new EmailFilterVM { EventType = 1, EmailStatus = -1 }).Select(e => e.Subject));
            // DateRange is written as yyyy/MM/dd - yyyy/MM/dd; the admin e-mail's 2 March start
            // also lies inside it, so the contractor filter is what drops it.
            Assert.Equal(new[] { "Contratista" }, dao.FilterEmails(new EmailFilterVM { ContractorId = contractor.SubContractorId, DateRange = "2027/03/01 - 2027/03/31", EmailStatus = -1 }).Select(e => e.Subject));

            // The update object has no WorkId, yet the read below still has the work, so that
            // column is left as it was.
            Assert.True(new EmailDAO(Config).UpdateEmailInfo(new EmailInfo { EmailId = toContractor.EmailId, Subject = "Contratista enviado", Recipients = "norte@obra.test", Status = 1, SentDate = new DateTime(2027, 3, 1, 8, 0, 0) }));
            Assert.True(new EmailDAO(Config).UpdateEmailAttachmentInfo(toContractor.EmailId, "plan.pdf"));
            var sent = new EmailDAO(Config).GetEmailInfo(toContractor.EmailId);
            Assert.Equal(("Contratista enviado", "norte@obra.test", 1, "plan.pdf", work.WorkId), (sent.Subject, sent.Recipients, sent.Status.Value, sent.Attachements, sent.WorkId.Value));
            // DateType 1 moves the range onto the sent date. Admin drops out because it has no
            // sent date, although its 2 March start lies inside the range.
            Assert.Equal(new[] { "Contratista enviado" }, new EmailDAO(Config).FilterEmails(new EmailFilterVM { DateType = 1, DateRange = "2027/03/01 - 2027/03/02", EmailStatus = -1 }).Select(e => e.Subject));

            Assert.True(new EmailDAO(Config).DeleteEmailInfo(other.EmailId));
            // The deleted entry no longer appears in GetEmails, leaving two.
            Assert.Equal(2, new EmailDAO(Config).GetEmails().Count);
        }

        [Fact]
        public void NotificationsAreListedWhenDueAndRemovedOrDeleted()
        {
            int template = Templates()[0];
            var email = new EmailInfo { TemplateId = template, Subject = "Caducidad" };
            new EmailDAO(Config).SaveEmailInfo(email);
            var dao = new EmailDAO(Config);
            var tomorrow = new Notifications { EmailId = email.EmailId, Title = "Mañana", CreatedDate = DateTime.Now, RescheduledDate = DateTime.Today.AddDays(1), Seen = 0, IsDeleted = 0 };
            var later = new Notifications { EmailId = email.EmailId, Title = "En nueve días", CreatedDate = DateTime.Now, RescheduledDate = DateTime.Today.AddDays(9), Seen = 0, IsDeleted = 0 };
            // This notification belongs to no e-mail and is removed before the reads.
            var removed = new Notifications { Title = "Vista", CreatedDate = DateTime.Now, RescheduledDate = DateTime.Today, Seen = 0, IsDeleted = 0 };
            Assert.True(dao.SaveNotification(tomorrow));
            Assert.True(dao.SaveNotification(later));
            Assert.True(dao.SaveNotification(removed));
            Assert.True(new EmailDAO(Config).RemoveNotification(removed.Id));

            dao = new EmailDAO(Config);
            // Only the one due tomorrow is listed, because the nine-day one is not yet due and the
            // removed one is hidden.
            var due = dao.GetNotifications().Single();
            Assert.Equal(("Mañana", "Caducidad"), (due.Title, due.Email.Subject));
            // Removing hides a notification from the list, but GetNotification still reads it by
            // id.
            Assert.Equal("Vista", dao.GetNotification(removed.Id).Title);
            Assert.NotNull(dao.GetActiveNotificationsByEmail(email.EmailId));

            Assert.True(new EmailDAO(Config).DeleteNotification(tomorrow));
            Assert.True(new EmailDAO(Config).DeleteNotification(later));
            Assert.Empty(new EmailDAO(Config).GetNotifications());
            // Once both notifications of the e-mail are deleted, the list is empty and the active
            // lookup gives null.
            Assert.Null(new EmailDAO(Config).GetActiveNotificationsByEmail(email.EmailId));
        }
    }
}
