/*
 * Runs the subcontractor and worker DAOs against the test database. Each fact starts from emptied
 * tables and builds contractors, works, workers and links through the DbTest helpers. It then
 * calls the DAO method under test and checks what reads back. Fresh DAO instances are made for
 * many calls, so the checks rest on what the database holds. Raw SQL through Exec and Scalar sets
 * or reads columns that the DAO calls made here do not reach.
 */
using System;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using rPlanControl.dal.Models;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>Subcontractors and workers.</summary>
    public class ContractorsTests : DbTest
    {
        [Fact]
        public void SubcontractorsAreSavedFoundAndDeleted()
        {
            // Owner = 1 marks the row that the owner-id lookup checked below has to return.
            var owner = new SubContractor { Name = "Syvinor", Abbreviation = "SYV", Owner = 1, Email = "obras@syvinor.test" };
            new ContractistesDAO(Config).SubContractorEdit(owner);
            var company = NewContractor("Excavaciones Norte", email: "norte@obra.test");
            // The first save wrote the generated id back into company, so passing that id makes
            // this an update. The list below still has two rows, now with the new name.
            new ContractistesDAO(Config).SubContractorEdit(new SubContractor { SubContractorId = company.SubContractorId, Name = "Excavaciones Norte SL", Abbreviation = "EXN", Email = "norte@obra.test", SubContractorType = 1 });

            var dao = new ContractistesDAO(Config);
            // Rows come back sorted, EXN before SYV, even though the owner was saved first.
            Assert.Equal(new[] { "EXN", "SYV" }, dao.GetAll().Select(c => c.Abbreviation));
            Assert.Equal("Excavaciones Norte SL", dao.GetById(company.SubContractorId).Single().Name);
            // An unknown id gives an empty list, while GetSubContractorById gives a single entity,
            // or null after the delete below.
            Assert.Empty(dao.GetById(-1));
            Assert.Equal("EXN", dao.GetSubContractorById(company.SubContractorId).Abbreviation);
            Assert.Equal(company.SubContractorId, dao.GetSubContractorByEmail("norte@obra.test").SubContractorId);
            Assert.Equal(owner.SubContractorId, dao.GetSyvinorID());
            // The email list for a contractor holds that contractor's own Email value.
            Assert.Equal(new[] { "norte@obra.test" }, dao.GetContractorEmailList(company.SubContractorId));

            new ContractistesDAO(Config).SubContractorDelete(company.SubContractorId);
            Assert.Null(new ContractistesDAO(Config).GetSubContractorById(company.SubContractorId));
        }

        [Fact]
        public void ContractorTreesAndListsShowParentsAndLinks()
        {
            var main = NewContractor("Constructora Garbí");
            var sub = NewContractor("Freelance Pou", ContractorType.Freelancer);
            var free = NewContractor("Instalaciones Tey");
            var work = NewWork("OB1");
            Link(work.WorkId, main.SubContractorId);
            // The freelancer's link names main as its parent within this work.
            Link(work.WorkId, sub.SubContractorId, main.SubContractorId);
            // This ParentId sits on the subcontractor row, apart from the link's ParentId; free
            // gets only this parent and no link to the work.
            Exec("UPDATE subcontractor SET ParentId = @p0 WHERE SubContractorId = @p1", main.SubContractorId, free.SubContractorId);
            Exec("UPDATE work SET SubContractorId = @p0 WHERE WorkId = @p1", main.SubContractorId, work.WorkId);

            var dao = new ContractistesDAO(Config);
            var tree = dao.GetContractorHierarchy();
            // Tree pid comes from subcontractor.ParentId, so free sits under main even though free
            // has no link.
            Assert.Equal(main.SubContractorId, tree.Single(t => t.id == free.SubContractorId).pid);
            // A contractor with no parent gets pid 0, not null.
            Assert.Equal(0, tree.Single(t => t.id == main.SubContractorId).pid);
            Assert.Equal("ts-both", tree.First().status);

            var workTree = dao.GetContractorWorkHierarchy(work.WorkId);
            // The per-work tree holds only linked contractors, main and then its child sub. Free
            // is left out, and the child's pid comes from the link's ParentId.
            Assert.Equal(new[] { main.SubContractorId, sub.SubContractorId }, workTree.Select(t => t.id));
            Assert.Equal(main.SubContractorId, workTree[1].pid);
            Assert.Equal("ts-ok", workTree[0].status);
            // Filtering by main keeps main and its child, two rows; filtering by sub keeps sub
            // alone.
            Assert.Equal(2, dao.GetContractorWorkHierarchyByContractor(work.WorkId, main.SubContractorId).Count);
            Assert.Single(dao.GetContractorWorkHierarchyByContractor(work.WorkId, sub.SubContractorId));

            // Only main is offered, though two contractors are linked to the work.
            Assert.Equal("Constructora Garbí", dao.SubContractorDropDown(work.WorkId).Single().Name);
            // Abbreviations are the first three letters in capitals, so INS is free, the one
            // contractor not linked to the work; the to-delete list holds the two linked ones.
            Assert.Equal(new[] { "INS" }, new ContractistesDAO(Config).GetContractorWork(work.WorkId).Select(i => i.Text));
            Assert.Equal(new[] { "CON", "FRE" }, new ContractistesDAO(Config).GetContractorWorkToDelete(work.WorkId).Select(i => i.Text));
            // CheckWorkExist is true for a contractor with a work link and false for one without.
            Assert.True(new ContractistesDAO(Config).CheckWorkExist(sub.SubContractorId));
            Assert.False(new ContractistesDAO(Config).CheckWorkExist(free.SubContractorId));

            // Removing sub's link with the flag false puts FRE back among the unlinked candidates,
            // listed together with INS.
            new WorkDAO(Config).DeleteWorkContractor(work.WorkId, sub.SubContractorId, false);
            Assert.Equal(new[] { "FRE", "INS" }, new ContractistesDAO(Config).GetContractorWork(work.WorkId, true).Select(i => i.Text));
        }

        [Fact]
        public void WorkersAreSavedEditedFoundByIdNumberAndSoftDeleted()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var marta = NewWorker(contractor.SubContractorId, "Marta", "47111222X");
            var pau = NewWorker(contractor.SubContractorId, "Pau", "47999000Y");
            var dao = new WorkerDAO(Config);
            // A WorkerId already set makes SaveWorker update pau in place. The surname with a
            // comma-below letter reads back unchanged in the surname list.
            Assert.True(dao.SaveWorker(new Worker { WorkerId = pau.WorkerId, Names = "Pau", Surnames = "Popa Țurcanu", Dninumber = "47999000Y", WorkerType = 2 }));
            Assert.True(dao.EditWorkerFields(marta.WorkerId, "Surnames", "Puig"));
            // A field name that is not a plain column name is refused with false, and Surnames
            // keeps the value set just before.
            Assert.False(dao.EditWorkerFields(marta.WorkerId, "Surnames`=1;--", "x"));
            Assert.True(new WorkerDAO(Config).WorkerFotoSave(new Worker { WorkerId = marta.WorkerId, FrontPhotoName = "f.jpg", BackPhotoName = "b.jpg" }));
            // Deleting photo "B" clears only the back photo name; the front one stays, as the
            // tuple check shows.
            Assert.True(new WorkerDAO(Config).WorkerPhotoDelete(marta.WorkerId, "B"));

            dao = new WorkerDAO(Config);
            var read = dao.GetWorkerById(marta.WorkerId);
            Assert.Equal(("Puig", "f.jpg", (string)null), (read.Surnames, read.FrontPhotoName, read.BackPhotoName));
            Assert.Equal(2, dao.GetWorkerById(pau.WorkerId).WorkerType);
            // Pau's row comes first, though pau was saved second.
            Assert.Equal(new[] { "Popa Țurcanu", "Puig" }, dao.GetWorkersBySubContractorId(contractor.SubContractorId).Select(w => w.Surnames));
            Assert.Equal("Pau", dao.GetWorkersBySubContractorWorkerId(contractor.SubContractorId, pau.WorkerId).Single().Names);
            Assert.Equal(contractor.SubContractorId, dao.GetSubcontractorIdOfWorker(pau.WorkerId));
            // An unknown worker id gives 0 rather than an error.
            Assert.Equal(0, dao.GetSubcontractorIdOfWorker(-1));
            Assert.True(dao.CheckNifExist("47111222X"));
            Assert.False(dao.CheckNifExist("00000000Z"));
            // CheckNifExistSubc returns the contractor of the worker holding that NIF, or null
            // when no worker holds it.
            Assert.Equal("Excavaciones Norte", dao.CheckNifExistSubc("47111222X").Name);
            Assert.Null(dao.CheckNifExistSubc("00000000Z"));

            // WorkerDelete returns 1 for the one worker it marks. The row stays, so GetAllWorkers
            // still counts two.
            Assert.Equal(1, new WorkerDAO(Config).WorkerDelete(pau.WorkerId));
            dao = new WorkerDAO(Config);
            Assert.Equal(2, dao.GetAllWorkers().Count);
            // With the flag false only the undeleted marta is listed.
            Assert.Single(dao.GetWorkersBySubContractorId(contractor.SubContractorId, false));
            // The active-only NIF lookup skips the deleted pau, while the plain lookup still finds
            // that worker.
            Assert.Null(dao.getActiveWorkerByNif("47999000Y"));
            Assert.Single(dao.getWorkersByNif("47999000Y"));
            // Availability holds while one undeleted worker remains, and turns false once marta is
            // deleted too.
            Assert.True(dao.IsWorkersAvailableForSubContractor(contractor.SubContractorId));
            new WorkerDAO(Config).WorkerDelete(marta.WorkerId);
            Assert.False(new WorkerDAO(Config).IsWorkersAvailableForSubContractor(contractor.SubContractorId));
        }

        [Fact]
        public void WorkersAreLinkedToWorksTerminatedAndUnlinked()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var one = NewWork("OB1");
            var two = NewWork("OB2");
            Link(one.WorkId, contractor.SubContractorId);
            Link(two.WorkId, contractor.SubContractorId);
            var worker = new Worker { Names = "Marta", Surnames = "Puig", Dninumber = "47111222X", SubContractorId = contractor.SubContractorId, WorkerType = 1 };
            // ForAllWork links the worker to every work its contractor is on, here both one and
            // two.
            Assert.True(new WorkerDAO(Config).SaveWorker(new WorkerMV { Worker = worker, ContractorId = contractor.SubContractorId, ForAllWork = true }));
            var single = new Worker { Names = "Pau", SubContractorId = contractor.SubContractorId };
            // With a WorkId and a Date, single is linked only to work one and gets a day row for
            // today on it.
            Assert.True(new WorkerDAO(Config).SaveWorker(new WorkerMV { Worker = single, WorkId = one.WorkId, Date = DateTime.Today }));
            var free = NewWorker(contractor.SubContractorId, "Joan");

            var dao = new WorkerDAO(Config);
            int link = dao.WorkWorkerExist(two.WorkId, worker.WorkerId);
            Assert.True(link > 0);
            Assert.Equal(0, dao.WorkWorkerExist(two.WorkId, single.WorkerId));
            // The day row for today points at single's link on work one.
            Assert.Equal(dao.WorkWorkerExist(one.WorkId, single.WorkerId), dao.GetDayWorkWorker(one.WorkId, DateTime.Today).Single().WorkWorkerId);
            // The one-argument overload is false for a worker with a work link. It is true for
            // free, which was saved after the links and is therefore linked to nothing.
            Assert.False(dao.WorkWorkerExist(worker.WorkerId));
            Assert.True(dao.WorkWorkerExist(free.WorkerId));
            // A link id maps back to the worker it belongs to.
            Assert.Equal(worker.WorkerId, dao.GetWorkerIdByWorkWorker(link));
            // Free workers for work two are those with no link to it, free and single. They are
            // sorted here because the DAO's order is not checked.
            Assert.Equal(new[] { "Joan", "Pau" }, dao.GetFreeWorkersBySubContractorAndWorkId(contractor.SubContractorId, two.WorkId).Select(w => w.Names).OrderBy(n => n));

            Assert.True(new WorkerDAO(Config).SaveWorkWorker(new WorkWorker { WorkId = two.WorkId, WorkerId = free.WorkerId, Status = 0 }));
            // The worker's link on work two gets status 1 before it is terminated.
            new WorkerDAO(Config).ChangeAutorizats(link, 1);
            Assert.True(new WorkerDAO(Config).WorkerCategory(two.WorkId, worker.WorkerId, "Oficial"));
            // Terminating returns 1 the first time and 0 when repeated, so a second call changes
            // nothing.
            Assert.Equal(1, new WorkerDAO(Config).JoinTerminateWorker(worker.WorkerId, two.WorkId, 1));
            Assert.Equal(0, new WorkerDAO(Config).JoinTerminateWorker(worker.WorkerId, two.WorkId, 1));

            var listed = new WorkerDAO(Config).GetAllByFilterId(two.WorkId, contractor.SubContractorId);
            // While terminated, the worker's status reads 10, up from 1, and the link still shows
            // in this list. Free's new link keeps status 0.
            Assert.Equal(new[] { ("Joan", 0), ("Marta", 10) }, listed.Select(w => (w.Names, w.Status)).OrderBy(w => w.Names));
            Assert.Equal("47111222X", listed.Single(w => w.Names == "Marta").DNINumber);

            // Rejoining returns 1 and the status reads 1 again, the value set before termination;
            // the category set earlier is kept.
            Assert.Equal(1, new WorkerDAO(Config).JoinTerminateWorker(worker.WorkerId, two.WorkId, 0));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM workworker WHERE WorkWorkerId = @p0", link)));
            Assert.Equal("Oficial", Scalar("SELECT CategoryName FROM workworker WHERE WorkWorkerId = @p0", link));

            // After unlinking, free again counts as having no work link.
            Assert.True(new WorkerDAO(Config).DeleteWorkWorker(free.WorkerId, two.WorkId));
            Assert.True(new WorkerDAO(Config).WorkWorkerExist(free.WorkerId));
        }

        [Fact]
        public void WorkerListsOfAContractorOnAWorkComeFromTheProcedures()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var work = NewWork("OB1");
            var active = NewWorker(contractor.SubContractorId, "Anna");
            var ended = NewWorker(contractor.SubContractorId, "Bernat");
            Link(work.WorkId, contractor.SubContractorId);
            var unlinked = NewWorker(contractor.SubContractorId, "Carla");
            var deleted = NewWorker(contractor.SubContractorId, "Dídac");
            // The deleted worker is soft-deleted, so none of the lists below shows it.
            new WorkerDAO(Config).WorkerDelete(deleted.WorkerId);
            new WorkerDAO(Config).WorkerCategory(work.WorkId, active.WorkerId, "Oficial");
            // Ended's link is terminated, and its status reads 9 below.
            new WorkerDAO(Config).JoinTerminateWorker(ended.WorkerId, work.WorkId, 1);

            var dao = new WorkerDAO(Config);
            var all = dao.GetWorkersBySubContractorAndWorkId(contractor.SubContractorId, work.WorkId);
            // Unlinked was saved after the link, so it has no link to the work. It is still
            // listed, with a WorkWorkerId and WorkId of 0.
            Assert.Equal(new[] { "Anna", "Bernat", "Carla" }, all.Select(w => w.Worker.Names));
            // Category and WorkId come from active's link row, and SubContractorId comes from its
            // worker row.
            Assert.Equal(("Oficial", work.WorkId, contractor.SubContractorId), (all[0].CategoryName, all[0].WorkId, all[0].Worker.SubContractorId));
            Assert.Equal((0, 0, unlinked.WorkerId), (all[2].WorkWorkerId, all[2].WorkId, all[2].WorkerId));
            Assert.Equal(9, all[1].Status);
            // With the flag true the terminated worker drops out, while the unlinked one stays.
            Assert.Equal(new[] { "Anna", "Carla" }, dao.GetWorkersBySubContractorAndWorkId(contractor.SubContractorId, work.WorkId, true).Select(w => w.Worker.Names));
            // The second procedure returns the same three workers by count.
            Assert.Equal(3, dao.GetWorkersBySubContractorAndWorkId2(contractor.SubContractorId, work.WorkId).Count);
            // The plan list also drops the terminated worker and keeps the unlinked one.
            Assert.Equal(new[] { "Anna", "Carla" }, dao.GetWorkersBySubContractorAndWorkIdForPlan(contractor.SubContractorId, work.WorkId).Select(w => w.Worker.Names));
        }

        [Fact]
        public void SavingAWorkerCategoryOnAWorkStoresIt()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var work = NewWork("OB1");
            var worker = NewWorker(contractor.SubContractorId, "Anna");
            Link(work.WorkId, contractor.SubContractorId);

            // Category id and name are written onto the existing link row. The SELECTs below need
            // no WHERE, since the tables start empty and only one link exists.
            Assert.True(new WorkerDAO(Config).SaveWorkWorkerCatergory(new WorkWorker { WorkId = work.WorkId, WorkerId = worker.WorkerId, CategoryId = 4, CategoryName = "Encofrador" }));

            Assert.Equal("Encofrador", Scalar("SELECT CategoryName FROM workworker"));
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT CategoryId FROM workworker")));
        }

        [Fact]
        public void ContractorsOfAWorkOnADayIgnoreTheirPlansOnOtherWorks()
        {
            var contractor = NewContractor("Excavaciones Norte");
            var here = NewWork("OB1");
            var there = NewWork("OB2");
            Link(here.WorkId, contractor.SubContractorId);
            Link(there.WorkId, contractor.SubContractorId);
            var day = new DateTime(2027, 1, 4);
            // The contractor is planned with status 3 only on work there.
            new WorkDAO(Config).SaveDayWorkContractor(new DayWorkContractor { WorkId = there.WorkId, ContractorId = contractor.SubContractorId, PlanDate = day, Status = 3 });

            var onHere = new WorkerDAO(Config).GetContractorsForWorkByDay(here.WorkId, day);
            var onThere = new WorkerDAO(Config).GetContractorsForWorkByDay(there.WorkId, day);

            // On work here the same contractor and day read as unplanned with status 0, so a plan
            // on another work does not carry over.
            Assert.Equal((false, 0), (onHere.Single().Planned, onHere.Single().Status));
            Assert.Equal((true, 3), (onThere.Single().Planned, onThere.Single().Status));
        }
    }
}
