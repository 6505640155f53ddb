/*
 * Runs database tests of work and pay authorisation and of the attendance, notes, authorisation,
 * planning and pay-log reports. Authorisation results come back as 2, 1 or 0. In these tests, a
 * document valid for a year or 30 days gives 2, one expiring in three days gives 1, and an expired
 * or today-expiring one gives 0. A parent contractor's result is passed down to its subcontractor
 * and to that subcontractor's workers. Week() builds the shared two-day scenario that the report
 * tests start from, and the two document helpers mark documents with a given expiry.
 */
using System;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using rPlanControl.dal.Models;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>Work and pay authorisation, and the reports.</summary>
    public class ReportsTests : DbTest
    {
        /// <summary>
        /// A fixed Monday, 1 March 2027, so the report keys read 01/03/2027 and 02/03/2027.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2027, 3, 1);

        /// <summary>
        /// Marks a contractor's document for a work with the expiry as dd/MM/yyyy text; the other
        /// arguments are the same on every call.
        /// </summary>
        static void ContractorDocument(int contractorId, int workId, int typeId, DateTime expiry) =>
            new DocumentDAO(Config).MarkContractorDocument(contractorId, workId, typeId, 1, expiry.ToString("dd/MM/yyyy"), 0, 0, 1, 0, 1);

        /// <summary>
        /// Marks a worker's document the same way, again with a dd/MM/yyyy expiry.
        /// </summary>
        static void WorkerDocument(int workerId, int workId, int typeId, DateTime expiry) =>
            new DocumentDAO(Config).MarkWorkerDocument(workId, typeId, workerId, expiry.ToString("dd/MM/yyyy"), 0, 1, 0);

        [Fact]
        public void WorkAuthorisationIsTheWorstOfTheContractorChainAndTheWorker()
        {
            var parent = NewContractor("Constructora Garbí");
            var sub = NewContractor("Excavaciones Norte");
            var valid = NewWorker(sub.SubContractorId, "Marta");
            var expiring = NewWorker(sub.SubContractorId, "Pau");
            var work = NewWork("OB1");
            Link(work.WorkId, parent.SubContractorId);
            // Links the subcontractor under the parent on this work, which is the chain the checks
            // follow.
            Link(work.WorkId, sub.SubContractorId, parent.SubContractorId);
            var insurance = SaveType(new DocumentType { Name = "Seguro RC", Abreviation = "RC", Company = 1, AuthWork = 1 });
            var dni = SaveType(new DocumentType { Name = "DNI", Abreviation = "DNI", Worker = 1, AuthWork = 1 });
            WorkerDocument(valid.WorkerId, work.WorkId, dni.DocumentTypeId, DateTime.Today.AddYears(1));
            WorkerDocument(expiring.WorkerId, work.WorkId, dni.DocumentTypeId, DateTime.Today.AddDays(3));
            // Only the parent's insurance is marked, and it expired yesterday.
            ContractorDocument(parent.SubContractorId, work.WorkId, insurance.DocumentTypeId, DateTime.Today.AddDays(-1));

            var dao = new AuthorizeDAO(Config);
            // The parent's expired insurance gives 0. Authorize on the subcontractor alone gives
            // 2, but AuthorizeContractor, which also follows the parent, gives the subcontractor
            // 0.
            Assert.Equal(0, dao.Authorize(parent.SubContractorId, AppEnums.AuthorizeType.ContractorWorkAuth, work.WorkId));
            Assert.Equal(2, dao.Authorize(sub.SubContractorId, AppEnums.AuthorizeType.ContractorWorkAuth, work.WorkId));
            Assert.Equal(0, dao.AuthorizeContractor(sub.SubContractorId, work.WorkId));

            // The UPDATE has no WHERE clause, so it renews every contractor document, which here
            // is only the parent's insurance.
            Exec("UPDATE subcontractordocument SET ExpirationDate = @p0", DateTime.Today.AddYears(1));
            dao = new AuthorizeDAO(Config);
            // With the parent renewed, the subcontractor gets 2. Its workers get their DNI result:
            // 2 for a year, 1 for three days, and 0 for an unknown worker id.
            Assert.Equal(2, dao.AuthorizeContractor(sub.SubContractorId, work.WorkId));
            Assert.Equal(2, dao.AuthorizeWorker(valid.WorkerId, sub.SubContractorId, work.WorkId));
            Assert.Equal(1, dao.AuthorizeWorker(expiring.WorkerId, sub.SubContractorId, work.WorkId));
            Assert.Equal(0, dao.AuthorizeWorker(-1, sub.SubContractorId, work.WorkId));
        }

        [Fact]
        public void WorkerAuthorisationFollowsTheContractorParentsOnTheWork()
        {
            var parent = NewContractor("Constructora Garbí");
            var sub = NewContractor("Excavaciones Norte");
            var worker = NewWorker(sub.SubContractorId, "Marta");
            var work = NewWork("OB1");
            Link(work.WorkId, parent.SubContractorId);
            Link(work.WorkId, sub.SubContractorId, parent.SubContractorId);
            var insurance = SaveType(new DocumentType { Name = "Seguro RC", Abreviation = "RC", Company = 1, AuthWork = 1, AuthPay = 1 });
            // Only the parent holds a document; it has expired and counts for both work and pay.
            ContractorDocument(parent.SubContractorId, work.WorkId, insurance.DocumentTypeId, DateTime.Today.AddDays(-1));

            var dao = new AuthorizeDAO(Config);

            // The worker has no documents of its own, yet the parent's expired insurance gives 0
            // for work and for pay.
            Assert.Equal(0, dao.AuthorizeWorker(worker.WorkerId, sub.SubContractorId, work.WorkId));
            Assert.Equal(0, dao.AuthorizeWorkerPay(worker.WorkerId, sub.SubContractorId, work.WorkId));
        }

        [Fact]
        public void PayAuthorisationAndTodaysExpiriesFollowThePayDocuments()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var worker = NewWorker(contractor.SubContractorId, "Marta");
            var work = NewWork("OB1");
            Link(work.WorkId, contractor.SubContractorId);
            var tc1 = SaveType(new DocumentType { Name = "TC1", Abreviation = "TC1", Company = 1, AuthPay = 1 });
            var payroll = SaveType(new DocumentType { Name = "Nómina", Abreviation = "NOM", Worker = 1, AuthPay = 1 });
            var dao = new AuthorizeDAO(Config);
            // Before any document is marked, contractor pay gives 0.
            Assert.Equal(0, dao.AuthorizeContractorPay(contractor.SubContractorId, work.WorkId));

            ContractorDocument(contractor.SubContractorId, work.WorkId, tc1.DocumentTypeId, DateTime.Today.AddDays(3));
            WorkerDocument(worker.WorkerId, work.WorkId, payroll.DocumentTypeId, DateTime.Today.AddDays(30));
            dao = new AuthorizeDAO(Config);
            // TC1 expiring in three days gives the contractor 1. The worker also gets 1 although
            // its payroll runs 30 days, while Authorize with WorkerPayAuth on the worker alone
            // gives 2.
            Assert.Equal(1, dao.AuthorizeContractorPay(contractor.SubContractorId, work.WorkId));
            Assert.Equal(1, dao.AuthorizeWorkerPay(worker.WorkerId, contractor.SubContractorId, work.WorkId));
            Assert.Equal(2, dao.Authorize(worker.WorkerId, AppEnums.AuthorizeType.WorkerPayAuth, work.WorkId));

            // With TC1 now expiring today, contractor pay drops to 0, and GetExpiryContractors
            // lists the contractor under the key Obra OB1.
            Exec("UPDATE subcontractordocument SET ExpirationDate = @p0", DateTime.Today);
            dao = new AuthorizeDAO(Config);
            Assert.Equal(0, dao.AuthorizeContractorPay(contractor.SubContractorId, work.WorkId));
            Assert.Equal(new[] { "Excavaciones Norte" }, dao.GetExpiryContractors()["Obra OB1"]);
        }

        /// <summary>
        /// Two contractors on a work for Monday and Tuesday: Marta planned and attending both
        /// days, Pau planned on Monday without attending, and Joan attending on Monday without a
        /// plan. Marta has a worker note on Monday, and the work a day note.
        /// </summary>
        (Work work, SubContractor anna, SubContractor bosc, Worker marta, Worker pau, Worker joan) Week()
        {
            var anna = NewContractor("Anna SL");
            var bosc = NewContractor("Bosc SL");
            var marta = NewWorker(anna.SubContractorId, "Marta");
            var pau = NewWorker(anna.SubContractorId, "Pau");
            var joan = NewWorker(bosc.SubContractorId, "Joan");
            var work = NewWork("OB1");
            Link(work.WorkId, anna.SubContractorId);
            Link(work.WorkId, bosc.SubContractorId);
            var workDAO = new WorkDAO(Config);
            // The work is planned on both days before any worker rows are saved.
            foreach (var day in new[] { Monday, Monday.AddDays(1) })
                workDAO.SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = day, Planned = true });
            void Day(Worker worker, DateTime day, bool planned, bool attended)
            {
                // Gets the id of the worker's link to the work, which the day rows carry as
                // WorkWorkerId.
                int link = new WorkerDAO(Config).WorkWorkerExist(work.WorkId, worker.WorkerId);
                // Saves the day row with the planned flag and the date as yyyy-MM-dd text.
                new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, planned, work.WorkId, link, day.ToString("yyyy-MM-dd"));
                // Reads back the row just saved to get its DayWorkPlanId, which attendance and
                // notes are keyed by.
                int row = new WorkerDAO(Config).GetDayWorkWorker(work.WorkId, day).Single(d => d.WorkWorkerId == link).DayWorkPlanId;
                // Attendance is recorded as by encargado, the value the attendance report groups
                // on.
                if (attended)
                    new WorkDAO(Config).AssistDayPlanWorkWorker(row, true, "encargado");
                if (worker == marta && day == Monday)
                    new WorkerDAO(Config).SaveWorkerNote(row, "Llega tarde");
            }
            Day(marta, Monday, true, true);
            Day(marta, Monday.AddDays(1), true, true);
            Day(pau, Monday, true, false);
            Day(joan, Monday, false, true);
            // Saves the work's Monday day note with type 5.
            new NoteDAO(Config).SaveNote(new Note { KeyId = work.WorkId, TypeId = 5, NoteDate = Monday, Notes = "Lluvia" });
            return (work, anna, bosc, marta, pau, joan);
        }

        [Fact]
        public void AttendanceReportsCountPlannedAndAttendingWorkersPerDayAndContractor()
        {
            var (work, anna, bosc, _, _, _) = Week();
            // A second Monday note is added; the reports below expect the first one, Lluvia.
            new NoteDAO(Config).SaveNote(new Note { KeyId = work.WorkId, TypeId = 5, NoteDate = Monday, Notes = "Viento" });
            // The work list has a non-numeric entry, x, and the range runs to Sunday, yet the
            // report still returns the work's two days.
            var criteria = new WorkersAssistanceSearchCriteria { WorkId = work.WorkId, WorkIdsWithCommas = work.WorkId + ",x", FromDate = Monday, ToDate = Monday.AddDays(6) };
            var dao = new ReportDAO(Config);

            var byUser = dao.GetAttendanceReport(criteria);
            // Grouped by who recorded attendance. Pau's unattended Monday has no recorder, so the
            // empty group has 1 planned and 0 attended. Encargado covers Marta's two days and
            // Joan's Monday, giving 2 planned and 3 attended.
            Assert.Equal(new[] { ("", 1, 0, 0), ("encargado", 2, 3, 3) }, byUser.Select(r => (r.AssistedBy, r.PlannedCount, r.AssistanceCount, r.AssistedByCount)));

            var days = dao.GetWorkersAssitanceReport(criteria);
            // Only days with rows become keys, in dd/MM/yyyy, although the range covers the week.
            Assert.Equal(new[] { "01/03/2027", "02/03/2027" }, days.Keys);
            var monday = days["01/03/2027"];
            // Monday has three worker rows, for Marta, Pau and Joan, and Marta and Pau are the
            // planned ones.
            Assert.Equal((2, 2, 3, "Lluvia"), (monday.TotalPlanned, monday.TotalNonPlanned, monday.DateByTotal, monday.Notas));
            var annaMonday = monday.WorkersCountByContractors.Single(c => c.SubContractorId == anna.SubContractorId);
            // Contractors appear by abbreviation and workers by full name. Only Marta of Anna's
            // two Monday workers attended, and only her note is listed.
            Assert.Equal(("ANN", 2, 1, 2), (annaMonday.ContractorName, annaMonday.PlannedWorkers, annaMonday.NonPlannedWorkers, annaMonday.TotalCount));
            Assert.Equal(new[] { "Marta Soler" }, annaMonday.AssistedWorkers.Select(w => w.WorkerName));
            Assert.Equal(new[] { "Llega tarde" }, annaMonday.WorkersNote.Select(w => w.WorkerNote));
            Assert.Null(days["02/03/2027"].Notas);

            // Joan, Bosc's only worker, attended Monday and has no note.
            Assert.Equal("encargado", dao.GetAssistedWorkers(bosc.SubContractorId, "01/03/2027", work.WorkId).Single().AssistedBy);
            Assert.Empty(dao.GetWorkersWithNotes(bosc.SubContractorId, "01/03/2027", work.WorkId));
            Assert.Equal("Lluvia", dao.GetNotes(work.WorkId)["01/03/2027"]);
            // The note report keeps only days with a note, here Monday, with counts for both
            // contractors.
            var notes = dao.GetNoteReport(criteria);
            Assert.Equal(new[] { "01/03/2027" }, notes.Keys);
            Assert.Equal(("Lluvia", 2), (notes["01/03/2027"].Note, notes["01/03/2027"].WorkersCountByContractors.Count));
        }

        [Fact]
        public void DailyNotesReportNestsNotesByDateWorkAndContractor()
        {
            // Contractor 52 is inserted with Owner = 1 and a fixed id, so a worker and a link can
            // reference it.
            Exec("INSERT INTO subcontractor (SubContractorId, Name, Abbreviation, Owner) VALUES (52, 'Syvinor', 'SYV', 1)");
            var (work, _, _, _, _, joan) = Week();
            var own = NewWorker(52, "Rosa");
            Link(work.WorkId, 52);
            int link = new WorkerDAO(Config).WorkWorkerExist(work.WorkId, own.WorkerId);
            // The worker gets a note on Monday and one a week earlier, and only Monday's reaches
            // the report.
            new WorkDAO(Config).SaveDayWorkWorker(new DayWorkWorker { WorkId = work.WorkId, WorkWorkerId = link, PlanDate = Monday, WorkerNote = "Revisa andamio" });
            new WorkDAO(Config).SaveDayWorkWorker(new DayWorkWorker { WorkId = work.WorkId, WorkWorkerId = link, PlanDate = Monday.AddDays(-7), WorkerNote = "Antigua" });

            // The day is passed as dd/MM/yyyy, but the report keys it as yyyy-MM-dd.
            var report = new ReportDAO(Config).GenerateDailyNotesReport("01/03/2027");

            Assert.Equal(new[] { "2027-03-01" }, report.Keys);
            // Notes nest by date, then by work shown as OB1 (OB1), then by contractor
            // abbreviation.
            var byContractor = report["2027-03-01"]["OB1 (OB1)"];
            Assert.Equal(new[] { "Llega tarde" }, byContractor["ANN"]);
            // The owner contractor's line carries the worker name, two spaces, the HTML arrow
            // entity and the note, while ANN's line is the bare note.
            Assert.Equal(new[] { "Rosa Soler  &rarr; Revisa andamio" }, byContractor["SYV"]);
        }

        [Fact]
        public void AuthorisationReportsCountWorkersByStatus()
        {
            // The first work is 1, which GetWorkersAuthorizationReportNew takes as a single work too.
            Exec("ALTER TABLE work AUTO_INCREMENT = 1");
            var (work, anna, bosc, marta, pau, joan) = Week();
            // Marta's DNI is valid for a year and Joan's expires in three days; Pau and Rosa have
            // none.
            var dni = SaveType(new DocumentType { Name = "DNI", Abreviation = "DNI", Worker = 1, AuthWork = 1 });
            WorkerDocument(marta.WorkerId, work.WorkId, dni.DocumentTypeId, DateTime.Today.AddYears(1));
            WorkerDocument(joan.WorkerId, work.WorkId, dni.DocumentTypeId, DateTime.Today.AddDays(3));
            // Rosa, of Anna SL like Pau and not authorised either, is on Monday without a plan.
            new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, false, work.WorkId, 0, "2027-03-01", NewWorker(anna.SubContractorId, "Rosa").WorkerId);
            // A second work with no rows, used by the per-work breakdown.
            var two = NewWork("OB2");
            var criteria = new WorkersAssistanceSearchCriteria { WorkId = work.WorkId, WorkIdsWithCommas = work.WorkId.ToString(), FromDate = Monday, ToDate = Monday.AddDays(1) };
            var dao = new ReportDAO(Config);

            var monday = dao.GetWorkersAuthorizationReport(criteria)["01/03/2027"];
            // On Monday Marta is authorised, Joan has an incidence, and Pau and Rosa are not
            // authorised. That makes four rows, two of them planned (Marta and Pau).
            Assert.Equal((1, 1, 2, 4, 2), (monday.TotalAuthorized, monday.TotalIncidenceAuthorized, monday.TotalNonAuthorized, monday.DateByTotal, monday.TotalPlanned));
            // Pau's stored work–worker status is 0, in line with his count.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM workworker WHERE WorkerId = @p0", pau.WorkerId)));

            // Over both days Marta counts twice, giving 2 authorised, 1 with incidence and 2 not.
            // Anna's total of 4 is Marta twice, Pau and Rosa.
            var summary = dao.GetWorkersAuthorizationReport2(criteria).Single();
            Assert.Equal((2, 1, 2), (summary.totalAuthorizedCount, summary.totalIncAuthorizedCount, summary.totalNoAuthorizedCount));
            Assert.Equal(4, summary.authList.Single(a => a.detail == "ANN").total);
            // With several work ids the breakdown is per work. Only OB1 has rows, and its total is
            // 5 = 2 + 1 + 2.
            var byWork = dao.GetWorkersAuthorizationReport2(new WorkersAssistanceSearchCriteria { WorkIds = new[] { work.WorkId, two.WorkId }, WorkIdsWithCommas = $"{work.WorkId},{two.WorkId}", FromDate = Monday, ToDate = Monday.AddDays(1) }).Single().authList.Single();
            Assert.Equal(("OB1", 2, 1, 2, 5), (byWork.detail, byWork.authorizedCount, byWork.incAuthorizedCount, byWork.noAuthorizedCount, byWork.total));

            var attended = dao.GetWorkersAuthorizationReportNew(criteria).Single();
            // Only attending workers count here: Marta once for ANN and Joan with incidence for
            // BOS, while Pau and Rosa did not attend.
            Assert.Equal(new[] { ("ANN", 1, 0), ("BOS", 0, 1) }, attended.authList.Select(a => (a.detail, a.authorizedCount, a.incAuthorizedCount)).OrderBy(a => a.detail));
            // The start's time of day is dropped and the end day included, giving three midnight
            // dates.
            Assert.Equal(new[] { Monday, Monday.AddDays(1), Monday.AddDays(2) }, dao.EachDay(Monday.AddHours(20), Monday.AddDays(2)));
        }

        [Fact]
        public void PlanningGridsShowTheWorksOfEachDay()
        {
            var (work, anna, bosc, marta, pau, _) = Week();
            var dao = new ReportDAO(Config);

            // The worker grid for Anna covers 1 to 3 March inclusive, with one cell per day
            // holding the work name or empty text.
            var workers = dao.GetWorkersExcelReport("2027-03-01", "2027-03-03", anna.SubContractorId);
            Assert.Equal(new[] { "OB1", "OB1", "" }, workers[marta.WorkerId].KVPList.Select(c => c.Value));
            // Pau's only filled cell is Monday, keyed dd/MM/yyyy, although he did not attend.
            Assert.Equal(("Pau Soler", "01/03/2027"), (workers[pau.WorkerId].WorkerName, workers[pau.WorkerId].KVPList.Single(c => c.Value != "").Key));

            var contractors = dao.GetContractorsExcelReport("2027-03-01", "2027-03-03", anna.SubContractorId);
            // Given Anna's id, the contractor grid lists only Bosc, by abbreviation. Its Tuesday
            // cell reads OB1 although the only day row of Bosc's worker is on Monday.
            Assert.Equal(new[] { bosc.SubContractorId }, contractors.Keys);
            Assert.Equal("BOS", contractors[bosc.SubContractorId].WorkerName);
            Assert.Equal(new[] { "OB1", "OB1", "" }, contractors[bosc.SubContractorId].KVPList.Select(c => c.Value));
        }

        [Fact]
        public void PayAuthorisationLogReportsTheNewestEntryPerContractorWhenHidden()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var work = NewWork("OB1");
            var dao = new DocumentDAO(Config);
            // Two entries for the same contractor and work, differing only in the fifth argument,
            // 2 then 0.
            dao.SaveAuthPayLog(contractor.SubContractorId, null, work.WorkId, 7, 2, 0, 0);
            dao.SaveAuthPayLog(contractor.SubContractorId, null, work.WorkId, 7, 0, 0, 0);
            // Moves the entry with AuthorizedToPay = 1 back one day so the two entries differ in
            // time.
            Exec("UPDATE authpaylog SET Date = DATE_SUB(Date, INTERVAL 1 DAY) WHERE AuthorizedToPay = 1");

            var report = new ReportDAO(Config);
            // Newest first: the later entry, No autoritzat, comes before the shifted one.
            Assert.Equal(new[] { "No autoritzat", "Autoritzat" }, report.GetContractorAuthToPayReport(new WorkersAssistanceSearchCriteria { WorkId = work.WorkId }).Select(r => r.AuthorizedToPay));
            // HiddenState 1 keeps only the newest entry per contractor.
            var newest = report.GetContractorAuthToPayReport(new WorkersAssistanceSearchCriteria { WorkId = work.WorkId, HiddenState = 1 }).Single();
            Assert.Equal(("No autoritzat", "Excavaciones Norte"), (newest.AuthorizedToPay, newest.ContrcatorName));
            // A range from two days ago to an hour ago holds only the shifted entry.
            Assert.Equal("Autoritzat", report.GetContractorAuthToPayReport(new WorkersAssistanceSearchCriteria { FromDate = DateTime.Today.AddDays(-2), ToDate = DateTime.Today.AddHours(-1) }).Single().AuthorizedToPay);
            // With no criteria set, both entries come back.
            Assert.Equal(2, report.GetContractorAuthToPayReport(new WorkersAssistanceSearchCriteria()).Count);
        }
    }
}
