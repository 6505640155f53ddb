/*
 * Checks DocumentDAO against the test database: document types and their flags, the upload,
 * marking and removal of contractor and worker documents, per-work setups, the security review and
 * the expiry and alert lists. Each fact saves types through CompanyType or WorkerType, often
 * builds one work with a linked contractor and worker through Site, and writes documents through
 * Upload or the DAO. It then reads them back, using Scalar for columns no read method returns.
 * General types are stored without a work, while per-work types keep their WorkId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>Document types, contractor and worker documents, security review, expiry.</summary>
    public class DocumentsTests : DbTest
    {
        /// <summary>
        /// With general 1 the type is general; with general 0 it flips to Specific 1, a per-work
        /// type. Company types set AuthWork and AuthPay, while worker types set only AuthWork.
        /// </summary>
        static DocumentType CompanyType(string abbreviation, int general = 1) =>
            SaveType(new DocumentType { Name = "Doc " + abbreviation, Abreviation = abbreviation, Company = 1, General = general, Specific = 1 - general, AuthWork = 1, AuthPay = 1, NeverExpired = 0 });

        static DocumentType WorkerType(string abbreviation, int general = 1) =>
            SaveType(new DocumentType { Name = "Doc " + abbreviation, Abreviation = abbreviation, Worker = 1, General = general, Specific = 1 - general, AuthWork = 1, NeverExpired = 0 });

        (Work work, SubContractor contractor, Worker worker) Site()
        {
            // The worker is saved before Link, so the link puts it on the work as well.
            var contractor = NewContractor("Excavaciones Norte");
            var worker = NewWorker(contractor.SubContractorId, "Marta");
            var work = NewWork("OB1");
            Link(work.WorkId, contractor.SubContractorId);
            return (work, contractor, worker);
        }

        /// <summary>
        /// Saves with state 2 and an expiry a year out unless told otherwise. The DAO gets the
        /// general flag and its complement, so general 1 sends 1 and 0, and general 0 sends 0 and
        /// 1.
        /// </summary>
        static void Upload(int contractorId, int typeId, int? workId, int general, int roleId = 1, DateTime? expiry = null, int state = 2)
        {
            var document = new SubContractorDocument { SubContractorId = contractorId, DocumentTypeId = typeId, WorkId = workId, Document = "doc.pdf", FileName = "doc.pdf", State = state, RoleId = roleId, ExpirationDate = expiry ?? DateTime.Today.AddYears(1) };
            new DocumentDAO(Config).SaveSubContractorDocument(document, general, 1 - general, 0, 1);
        }

        /// <summary>
        /// Gives the newest row of a type; with active false it finds the row that a later upload
        /// replaced.
        /// </summary>
        static int ContractorDocumentId(int typeId, bool active = true) =>
            Convert.ToInt32(Scalar("SELECT MAX(SubContractorDocumentId) FROM subcontractordocument WHERE DocumentTypeId = @p0 AND active = @p1", typeId, active));

        static int WorkerDocumentId(int typeId) =>
            Convert.ToInt32(Scalar("SELECT MAX(WorkerDocumentId) FROM workerdocument WHERE DocumentTypeId = @p0", typeId));

        [Fact]
        public void DocumentTypesAreSavedConfiguredListedAndDeleted()
        {
            var insurance = CompanyType("RC");
            var tc2 = WorkerType("TC2", 0);
            var freelance = SaveType(new DocumentType { Name = "Alta autónomo", Abreviation = "AUT", Freelancer = 1, AuthPay = 1, General = 1 });
            var sub = SaveType(new DocumentType { Name = "Cert. subcontrata", Abreviation = "SUB", Subcontractor = 1, General = 0 });
            // An existing DocumentTypeId makes this an update of the name and note.
            new DocumentDAO(Config).DocumentTypeSave(new DocumentType { DocumentTypeId = insurance.DocumentTypeId, Name = "Seguro RC", Abreviation = "RC", Note = "Anual" });
            var company = NewContractor("Excavaciones Norte");
            var freelancer = NewContractor("Pou", ContractorType.Freelancer);

            var dao = new DocumentDAO(Config);
            // Only General is sent here, yet Specific reads 0 afterwards.
            Assert.True(dao.SaveDocumentMaintanaceConfig(new DocumentType { DocumentTypeId = tc2.DocumentTypeId, General = 1 }));
            Assert.True(new DocumentDAO(Config).SaveDocumentMaintanaceConfigNew(new DocumentType { DocumentTypeId = insurance.DocumentTypeId, AuthWork = 0 }));
            // Attachments are appended with a comma: after a.pdf and b.pdf the column reads
            // "a.pdf,b.pdf". UpdateAttachments, called below, replaces the whole value with c.pdf.
            Assert.True(new DocumentDAO(Config).SaveAttachments(insurance.DocumentTypeId, "a.pdf"));
            Assert.True(new DocumentDAO(Config).SaveAttachments(insurance.DocumentTypeId, "b.pdf"));

            dao = new DocumentDAO(Config);
            var read = dao.DocumentTypeGeybyId(insurance.DocumentTypeId);
            Assert.Equal(("Seguro RC", "Anual", 0, "a.pdf,b.pdf"), (read.Name, read.Note, read.AuthWork.Value, read.Attachments));
            Assert.Equal((1, 0), (dao.DocumentTypeGeybyId(tc2.DocumentTypeId).General.Value, dao.DocumentTypeGeybyId(tc2.DocumentTypeId).Specific.Value));
            // The contractor type list leaves out the subcontractor-only SUB and comes sorted by
            // name.
            Assert.Equal(new[] { "Doc TC2", "Seguro RC", "Alta autónomo" }.OrderBy(n => n), dao.GetContractorDocumentTypeList().Select(t => t.Name));
            // A company gets RC alone; a freelancer gets RC plus AUT, the Freelancer type.
            Assert.Equal(new[] { "Seguro RC" }, dao.GetDocumentListByContractor(company.SubContractorId));
            Assert.Equal(new[] { "Seguro RC", "Alta autónomo" }.OrderBy(n => n), dao.GetDocumentListByContractor(freelancer.SubContractorId).OrderBy(n => n));
            // Salaried workers get TC2, and self-employed workers get AUT.
            Assert.Equal(new[] { "Doc TC2" }, dao.GetDocumentListByWorkerType(dal.WorkerType.Salaried));
            Assert.Equal(new[] { "Alta autónomo" }, dao.GetDocumentListByWorkerType(dal.WorkerType.Self));
            Assert.Equal(new[] { "Cert. subcontrata" }, dao.GetSubContractorDocumentList());

            Assert.True(new DocumentDAO(Config).UpdateAttachments(insurance.DocumentTypeId, "c.pdf"));
            Assert.Equal("c.pdf", new DocumentDAO(Config).DocumentTypeGeybyId(insurance.DocumentTypeId).Attachments);

            Upload(company.SubContractorId, insurance.DocumentTypeId, null, 1);
            dao = new DocumentDAO(Config);
            // With one RC document uploaded, both RC checks find one, while SUB, never uploaded,
            // counts 0.
            Assert.Single(dao.CheckContractorDocument(insurance.DocumentTypeId));
            Assert.Equal(1, dao.CheckWorkerDocument(insurance.DocumentTypeId));
            Assert.Equal(0, dao.CheckWorkerDocument(sub.DocumentTypeId));
            Assert.Equal(1, dao.UnsubcribeContractorDocument(freelance.DocumentTypeId));
            // Three of the four types match filter 1. After SUB is deleted, the full list holds
            // three.
            Assert.Equal(3, new DocumentDAO(Config).GetAllDocType(1).Count);
            Assert.True(new DocumentDAO(Config).DeleteDocumentType(sub.DocumentTypeId));
            Assert.Equal(3, new DocumentDAO(Config).GetAllDocType().Count);
        }

        [Fact]
        public void TypeFlagsAreStoredAsSent()
        {
            var type = CompanyType("RC");
            // Values set through Autonoma and CompanyIndi read back as AuthPay and Subsanable.
            var aliased = SaveType(new DocumentType { Name = "Alta", Abreviation = "ALT", Autonoma = 1, CompanyIndi = 1 });

            new DocumentDAO(Config).SaveDocumentMaintanaceConfig(new DocumentType { DocumentTypeId = type.DocumentTypeId, NeverExpired = 1 });

            Assert.Equal(1, new DocumentDAO(Config).DocumentTypeGeybyId(type.DocumentTypeId).NeverExpired);
            var read = new DocumentDAO(Config).DocumentTypeGeybyId(aliased.DocumentTypeId);
            Assert.Equal((1, 1), (read.AuthPay.Value, read.Subsanable.Value));
        }

        [Fact]
        public void ContractorDocumentsAreUploadedReplacedMarkedAndRemoved()
        {
            var (work, contractor, _) = Site();
            var insurance = CompanyType("RC");
            var plan = CompanyType("PSS", 0);
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, work.WorkId, 1);
            // A second upload of the same type deactivates the first, which the active-false
            // lookup then finds.
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, work.WorkId, 1, roleId: 4);
            int first = ContractorDocumentId(insurance.DocumentTypeId, false);
            int second = ContractorDocumentId(insurance.DocumentTypeId);
            // Marking takes the expiry as dd/MM/yyyy text, so "31/01/2031" reads back as 31 Jan
            // 2031, with state 1 and active true. An id of 0 makes a new row.
            Assert.True(new DocumentDAO(Config).MarkContractorDocument(contractor.SubContractorId, work.WorkId, plan.DocumentTypeId, 1, "31/01/2031", 0, 0, 1, 0, 1));
            int marked = ContractorDocumentId(plan.DocumentTypeId);

            var dao = new DocumentDAO(Config);
            var replaced = dao.GetSubContractorDocumentbyId(second);
            // Though uploaded on the work, a general document is stored with WorkId null, and
            // Approved stays null until a review.
            Assert.Equal(((int?)null, true, (int?)null, "Doc RC"), (replaced.WorkId, replaced.active, replaced.Approved, replaced.DocumentType.Name));
            Assert.False(dao.GetSubContractorDocbyId(first).active);
            var markedDoc = dao.GetSubContractorDocumentListbyWorkContractId(work.WorkId, plan.DocumentTypeId).Single();
            Assert.Equal((new DateTime(2031, 1, 31), true, 1), (markedDoc.ExpirationDate.Value, markedDoc.active, markedDoc.State.Value));
            Assert.Equal("Excavaciones Norte", dao.GetSubContractorbyId(contractor.SubContractorId).Name);

            // Passing the marked row's id updates that row, so the expiry becomes 28 Feb 2031 and
            // no new row is added.
            Assert.True(new DocumentDAO(Config).MarkContractorDocument(contractor.SubContractorId, work.WorkId, plan.DocumentTypeId, 1, "28/02/2031", marked, 0, 1, 0, 1));
            Assert.True(new DocumentDAO(Config).ApproveDocument(second, "CDOC"));
            // Editing the details sets Approved back to 0 after the approval just given.
            Assert.True(new DocumentDAO(Config).UpdateContractorDocumentDetails(new SubContractorDocument { SubContractorDocumentId = second, ExpirationDate = new DateTime(2032, 1, 1), Note = "Renovado", RoleId = 4 }));
            dao = new DocumentDAO(Config);
            Assert.Equal(new DateTime(2031, 2, 28), dao.GetSubContractorDocbyId(marked).ExpirationDate);
            Assert.Equal((0, "Renovado"), (dao.GetSubContractorDocbyId(second).Approved.Value, dao.GetSubContractorDocbyId(second).Note));

            // Removal deactivates the document rather than deleting its row.
            Assert.True(new DocumentDAO(Config).RemoveSubContractDocument(second, contractor.SubContractorId, work.WorkId, 1, 1, 0, 0));
            Assert.False(new DocumentDAO(Config).GetSubContractorDocbyId(second).active);
            Assert.True(new DocumentDAO(Config).MarkContractorDocument(contractor.SubContractorId, work.WorkId, plan.DocumentTypeId, 1, null, marked, 0, 1, 0, 1));
            // Afterwards the table holds one row of the three this test wrote.
            Assert.True(new DocumentDAO(Config).DeleteSubContractorDocument(0, new List<SubContractorDocument> { new SubContractorDocument { SubContractorDocumentId = first } }));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM subcontractordocument"));
        }

        [Fact]
        public void PerWorkDocumentSetupMakesADocumentPerContractorOfTheWork()
        {
            var (work, contractor, worker) = Site();
            var other = NewContractor("Grúas Sur");
            Link(work.WorkId, other.SubContractorId);
            var plan = CompanyType("PSS", 0);
            var tc2 = WorkerType("TC2", 0);
            var dao = new DocumentDAO(Config);

            // With InSubContractor 1, the setup adds a PSS document on each contractor link of the
            // work, two here.
            dao.SaveContractorDocumentConfig(new SubContractorDocument { WorkId = work.WorkId, DocumentTypeId = plan.DocumentTypeId, InSubContractor = 1, InWorker = 0, State = 0 }, dao.WorkContractorList(work.WorkId), new List<SubContractorDocument>());
            dao = new DocumentDAO(Config);
            var links = dao.WorkContractorList(work.WorkId);
            // Links come back in the order they were made.
            Assert.Equal(new[] { contractor.SubContractorId, other.SubContractorId }, links.Select(l => l.ContractorId.Value));
            Assert.All(links, l => Assert.Equal(plan.DocumentTypeId, l.SubContractorDocument.Single().DocumentTypeId));
            Assert.Equal("PSS", dao.SubCotrDocInSubContractList(work.WorkId, contractor.SubContractorId).Single().DocumentType.Abreviation);

            var existing = new DocumentDAO(Config).GetSubContractorDocumentListbyWorkContractId(work.WorkId, plan.DocumentTypeId);
            // Switching the type to InWorker, with the existing rows passed in, takes it off the
            // contractor's list.
            new DocumentDAO(Config).SaveContractorDocumentConfig(new SubContractorDocument { InSubContractor = 0, InWorker = 1 }, links, existing);
            dao = new DocumentDAO(Config);
            Assert.Empty(dao.SubCotrDocInSubContractList(work.WorkId, contractor.SubContractorId));
            // The PSS type is then marked for the worker as a worker document, expiring 31 Jan
            // 2031.
            new DocumentDAO(Config).MarkWorkerDocument(work.WorkId, plan.DocumentTypeId, worker.WorkerId, "31/01/2031", 0, 1, 0);

            var inWorker = new DocumentDAO(Config).GetInWorkerDocumentList(work.WorkId, worker.WorkerId, contractor.SubContractorId).Single();
            Assert.Equal((plan.DocumentTypeId, 1, worker.WorkerId, new DateTime(2031, 1, 31)), (inWorker.ScDocumentTypeId.Value, inWorker.InWorker.Value, inWorker.WorkertId.Value, inWorker.WorkerDocExpDate.Value));
            var types = new DocumentDAO(Config).GetContractorWorkerDocumentTypeList(work.WorkId);
            // Per-work types are listed with InWorker and HasDocType. PSS, now held per worker and
            // set up, gives 1 and 1; TC2 has neither, and its null InWorker is counted as 0.
            Assert.Equal(new[] { ("PSS", 1, 1), ("TC2", 0, 0) }, types.Select(t => (t.Abreviation, t.InWorker ?? 0, t.HasDocType.Value)).OrderBy(t => t.Item1));

            // The pay log row gets AuthorizedToPay 1 and LastChangedBy 7.
            new DocumentDAO(Config).SaveAuthPayLog(contractor.SubContractorId, null, work.WorkId, 7, 2, 0, 0);
            Assert.Equal("1 7", Scalar("SELECT CONCAT(AuthorizedToPay, ' ', LastChangedBy) FROM authpaylog"));
        }

        [Fact]
        public void WorkerDocumentsAreUploadedMarkedEditedAndRemoved()
        {
            var (work, contractor, worker) = Site();
            var dni = WorkerType("DNI");
            var epi = WorkerType("EPI", 0);
            var dao = new DocumentDAO(Config);
            // The upload returns the new WorkerDocumentId, which matches the newest row of that
            // type.
            int uploaded = dao.UploadWorkerDocumentFile(new WorkerDocument { WorkerId = worker.WorkerId, DocumentTypeId = dni.DocumentTypeId, WorkId = work.WorkId, Document = "dni.pdf", State = 2, RoleId = 4, ExpirationDate = new DateTime(2030, 5, 1) }, 1, 0, 0);
            Assert.Equal(WorkerDocumentId(dni.DocumentTypeId), uploaded);
            Assert.True(new DocumentDAO(Config).MarkWorkerDocument(work.WorkId, epi.DocumentTypeId, worker.WorkerId, "31/01/2031", 0, 1, 0));
            int marked = WorkerDocumentId(epi.DocumentTypeId);

            dao = new DocumentDAO(Config);
            var read = dao.WorkerDocumentbyId(uploaded);
            // The general DNI type is stored with WorkId null and Approved null.
            Assert.Equal(((int?)null, (int?)null, true, "Doc DNI"), (read.WorkId, read.Approved, read.active, read.DocumentType.Name));
            var markedDoc = dao.WorkerDocumentbyId(marked);
            Assert.Equal((work.WorkId, true, new DateTime(2031, 1, 31)), (markedDoc.WorkId.Value, markedDoc.active, markedDoc.ExpirationDate.Value));
            Assert.Equal(worker.WorkerId, dao.GetWorkersBySubContractorId(contractor.SubContractorId).Single().WorkerId);

            // Sending the existing id replaces the file of that row.
            new DocumentDAO(Config).UploadWorkerDocumentFile(new WorkerDocument { WorkerDocumentId = uploaded, WorkerId = worker.WorkerId, Document = "dni2.pdf", State = 2, RoleId = 1, ExpirationDate = new DateTime(2030, 6, 1) }, 1, 0, 0);
            new DocumentDAO(Config).UpdateWorkerDocumentFile(new WorkerDocument { WorkerDocumentId = marked, Document = "epi.pdf", State = 2, Note = "Talla M", ExpirationDate = new DateTime(2031, 1, 31) });
            // The text date "15/02/2031" overrides the expiry that the file update just wrote.
            Assert.True(new DocumentDAO(Config).EditWorkerDocument(marked, "15/02/2031", 0));
            // Editing the details resets Approved to 0, and its 1 Jul 2030 expiry replaces the 1
            // Jun 2030 sent by the re-upload.
            Assert.True(new DocumentDAO(Config).UpdateWorkerDocumentDetails(new WorkerDocument { WorkerDocumentId = uploaded, ExpirationDate = new DateTime(2030, 7, 1), Note = "Nuevo", RoleId = 4 }));
            dao = new DocumentDAO(Config);
            Assert.Equal(("dni2.pdf", 0, new DateTime(2030, 7, 1)), (dao.WorkerDocumentbyId(uploaded).Document, dao.WorkerDocumentbyId(uploaded).Approved.Value, dao.WorkerDocumentbyId(uploaded).ExpirationDate.Value));
            Assert.Equal(("epi.pdf", "Talla M", new DateTime(2031, 2, 15)), (dao.WorkerDocumentbyId(marked).Document, dao.WorkerDocumentbyId(marked).Note, dao.WorkerDocumentbyId(marked).ExpirationDate.Value));

            // Unmarking deactivates one document; RemoveWorkerDocuments then deactivates the rest
            // of the worker's documents.
            Assert.True(new DocumentDAO(Config).UnmarkRemoveWorkerDocument(marked));
            Assert.False(new DocumentDAO(Config).WorkerDocumentbyId(marked).active);
            Assert.True(new DocumentDAO(Config).RemoveWorkerDocuments(worker.WorkerId));
            Assert.False(new DocumentDAO(Config).WorkerDocumentbyId(uploaded).active);
        }

        [Fact]
        public void RequiredDocumentsArePairedWithThePresentOnes()
        {
            var (work, contractor, worker) = Site();
            var insurance = CompanyType("RC");
            var plan = CompanyType("PSS", 0);
            SaveType(new DocumentType { Name = "Cert. subcontrata", Abreviation = "SUB", Subcontractor = 1, IsActive = 1 });
            SaveType(new DocumentType { Name = "Subsanable", Abreviation = "SBS", Subsanable = 1 });
            var dni = WorkerType("DNI");
            SaveType(new DocumentType { Name = "Alta autónomo", Abreviation = "AUT", Freelancer = 1 });
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, null, 1, roleId: 2);
            new DocumentDAO(Config).MarkWorkerDocument(work.WorkId, dni.DocumentTypeId, worker.WorkerId, "31/01/2031", 1, 0, 0);

            var dao = new DocumentDAO(Config);
            // Required types for the contractor are paired with the documents it holds. PSS, never
            // uploaded, shows active false; RC shows true, with role 2 from the upload.
            var company = dao.GetAllContractorDocumentList(work.WorkId, 0, contractor.SubContractorId, 0, 0);
            Assert.Equal(new[] { ("PSS", false), ("RC", true) }, company.Select(d => (d.DocAbreviation, d.active)));
            Assert.Equal((2, 1, 1), (company[1].ContractorRole.Value, company[1].General.Value, company[1].AuthPay.Value));
            // A fourth argument of 99 gives only SUB, while a fifth argument of 2 keeps the PSS
            // and RC list.
            Assert.Equal(new[] { "SUB" }, dao.GetAllContractorDocumentList(work.WorkId, 0, contractor.SubContractorId, 99, 0).Select(d => d.DocAbreviation));
            Assert.Equal(new[] { "PSS", "RC" }, dao.GetAllContractorDocumentList(work.WorkId, 0, contractor.SubContractorId, 0, 2).Select(d => d.DocAbreviation));
            var noWorkers = NewContractor("Tey", ContractorType.NoWorkerCompany);
            // A NoWorkerCompany contractor gets only the Subsanable type SBS.
            Assert.Equal(new[] { "SBS" }, dao.GetAllContractorDocumentList(work.WorkId, 0, noWorkers.SubContractorId, 0, 0).Select(d => d.DocAbreviation));

            // The worker list for type 1 holds DNI with the marked expiry; type 2 gives AUT, the
            // Freelancer type.
            var workerDocs = new DocumentDAO(Config).GetAllWorkerDocumentList(work.WorkId, worker.WorkerId, contractor.SubContractorId, 1);
            Assert.Equal(("DNI", new DateTime(2031, 1, 31), worker.WorkerId), (workerDocs.Single().DocAbreviation, workerDocs.Single().WorkerExpirationDate.Value, workerDocs.Single().WorkerId.Value));
            Assert.Equal("AUT", new DocumentDAO(Config).GetAllWorkerDocumentList(work.WorkId, worker.WorkerId, contractor.SubContractorId, 2).Single().DocAbreviation);
        }

        [Fact]
        public void MarkedContractorDocumentsCountAsActiveWithoutARole()
        {
            var (work, contractor, _) = Site();
            var insurance = CompanyType("RC");
            // Marked rather than uploaded, the document counts as active even though no role is
            // stored.
            new DocumentDAO(Config).MarkContractorDocument(contractor.SubContractorId, work.WorkId, insurance.DocumentTypeId, 1, "31/01/2031", 0, 1, 0, 0, 1);

            var listed = new DocumentDAO(Config).GetAllContractorDocumentList(work.WorkId, 0, contractor.SubContractorId, 0, 0).Single();

            Assert.Equal((true, (int?)null, new DateTime(2031, 1, 31)), (listed.active, listed.ContractorRole, listed.ContExpirationDate.Value));
        }

        [Fact]
        public void SecurityReviewListsSubmittedDocumentsUntilApproved()
        {
            var (work, contractor, worker) = Site();
            var plan = CompanyType("PSS", 0);
            var insurance = CompanyType("RC");
            var epi = WorkerType("EPI", 0);
            // PSS goes in as a per-work document and RC as a general one, both with role 4; the
            // EPI worker document is per work too.
            Upload(contractor.SubContractorId, plan.DocumentTypeId, work.WorkId, 0, roleId: 4);
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, null, 1, roleId: 4);
            new DocumentDAO(Config).UploadWorkerDocumentFile(new WorkerDocument { WorkerId = worker.WorkerId, DocumentTypeId = epi.DocumentTypeId, WorkId = work.WorkId, State = 2, RoleId = 4, Document = "epi.pdf" }, 0, 1, 0);
            int planDoc = ContractorDocumentId(plan.DocumentTypeId);
            int epiDoc = WorkerDocumentId(epi.DocumentTypeId);

            var dao = new DocumentDAO(Config);
            // The work is listed while its submitted documents wait. With a null work, the
            // contractor list still finds the contractor.
            Assert.Equal(new[] { work.WorkId }, dao.WorkListForSecurityDoc().Select(w => w.WorkId));
            Assert.Equal(new[] { contractor.SubContractorId }, dao.SubcontractorContractorDocList(work.WorkId).Select(c => c.SubContractorId));
            Assert.Equal(new[] { contractor.SubContractorId }, dao.SubcontractorContractorDocList(null).Select(c => c.SubContractorId));
            Assert.Equal(new[] { worker.WorkerId }, dao.ContractorWorkerDocList(contractor.SubContractorId, work.WorkId).Select(w => w.WorkerId));
            // A null work finds no worker documents, yet it gives the general RC among the
            // contractor documents.
            Assert.Empty(dao.ContractorWorkerDocList(contractor.SubContractorId, null));
            Assert.Equal(planDoc, dao.ContractorDocForSecurity(contractor.SubContractorId, work.WorkId).Single().SubContractorDocumentId);
            Assert.Equal("RC", dao.ContractorDocForSecurity(contractor.SubContractorId, null).Single().DocumentType.Abreviation);
            Assert.Equal(epiDoc, dao.WorkerDocForSecurity(worker.WorkerId, work.WorkId).Single().WorkerDocumentId);

            // The kind text picks the table: CDOC for a contractor document, WDOC for a worker
            // document. XDOC matches neither and returns false.
            Assert.False(new DocumentDAO(Config).ApproveDocument(planDoc, "XDOC"));
            Assert.True(new DocumentDAO(Config).ApproveDocument(planDoc, "CDOC"));
            Assert.True(new DocumentDAO(Config).ApproveDocument(epiDoc, "WDOC"));
            dao = new DocumentDAO(Config);
            // Once both per-work documents are approved, the work leaves the list, even though the
            // general RC is still unapproved.
            Assert.Empty(dao.WorkListForSecurityDoc());
            Assert.Empty(dao.ContractorDocForSecurity(contractor.SubContractorId, work.WorkId));
            Assert.Empty(dao.WorkerDocForSecurity(worker.WorkerId, work.WorkId));
        }

        [Fact]
        public void ReplacedDocumentsAreListedAsExpiredAndDeleted()
        {
            var (work, contractor, worker) = Site();
            var insurance = CompanyType("RC");
            var dni = WorkerType("DNI");
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, work.WorkId, 1);
            // The second RC upload replaces the first. The worker's DNI, due in three days, is
            // removed just after it is uploaded.
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, work.WorkId, 1, expiry: DateTime.Today.AddDays(20));
            new DocumentDAO(Config).UploadWorkerDocumentFile(new WorkerDocument { WorkerId = worker.WorkerId, DocumentTypeId = dni.DocumentTypeId, State = 1, ExpirationDate = DateTime.Today.AddDays(3) }, 1, 0, 0);
            new DocumentDAO(Config).RemoveWorkerDocuments(worker.WorkerId);

            var dao = new DocumentDAO(Config);
            // The expiry list returns one RC row for this work and contractor; passing zero for
            // both also gives one row.
            var expired = dao.GetExpirationDocumentListbyContractor(work.WorkId, contractor.SubContractorId).Single();
            Assert.Equal("RC", expired.DocumentType.Abreviation);
            Assert.Single(dao.GetExpirationDocumentListbyContractor(0, 0));
            // A work with contractor 0 gives null, not an empty list.
            Assert.Null(dao.GetExpirationDocumentListbyContractor(work.WorkId, 0));
            Assert.Single(dao.GetExpirationDocumentListbyWorker(work.WorkId, worker.WorkerId));
            Assert.Single(dao.GetExpirationDocumentListbyWorker(0, worker.WorkerId));
            // No contractor counts as having expired documents, but the worker does.
            Assert.Empty(dao.ContractorsWithExpiredDocuments());
            Assert.Equal(new[] { worker.WorkerId }, dao.WorkersWithExpiredDocuments());

            // The second argument selects the table: 2 goes with a contractor document and 1 with
            // a worker document. Both lists are empty afterwards.
            Assert.True(new DocumentDAO(Config).ExpireDocumentDelete(expired.SubContractorDocumentId, 2));
            Assert.True(new DocumentDAO(Config).ExpireDocumentDelete(WorkerDocumentId(dni.DocumentTypeId), 1));
            Assert.Empty(new DocumentDAO(Config).GetExpirationDocumentListbyContractor(0, 0));
            Assert.Empty(new DocumentDAO(Config).GetExpirationDocumentListbyWorker(0, 0));
        }

        [Fact]
        public void EventAlertsListMissingAndSoonExpiringDocuments()
        {
            var (work, contractor, worker) = Site();
            // The contractor is planned on the work for tomorrow with status 1.
            new WorkDAO(Config).SaveDayWorkContractor(new DayWorkContractor { WorkId = work.WorkId, ContractorId = contractor.SubContractorId, PlanDate = DateTime.Today.AddDays(1), Status = 1 });
            var insurance = CompanyType("RC");
            var plan = CompanyType("PSS", 0);
            var dni = WorkerType("DNI");
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, null, 1);
            // A second RC, expiring in 10 days, replaces the first. The DNI marked 90 days out
            // does not appear among the alerts.
            Upload(contractor.SubContractorId, insurance.DocumentTypeId, null, 1, expiry: DateTime.Today.AddDays(10));
            new DocumentDAO(Config).MarkWorkerDocument(work.WorkId, dni.DocumentTypeId, worker.WorkerId, DateTime.Today.AddDays(90).ToString("dd/MM/yyyy"), 1, 0, 0);

            var alerts = new DocumentDAO(Config).GetEventBasedDocumentsList(contractor.SubContractorId);
            // RC is present and general with no work name, and carries the newer upload's expiry.
            // PSS is missing and per work, named by the work's alias "Obra OB1".
            Assert.Equal(new[] { ("RC", false, true, null), ("PSS", true, false, "Obra OB1") },
                alerts.Select(a => (a.DocumentAbbreviation, a.IsMissing, a.IsGeneric, a.WorkName)));
            Assert.Equal(DateTime.Today.AddDays(10), alerts[0].ExpirationDate);

            var fromView = new DocumentDAO(Config).EventBasedDocumentsFromDocumentsFromView(contractor.SubContractorId);
            // The view-based list gives the same order and missing flags.
            Assert.Equal(new[] { ("RC", false), ("PSS", true) }, fromView.Select(a => (a.DocumentAbbreviation, a.IsMissing)));
            // A contractor with no works has no alerts.
            Assert.Empty(new DocumentDAO(Config).GetEventBasedDocumentsList(NewContractor("Sin obras").SubContractorId));
        }
    }
}
