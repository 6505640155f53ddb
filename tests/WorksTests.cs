/*
 * Exercises WorkDAO, together with WorkerDAO, NoteDAO and ContractistesDAO, on works, the
 * contractors linked to them, plan periods, day plans and the per-worker day rows that record
 * planning and attendance. Tests build state with the DbTest helpers and raw SQL through Exec and
 * check it through new DAO instances. NewPlan saves a plan period, and PlannedDay sets up a work
 * around a given day with one linked contractor and worker, plans that day and returns the link id
 * of the worker. The tests trace how planning a day brings in the work's active contractors, how
 * removing a contractor or a day clears the matching worker day rows, and how deleting a day
 * splits or trims plan periods.
 */
using System;
using System.IO;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>Works, contractors on works, plans, day plans and attendance.</summary>
    public class WorksTests : DbTest
    {
        /// <summary>
        /// Fixed base date; every plan and day offset in these tests counts from it.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2027, 3, 1);

        /// <summary>
        /// SaveWorkPlan fills PlanId on the plan, which the tests then use for lookups, notes and
        /// deletes.
        /// </summary>
        static Plan NewPlan(int workId, DateTime start, DateTime end)
        {
            var plan = new Plan { WorkId = workId, StartDate = start, EndDate = end };
            new WorkDAO(Config).SaveWorkPlan(plan);
            return plan;
        }

        /// <summary>A work with a contractor and one of its workers linked, and a day planned.</summary>
        (Work work, SubContractor contractor, Worker worker, int workWorkerId) PlannedDay(DateTime day)
        {
            var contractor = NewContractor("Excavaciones Norte");
            var worker = NewWorker(contractor.SubContractorId, "Marta");
            // The work runs from ten days before the day to thirty days after it, so the planned
            // day lies inside its window.
            var work = NewWork("OB1", day.AddDays(-10), day.AddDays(30));
            Link(work.WorkId, contractor.SubContractorId);
            Assert.True(new WorkDAO(Config).SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = day, Planned = true }));
            // WorkWorkerExist with a worker returns the id of the row that links that worker to
            // the work; the worker reaches the work through its contractor's link.
            return (work, contractor, worker, new WorkerDAO(Config).WorkWorkerExist(work.WorkId, worker.WorkerId));
        }

        [Fact]
        public void WorksAreSavedListedMovedThroughStatusAndDeleted()
        {
            // OB1 is saved by NewWork with only a code, OB2 with a sixty-day window, and DR as an
            // InitialAdd draft.
            var open = NewWork("OB1");
            var dated = NewWork("OB2", Monday, Monday.AddDays(60));
            var draft = new Work { Code = "DR", Alias = "Borrador", InitialAdd = true };
            new WorkDAO(Config).SaveWork(draft);
            new WorkDAO(Config).SaveWork(new Work { WorkId = dated.WorkId, StartDate = Monday, EndDate = Monday.AddDays(90) });

            var dao = new WorkDAO(Config);
            // A work saved with only a code expires thirty days from today.
            Assert.Equal(DateTime.Today.AddDays(30), dao.GetWorkById(open.WorkId).Expiration);
            Assert.Equal((Monday.AddDays(90), Monday.AddDays(60), "OB2"), (dao.GetWorkById(dated.WorkId).EndDate.Value, dao.GetWorkById(dated.WorkId).Expiration.Value, dao.GetWorkById(dated.WorkId).Code));
            // The InitialAdd draft is left out of GetAllWorks.
            Assert.Equal(new[] { dated.WorkId, open.WorkId }, dao.GetAllWorks().Select(w => w.WorkId));

            Assert.True(dao.WorkToExecution(open.WorkId, Monday.AddDays(5)));
            Assert.True(dao.WorkToStatus(dated.WorkId, 2));
            // With status 2 on OB2 and OB1 moved to execution, the true filter lists neither;
            // after WorkToStatus with its default status, OB2 is listed.
            Assert.Empty(new WorkDAO(Config).GetAllWorks(true));
            Assert.True(new WorkDAO(Config).WorkToStatus(dated.WorkId));
            Assert.Equal(dated.WorkId, new WorkDAO(Config).GetAllWorks(true).Single().WorkId);
            Assert.Equal(Monday.AddDays(5), new WorkDAO(Config).GetWorkById(open.WorkId).Expiration);

            // A dayworkworker row for OB1 makes it the only work with havePlan, and OB1 is not in
            // the status filter, so combining the two gives nothing.
            Exec("INSERT INTO dayworkworker (WorkId, PlanDate) VALUES (@p0, '2027-03-01')", open.WorkId);
            Assert.Equal(open.WorkId, new WorkDAO(Config).GetAllWorks(havePlan: true).Single().WorkId);
            Assert.Empty(new WorkDAO(Config).GetAllWorks(true, true));

            Assert.True(new WorkDAO(Config).DeleteWork(open.WorkId));
            Assert.Null(new WorkDAO(Config).GetWorkById(open.WorkId));
        }

        [Fact]
        public void DeleteEmptyWorkRemovesOnlyUnusedDraftsAndEndsExpiredWorks()
        {
            // Two drafts, one of which then gets a contractor; a third work expired yesterday.
            var used = new Work { Code = "D1", InitialAdd = true };
            var empty = new Work { Code = "D2", InitialAdd = true };
            new WorkDAO(Config).SaveWork(used);
            new WorkDAO(Config).SaveWork(empty);
            Link(used.WorkId, NewContractor("Excavaciones Norte").SubContractorId);
            var expired = NewWork("OB1");
            new WorkDAO(Config).WorkToExecution(expired.WorkId, DateTime.Today.AddDays(-1));
            // The calling web application keeps this file in its working directory.
            Directory.CreateDirectory("wwwroot");
            // DeleteEmptyWork runs with this configuration file present in wwwroot.
            File.WriteAllText("wwwroot/OtherConfiguration.json", "{\"TopBar\":{\"R\":1,\"G\":2,\"B\":3},\"Port\":25,\"ExpireAlert\":15}");
            try
            {
                new WorkDAO(Config).DeleteEmptyWork();
            }
            finally
            {
                File.Delete("wwwroot/OtherConfiguration.json");
            }

            var dao = new WorkDAO(Config);
            // The unlinked draft is gone, the linked draft is kept, and the expired work is set to
            // Status 0.
            Assert.Null(dao.GetWorkById(empty.WorkId));
            Assert.NotNull(dao.GetWorkById(used.WorkId));
            Assert.Equal(0, dao.GetWorkById(expired.WorkId).Status);
        }

        [Fact]
        public void ContractorsAreLinkedToWorksListedAndRemoved()
        {
            var main = NewContractor("Constructora Garbí");
            var sub = NewContractor("Freelance Pou", ContractorType.Freelancer);
            var worker = NewWorker(sub.SubContractorId, "Pau");
            var work = NewWork("OB1", Monday, Monday.AddDays(30));
            var dao = new WorkDAO(Config);
            Assert.True(dao.WorkWorkerExist(work.WorkId));
            Assert.True(dao.IsInitialWokAssignment(work.WorkId, main.SubContractorId));
            Assert.True(dao.SaveWorkContractor(new WorkContractor { WorkId = work.WorkId, ContractorId = main.SubContractorId, isactive = true }));
            Assert.True(dao.SaveWorkContractorNew(new WorkContractor { WorkId = work.WorkId, ContractorId = sub.SubContractorId, ParentId = main.SubContractorId, isactive = true }));
            Assert.False(new WorkDAO(Config).WorkWorkerExist(work.WorkId));
            Assert.True(new WorkerDAO(Config).WorkWorkerExist(work.WorkId, worker.WorkerId) > 0);

            dao = new WorkDAO(Config);
            // Contractor names are joined, each followed by ", ", including the last.
            Assert.Equal("Constructora Garbí, Freelance Pou, ", dao.GetContractorsForWork(work.WorkId));
            Assert.Equal("OB1", dao.GetWorkByContractor(sub.SubContractorId, work.WorkId).Work.Code);
            // With work id 0, the contractor's link to any work is returned.
            Assert.Equal(sub.SubContractorId, dao.GetWorkByContractor(sub.SubContractorId, 0).ContractorId);
            var listed = dao.ListWorkByContractor(sub.SubContractorId).Single();
            Assert.Equal((work.WorkId, main.SubContractorId, 2), (listed.WorkId, listed.parentId.Value, listed.freelancer.Value));
            // With true, the list for the subcontractor is empty.
            Assert.Empty(dao.ListWorkByContractor(sub.SubContractorId, true));
            Assert.Equal(2, dao.GetWorkWorkerSubContractors(work.WorkId).Count);
            Assert.True(dao.IsInitialWokAssignment(work.WorkId, main.SubContractorId));

            // Removing main with the default also removes the subcontractor linked under it, since
            // the name list becomes empty.
            Assert.True(new WorkDAO(Config).DeleteWorkContractor(work.WorkId, main.SubContractorId));
            Assert.Equal("", new WorkDAO(Config).GetContractorsForWork(work.WorkId));
            Assert.True(new WorkDAO(Config).SaveWorkContractorNew(new WorkContractor { WorkId = work.WorkId, ContractorId = main.SubContractorId, isactive = true }));
            Assert.True(new WorkDAO(Config).DeleteWorkContractor(work.WorkId, main.SubContractorId, false));
            Assert.False(new WorkDAO(Config).SaveWorkContractorNew(new WorkContractor { WorkId = work.WorkId, ContractorId = main.SubContractorId, isactive = true }));
            Assert.Equal("CON", new ContractistesDAO(Config).GetContractorWorkToDelete(work.WorkId).Single().Text);
        }

        [Fact]
        public void PlanPeriodsAreSavedCheckedNotedAndDeleted()
        {
            var work = NewWork("OB1");
            var plan = NewPlan(work.WorkId, Monday, Monday.AddDays(13));
            // Saving the same plan a second time returns false.
            Assert.False(new WorkDAO(Config).SaveWorkPlan(plan));
            var dao = new WorkDAO(Config);

            // CheckDatePlan is true only when the range does not overlap an existing period: days
            // 10–20 overlap 0–13, while days 14–20 start after it ends.
            Assert.False(dao.CheckDatePlan(work.WorkId, Monday.AddDays(10), Monday.AddDays(20)));
            Assert.True(dao.CheckDatePlan(work.WorkId, Monday.AddDays(14), Monday.AddDays(20)));
            Assert.Equal(Monday, dao.GetPlanById(plan.PlanId).StartDate);
            Assert.Single(dao.GetAllPlans());

            // SaveWorkPlanDay updates the period's dates and stores the text as a type 3 note
            // keyed by PlanId on the given date; the second call leaves that note with the new
            // text.
            Assert.True(dao.SaveWorkPlanDay(new Plan { PlanId = plan.PlanId, WorkId = work.WorkId, StartDate = Monday, EndDate = Monday.AddDays(20) }, "Hormigonado", 3, Monday));
            Assert.True(new WorkDAO(Config).SaveWorkPlanDay(new Plan { PlanId = plan.PlanId, WorkId = work.WorkId, StartDate = Monday, EndDate = Monday.AddDays(20) }, "Hormigonado y curado", 3, Monday));
            Assert.Equal("Hormigonado y curado", new NoteDAO(Config).GetNoteByKeyTypeDate(plan.PlanId, 3, Monday).Notes);
            Assert.Equal(Monday.AddDays(20), new WorkDAO(Config).GetPlanById(plan.PlanId).EndDate);

            // PlanDelete removes the period, so even the true listing is empty.
            Assert.True(new WorkDAO(Config).PlanDelete(plan.PlanId));
            Assert.Empty(new WorkDAO(Config).GetAllPlans(true));
        }

        [Fact]
        public void CheckValidityAnswersAsCheckDatePlan()
        {
            var work = NewWork("OB1");
            NewPlan(work.WorkId, Monday, Monday.AddDays(13));
            var dao = new WorkDAO(Config);

            // The period's last day counts as taken: a range that starts on day 13 is refused and
            // one that starts on day 14 is accepted.
            Assert.True(dao.CheckValidity(Monday.AddDays(14), Monday.AddDays(20), work.WorkId));
            Assert.False(dao.CheckValidity(Monday.AddDays(13), Monday.AddDays(20), work.WorkId));
        }

        [Fact]
        public void DayPlansArePlannedListedAndDeletedInsideThePeriod()
        {
            var (work, contractor, _, _) = PlannedDay(Monday.AddDays(1));
            var other = NewWork("OB2");
            var dao = new WorkDAO(Config);
            NewPlan(work.WorkId, Monday, Monday.AddDays(13));
            Assert.True(dao.SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = Monday.AddDays(2), Planned = true }));
            // Planning the same day twice still returns true, and only two day plans (+1 and +2)
            // are counted below.
            Assert.True(dao.SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = Monday.AddDays(2), Planned = true }));

            dao = new WorkDAO(Config);
            Assert.True(dao.IsDayPlannedForWork(Monday.AddDays(2), work.WorkId));
            Assert.True(dao.HasPlan(work, Monday.AddDays(2)));
            Assert.False(dao.HasPlan(work, Monday.AddDays(3)));
            Assert.Equal(2, dao.GetAllDayPlans().Count);
            Assert.Equal("OB1", dao.GetAllDayPlans(true).First().Work.Code);
            Assert.Equal(2, dao.GetAllDayPlansContractors().Count);
            // Only OB2 has no day plan on day +2.
            Assert.Equal(new[] { other.WorkId }, dao.GetNotAddedSitesByDay(Monday.AddDays(2)).Select(w => w.WorkId));
            // GetAllDayPlans with a date lists works whose period covers it: day +5 is inside 0–13
            // and day +14 is past it.
            Assert.Equal("OB1", dao.GetAllDayPlans(Monday.AddDays(5)).Single().Work.Code);
            Assert.Empty(dao.GetAllDayPlans(Monday.AddDays(14)));

            // Deleting day +2 also clears its contractors, while day +1 keeps the contractor
            // PlannedDay added.
            Assert.True(new WorkDAO(Config).DeleteDayPlan(work.WorkId, Monday.AddDays(2)));
            dao = new WorkDAO(Config);
            Assert.False(dao.IsDayPlannedForWork(Monday.AddDays(2), work.WorkId));
            Assert.Empty(dao.GetContractorsForWorkDay(work.WorkId, Monday.AddDays(2)));
            Assert.Equal(new[] { contractor.SubContractorId }, dao.GetContractorsForWorkDay(work.WorkId, Monday.AddDays(1)));
            Assert.Single(dao.GetAllDayPlans(Monday.AddDays(1)));
            // After the delete, day +2 is no longer covered by any period, while day +1 still is.
            Assert.Empty(dao.GetAllDayPlans(Monday.AddDays(2)));

            // Trace of the periods: 0–13 was split into 0–1 and 3–13 by deleting day 2; deleting
            // day 0 trims it to 1–1 and deleting day 13 trims to 3–12; a second one-day period at
            // +1 is also in the list.
            new WorkDAO(Config).DeleteDayPlan(work.WorkId, Monday);
            new WorkDAO(Config).DeleteDayPlan(work.WorkId, Monday.AddDays(13));
            Assert.Equal(new[] { (Monday.AddDays(1), Monday.AddDays(1)), (Monday.AddDays(1), Monday.AddDays(1)), (Monday.AddDays(3), Monday.AddDays(12)) },
                new WorkDAO(Config).GetAllPlans().Select(p => (p.StartDate.Value, p.EndDate.Value)).OrderBy(p => p.Item1));
        }

        [Fact]
        public void PlanningADayAddsEveryActiveContractorOfTheWork()
        {
            var work = NewWork("OB1");
            foreach (var name in new[] { "Anna SL", "Bosc SL", "Cims SL", "Dalt SL" })
                Link(work.WorkId, NewContractor(name).SubContractorId);
            // Dalt SL is removed with false before the day is planned.
            new WorkDAO(Config).DeleteWorkContractor(work.WorkId, (int)Scalar("SELECT SubContractorId FROM subcontractor WHERE Name = 'Dalt SL'"), false);

            Assert.True(new WorkDAO(Config).SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = Monday, Planned = true }));

            // Planning the day adds the three remaining contractors and not Dalt SL; each is
            // reported by the short form held in Name.
            Assert.Equal(new[] { "ANN", "BOS", "CIM" }, new WorkDAO(Config).GetAssignedContractorsForWorkDay(work.WorkId, Monday).Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void WeekPlansListWorksWithAPeriodOrADayInTheWeek()
        {
            var period = NewWork("B-PER");
            var day = NewWork("A-DAY");
            NewWork("C-NONE");
            // The period starts on day +6, the last day of a week that begins on Monday.
            NewPlan(period.WorkId, Monday.AddDays(6), Monday.AddDays(20));
            // This work's period ends before the week, so it shows up only through its day plan on
            // day +2.
            NewPlan(day.WorkId, Monday.AddDays(-10), Monday.AddDays(-5));
            Exec("INSERT INTO dayplan (PlanDate, WorkId, Planned) VALUES ('2027-03-03', @p0, 1)", day.WorkId);

            var dao = new WorkDAO(Config);
            // Without a second argument, works are listed whose period touches the seven days from
            // the given date.
            Assert.Equal(new[] { "B-PER" }, dao.GetAllWeekPlans(Monday).Select(w => w.Abbreviation));
            // A week starting four days earlier ends at day +2, before the period starts, so B-PER
            // is not in it.
            Assert.Empty(dao.GetAllWeekPlans(Monday.AddDays(-4)).Where(w => w.Abbreviation == "B-PER"));
            // With 1, works are listed by a day plan inside the week: A-DAY's plan on day +2
            // counts from Monday but not from day +3.
            Assert.Equal(new[] { "A-DAY" }, dao.GetAllWeekPlans(Monday, 1).Select(w => w.Abbreviation));
            Assert.Empty(dao.GetAllWeekPlans(Monday.AddDays(3), 1));
        }

        [Fact]
        public void ContractorsOfAPlanDayAreAddedCountedAndRemoved()
        {
            var day = Monday;
            var (work, contractor, worker, workWorkerId) = PlannedDay(day);
            var mobile = NewContractor("Grúas Sur");
            var dao = new WorkDAO(Config);
            Assert.True(dao.SaveDayWorkContractorForMobile(new DayWorkContractor { WorkId = work.WorkId, ContractorId = mobile.SubContractorId, PlanDate = day, Status = 1 }));
            // Saving the mobile contractor for the same day a second time still returns true.
            Assert.True(dao.SaveDayWorkContractor(new DayWorkContractor { WorkId = work.WorkId, ContractorId = mobile.SubContractorId, PlanDate = day, Status = 1 }));
            // Plans the PlannedDay worker on the day through its link id; the date is passed as a
            // yyyy-MM-dd string.
            Assert.True(new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, true, work.WorkId, workWorkerId, "2027-03-01"));

            var all = new WorkDAO(Config).GetContractorsForWorkByDay(work.WorkId, day);
            // Both contractors are planned; NotAssist is true for the one whose planned worker has
            // not attended yet, and false for the mobile one, which has no workers.
            Assert.Equal(new[] { (contractor.SubContractorId, true, true), (mobile.SubContractorId, true, false) },
                all.Select(c => (c.ContractorId, c.Planned, c.NotAssist)).OrderBy(c => c.ContractorId));
            var byDate = new WorkDAO(Config).GetPlannedContractorsForWorkByDate(work.WorkId, day);
            // This query reports NotAssist and Status 2 for every contractor, the mobile one
            // included.
            Assert.True(byDate.All(c => c.NotAssist && c.Status == 2));

            int dayRow = new WorkerDAO(Config).GetDayWorkWorker(work.WorkId, day).Single().DayWorkPlanId;
            // Marking the worker as attended clears NotAssist for its contractor in both queries.
            new WorkDAO(Config).AssistDayPlanWorkWorker(dayRow, true, "encargado");
            Assert.False(new WorkDAO(Config).GetContractorsForWorkByDay(work.WorkId, day).Single(c => c.ContractorId == contractor.SubContractorId).NotAssist);
            Assert.False(new WorkDAO(Config).GetPlannedContractorsForWorkByDate(work.WorkId, day).Single(c => c.ContractorId == contractor.SubContractorId).NotAssist);

            var dwc = new DayWorkContractor { WorkId = work.WorkId, ContractorId = contractor.SubContractorId, PlanDate = day };
            // The result is -1 while the contractor has worker rows on the day, 1 for the mobile
            // contractor, which has none, and -2 after DeleteDayWorkContractor has removed it.
            Assert.Equal(-1, new WorkDAO(Config).CheckDeletWorkContractor(dwc));
            // DeleteDayWorkContractor returns 1 and removes the contractor's worker rows for that
            // day.
            Assert.Equal(1, new WorkDAO(Config).DeleteDayWorkContractor(dwc));
            Assert.Empty(new WorkerDAO(Config).GetDayWorkWorker(work.WorkId, day));
            Assert.Equal(-2, new WorkDAO(Config).CheckDeletWorkContractor(dwc));
            Assert.Equal(1, new WorkDAO(Config).CheckDeletWorkContractor(new DayWorkContractor { WorkId = work.WorkId, ContractorId = mobile.SubContractorId, PlanDate = day }));
            new WorkDAO(Config).SaveDayWorkContractor(dwc);
            // DeleteDayWorkContractors clears every contractor of the day, the mobile one too.
            Assert.Equal(1, new WorkDAO(Config).DeleteDayWorkContractors(dwc));
            Assert.Empty(new WorkDAO(Config).GetContractorsForWorkDay(work.WorkId, day));
        }

        [Fact]
        public void DeletingAContractorFromADayRemovesItsWorkersDayRows()
        {
            var (work, contractor, worker, workWorkerId) = PlannedDay(Monday);
            new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, true, work.WorkId, workWorkerId, "2027-03-01");
            var other = NewWork("OB2");
            Link(other.WorkId, contractor.SubContractorId);
            // The same worker is also planned on OB2 on the same day, through its OB2 link id.
            new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, true, other.WorkId, new WorkerDAO(Config).WorkWorkerExist(other.WorkId, worker.WorkerId), "2027-03-01");

            int result = new WorkDAO(Config).DeletWorkContractor(new DayWorkContractor { WorkId = work.WorkId, ContractorId = contractor.SubContractorId, PlanDate = Monday });

            // The result is 2, and only the OB1 rows go: the worker's OB2 row for that day
            // survives.
            Assert.Equal(2, result);
            Assert.Empty(new WorkerDAO(Config).GetDayWorkWorker(work.WorkId, Monday));
            Assert.Single(new WorkerDAO(Config).GetDayWorkWorker(other.WorkId, Monday));
            Assert.Empty(new WorkDAO(Config).GetContractorsForWorkDay(work.WorkId, Monday));
        }

        [Fact]
        public void WorkersOfAPlanDayArePlannedAttendedNotedAndRemoved()
        {
            var (work, contractor, worker, workWorkerId) = PlannedDay(Monday);
            var extra = NewWorker(contractor.SubContractorId, "Pau");
            var late = NewWorker(contractor.SubContractorId, "Quim");
            var wdao = new WorkDAO(Config);
            Assert.True(wdao.SaveDayPlanWorkWorkerFix(0, true, work.WorkId, workWorkerId, "2027-03-01"));
            // This row is saved by WorkerId rather than by link id, unplanned but attended, and
            // returns 1.
            Assert.Equal(1, new WorkDAO(Config).SaveDayWorkWorker(new DayWorkWorker { WorkId = work.WorkId, WorkerId = extra.WorkerId, PlanDate = Monday, Planned = false, AssistStatus = true }));
            // With link id 0, the last argument names the worker to add, here unplanned.
            Assert.True(new WorkDAO(Config).SaveDayPlanWorkWorkerFix(0, false, work.WorkId, 0, "2027-03-01", late.WorkerId));

            var dao = new WorkerDAO(Config);
            var rows = dao.GetWorkersForPlannedDayWorkContractor(work.WorkId, contractor.SubContractorId, Monday);
            // Rows come back ordered by worker name, with the Planned and AssistStatus values set
            // above.
            Assert.Equal(new[] { ("Marta Soler", true, false), ("Pau Soler", false, true), ("Quim Soler", false, false) },
                rows.Select(r => (r.WorkerName, r.Planned, r.AssistStatus)));
            Assert.All(rows, r => Assert.Equal(2, r.WorkWorkerStatus));
            int martaRow = rows[0].DayWorkPlanId;
            // CheckAvailable is true on the day the worker has a row and false on the next day,
            // which has none.
            Assert.True(dao.CheckAvailable(worker.WorkerId, work.WorkId, Monday));
            Assert.False(dao.CheckAvailable(worker.WorkerId, work.WorkId, Monday.AddDays(1)));
            // The day lookup ignores the time, so 9:00 still finds all three rows.
            Assert.Equal(3, dao.GetDayWorkWorker(work.WorkId, Monday.AddHours(9)).Count);

            Assert.True(new WorkDAO(Config).SaveDayPlanWorkWorker(martaRow, false));
            Assert.True(new WorkDAO(Config).AssistDayPlanWorkWorker(rows[2].DayWorkPlanId, true, "encargado"));
            Assert.True(new WorkerDAO(Config).SaveWorkerNote(martaRow, "Llega a las 9"));
            // Machine and category ids are stored as a list with a trailing comma: {2} becomes
            // "2," and {5, 6} becomes "5,6,".
            Assert.True(new WorkerDAO(Config).SaveWorker(new Worker(), new[] { 2 }, new[] { 5, 6 }, martaRow, true));
            var marta = new WorkerDAO(Config).GetDayWorkWorkerById(martaRow);
            Assert.Equal((false, "Llega a las 9", "2,", "5,6,"), (marta.Planned.Value, marta.WorkerNote, marta.Machines, marta.Categories));
            // A DayWorkWorker whose DayWorkPlanId is set updates that row and returns 1.
            Assert.Equal(1, new WorkDAO(Config).SaveDayWorkWorker(new DayWorkWorker { DayWorkPlanId = martaRow, WorkId = work.WorkId, WorkWorkerId = workWorkerId, PlanDate = Monday, Planned = true }));

            var candidates = new WorkerDAO(Config).GetWorkersForContractor(work.WorkId, contractor.SubContractorId, Monday.AddDays(1));
            // Nobody has a row on day +1 yet, so every candidate has DayWorkPlanId 0.
            Assert.Equal(new[] { ("Marta Soler", 0), ("Pau Soler", 0), ("Quim Soler", 0) }, candidates.Select(c => (c.WorkerName, c.DayWorkPlanId)));
            new WorkDAO(Config).AddDayWorkWorker(new DayWorkWorker { WorkId = work.WorkId, WorkWorkerId = workWorkerId, PlanDate = Monday.AddDays(1), Planned = true, AssistStatus = false });
            // JoinTerminateWorker with 1 takes Pau out of the candidate list for the work.
            new WorkerDAO(Config).JoinTerminateWorker(extra.WorkerId, work.WorkId, 1);
            candidates = new WorkerDAO(Config).GetWorkersForContractor(work.WorkId, contractor.SubContractorId, Monday.AddDays(1));
            Assert.Equal(new[] { ("Marta Soler", true), ("Quim Soler", false) }, candidates.Select(c => (c.WorkerName, c.Planned)));
            // Marta now carries the id of the row added for day +1.
            Assert.True(candidates[0].DayWorkPlanId > 0);

            // DeleteDayWorkWorkers removes every worker row of that contractor on the day.
            Assert.True(new WorkDAO(Config).DeleteDayWorkWorkers(work.WorkId, contractor.SubContractorId, Monday));
            Assert.Empty(new WorkerDAO(Config).GetDayWorkWorker(work.WorkId, Monday));
        }

        [Fact]
        public void MobileLoginListsThePlannedDaysAndTheirSites()
        {
            // Role 2 is inserted with an explicit id because the mobile user refers to RoleId 2.
            Exec("INSERT INTO userrole (RoleId, Description) VALUES (2, 'Movil')");
            new UsuarioDAO(Config).SaveUsuario(new User { Code = "movil", Password = "pin", RoleId = 2 });
            var open = new Work { Code = "B2", Alias = "Sin fin", Abbreviation = "SF" };
            new WorkDAO(Config).SaveWork(open);
            var expired = NewWork("A1");
            new WorkDAO(Config).WorkToExecution(expired.WorkId, DateTime.Today.AddDays(-1));
            var running = NewWork("C3");
            new WorkDAO(Config).WorkToExecution(running.WorkId, DateTime.Today.AddDays(10));
            foreach (var work in new[] { open, expired, running })
                new WorkDAO(Config).SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = Monday, Planned = true }, false);
            // Clearing Expiration after planning leaves the open work with no expiry at all.
            Exec("UPDATE work SET Expiration = NULL WHERE WorkId = @p0", open.WorkId);

            var dao = new WorkDAO(Config);
            // A wrong password yields the single entry "Invalid user".
            Assert.Equal(new[] { "Invalid user" }, dao.ValidateLogin("movil", "wrong"));
            // A valid login lists the planned dates as yyyy-MM-dd strings; all three works share
            // one day, so there is one entry.
            Assert.Equal(new[] { "2027-03-01" }, dao.ValidateLogin("movil", "pin"));
            // Listed by code, the expired and open works report Status 0 and the running one 1.
            Assert.Equal(new[] { ("A1", 0), ("B2", 0), ("C3", 1) }, dao.GetSitesByDay(Monday, 0).Select(w => (w.Code, w.Status.Value)));
            // The older variant reports two of the three sites with status 1.
            Assert.Equal(new[] { 0, 1, 1 }, new WorkDAO(Config).GetSitesByDayold(Monday).Select(w => w.Status.Value).OrderBy(s => s));
        }

        [Fact]
        public void InformEmailListsFollowContractorAndWork()
        {
            var contractor = NewContractor("Excavaciones Norte", email: "norte@obra.test");
            NewContractor("Grúas Sur", email: "gruas@obra.test");
            var one = NewWork("OB1");
            var two = NewWork("OB2");
            Link(one.WorkId, contractor.SubContractorId);
            Link(two.WorkId, contractor.SubContractorId);
            // The third contractor has no email, so it never adds an entry.
            Link(one.WorkId, NewContractor("Obras Sin Correo").SubContractorId);
            var dao = new WorkDAO(Config);

            // With a contractor and work 0, its email appears once for each work it is linked to,
            // duplicates kept.
            Assert.Equal(new[] { "norte@obra.test", "norte@obra.test" }, dao.GetInformEmailList(contractor.SubContractorId, 0));
            Assert.Equal(new[] { "norte@obra.test" }, dao.GetInformEmailList(contractor.SubContractorId, two.WorkId));
            // With work only, the list has the emails of that work's contractors, skipping the one
            // with no email.
            Assert.Equal(new[] { "norte@obra.test" }, dao.GetInformEmailList(0, one.WorkId));
            // With neither, Grúas Sur, which is linked to no work, is included, and the email of
            // the other contractor appears twice.
            Assert.Equal(new[] { "gruas@obra.test", "norte@obra.test", "norte@obra.test" }, dao.GetInformEmailList(0, 0));
        }
    }
}
