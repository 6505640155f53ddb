/*
 * Reads and writes document types, contractor documents (SubContractorDocument), worker documents
 * (WorkerDocument) and pay-authorization log rows through the db context inherited from BaseDAO.
 * Most queries are LINQ, but the larger listings build SQL text and read it on the context's own
 * connection. Integer flags on DocumentType (Company, Worker, General, Specific, AuthPay,
 * Subcontractor, Freelancer and others) decide which types apply to a contractor or worker. They
 * also decide whether a document belongs to one work (Specific) or to all works, in which case
 * WorkId is null (General). When their authPay argument is 1, the contractor-document saves and
 * removals finish by calling SaveAuthorizationToPay, which writes an AuthPayLog entry only when
 * the pay status changes. The two event-based listings combine these lookups to report documents
 * that are missing or that expire within 15 days.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// Every query below runs on the inherited db context. The raw-SQL methods take that context's
    /// DbConnection, open it themselves and close it when they finish, so they must not overlap on
    /// one instance.
    /// </summary>
    public class DocumentDAO : BaseDAO
    {
        /// <summary>
        /// Used only by SaveAuthorizationToPay, which asks it for the current pay-authorization
        /// value of a contractor on a work.
        /// </summary>
        private readonly AuthorizeDAO _authorizeDAO;
        private readonly NoteDAO _noteDAO;
        /// <summary>
        /// Supplies the contractor's workers to GetEventBasedDocumentsList and
        /// EventBasedDocumentsFromDocumentsFromView.
        /// </summary>
        private readonly WorkerDAO _workerDAO;
        /// <summary>
        /// Supplies the contractor's works to the two event-based listings; an empty result makes
        /// both return an empty list straight away.
        /// </summary>
        private readonly WorkDAO _workDAO;
        /// <summary>
        /// Stays null when the one-argument constructor is used, which is why the logging calls in
        /// GetAllContractorDocumentList use the null-conditional operator.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Builds its own helper DAO instances from the same configuration and leaves the logger
        /// unset, so logging is skipped on instances made this way.
        /// </summary>
        public DocumentDAO(IConfiguration configuration) : base(configuration)
        {
            _authorizeDAO = new AuthorizeDAO(configuration);
            _noteDAO = new NoteDAO(configuration);
            _workerDAO = new WorkerDAO(configuration);
            _workDAO = new WorkDAO(configuration);
        }

        /// <summary>
        /// Same setup as the other constructor, but also keeps the logger, which
        /// GetAllContractorDocumentList uses to log the SQL it runs and any error it hits.
        /// </summary>
        public DocumentDAO(IConfiguration configuration, ILogger logger) : base(configuration)
        {
            _authorizeDAO = new AuthorizeDAO(configuration);
            _noteDAO = new NoteDAO(configuration);
            _workerDAO = new WorkerDAO(configuration);
            _workDAO = new WorkDAO(configuration);
            _logger = logger;
        }

        /// <summary>
        /// Get DocumentType by it's Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DocumentType DocumentTypeGeybyId(int id)
        {
            try
            {
                // Loads both document collections eagerly so a caller can see whether the type is
                // in use; FirstOrDefault returns null when no type has this id.
                return db.DocumentType
                    .Include(m => m.SubContractorDocument)
                    .Include(m => m.WorkerDocument)
                    .Where(m => m.DocumentTypeId == id)
                    .FirstOrDefault();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get all Document Type
        /// </summary>
        /// <param name="onlyActive"></param>
        /// <returns></returns>
        public List<DocumentType> GetAllDocType(int onlyActive = 0)
        {
            try
            {
                // Only the value 1 restricts the list to IsActive == 1. The default 0, or any
                // other value, returns every type. Both branches load the two document collections
                // and sort by Abreviation.
                if (onlyActive == 1)
                    return db.DocumentType.Where(d => d.IsActive == 1)
                                            .Include(m => m.SubContractorDocument)
                                            .Include(m => m.WorkerDocument)
                                            .OrderBy(m => m.Abreviation)
                                            .ToList();
                else
                   return db.DocumentType.Include(m => m.SubContractorDocument)
                                            .Include(m => m.WorkerDocument)
                                            .OrderBy(m => m.Abreviation)
                                            .ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// An id of 0 means a new type, which is inserted as given. Otherwise only Name,
        /// Abreviation and Note are copied onto the stored row, so flags and IsActive on the
        /// argument are ignored here (SaveDocumentMaintanaceConfig changes those).
        /// </summary>
        public void DocumentTypeSave(DocumentType documentType)
        {
            try
            {
                if (documentType.DocumentTypeId == 0)
                    db.Add(documentType);
                else
                {
                    // SingleOrDefault gives null for an unknown nonzero id, and the next
                    // assignment then throws NullReferenceException, so nothing is saved.
                    var query = db.DocumentType.Where(m => m.DocumentTypeId == documentType.DocumentTypeId).SingleOrDefault();
                    query.Name = documentType.Name;
                    query.Abreviation = documentType.Abreviation;
                    query.Note = documentType.Note;
                }
                // One SaveChanges covers both paths. After an insert, EF writes the generated key
                // back into documentType.DocumentTypeId, so the caller's object carries its new
                // id.
                db.SaveChanges();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns every contractor document that uses this type, with its DocumentType loaded; an
        /// empty list means no contractor document references the type.
        /// </summary>
        public List<SubContractorDocument> CheckContractorDocument(int documentTypeId)
        {
            try
            {
                return db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.DocumentTypeId == documentTypeId).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Disables the type by setting isactive to 0 rather than deleting it, so existing
        /// documents keep their reference. Returns the row count from the UPDATE, which is 0 for an
        /// unknown id.
        /// </summary>
        public int UnsubcribeContractorDocument(int documentTypeId)
        {
            try
            {
                // The id is an int, so the formatted text holds only digits and an optional sign.
                // The statement goes straight to the database and bypasses the change tracker, so
                // a DocumentType already loaded in this context keeps its old IsActive.
                string queryStr = String.Format("UPDATE DocumentType SET isactive=0 WHERE DocumentTypeId={0}", documentTypeId);
                return db.Database.ExecuteSqlRaw(queryStr);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reports 1 when at least one contractor document or worker document references the type
        /// and 0 otherwise, so callers can tell whether the type is still in use before deleting
        /// it.
        /// </summary>
        public int CheckWorkerDocument(int documentTypeId)
        {
            try
            {
                int result = 0;
                List<SubContractorDocument> contractorDocument = db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.DocumentTypeId == documentTypeId).ToList();
                List<WorkerDocument> workerDocument = new List<WorkerDocument>();
                if (contractorDocument.Count() > 0)
                    workerDocument = db.WorkerDocument.Include(m => m.DocumentType).Where(m => m.DocumentTypeId == documentTypeId).ToList();
                else
                    workerDocument = db.WorkerDocument.Include(m => m.DocumentType).Where(m => m.DocumentTypeId == documentTypeId).ToList();
                // Either list being non-empty is enough. For example, 0 contractor rows and 3
                // worker rows gives 1.
                if (contractorDocument.Count() > 0 || workerDocument.Count() > 0 )
                    result = 1;
                else result = 0;
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Hard delete by primary key. Returns true when SaveChanges reports at least one affected
        /// row.
        /// </summary>
        public bool DeleteDocumentType(int documentTypeId)
        {
            try
            {
                // Find returns null for an unknown id, and passing null to Remove throws, so a
                // missing type ends in an exception rather than false.
                DocumentType documentType = db.DocumentType.Find(documentTypeId);
                db.DocumentType.Remove(documentType);
                return (db.SaveChanges() > 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Works in one of two modes, chosen by which list has items. With existing rows, their
        /// InSubContractor and InWorker are overwritten from the template. Otherwise one new row is
        /// created for each WorkContractor. The existing-rows list wins when both have items, and
        /// nothing happens when both are empty.
        /// </summary>
        public void SaveContractorDocumentConfig(SubContractorDocument subContractorDocument, List<WorkContractor> workContractorList, List<SubContractorDocument> subContractorDocumentList)
        {
            try
            {
                if (subContractorDocumentList.Count() > 0)
                {
                    foreach (var item in subContractorDocumentList)
                    {
                        item.InSubContractor = subContractorDocument.InSubContractor;
                        item.InWorker = subContractorDocument.InWorker;
                        db.SubContractorDocument.Update(item);
                        // SaveChanges runs once per item, so if a later item fails, the rows
                        // updated before it stay saved.
                        db.SaveChanges();
                    }

                }
                else if (workContractorList.Count() > 0)
                {
                    foreach (var item in workContractorList)
                    {
                        // A new row takes its contractor from the WorkContractor entry and its
                        // flags, work, state and document type from the template document.
                        SubContractorDocument scd = new SubContractorDocument();
                        scd.SubContractorId = item.ContractorId;
                        scd.InSubContractor = subContractorDocument.InSubContractor;
                        scd.InWorker = subContractorDocument.InWorker;
                        scd.WorkId = subContractorDocument.WorkId;
                        scd.State = subContractorDocument.State;
                        scd.DocumentTypeId = subContractorDocument.DocumentTypeId;
                        db.SubContractorDocument.Add(scd);
                        db.SaveChanges();
                    }

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the contractor document with its DocumentType loaded, or null when the id
        /// matches nothing; the OrderBy has no effect when one key is matched.
        /// </summary>
        public SubContractorDocument GetSubContractorDocumentbyId(int subContractorDocumentId)
        {
            try
            {
                return db.SubContractorDocument.
                    Include(m => m.DocumentType)
                    .OrderBy(m => m.DocumentType.Name)
                    .Where(m => m.SubContractorDocumentId == subContractorDocumentId).FirstOrDefault();
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Returns every contractor document of one type on one work, with the type loaded; an
        /// empty list when none exist.
        /// </summary>
        public List<SubContractorDocument> GetSubContractorDocumentListbyWorkContractId(int workId, int documentTypeId)
        {
            try
            {
                return db.SubContractorDocument.
                    Include(m => m.DocumentType)
                    .OrderBy(m => m.DocumentType.Name)
                    .Where(m => m.WorkId == workId && m.DocumentTypeId == documentTypeId).ToList();
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Same query as GetSubContractorDocumentbyId: the row with its DocumentType, or null when
        /// the id is unknown.
        /// </summary>
        public SubContractorDocument GetSubContractorDocbyId(int subContractorDocumentId)
        {
            try
            {
                return db.SubContractorDocument.
                    Include(m => m.DocumentType)
                    .OrderBy(m => m.DocumentType.Name)
                    .Where(m => m.SubContractorDocumentId == subContractorDocumentId).FirstOrDefault();
            }
            catch (Exception e)
            {

                throw e;
            }
        }


        /// <summary>
        /// Returns one model per document type, including types with no document on this work,
        /// because documenttype is the left side of both LEFT JOINs. The contractor-document
        /// columns and WorkerDocState are filled from the work's rows when they exist and are null
        /// otherwise.
        /// </summary>
        public List<ContracatorDocumentModel> GetContractorWorkerDocumentTypeList(int workId)
        {
            try
            {
                List<ContracatorDocumentModel> cd = new List<ContracatorDocumentModel>();

                // GROUP BY dt.DocumentTypeId collapses to a single row any type with several
                // matching documents. HasDocType is 1 when the subquery finds a worker document of
                // this work, reached through the work's contractors and workers, whose type equals
                // the row's contractor-document type. Otherwise it is 0.
                string queryStr = "select dt.DocumentTypeId DocTypeId, dt.Name Name, dt.Abreviation Abreviation, scd.subcontractordocumentid sdDocid, scd.workId wid, scd.insubcontractor InS, scd.inworker InW, scd.state, scd.expirationdate exDate, scd.document, scd.documenttypeid sdDocTypeId, case when dt.DocumentTypeId in (select scd.DocumentTypeId from workcontractor wc join workworker ww on wc.workId = ww.workId join workerdocument wd on ww.workId = wd.workId where ww.workid = " + workId + " and wd.documenttypeid = scd.documenttypeid) then 1 else 0 end HasDocType, wd.state from documenttype dt LEFT JOIN subcontractordocument scd on dt.documenttypeid = scd.documenttypeid and scd.workId = " + workId + " LEFT JOIN workerDocument wd on scd.documenttypeid = wd.documenttypeid and wd.workId = " + workId + " Group by dt.DocumentTypeId order by dt.name";
                // The connection is the context's own DbConnection, opened here and closed after
                // the reader is finished.
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = queryStr;
                        var result = command.ExecuteReader();
                        // Column positions follow the SELECT list, so the index used for each
                        // field must change together with any edit to the query text.
                        while (result.Read())
                        {
                            // Each nullable column is checked against DBNull before int.Parse. The
                            // Document column is read with ToString, and DBNull.ToString() returns
                            // an empty string, so a missing document arrives as an empty string
                            // rather than null.
                            ContracatorDocumentModel cdmodel = new ContracatorDocumentModel()
                            {
                                DocTypeId = int.Parse(result[0].ToString()),
                                DocTypeName = result[1].ToString(),
                                Abreviation = result[2].ToString(),
                                SdWorkId = (result[4] != DBNull.Value) ? int.Parse(result[4].ToString()) : (int?)null,
                                InSubContract = (result[5] != DBNull.Value) ? int.Parse(result[5].ToString()) : (int?)null,
                                InWorker = (result[6] != DBNull.Value) ? int.Parse(result[6].ToString()) : (int?)null,
                                SubContDocState = (result[7] != DBNull.Value) ? int.Parse(result[7].ToString()) : (int?)null,
                                SubContDocExpDate = (result[8] != DBNull.Value) ? Convert.ToDateTime(result[8].ToString()) : (DateTime?)null,
                                SubContDocDocument = result[9].ToString(),
                                ScDocumentTypeId = (result[10] != DBNull.Value) ? int.Parse(result[10].ToString()) : (int?)null,
                                HasDocType = (result[11] != DBNull.Value) ? int.Parse(result[11].ToString()) : (int?)null,
                                WorkerDocState = (result[12] != DBNull.Value) ? int.Parse(result[12].ToString()) : (int?)null,
                            };
                            cd.Add(cdmodel);
                        }

                        // The reader is closed before the connection so the connection can be
                        // closed, or reused by another method, without an open reader on it.
                        result.Close();
                    }
                    connection.Close();
                }

                return cd;
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Lists the active documents a contractor must present on one work: its rows for that work
        /// marked InSubContractor == 1, with the type loaded and sorted by abbreviation.
        /// </summary>
        public List<SubContractorDocument> SubCotrDocInSubContractList(int workId, int subcontractorId)
        {
            try
            {
                return db.SubContractorDocument.Where(d => d.active == true).Include(m => m.DocumentType)
                    .OrderBy(m => m.DocumentType.Abreviation)
                    .Where(m => m.WorkId == workId && m.SubContractorId == subcontractorId && m.InSubContractor == 1).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the contractors assigned to a work, ordered by contractor id, each with its
        /// SubContractorDocument collection loaded.
        /// </summary>
        public List<WorkContractor> WorkContractorList(int workId)
        {
            try
            {
                return db.WorkContractor.Include(m => m.SubContractorDocument)
                    .OrderBy(m => m.ContractorId)
                    .Where(m => m.WorkId == workId).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Inserts a new document row and deactivates earlier rows, so a single row stays active
        /// per scope. With general 0 and specific 1 the scope is the work: the row gets cd.WorkId
        /// and only that work's rows are deactivated. Any other combination stores WorkId null and
        /// deactivates the contractor's rows of that type on every work.
        /// </summary>
        public void SaveSubContractorDocument(SubContractorDocument cd, int general, int specific, int authPay, int userId)
        {
            try
            {
                // The new row is built field by field from cd rather than inserting cd itself, so
                // cd's key and its other fields are not carried over.
                SubContractorDocument subContractorDoc = new SubContractorDocument();
                subContractorDoc.Document = cd.Document;
                subContractorDoc.ExpirationDate = cd.ExpirationDate;
                subContractorDoc.State = cd.State;
                subContractorDoc.SubContractorId = cd.SubContractorId;
                // The upload time is taken from the server's local clock, not from the argument.
                subContractorDoc.UploadedDate = DateTime.Now;
                subContractorDoc.Note = cd.Note;
                subContractorDoc.FileName = cd.FileName;
                subContractorDoc.RoleId = cd.RoleId;
                // The query is built but not run yet. It is narrowed to the work below before
                // ToList materializes it.
                var inactiveDocQuery = db.SubContractorDocument.Where(m => m.SubContractorId == cd.SubContractorId && m.DocumentTypeId == cd.DocumentTypeId);
                // A role other than 4 marks the document approved at upload. With role 4, Approved
                // is left unset, so the document waits for ApproveDocument.
                if (!(cd.RoleId == 4))
                    subContractorDoc.Approved = 1;

                // Example: general 0 and specific 1 ties the document to cd.WorkId. General 1 and
                // specific 0, or 0 and 0, stores it with no work.
                if (general == 0 && specific == 1)
                {
                    subContractorDoc.WorkId = cd.WorkId;
                    inactiveDocQuery = inactiveDocQuery.Where(m => m.WorkId == cd.WorkId);
                }
                else
                    subContractorDoc.WorkId = null;

                //Update checkbox active
                foreach (var doc in inactiveDocQuery.ToList())
                {
                    // These rows are tracked by the context, so the single SaveChanges below
                    // writes the deactivations and the insert together.
                    doc.active = false;
                }
                subContractorDoc.DocumentTypeId = cd.DocumentTypeId;
                subContractorDoc.active = true;
                db.SubContractorDocument.Add(subContractorDoc);
                // After this save the new row has its generated key, and the old rows for the
                // scope are inactive.
                db.SaveChanges();
                // The call needs both SubContractorId and cd.WorkId to have values, even for a
                // general document. A null in either throws InvalidOperationException from .Value
                // after the document has already been saved.
                if (authPay == 1)
                    SaveAuthorizationToPay(subContractorDoc.SubContractorId.Value, cd.WorkId.Value, null, userId, general, specific, null);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Changes the expiry date of one worker document. ExpDate is parsed with the Spanish
        /// culture, so a numeric date is read day first.
        /// </summary>
        public bool EditWorkerDocument(int workerDocumentId, string ExpDate, int authpay)
        {
            try
            {
                var workerDocQuery = db.WorkerDocument.Where(m => m.WorkerDocumentId == workerDocumentId).SingleOrDefault();
                // An unknown id makes the row null and this line throws. A string that cannot be
                // parsed throws FormatException before anything is changed.
                workerDocQuery.ExpirationDate = Convert.ToDateTime(ExpDate, new CultureInfo("es"));
                // EF writes only changed values, so setting the same expiry again saves nothing
                // and returns false.
                return (db.SaveChanges() > 0);
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Soft-deletes one contractor document by setting Active to 0 and returns whether a row
        /// was updated. With authPay 1 it then calls SaveAuthorizationToPay with "r", which can
        /// only record a move from authorized to not authorized.
        /// </summary>
        public bool RemoveSubContractDocument(int subContractDocumentId, int cId, int wId, int userId, int general, int specific, int authPay)
        {
            try
            {
                var subContractorDocQuery = db.SubContractorDocument.Where(m => m.SubContractorDocumentId == subContractDocumentId).FirstOrDefault();
                // Raw SQL bypasses the change tracker, so the entity loaded on the line above
                // still shows active = true in this context.
                int countRows = db.Database.ExecuteSqlRaw("UPDATE SubContractorDocument SET Active = 0 WHERE SubContractorDocumentId='" + subContractDocumentId.ToString() + "' ");
                // cId and wId come from the caller rather than from the row, so they must name the
                // contractor and work the document belongs to.
                if (authPay == 1)
                    SaveAuthorizationToPay(cId, wId, null, userId, general, specific, "r");
                return (countRows > 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists the contractor's documents on this work that are marked InWorker == 1, one row per
        /// type. Each row carries the given worker's document of the same type on the same work, or
        /// null worker columns when the worker has none.
        /// </summary>
        public List<ContracatorDocumentModel> GetInWorkerDocumentList(int workId, int workerId, int subContractorId)
        {
            try
            {
                List<ContracatorDocumentModel> cd = new List<ContracatorDocumentModel>();
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // The worker-document filters sit in the LEFT JOIN's ON clause, so a
                        // contractor document whose type the worker lacks is kept, and the WHERE
                        // clause filters only the contractor side.
                        string sqlq = "select sd.DocumentTypeId DocTYpe, dt.Name Name, dt.Abreviation Abreviation, sd.subcontractorDocumentId sdId, sd.subcontractorid sid, sd.insubcontractor InS, sd.Inworker InW , sd.State State, sd.ExpirationDate Date, sd.Document Document, wd.workerDocumentId wdId, wd.workerId wId, wd.State wdState, wd.ExpirationDate Date, wd.Document Document , wd.DocumentTypeId wdDocType , sd.workId sdWorkid, wd.workId wdWorkId  from subcontractorDocument sd left join documenttype dt on sd.documenttypeid = dt.documenttypeid left join workerdocument wd on dt.documenttypeid = wd.documenttypeid and wd.workId = " + workId + " and wd.workerid = " + workerId + " where(sd.subcontractorid = " + subContractorId + " and sd.inworker = 1 and sd.workId = " + workId + ") group by sd.DocumentTypeId;";
                        command.CommandText = sqlq;

                        var result = command.ExecuteReader();


                        // Columns 0, 3, 4 and 7 are parsed without a DBNull check, so a null in
                        // any of them throws FormatException and ends the whole call.
                        while (result.Read())
                        {
                            // Both date columns and both document columns share the aliases Date
                            // and Document, so they are read by position: 8 and 9 for the
                            // contractor document, 13 and 14 for the worker document.
                            ContracatorDocumentModel cdmodel = new ContracatorDocumentModel()
                            {
                                ScDocumentTypeId = int.Parse(result[0].ToString()),
                                DocTypeName = result[1].ToString(),
                                Abreviation = result[2].ToString(),
                                SubContractorDocId = int.Parse(result[3].ToString()),
                                SubContractorId = int.Parse(result[4].ToString()),
                                InSubContract = (result[5] != DBNull.Value) ? int.Parse(result[5].ToString()) : (int?)null,
                                InWorker = (result[6] != DBNull.Value) ? int.Parse(result[6].ToString()) : (int?)null,
                                SubContDocState = int.Parse(result[7].ToString()),
                                SubContDocExpDate = (result[8] != DBNull.Value) ? Convert.ToDateTime(result[8].ToString()) : (DateTime?)null,
                                SubContDocDocument = (result[9].ToString()),
                                WorkerDocumentId = result[10] != DBNull.Value ? int.Parse(result[10].ToString()) : (int?)null,
                                WorkertId = result[11] != DBNull.Value ? int.Parse(result[11].ToString()) : (int?)null,
                                WorkerDocState = result[12] != DBNull.Value ? int.Parse(result[12].ToString()) : (int?)null,
                                WorkerDocExpDate = (result[13] != DBNull.Value) ? Convert.ToDateTime(result[13].ToString()) : (DateTime?)null,
                                WorkerDocDocument = (result[14].ToString()),
                                WdDocumentTypeId = (result[15] != DBNull.Value) ? int.Parse(result[15].ToString()) : (int?)null,
                                SdWorkId = (result[16] != DBNull.Value) ? int.Parse(result[16].ToString()) : (int?)null,
                                wdWorkId = (result[17] != DBNull.Value) ? int.Parse(result[17].ToString()) : (int?)null,
                            };
                            cd.Add(cdmodel);
                        }

                        result.Close();
                    }
                    connection.Close();
                }

                return cd;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Adds a new worker document with State 1 and the given expiry. Existing rows of the same
        /// worker and type are left as they are.
        /// </summary>
        public bool MarkWorkerDocument(int workId, int documentTypeId, int workerId, string ExpDate, int general, int specific, int authpay)
        {
            try
            {
                // Parsing comes first, so a bad date string throws FormatException before any
                // entity is created or added.
                DateTime d = Convert.ToDateTime(ExpDate, new CultureInfo("es"));
                WorkerDocument workerDocument = new WorkerDocument();
                workerDocument.DocumentTypeId = documentTypeId;
                workerDocument.WorkerId = workerId;
                workerDocument.State = 1;
                workerDocument.ExpirationDate = d;
                // Same scope rule as the contractor uploads: only general 0 with specific 1 ties
                // the document to workId. Every other combination stores a null WorkId.
                if (general == 0 && specific == 1)
                    workerDocument.WorkId = workId;
                else workerDocument.WorkId = null;

                // SaveChanges returns the number of inserted rows, so a successful insert gives
                // true.
                db.WorkerDocument.Add(workerDocument);

                return (db.SaveChanges() > 0);

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Marks a single worker document inactive and returns whether a row matched.
        /// </summary>
        public bool UnmarkRemoveWorkerDocument(int workerDocumentId)
        {
            try
            {
                // This flushes any pending tracked changes before the raw UPDATE, so earlier edits
                // in this context are written first.
                db.SaveChanges();
                // The UPDATE goes straight to the database, so a WorkerDocument already tracked
                // here keeps active = true in memory.
                int countRows = db.Database.ExecuteSqlRaw("UPDATE WorkerDocument SET Active = 0 WHERE workerDocumentId='" + workerDocumentId.ToString() + "' ");
                return (countRows > 0);
            }
            catch (Exception e)
            {

                throw e;
            }
        }
        
        /// <summary>
        /// Deactivates all of a worker's documents at once. Returns false when the worker has no
        /// document rows.
        /// </summary>
        public bool RemoveWorkerDocuments(int workerId)
        {
            try
            {
                // The worker id is an int, so the quoted value is a number that the database
                // compares against workerId.
                int countRows = db.Database.ExecuteSqlRaw("UPDATE WorkerDocument SET Active = 0 WHERE workerId='" + workerId.ToString() + "' ");
                return (countRows > 0);
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// New documents (id 0) are inserted. Returns the id of the document saved.
        /// </summary>
        public int UploadWorkerDocumentFile(WorkerDocument wd, int general, int specific, int authPay)
        {
            try
            {
                // Insert path. The returned id comes from the row EF just saved, so a caller
                // uploading a new file gets the key it needs for later edits.
                if (wd.WorkerDocumentId == 0)
                {
                    WorkerDocument wdc = new WorkerDocument();
                    wdc.Document = wd.Document;
                    wdc.ExpirationDate = wd.ExpirationDate;
                    wdc.State = wd.State;
                    wdc.WorkerId = wd.WorkerId;
                    wdc.UploadedDate = DateTime.Now;
                    wdc.RoleId = wd.RoleId;
                    wdc.Note = wd.Note;
                    wdc.FileName = wd.FileName;
                    // A new upload is active from the start.
                    wdc.active = true;
                    // As with contractor documents, a role other than 4 approves the upload at
                    // once, and role 4 leaves Approved unset.
                    if (!(wd.RoleId == 4))
                        wdc.Approved = 1;
                    // WorkId is kept only for general 0 with specific 1. With any other pair the
                    // document applies to every work.
                    if (general == 0 && specific == 1)
                        wdc.WorkId = wd.WorkId;
                    else wdc.WorkId = null;
                    wdc.DocumentTypeId = wd.DocumentTypeId;
                    db.WorkerDocument.Add(wdc);
                    db.SaveChanges();
                    // EF fills WorkerDocumentId from the database during SaveChanges, so this is
                    // the new key.
                    return wdc.WorkerDocumentId;
                }
                else
                {
                    // Update path. An unknown id gives null and the next line throws. Note and
                    // DocumentTypeId are not copied here, so an update keeps the stored note and
                    // type.
                    var workerDocq = db.WorkerDocument.Where(m => m.WorkerDocumentId == wd.WorkerDocumentId).SingleOrDefault();
                    // The stored row is overwritten and reactivated rather than replaced, so no
                    // history row is kept for the earlier file.
                    workerDocq.Document = wd.Document;
                    workerDocq.ExpirationDate = wd.ExpirationDate;
                    workerDocq.State = wd.State;
                    workerDocq.UploadedDate = DateTime.Now;
                    workerDocq.RoleId = wd.RoleId;
                    workerDocq.active = true;
                    workerDocq.FileName = wd.FileName;
                    if (!(wd.RoleId == 4))
                        workerDocq.Approved = 1;
                    if (general == 0 && specific == 1)
                        workerDocq.WorkId = wd.WorkId;
                    else workerDocq.WorkId = null;
                    db.SaveChanges();
                }

                // In the update path the id given by the caller is returned unchanged.
                return wd.WorkerDocumentId;
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Overwrites file, expiry, state, note and file name of an existing worker document and
        /// reactivates it. RoleId, Approved, UploadedDate and WorkId are left untouched.
        /// </summary>
        public void UpdateWorkerDocumentFile(WorkerDocument wd)
        {
            try
            {
                // SingleOrDefault gives null for an unknown id, and the following assignment then
                // throws.
                var workerDocq = db.WorkerDocument.Where(m => m.WorkerDocumentId == wd.WorkerDocumentId).SingleOrDefault();
                workerDocq.Document = wd.Document;
                workerDocq.ExpirationDate = wd.ExpirationDate;
                workerDocq.State = wd.State;
                workerDocq.Note = wd.Note;
                workerDocq.FileName = wd.FileName;
                workerDocq.active = true;
                db.SaveChanges();
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Returns the worker document with its DocumentType loaded, or null when the id is
        /// unknown.
        /// </summary>
        public WorkerDocument WorkerDocumentbyId(int workerDocumentId)
        {
            try
            {
                return db.WorkerDocument.Include(m => m.DocumentType)
                .OrderBy(m => m.DocumentType.Name)
                .Where(m => m.WorkerDocumentId == workerDocumentId).FirstOrDefault();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Hard-deletes every document in the list, found by each item's SubContractorDocumentId.
        /// Returns true when at least one row was removed, and false for an empty list.
        /// </summary>
        public bool DeleteSubContractorDocument(int subContractorDocumentId, List<SubContractorDocument> subcontractorDocumentList)
        {
            try
            {

                int countRows = 0;
                // Each delete is saved on its own, so if a later item fails, the earlier deletions
                // are already committed.
                foreach (var item in subcontractorDocumentList)
                {
                    SubContractorDocument subCD = new SubContractorDocument();
                    // Find returns null for an id that no longer exists, and the Remove call below
                    // then throws.
                    subCD = db.SubContractorDocument.Find(item.SubContractorDocumentId);
                    db.SubContractorDocument.Remove(subCD);
                    countRows = countRows + db.SaveChanges();
                }
                return (countRows > 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the workers whose SubContractorId equals the id, ordered by worker id, with
        /// their contractor loaded.
        /// </summary>
        public List<Worker> GetWorkersBySubContractorId(int Id)
        {
            try
            {
                return db.Worker.Include(m => m.SubContractor)
                    .OrderBy(m => m.WorkerId)
                    .Where(m => m.SubContractorId == Id).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets exactly one flag, the first non-null one in the order Company, Worker, General,
        /// Specific, AuthWork, AuthPay, Subsanable, NeverExpired, Subcontractor, Freelancer,
        /// FreelancerCompany. A caller changing one flag therefore sends a DocumentType with only
        /// that property set.
        /// </summary>
        public bool SaveDocumentMaintanaceConfig(DocumentType dt)
        {
            try
            {
                // An unknown DocumentTypeId gives null here, and the first assignment then throws.
                var updateQuery = db.DocumentType.Where(m => m.DocumentTypeId == dt.DocumentTypeId).SingleOrDefault();
                // If Company and Worker are both set, only Company is applied, because the chain
                // stops at the first non-null flag.
                if (dt.Company != null)
                {
                    updateQuery.Company = dt.Company;
                }
                else if (dt.Worker != null)
                {
                    updateQuery.Worker = dt.Worker;
                }
                else if (dt.General != null)
                {
                    updateQuery.General = dt.General;

                    // General and Specific are kept opposite each other. Example: General 1 stores
                    // Specific 0, and General 0 stores Specific 1. Any General value other than 1,
                    // such as 2, also stores Specific 1.
                    if (dt.General == 1)
                        updateQuery.Specific = 0;
                    else updateQuery.Specific = 1;
                }
                else if (dt.Specific != null)
                {
                    updateQuery.Specific = dt.Specific;

                    // Mirror of the General case. Specific 1 stores General 0, and any other
                    // Specific value stores General 1.
                    if (dt.Specific == 1)
                        updateQuery.General = 0;
                    else updateQuery.General = 1;
                }
                else if (dt.AuthWork != null)
                {
                    updateQuery.AuthWork = dt.AuthWork;
                }
                else if (dt.AuthPay != null)
                {
                    updateQuery.AuthPay = dt.AuthPay;
                }
                else if (dt.Subsanable != null)
                {
                    updateQuery.Subsanable = dt.Subsanable;
                }
                else if (dt.NeverExpired != null)
                {
                    updateQuery.NeverExpired = dt.NeverExpired;
                }
                else if (dt.Subcontractor != null)
                {
                    updateQuery.Subcontractor = dt.Subcontractor;
                }
                else if (dt.Freelancer != null)
                {
                    updateQuery.Freelancer = dt.Freelancer;
                }
                else if (dt.FreelancerCompany != null)
                {
                    updateQuery.FreelancerCompany = dt.FreelancerCompany;
                }
                // Saving a value equal to the stored one changes nothing, so SaveChanges returns 0
                // and the method returns false.
                return (db.SaveChanges() > 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Maps 1 to 0 and every other value to 1. For example 0 becomes 1, and 2 also becomes 1.
        /// </summary>
        private int SwapInt(int a)
        {
            return ((a == 1)? 0 : 1);
        }

        /// <summary>
        /// Toggles one stored flag instead of copying a value. The argument's property only has to
        /// be non-null to pick the flag, and the first non-null property in the listed order wins.
        /// </summary>
        public bool SaveDocumentMaintanaceConfigNew(DocumentType dt)
        {
            try
            {
                var dt_query = db.DocumentType.Where(m => m.DocumentTypeId == dt.DocumentTypeId).SingleOrDefault();
                // The stored flag is cast to int, so a flag that is null in the database throws
                // InvalidOperationException. General and Specific are toggled independently here,
                // without the mutual update done by SaveDocumentMaintanaceConfig.
                if (dt.Company != null)
                    dt_query.Company = SwapInt((int)dt_query.Company);
                else if (dt.Worker != null)
                    dt_query.Worker = SwapInt((int)dt_query.Worker);
                else if (dt.General != null)
                    dt_query.General = SwapInt((int)dt_query.General);
                else if (dt.Specific != null)
                    dt_query.Specific = SwapInt((int)dt_query.Specific);
                else if (dt.AuthWork != null)
                    dt_query.AuthWork = SwapInt((int)dt_query.AuthWork);
                else if (dt.AuthPay != null)
                    dt_query.AuthPay = SwapInt((int)dt_query.AuthPay);
                else if (dt.Subsanable != null)
                    dt_query.Subsanable = SwapInt((int)dt_query.Subsanable);
                else if (dt.NeverExpired != null)
                    dt_query.NeverExpired = SwapInt((int)dt_query.NeverExpired);
                else if (dt.Subcontractor != null)
                    dt_query.Subcontractor = SwapInt((int)dt_query.Subcontractor);
                else if (dt.Freelancer != null)
                    dt_query.Freelancer = SwapInt((int)dt_query.Freelancer);
                else if (dt.FreelancerCompany != null)
                    dt_query.FreelancerCompany = SwapInt((int)dt_query.FreelancerCompany);
                // When no property of the argument is set, nothing changes, and the method returns
                // false.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists active document types for a contractor on one work. Each type is left-joined to
        /// the contractor's active documents, so types without a document come back with null
        /// document columns. Which types are listed depends on parentId, freelancer and the
        /// contractor's stored type, as decided below.
        /// </summary>
        public List<DocumentModel> GetAllContractorDocumentList(int workId, int workerId, int subContractorId, int parentId, int freelancer)
        {

            try
            {
                List<DocumentModel> docmodel = new List<DocumentModel>();
                // Stays 1 on the branches that skip the lookup, where it is not read. On the third
                // branch it is replaced by the stored contractor type.
                int type = 1;
                var queryStr = "";
                // Looks up the contractor's stored type. A contractor id with no row makes
                // ExecuteScalar return null, and the (int) cast below then throws.
                var subcontractorTypeQuery = "SELECT SubContractorType FROM subcontractor where SubContractorId =" + subContractorId;
                // The work and contractor conditions sit in the ON clause, not in WHERE, so they
                // limit which documents attach to a type without dropping types. A document
                // matches when it has no work or this work, and no contractor or this contractor.
                string queryBase = "SELECT dt.DocumentTypeId, dt.Name, dt.abreviation, dt.Company, cd.SubContractorId, cd.DocumentTypeId, cd.State, cd.Document, cd.ExpirationDate, dt.Worker,  cd.SubContractorDocumentId, dt.General, dt.Specific, dt.Authwork, dt.Freelancer, dt.Subsanable, dt.NeverExpired, cd.WorkId, dt.Subcontractor , dt.authpay , cd.Approved, cd.RoleId, cd.active " +
                             "FROM (SELECT * FROM documenttype WHERE isactive=1) dt Left join (SELECT * FROM subcontractordocument WHERE Active=1) cd on dt.DocumentTypeId = cd.DOcumentTypeId " +
                             " and (cd.workid is null or (cd.workid is not null && cd.workid = " + workId + " )) and (cd.SubContractorId is null or (cd.SubContractorId is not null && cd.SubContractorId = " + subContractorId + " )) ";
                // Example: parentId 7 lists Subcontractor-flagged types whatever the freelancer
                // value is. parentId 0 with freelancer equal to ContractorType.Freelancer lists
                // AuthPay-flagged types. Otherwise the contractor's stored type decides.
                if (parentId.ToString() != null && parentId > 0)
                    queryStr = queryBase + "where dt.Subcontractor = 1  order by dt.abreviation ";
                else if (freelancer.ToString() != null && freelancer == (int)ContractorType.Freelancer)
                    queryStr = queryBase + "where dt.authpay = 1  order by dt.abreviation ";
                else
                {
                    // This block opens and closes the connection for the type lookup, and the
                    // block below opens it again for the listing.
                    using (var connection = db.Database.GetDbConnection())
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = subcontractorTypeQuery;
                            try
                            {
                                // ExecuteScalar returns the first column of the first row, which
                                // is the contractor's type.
                                type = (int)command.ExecuteScalar();
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        connection.Close();
                    }
                    // A NoWorkerCompany contractor gets the Subsanable-flagged types, and every
                    // other stored type gets the Company-flagged types.
                    if (type == (int)ContractorType.NoWorkerCompany)
                        queryStr = queryBase + "where dt.Subsanable = 1  order by dt.abreviation ";
                    else
                        queryStr = queryBase + "where dt.Company = 1  order by dt.abreviation ";
                }
                // A type can appear in more than one row when several active documents match the
                // join, for example one general document and one for this work.
                using (var connection = db.Database.GetDbConnection())
                {
                    // The full SQL text is logged before it runs, when a logger was supplied.
                    _logger?.LogInformation(">>> Ejecutanto query={0}", queryStr);
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = queryStr;

                        var result = command.ExecuteReader();

                        // Column positions follow the SELECT list. AuthPay is read from position
                        // 19, Freelancer from 14 and InSubcontractor from 18, which is
                        // dt.Subcontractor, so field order and column order differ here.
                        while (result.Read())
                        {
                            DocumentModel dm;
                            // A row that fails to convert is skipped and the loop moves on, so one
                            // bad row shortens the list instead of failing the whole call.
                            try
                            {
                                // A null active column gives false. Otherwise Convert.ToBoolean
                                // reads the stored value, and a nonzero number gives true.
                                dm = new DocumentModel()
                                {
                                    DocumentTypeId = (result[0] != DBNull.Value) ? int.Parse(result[0].ToString()) : (int?)null,
                                    DocName = result[1].ToString(),
                                    DocAbreviation = result[2].ToString(),
                                    InCompany = (result[3] != DBNull.Value) ? int.Parse(result[3].ToString()) : (int?)null,
                                    ContractorId = (result[4] != DBNull.Value) ? int.Parse(result[4].ToString()) : (int?)null,
                                    ContDocTypeId = (result[5] != DBNull.Value) ? int.Parse(result[5].ToString()) : (int?)null,
                                    ContState = (result[6] != DBNull.Value) ? int.Parse(result[6].ToString()) : (int?)null,

                                    ContDoc = result[7].ToString(),

                                    ContExpirationDate = (result[8] != DBNull.Value) ? Convert.ToDateTime(result[8].ToString()) : (DateTime?)null,
                                    InWorker = (result[9] != DBNull.Value) ? int.Parse(result[9].ToString()) : (int?)null,
                                    SubContractorDocumentId = (result[10] != DBNull.Value) ? int.Parse(result[10].ToString()) : (int?)null,
                                    General = (result[11] != DBNull.Value) ? int.Parse(result[11].ToString()) : (int?)null,
                                    Specific = (result[12] != DBNull.Value) ? int.Parse(result[12].ToString()) : (int?)null,
                                    AuthWork = (result[13] != DBNull.Value) ?  int.Parse(result[13].ToString()) : (int?)null,
                                    AuthPay = (result[19] != DBNull.Value) ? int.Parse(result[19].ToString()) : (int?)null,
                                    Subsanable = (result[15] != DBNull.Value )?int.Parse(result[15].ToString()): (int?)null,
                                    NeverExpired = (result[16] != DBNull.Value) ? int.Parse(result[16].ToString()) : (int?)null,
                                    ContractorWorkId = (result[17] != DBNull.Value) ? int.Parse(result[17].ToString()): (int?)null,
                                    InSubcontractor = (result[18] != DBNull.Value) ? int.Parse(result[18].ToString()): (int?)null,
                                    Freelancer = (result[14] != DBNull.Value) ? int.Parse(result[14].ToString()) : (int?)null,
                                    ContractorApproved = (result[20] != DBNull.Value)? int.Parse(result[20].ToString()): (int?)null,
                                    ContractorRole = (result[21] != DBNull.Value)? int.Parse(result[21].ToString()) : (int?)null,
                                    active = result[22] != DBNull.Value && Convert.ToBoolean(result[22]),
                                };
                            }
                            catch (Exception)
                            {
                                // The skipped row is not logged, so a missing type in the result
                                // can come from a conversion failure here.
                                continue;
                            }

                            docmodel.Add(dm);
                        }
                        result.Close();
                    }

                    connection.Close();
                }

                return docmodel;
            }
            catch (Exception e)
            {
                // Errors are logged with their message only, then rethrown to the caller.
                _logger?.LogError(e.Message);
                throw e;
            }
        }
        /// <summary>
        /// Worker counterpart of GetAllContractorDocumentList. Document types are left-joined to
        /// the worker's active documents that have no work or this work. The fixed workId, workerId
        /// and subContractorId are copied into every returned row.
        /// </summary>
        public List<DocumentModel> GetAllWorkerDocumentList(int workId, int workerId, int subContractorId, int? workerType = null)
        {
            try
            {
                List<DocumentModel> docmodel = new List<DocumentModel>();
                var queryStr = "";
                // A null or unrecognised workerType falls through to the Worker-flagged types, so
                // callers without a type get the salaried list.
                if (workerType.HasValue && workerType.Value == (int)WorkerType.Self) // Autonomo
                {
                    queryStr = "SELECT dt.DocumentTypeId, dt.Name, dt.abreviation, dt.Company, dt.Worker,  wd.WorkerId, wd.DocumentTypeId, wd.State, wd.Document, wd.ExpirationDate, wd.WorkerDocumentId , dt.General, dt.Specific, dt.Authwork, dt.authpay, dt.Subsanable, dt.NeverExpired, wd.workid, wd.approved, wd.RoleId" +
                              " FROM documenttype dt left join (SELECT * FROM workerdocument WHERE Active=1) wd on dt.documentTypeId = wd.documenttypeid" +
                              " and (wd.workid is null or (wd.workid is not null && wd.workid = " + workId + " )) and(wd.WorkerId is null or(wd.WorkerId is not null && wd.WorkerId = " + workerId + ")) where dt.Freelancer = 1 order by dt.abreviation ";
                }
                else if (workerType.HasValue && workerType.Value == (int)WorkerType.SelfCompany) // Autonomo Company
                {
                    queryStr = "SELECT dt.DocumentTypeId, dt.Name, dt.abreviation, dt.Company, dt.Worker,  wd.WorkerId, wd.DocumentTypeId, wd.State, wd.Document, wd.ExpirationDate, wd.WorkerDocumentId , dt.General, dt.Specific, dt.Authwork, dt.authpay, dt.Subsanable, dt.NeverExpired, wd.workid, wd.approved, wd.RoleId" +
                              " FROM documenttype dt left join (SELECT * FROM workerdocument WHERE Active=1) wd on dt.documentTypeId = wd.documenttypeid" +
                              " and (wd.workid is null or (wd.workid is not null && wd.workid = " + workId + " )) and(wd.WorkerId is null or(wd.WorkerId is not null && wd.WorkerId = " + workerId + ")) where dt.FreelancerCompany = 1 order by dt.abreviation ";
                }
                else
                {
                    // The three queries differ only in the flag of the final WHERE: Freelancer,
                    // FreelancerCompany or Worker.
                    queryStr = "SELECT dt.DocumentTypeId, dt.Name, dt.abreviation, dt.Company, dt.Worker,  wd.WorkerId, wd.DocumentTypeId, wd.State, wd.Document, wd.ExpirationDate, wd.WorkerDocumentId , dt.General, dt.Specific, dt.Authwork, dt.authpay, dt.Subsanable, dt.NeverExpired, wd.workid, wd.approved, wd.RoleId" +
                                        " FROM documenttype dt left join (SELECT * FROM workerdocument WHERE Active=1) wd on dt.documentTypeId = wd.documenttypeid" +
                                        " and (wd.workid is null or (wd.workid is not null && wd.workid = " + workId + " )) and(wd.WorkerId is null or(wd.WorkerId is not null && wd.WorkerId = " + workerId + ")) where dt.Worker = 1 order by dt.abreviation ";
                }
              
                // Opened and closed like the other raw-SQL readers. There is no per-row catch
                // here, so a conversion error ends the whole call.
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = queryStr;

                        var result = command.ExecuteReader();


                        while (result.Read())
                        {
                            // Column positions here differ from the contractor listing. InWorker
                            // is read from position 4, and approval and role come from positions
                            // 18 and 19.
                            DocumentModel dm = new DocumentModel()
                            {
                                DocumentTypeId = (result[0] != DBNull.Value) ? int.Parse(result[0].ToString()) : (int?)null,
                                DocName = result[1].ToString(),
                                DocAbreviation = result[2].ToString(),
                                InCompany = (result[3] != DBNull.Value) ? int.Parse(result[3].ToString()) : (int?)null,
                                InWorker = (result[4] != DBNull.Value) ? int.Parse(result[4].ToString()) : (int?)null,
                                WorkerId = (result[5] != DBNull.Value) ? int.Parse(result[5].ToString()) : (int?)null,
                                WorkerDocTypeId = (result[6] != DBNull.Value) ? int.Parse(result[6].ToString()) : (int?)null,
                                WorkerState = (result[7] != DBNull.Value) ? int.Parse(result[7].ToString()) : (int?)null,
                                WorkerDoc = result[8].ToString(),
                                WorkerExpirationDate = (result[9] != DBNull.Value) ? Convert.ToDateTime(result[9].ToString()) : (DateTime?)null,
                                WorkerDocumentId = (result[10] != DBNull.Value) ? int.Parse(result[10].ToString()) : (int?)null,
                                General = (result[11] != DBNull.Value) ? int.Parse(result[11].ToString()) : (int?)null,
                                Specific = (result[12] != DBNull.Value) ? int.Parse(result[12].ToString()) : (int?)null,
                                AuthWork = (result[13] != DBNull.Value) ? int.Parse(result[13].ToString()) : (int?)null,
                                AuthPay = (result[14] != DBNull.Value) ? int.Parse(result[14].ToString()) : (int?)null,
                                Subsanable = (result[15] != DBNull.Value)? int.Parse(result[15].ToString()): (int?)null,
                                NeverExpired = (result[16] != DBNull.Value) ? int.Parse(result[16].ToString()) : (int?)null,
                                WorkerWorkId = (result[17] != DBNull.Value) ? int.Parse(result[17].ToString()) : (int?)null,
                                CommmonWorkid = workId,
                                CommmonWorkerid = workerId,
                                CommmonSubcontractorId = subContractorId,
                                WorkerApproved = (result[18] != DBNull.Value) ? int.Parse(result[18].ToString()) : (int?)null,
                                WorkerRole = (result[19] != DBNull.Value) ? int.Parse(result[19].ToString()) : (int?)null,
                            };

                            docmodel.Add(dm);
                        }
                        result.Close();
                    }

                    connection.Close();
                }
                return docmodel;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns every type flagged General, sorted by name, whether or not it is active.
        /// </summary>
        public List<DocumentType> GetContractorDocumentTypeList()
        {
            try
            {
                return db.DocumentType.Where(m => m.General == 1).OrderBy(m => m.Name).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Branches on ExpDate and the document id. A date with id 0 inserts a new row, a date with
        /// a positive id changes that row's expiry, and a null date with a positive id hard-deletes
        /// the row. Every other combination changes nothing and returns false.
        /// </summary>
        public bool MarkContractorDocument(int subContractorId, int? workId, int DocTypeId, int state, string ExpDate, int subContractorDocumentId, int general, int specific, int authPay, int userId)
        {
            try
            {
                int rowCount = 0;
                // ExpDate is parsed with the Spanish culture, so a numeric date is read day first.
                // An unparseable string throws before anything is added.
                if (ExpDate != null && subContractorDocumentId == 0)
                {
                    SubContractorDocument subContractorDocument = new SubContractorDocument();
                    subContractorDocument.ExpirationDate = Convert.ToDateTime(ExpDate, new CultureInfo("es"));
                    subContractorDocument.State = state;
                    subContractorDocument.SubContractorId = subContractorId;
                    // workId.Value throws when general 0 and specific 1 arrive without a work id.
                    if (general == 0 && specific == 1)
                        subContractorDocument.WorkId = workId.Value;
                    else subContractorDocument.WorkId = null;
                    subContractorDocument.DocumentTypeId = DocTypeId;
                    db.SubContractorDocument.Add(subContractorDocument);
                    rowCount = db.SaveChanges();
                    // The pay check uses workId.Value, so authPay 1 requires a work id even for a
                    // general document.
                    if (authPay == 1)
                        SaveAuthorizationToPay(subContractorDocument.SubContractorId.Value, workId.Value, null, userId, general, specific, null);
                }

                else if (ExpDate != null && subContractorDocumentId > 0)
                {

                    // An unknown id gives null and the next line throws, so the expiry update
                    // cannot fail silently.
                    var subContractorDocQuery = db.SubContractorDocument.Where(m => m.SubContractorDocumentId == subContractorDocumentId).SingleOrDefault();
                    subContractorDocQuery.ExpirationDate = Convert.ToDateTime(ExpDate, new CultureInfo("es"));
                    // Update marks every column modified, so SaveChanges writes the row and
                    // reports 1 even when the date is unchanged.
                    db.SubContractorDocument.Update(subContractorDocQuery);
                    rowCount = db.SaveChanges();
                    if (authPay == 1)
                        SaveAuthorizationToPay(subContractorDocQuery.SubContractorId.Value, workId.Value, null, userId, general, specific, null);
                }

                else if (ExpDate == null && subContractorDocumentId > 0)
                {
                    // After Remove and SaveChanges the entity object is still in memory, so its
                    // SubContractorId can be read for the pay check that follows.
                    var subContractorDocQuery = db.SubContractorDocument.Find(subContractorDocumentId);
                    db.SubContractorDocument.Remove(subContractorDocQuery);
                    rowCount = db.SaveChanges();
                    if (authPay == 1)
                        SaveAuthorizationToPay(subContractorDocQuery.SubContractorId.Value, workId.Value, null, userId, general, specific, "r");
                }
                // rowCount is the number of rows written by whichever branch ran.
                return (rowCount > 0);

            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Returns the contractors that have at least one active document with State 2 and Approved
        /// below 1 or null, either their own or one of their workers'. With a workId, the documents
        /// of that work are checked; with a null workId, those with no work are checked.
        /// </summary>
        public List<SubContractor> SubcontractorContractorDocList(int? workId)
        {
            try
            {
                List<SubContractor> scList = new List<SubContractor>();
                string queryStr = "";
                // The WHERE conditions on the joined tables discard contractors with no matching
                // document, despite the LEFT JOINs. UNION DISTINCT merges the contractor half and
                // the worker half, so each contractor is listed once.
                if (workId.HasValue)
                    queryStr = "SELECT C.SubContractorId, C.Abbreviation, C.CommercialName, C.Name FROM SubContractor C LEFT JOIN subcontractordocument CD ON C.SubContractorId = CD.SubContractorId " +
                               "WHERE cd.workId = " + workId + " AND cd.State = 2 AND (cd.Approved < 1 OR cd.Approved IS NULL) AND cd.Active = 1 " +
                               "GROUP BY C.SubContractorId UNION DISTINCT " +
                               "SELECT C.SubContractorId, C.Abbreviation, C.CommercialName, C.Name FROM SubContractor C " +
                               "LEFT JOIN worker W ON W.SubContractorId = C.SubContractorId LEFT JOIN workerdocument WD ON W.WorkerId = WD.WorkerId " +
                               "WHERE  wd.workId = " + workId + "  AND wd.State = 2 AND (wd.Approved < 1 OR wd.Approved IS NULL) AND wd.Active = 1 GROUP BY C.SubContractorId;";
                else
                    queryStr = "SELECT C.SubContractorId, C.Abbreviation, C.CommercialName, C.Name FROM SubContractor C LEFT JOIN subcontractordocument CD ON C.SubContractorId = CD.SubContractorId " +
                                "WHERE cd.workId IS NULL AND cd.State = 2 AND (cd.Approved < 1 OR cd.Approved IS NULL) AND cd.Active = 1 " +
                                "GROUP BY C.SubContractorId UNION DISTINCT " +
                                "SELECT C.SubContractorId, C.Abbreviation, C.CommercialName, C.Name FROM SubContractor C " +
                                "LEFT JOIN worker W ON W.SubContractorId = C.SubContractorId LEFT JOIN workerdocument WD ON W.WorkerId = WD.WorkerId " +
                                "WHERE  wd.workId IS NULL AND wd.State = 2 AND (wd.Approved < 1 OR wd.Approved IS NULL) AND wd.Active = 1 GROUP BY C.SubContractorId;";

                // The connection is opened without a using block and closed explicitly after the
                // reader finishes.
                DbConnection db_con = db.Database.GetDbConnection();
                db_con.Open();
                using (var cmd = db_con.CreateCommand())
                {
                    cmd.CommandText = queryStr;

                    var reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Convert.ToInt32 on the id text throws for a value that is not a number.
                        // The name fields become empty strings when the column is null.
                        var sc = new SubContractor()
                        {
                            SubContractorId = Convert.ToInt32(reader[0].ToString()),
                            Abbreviation = reader[1].ToString(),
                            CommercialName = reader[2].ToString(),
                            Name = reader[3].ToString()
                        };
                        scList.Add(sc);
                    }
                    reader.Close();
                }
                db_con.Close();
                return scList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the workers of one contractor who have an active worker document with State 2
        /// and Approved below 1 or null, on the given work, or with no work when workId is null.
        /// </summary>
        public List<Worker> ContractorWorkerDocList(int subContractorId, int? workId)
        {
            try
            {
                List<Worker> wList = new List<Worker>();
                // The inner join to workerDocument repeats a worker once per matching document
                // until GROUP BY w.WorkerId collapses them into one row.
                string queryStr = "Select w.WorkerId, w.Names, w.Surnames, w.SubContractorId, c.Abbreviation, c.CommercialName from worker w join SubContractor c on w.SubContractorId = c.SubContractorId join workerDocument wd on wd.WorkerId = w.WorkerId";
                // The work filter mirrors SubcontractorContractorDocList, so a contractor listed
                // there for a work has the matching workers listed here.
                if (workId.HasValue)
                    queryStr += " where c.SubContractorId = " + subContractorId + " and wd.workid = " + workId + " and wd.State = 2 and (wd.Approved < 1 or wd.Approved is null) and wd.Active = 1 group by w.WorkerId";
                else queryStr += " where c.SubContractorId = " + subContractorId + " and wd.workid is null and wd.State = 2 and (wd.Approved < 1 or wd.Approved is null) and wd.Active = 1 group by w.WorkerId";

                DbConnection db_con = db.Database.GetDbConnection();
                db_con.Open();
                using (var cmd = db_con.CreateCommand())
                {
                    cmd.CommandText = queryStr;

                    var reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Only the first four columns are mapped. The contractor abbreviation and
                        // commercial name are read by the query but not copied.
                        var wi = new Worker()
                        {
                            WorkerId = Convert.ToInt32(reader[0].ToString()),
                            Names = reader[1].ToString(),
                            Surnames = reader[2].ToString(),
                            SubContractorId = Convert.ToInt32((reader[3].ToString()))
                        };
                        wList.Add(wi);
                    }
                    reader.Close();
                }
                db_con.Close();
                return wList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// LINQ form of the pending check for one contractor: State 2 with Approved below 1 or
        /// null, on one work or on no work. Unlike the SQL listings, it applies no Active filter.
        /// </summary>
        public List<SubContractorDocument> ContractorDocForSecurity(int subContractorId, int? workid)
        {
            try
            {
                List<SubContractorDocument> doclist = new List<SubContractorDocument>();
                // The IsNullOrEmpty test on ToString works as a null check, because a null
                // nullable int converts to an empty string.
                if (workid.HasValue)
                    doclist = db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.SubContractorId == subContractorId && m.State == 2 && m.WorkId == workid && (m.Approved < 1 || String.IsNullOrEmpty(m.Approved.ToString()))).ToList();
                else
                    doclist = db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.SubContractorId == subContractorId && m.State == 2 && String.IsNullOrEmpty(m.WorkId.ToString()) && (m.Approved < 1 || String.IsNullOrEmpty(m.Approved.ToString()))).ToList();
                return doclist;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Worker counterpart of ContractorDocForSecurity, with the same State, Approved and work
        /// rules and no Active filter.
        /// </summary>
        public List<WorkerDocument> WorkerDocForSecurity(int workerId, int? workId)
        {
            try
            {
                List<WorkerDocument> docList = new List<WorkerDocument>();
                if (workId.HasValue)
                    docList = db.WorkerDocument.Include(m => m.DocumentType).Where(m => m.WorkerId == workerId && m.State == 2 && m.WorkId == workId && (m.Approved < 1 || String.IsNullOrEmpty(m.Approved.ToString()))).ToList();
                else
                    docList = db.WorkerDocument.Include(m => m.DocumentType).Where(m => m.WorkerId == workerId && m.State == 2 && String.IsNullOrEmpty(m.WorkId.ToString()) && (m.Approved < 1 || String.IsNullOrEmpty(m.Approved.ToString()))).ToList();
                return docList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Approves one document. The text "CDOC" selects a contractor document and "WDOC" a worker
        /// document. Any other text changes nothing and returns false.
        /// </summary>
        public bool ApproveDocument(int id, string text)
        {
            try
            {
                int count = 0;
                // An unknown id gives null, and the Approved assignment then throws.
                if (text == "CDOC")
                {
                    var query = db.SubContractorDocument.Where(m => m.SubContractorDocumentId == id).SingleOrDefault();
                    query.Approved = 1;
                    count = db.SaveChanges();
                }
                else if (text == "WDOC")
                {
                    var query = db.WorkerDocument.Where(m => m.WorkerDocumentId == id).SingleOrDefault();
                    query.Approved = 1;
                    count = db.SaveChanges();
                }
                // A document that is already approved produces no change, so SaveChanges returns 0
                // and the method returns false.
                return count > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Finds works with pending documents in two passes. A SQL query first collects works with
        /// a State 2, unapproved contractor or worker document, ignoring Active. Each candidate is
        /// then kept only if SubcontractorContractorDocList, which requires Active = 1, finds at
        /// least one contractor for it.
        /// </summary>
        public List<Work> WorkListForSecurityDoc()
        {
            try
            {
                List<Work> workList = new List<Work>();
                // Each side of the OR is checked on its own LEFT JOIN, so a work qualifies through
                // either a contractor document or a worker document.
                string queryStr = "SELECT w.WorkId, w.Abbreviation, w.Alias, w.ColorId " +
                                  "FROM work w LEFT JOIN subcontractordocument cd ON cd.workid = w.workid " +
                                  "LEFT JOIN workerdocument wd ON wd.workid = w.workid " +
                                  "WHERE(cd.workId > 0 AND cd.State = 2 AND (cd.Approved < 1 OR cd.Approved is null)) || (wd.workId > 0 AND wd.State = 2 AND (wd.Approved < 1 OR wd.Approved is null)) " +
                                  "GROUP BY w.workid order by w.Abbreviation";

                DbConnection db_con = db.Database.GetDbConnection();
                db_con.Open();
                using (var cmd = db_con.CreateCommand())
                {
                    cmd.CommandText = queryStr;

                    var reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        var work = new Work()
                        {
                            WorkId = Convert.ToInt32(reader[0].ToString()),
                            Abbreviation = reader[1].ToString(),
                            Alias = reader[2].ToString(),
                            ColorId = reader[3] != DBNull.Value ? int.Parse(reader[3].ToString()) : (int?)null
                        };
                        workList.Add(work);
                    }
                    reader.Close();
                }
                // The connection has to be closed here, because SubcontractorContractorDocList
                // opens the same connection again, and opening a DbConnection that is already open
                // throws InvalidOperationException.
                db_con.Close();

                List<Work> works = new List<Work>();
                foreach (var item in workList)
                {
                    // This runs one more SQL query per candidate work.
                    if (SubcontractorContractorDocList(item.WorkId).Count > 0)
                        works.Add(item);
                }
                return works;
            }


            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Appends a pay-authorization log row stamped with the local time. Any status above 0 is
        /// stored as 1, and 0 or a negative status as 0.
        /// </summary>
        public void SaveAuthPayLog(int? cId, int? workerId, int? workId, int lastChangeBy, int status, int general, int specific)
        {
            try
            {
                DateTime dt = DateTime.Now;
                var authLog = new AuthPayLog();
                authLog.ContractorId = cId;
                authLog.WorkerId = workerId;
                authLog.WorkId = workId;
                authLog.LastChangedBy = lastChangeBy;
                // Example: a status of 3 is stored as 1, and 0 or -1 is stored as 0.
                authLog.AuthorizedToPay = ((status > 0) ? 1 : 0);
                authLog.Date = dt;
                db.AuthPayLog.Add(authLog);
                db.SaveChanges();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the newest log entry for a contractor and work, by Date, or null when none
        /// exists.
        /// </summary>
        private AuthPayLog CheckLastPayAuthLog(int cId, int workId)
        {
            try
            {
                return db.AuthPayLog.Where(m => m.ContractorId == cId && m.WorkId == workId).OrderBy(m => m.Date).LastOrDefault();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Logs pay-authorization changes only. An entry of 1 is written when the current value is
        /// positive, text is empty and the last entry is missing or 0. An entry of 0 is written
        /// when the last entry is 1 and either the current value is not positive or text is set.
        /// Repeated calls with an unchanged status add nothing.
        /// </summary>
        private void SaveAuthorizationToPay(int? cId, int? workId, int? workerId, int? userId, int general, int specific, string text)
        {
            try
            {
                // cId, workId and userId are read with .Value, so a null in any of them throws
                // InvalidOperationException.
                var ap = _authorizeDAO.AuthorizeContractorPay(cId.Value, workId);
                // The last entry is read before a new one is written, so the comparison uses the
                // state recorded before this call.
                var lastAuthPayLog = CheckLastPayAuthLog(cId.Value, workId.Value);
                // Example: the last entry is 1, then a removal passes "r" and a new entry of 0 is
                // written. A second removal finds 0 last and writes nothing.
                if (ap > 0 && string.IsNullOrEmpty(text))
                {
                    // A positive result with no earlier entry writes a first entry of 1.
                    if ((lastAuthPayLog == null) || (lastAuthPayLog != null && lastAuthPayLog.AuthorizedToPay == 0))
                        SaveAuthPayLog(cId, null, workId, userId.Value, ap, general, specific);
                }
                else if (lastAuthPayLog != null && lastAuthPayLog.AuthorizedToPay == 1)
                    SaveAuthPayLog(cId, null, workId, userId.Value, 0, general, specific);
            }
            catch (Exception e)
            {
                throw e;
            }
        }




        /// <summary>
        /// Returns the worker's inactive documents (active == false), with their types loaded. With
        /// both ids set, the rows come from that work or have no work. With both ids 0, every
        /// inactive worker document is returned. With workId 0 alone, the worker's inactive rows
        /// from any work are returned.
        /// </summary>
        public List<WorkerDocument> GetExpirationDocumentListbyWorker(int workId, int workerId)
        {
            // A nonzero workId with workerId 0 matches no branch and returns null instead of an
            // empty list, so callers must handle null.
            if (workId != 0 && workerId != 0)
            {
                return db.WorkerDocument.Include(m => m.DocumentType).Where(m => ((m.WorkId == workId)||(m.WorkId == null))&& m.WorkerId == workerId && m.active == false).ToList();

            }
            else if (workId == 0 && workerId == 0)
            {
                return db.WorkerDocument.Include(m => m.DocumentType).Where(m=>m.active == false).ToList();
            }
            else if (workId == 0 && workerId != 0)
            {
                return db.WorkerDocument.Include(m => m.DocumentType).Where(m => m.WorkerId == workerId && m.active == false).ToList();

            }
            else
                return null;
        }
        /// <summary>
        /// Contractor counterpart of GetExpirationDocumentListbyWorker, with the same id
        /// combinations. A nonzero workId with contractorId 0 also returns null.
        /// </summary>
        public List<SubContractorDocument> GetExpirationDocumentListbyContractor(int workId, int contractorId)
        {
            if (workId != 0 && contractorId != 0)
            {
                return db.SubContractorDocument.Include(m => m.DocumentType).Where(m => ((m.WorkId == workId)||(m.WorkId == null)) && m.SubContractorId == contractorId && m.active == false).ToList();
            }
            else if (workId == 0 && contractorId == 0)
            {
                return db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.active == false).ToList();
            }
            else if (workId == 0 && contractorId != 0)
            {
                return db.SubContractorDocument.Include(m => m.DocumentType).Where(m => m.SubContractorId == contractorId && m.active == false).ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the contractor with this id, or null when none exists.
        /// </summary>
        public SubContractor GetSubContractorbyId(int id)
        {
            try
            {
                return db.SubContractor.Where(m => m.SubContractorId == id).FirstOrDefault();
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Hard-deletes one document. docType 2 selects a contractor document and 1 a worker
        /// document. Any other value deletes nothing and returns false.
        /// </summary>
        public bool ExpireDocumentDelete(int documentId, int docType)
        {
            try
            {
                if (docType == 2)
                {
                    // First throws InvalidOperationException when the id does not exist, so a
                    // missing document ends in an exception rather than false.
                    var subContractorDocument = db.SubContractorDocument.First(x => x.SubContractorDocumentId == documentId);
                    db.SubContractorDocument.Remove(subContractorDocument);
                }
                else if (docType == 1)
                {
                    var workerDocument = db.WorkerDocument.First(x => x.WorkerDocumentId == documentId);
                    db.WorkerDocument.Remove(workerDocument);
                }
                // For a known document, SaveChanges reports the deleted row and the method returns
                // true.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Lista de documentos segun contratista company
        /// </summary>
        /// <returns></returns>
        public List<string> GetDocumentListByContractor(int contractorId)
        {
            // Stays empty for a contractor type not handled by the switch.
            List<string> docNames = new List<string>();
            // An unknown contractor, or one with a null SubContractorType, throws here before any
            // names are read.
            switch ((ContractorType)db.SubContractor.FirstOrDefault(m => m.SubContractorId == contractorId).SubContractorType.Value)
            {
                case ContractorType.Company:
                    docNames = db.DocumentType.Where(m => m.Company == 1 && m.IsActive == 1).Select(m => m.Name).Distinct().ToList();
                    break;
                case ContractorType.Freelancer:
                    // ToList loads every document type before filtering, so the Autonoma and
                    // IsActive tests run in memory. The Company case filters in the database.
                    docNames = db.DocumentType.ToList().Where(m => m.Autonoma == 1 && m.IsActive == 1).Select(m => m.Name).Distinct().ToList();
                    break;
                case ContractorType.NoWorkerCompany:
                    docNames = db.DocumentType.ToList().Where(m => m.CompanyIndi == 1 && m.IsActive == 1).Select(m => m.Name).Distinct().ToList();
                    break;
                default:
                    break;
            }
            return docNames;
        }
    /// <summary>
    /// Lista de documentos segun tipo de trabajador
    /// </summary>
    /// <param name="workerType"></param>
    /// <returns></returns>

    public List<string> GetDocumentListByWorkerType(WorkerType workerType)
        {
            // Salaried workers get Worker-flagged types, Self gets Freelancer-flagged types and
            // SelfCompany gets FreelancerCompany-flagged types. Any other value returns an empty
            // list. Only active types are included, and duplicate names are removed.
            List<string> docNames = new List<string>();
            switch (workerType)
            {
                case WorkerType.Salaried:
                    docNames = db.DocumentType.Where(d => d.Worker == 1 && d.IsActive == 1).Select(d => d.Name).Distinct().ToList();
                    break;
                case WorkerType.Self:
                    docNames = db.DocumentType.Where(d => d.Freelancer == 1 && d.IsActive == 1).Select(d => d.Name).Distinct().ToList();
                    break;
                case WorkerType.SelfCompany:
                    docNames = db.DocumentType.Where(d => d.FreelancerCompany == 1 && d.IsActive == 1).Select(d => d.Name).Distinct().ToList();
                    break;
                default:
                    break;
            }
            return docNames;
        }

        /// <summary>
        /// Lista de documentos segun subcontrata
        /// </summary>
        /// <returns></returns>
        public List<string> GetSubContractorDocumentList()
        {
            // Returns the distinct names of active types flagged Subcontractor.
            return db.DocumentType.Where(d => d.Subcontractor == 1 && d.IsActive == 1).Select(d => d.Name).Distinct().ToList();
        }

        /// <summary>
        /// Builds the contractor's list of missing and soon-expiring documents. Contractor types
        /// are chosen by contractor type and worker types by each worker's type, both read directly
        /// from DocumentType. Types flagged General are checked once, ignoring work. Types flagged
        /// Specific are checked on each of the contractor's works. A type gives an entry when no
        /// active row exists, or when the active row expires on or before today plus 15 days.
        /// </summary>
        public List<EventBasedDocument> GetEventBasedDocumentsList(int contractorId)
        {
            try
            {
                List<EventBasedDocument> docs = new List<EventBasedDocument>();

                // sc must exist and have a type, or the switch below throws.
                SubContractor sc = db.SubContractor.FirstOrDefault(m => m.SubContractorId == contractorId);
                List<DocumentType> conDoc = new List<DocumentType>();
                List<DocumentType> workDoc = new List<DocumentType>();

                // Workers and works come from the helper DAOs, and no worker or document query is
                // run for a contractor with no works.
                List<Worker> workers = _workerDAO.GetWorkersBySubContractorId(contractorId, false);
                List<Work> works = _workDAO.ListWorkByContractor(contractorId, true);

                // This return comes before the switch, so a contractor with no works returns an
                // empty list even if its type is missing.
                if (works.Count == 0)
                    return docs;

                // An unrecognised contractor type falls to the default branch, and only worker
                // entries can then be produced.
                switch ((ContractorType)sc.SubContractorType.Value)
                {
                    case ContractorType.Company:
                        conDoc = db.DocumentType.Where(m => m.Company == 1 && m.IsActive == 1).ToList();
                        break;
                    case ContractorType.Freelancer:
                        // ToList loads every document type before the Autonoma test runs in
                        // memory; the NoWorkerCompany branch does the same with CompanyIndi.
                        conDoc = db.DocumentType.ToList().Where(m => m.Autonoma == 1 && m.IsActive == 1).ToList();
                        break;
                    case ContractorType.NoWorkerCompany:
                        conDoc = db.DocumentType.ToList().Where(m => m.CompanyIndi == 1 && m.IsActive == 1).ToList();
                        break;
                    default:
                        conDoc = new List<DocumentType>();
                        break;
                }
                // Only types with General == 1 are checked here, and WorkName stays unset on these
                // entries.
                foreach (var contractorDoc in conDoc.Where(d => d.General == 1))
                {
                    // FirstOrDefault takes the active row for this type and contractor, regardless
                    // of work.
                    var cd = db.SubContractorDocument.FirstOrDefault(m => m.DocumentTypeId == contractorDoc.DocumentTypeId &&
                                                                                        m.SubContractorId == contractorId && m.active);
                    // No active row of this type for the contractor, on any work, makes the entry
                    // IsMissing.
                    if (cd == null)
                    {
                        docs.Add(new EventBasedDocument
                        {
                            DocumentTypeID = contractorDoc.DocumentTypeId,
                            DocumentName = contractorDoc.Name,
                            DocumentAbbreviation = contractorDoc.Abreviation,
                            IsContractor = true,
                            IsGeneric = true,
                            IsMissing = true
                        });
                    }
                    else if(cd.active == true)
                    {
                        // Expiry is compared against today plus 15 days, so already expired
                        // documents are included as well.
                        if (cd.ExpirationDate != null && cd.ExpirationDate <= DateTime.Today.AddDays(15))
                        {
                            // Example: a document expiring in 10 days, or one already expired, is
                            // listed. One expiring in 20 days is not, and a null expiry is not
                            // listed.
                            docs.Add(new EventBasedDocument
                            {
                                DocumentTypeID = contractorDoc.DocumentTypeId,
                                DocumentName = contractorDoc.Name,
                                DocumentAbbreviation = contractorDoc.Abreviation,
                                ExpirationDate = cd.ExpirationDate,
                                IsContractor = true,
                                IsGeneric = true,
                                IsMissing = false
                            });
                        }
                    }


                }

                // Each worker's generic types are checked against that worker's own rows.
                foreach (var worker in workers)
                {
                    // workDoc starts as an empty list, so a first worker with a null type is
                    // checked against no types.
                    if (worker.WorkerType != null)
                    {
                        switch ((WorkerType)worker.WorkerType)
                        {
                            case WorkerType.Salaried:
                                workDoc = db.DocumentType.Where(m => m.Worker == 1 && m.IsActive == 1).Distinct().ToList();
                                break;
                            case WorkerType.Self:
                                workDoc = db.DocumentType.Where(m => m.Freelancer == 1 && m.IsActive == 1).Distinct().ToList();
                                break;
                            case WorkerType.SelfCompany:
                                workDoc = db.DocumentType.Where(m => m.FreelancerCompany == 1 && m.IsActive == 1).Distinct().ToList();
                                break;
                            default:
                                workDoc = new List<DocumentType>();
                                break;
                        }
                    }

                    // Specific types are skipped here and handled later for each work.
                    foreach (var workerDoc in workDoc.Where(d => d.General == 1))
                    {
                        // The lookup ignores work, so an active row of this type on any work
                        // counts as present.
                        var wd = db.WorkerDocument.FirstOrDefault(m => m.DocumentTypeId == workerDoc.DocumentTypeId &&
                                                                                        m.WorkerId == worker.WorkerId && m.active);
                        if (wd == null)
                        {
                            // WorkerName is built as surnames, a comma, then names, for example
                            // "Smith, Anna".
                            docs.Add(new EventBasedDocument
                            {
                                DocumentTypeID = workerDoc.DocumentTypeId,
                                DocumentName = workerDoc.Name,
                                DocumentAbbreviation = workerDoc.Abreviation,
                                IsContractor = false,
                                IsGeneric = true,
                                IsMissing = true,
                                WorkerName = worker.Surnames + ", " + worker.Names
                            });
                        }
                        else if (wd.active == true)
                        {
                            if (wd.ExpirationDate != null && wd.ExpirationDate <= DateTime.Today.AddDays(15))
                            {
                                docs.Add(new EventBasedDocument
                                {
                                    DocumentTypeID = workerDoc.DocumentTypeId,
                                    DocumentName = workerDoc.Name,
                                    DocumentAbbreviation = workerDoc.Abreviation,
                                    ExpirationDate = wd.ExpirationDate,
                                    IsContractor = false,
                                    IsGeneric = true,
                                    IsMissing = false,
                                    WorkerName = worker.Surnames + ", " + worker.Names
                                });
                            }
                        }
                    }
                }


                // Each work repeats the specific checks for the contractor and for every worker.
                foreach (var work in works)
                {
                    // Unlike the generic checks, each entry here carries the work's alias in
                    // WorkName.
                    foreach (var contractorDoc in conDoc.Where(d => d.Specific == 1))
                    {
                        // The row must belong to this work, so a document held for another work
                        // does not satisfy this one.
                        var cd = db.SubContractorDocument.FirstOrDefault(m => m.DocumentTypeId == contractorDoc.DocumentTypeId &&
                                                                                            m.SubContractorId == contractorId && m.WorkId == work.WorkId && m.active);
                        if (cd == null)
                        {
                            docs.Add(new EventBasedDocument
                            {
                                DocumentTypeID = contractorDoc.DocumentTypeId,
                                DocumentName = contractorDoc.Name,
                                DocumentAbbreviation = contractorDoc.Abreviation,
                                IsContractor = true,
                                IsGeneric = false,
                                IsMissing = true,
                                WorkName = work.Alias
                            });
                        }
                        else if (cd.active == true)
                        {
                            if (cd.ExpirationDate != null && cd.ExpirationDate <= DateTime.Today.AddDays(15))
                            {
                                docs.Add(new EventBasedDocument
                                {
                                    DocumentTypeID = contractorDoc.DocumentTypeId,
                                    DocumentName = contractorDoc.Name,
                                    DocumentAbbreviation = contractorDoc.Abreviation,
                                    ExpirationDate = cd.ExpirationDate,
                                    IsContractor = true,
                                    IsGeneric = false,
                                    IsMissing = false,
                                    WorkName = work.Alias
                                });
                            }
                        }

                    }
                    // Worker document types are queried again for every worker on every work, so
                    // the number of type queries grows with works times workers.
                    foreach (var worker in workers)
                    {
                        // A null worker type leaves workDoc unchanged, so it reuses the previous
                        // worker's document types; an unknown one gets none.
                        if (worker.WorkerType != null)
                        {
                            switch ((WorkerType)worker.WorkerType)
                            {
                                case WorkerType.Salaried:
                                    workDoc = db.DocumentType.Where(m => m.Worker == 1 && m.IsActive == 1).Distinct().ToList();
                                    break;
                                case WorkerType.Self:
                                    workDoc = db.DocumentType.Where(m => m.Freelancer == 1 && m.IsActive == 1).Distinct().ToList();
                                    break;
                                case WorkerType.SelfCompany:
                                    workDoc = db.DocumentType.Where(m => m.FreelancerCompany == 1 && m.IsActive == 1).Distinct().ToList();
                                    break;
                                default:
                                    workDoc = new List<DocumentType>();
                                    break;
                            }
                        }

                        // Only Specific-flagged types of the worker's type are checked against
                        // this work.
                        foreach (var workerDoc in workDoc.Where(d => d.Specific == 1) )
                        {
                            // A worker document counts here only if it is active and tied to this
                            // exact work.
                            var wd = db.WorkerDocument.FirstOrDefault(m => m.DocumentTypeId == workerDoc.DocumentTypeId &&
                                                                                            m.WorkerId == worker.WorkerId && m.WorkId == work.WorkId && m.active);
                            if (wd == null)
                            {
                                docs.Add(new EventBasedDocument
                                {
                                    DocumentTypeID = workerDoc.DocumentTypeId,
                                    DocumentName = workerDoc.Name,
                                    DocumentAbbreviation = workerDoc.Abreviation,
                                    IsContractor = false,
                                    IsGeneric = false,
                                    IsMissing = true,
                                    WorkerName = worker.Surnames + ", " + worker.Names,
                                    WorkName = work.Alias
                                });
                            }
                            else if (wd.active == true)
                            {
                                if (wd.ExpirationDate != null && wd.ExpirationDate <= DateTime.Today.AddDays(15))
                                {
                                    docs.Add(new EventBasedDocument
                                    {
                                        DocumentTypeID = workerDoc.DocumentTypeId,
                                        DocumentName = workerDoc.Name,
                                        DocumentAbbreviation = workerDoc.Abreviation,
                                        ExpirationDate = wd.ExpirationDate,
                                        IsContractor = false,
                                        IsGeneric = false,
                                        IsMissing = false,
                                        WorkerName = worker.Surnames + ", " + worker.Names,
                                        WorkName = work.Alias
                                    });
                                }
                            }
                        }
                    }
                }
                // Generic entries come first, contractor entries before worker entries, because
                // true sorts after false and the order is descending.
                var a = docs.Where(d => d.IsGeneric).OrderByDescending(d => d.IsContractor).ToList();
                // Work-specific entries follow, grouped by work alias, and within each work the
                // contractor entries again come before the worker entries.
                var b = docs.Where(d => !d.IsGeneric).OrderBy(d => d.WorkName).ThenByDescending(d => d.IsContractor).ToList();
                a.AddRange(b);
                // Distinct removes repeated entries only as far as EventBasedDocument's equality
                // recognises them.
                return a.Distinct().ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Produces the same kind of missing and expiring list as GetEventBasedDocumentsList, with
        /// the same 15-day rule and ordering. Document types are chosen by calling
        /// GetAllContractorDocumentList and GetAllWorkerDocumentList for each work, so their flag
        /// rules apply, including parentId and freelancer. Generic types are checked only while
        /// processing the first work, and specific types are checked on every work.
        /// </summary>
        public List<EventBasedDocument> EventBasedDocumentsFromDocumentsFromView(int contractorId)
        {
            try
            {
                List<EventBasedDocument> docs = new List<EventBasedDocument>();

                // The same worker and work lists as in GetEventBasedDocumentsList, taken from the
                // helper DAOs.
                List<Worker> workers = _workerDAO.GetWorkersBySubContractorId(contractorId, false);
                List<Work> works = _workDAO.ListWorkByContractor(contractorId,true);
                List<DocumentModel> documents = new List<DocumentModel>();

                // No works means nothing is checked and the empty list is returned.
                if (works.Count == 0)
                    return docs;

                // True only while the first work is processed, so generic contractor and worker
                // entries are added once rather than once per work.
                bool isFirstElement = true;
                foreach (var work in works)
                {
                    // A null parentId or freelancer on the work becomes 0, which sends the listing
                    // to the lookup of the contractor's stored type.
                    documents = GetAllContractorDocumentList(work.WorkId, 0, contractorId, (work.parentId ?? 0), (work.freelancer ?? 0));
                    if (isFirstElement)
                    {
                        // The listing can return several rows for one type when several documents
                        // match its join, so a type can be checked more than once here.
                        foreach (var contractorDoc in documents.Where(d => d.General == 1))
                        {
                            // Rows whose type id did not convert are skipped.
                            if (contractorDoc.DocumentTypeId != null)
                            {
                                // All rows of this type for the contractor are loaded, whatever
                                // their work or active state.
                                List<SubContractorDocument> all_cd = db.SubContractorDocument.Where(m => m.DocumentTypeId == contractorDoc.DocumentTypeId.Value &&
                                 m.SubContractorId == contractorId).ToList();

                                // This placeholder is replaced when rows exist. When there are
                                // none, the count test below reports the type as missing.
                                SubContractorDocument cd = new SubContractorDocument();
                                
                                // With several rows, the first active one is used, and the type is
                                // missing if none is active. With exactly one row, that row is
                                // used even when inactive. For example, a single inactive row
                                // expired a month ago is reported as expiring, not missing.
                                if (all_cd.Count > 1)
                                {
                                    cd = all_cd.FirstOrDefault(d => d.active);
                                }
                                else if (all_cd.Count == 1)
                                    cd = all_cd.First();
                                
                                // The entry is missing when there are no rows, or when several
                                // rows exist and none is active.
                                if (all_cd.Count == 0 || cd == null)
                                {
                                    docs.Add(new EventBasedDocument
                                    {
                                        DocumentTypeID = contractorDoc.DocumentTypeId.Value,
                                        DocumentName = contractorDoc.DocName,
                                        DocumentAbbreviation = contractorDoc.DocAbreviation,
                                        IsContractor = true,
                                        IsGeneric = true,
                                        IsMissing = true
                                    });
                                }
                                else
                                {
                                    if (cd.ExpirationDate != null && cd.ExpirationDate <= DateTime.Today.AddDays(15))
                                    {
                                        docs.Add(new EventBasedDocument
                                        {
                                            DocumentTypeID = contractorDoc.DocumentTypeId.Value,
                                            DocumentName = contractorDoc.DocName,
                                            DocumentAbbreviation = contractorDoc.DocAbreviation,
                                            ExpirationDate = cd.ExpirationDate,
                                            IsContractor = true,
                                            IsGeneric = true,
                                            IsMissing = false
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // Specific types are checked for every work, including the first.
                    foreach (var contractorDoc in documents.Where(d => d.Specific == 1))
                    {
                        if (contractorDoc.DocumentTypeId != null)
                        {
                            // Here the rows must belong to this work; the choice among several
                            // rows follows the same rule as the generic case.
                            List<SubContractorDocument> all_cd = db.SubContractorDocument.Where(m => m.DocumentTypeId == contractorDoc.DocumentTypeId.Value &&
                                 m.SubContractorId == contractorId && m.WorkId == work.WorkId).ToList();

                            SubContractorDocument cd = new SubContractorDocument();
                            if (all_cd.Count > 1)
                            {
                                cd = all_cd.FirstOrDefault(d => d.active);
                            }
                            else if (all_cd.Count == 1)
                                cd = all_cd.First();

                            if (all_cd.Count == 0 || cd == null)
                            {
                                docs.Add(new EventBasedDocument
                                {
                                    DocumentTypeID = contractorDoc.DocumentTypeId.Value,
                                    DocumentName = contractorDoc.DocName,
                                    DocumentAbbreviation = contractorDoc.DocAbreviation,
                                    IsContractor = true,
                                    IsGeneric = false,
                                    IsMissing = true,
                                    WorkName = work.Alias
                                });
                            }
                            else
                            {
                                if (cd.ExpirationDate != null && cd.ExpirationDate <= DateTime.Today.AddDays(15))
                                {
                                    docs.Add(new EventBasedDocument
                                    {
                                        DocumentTypeID = contractorDoc.DocumentTypeId.Value,
                                        DocumentName = contractorDoc.DocName,
                                        DocumentAbbreviation = contractorDoc.DocAbreviation,
                                        ExpirationDate = cd.ExpirationDate,
                                        IsContractor = true,
                                        IsGeneric = false,
                                        IsMissing = false,
                                        WorkName = work.Alias
                                    });
                                }
                            }
                        }
                    }
                    // Each worker's document types are listed again for every work, and the
                    // worker's type selects which flag applies.
                    foreach (var worker in workers)
                    {
                        // A null worker type selects the Worker-flagged types in
                        // GetAllWorkerDocumentList.
                        var wd2 = GetAllWorkerDocumentList(work.WorkId, worker.WorkerId, contractorId, worker.WorkerType);
                        // Generic worker types are checked only on the first work, like the
                        // contractor's.
                        if (isFirstElement)
                        {
                            foreach (var workerDoc in wd2.Where(d => d.General == 1))
                            {
                                if (workerDoc.DocumentTypeId != null)
                                {
                                    // Loads every row of this type for the worker, on any work and
                                    // in any active state.
                                    List<WorkerDocument> all_wd = db.WorkerDocument.Where(m => m.DocumentTypeId == workerDoc.DocumentTypeId.Value &&
                                                                                    m.WorkerId == worker.WorkerId).ToList();

                                    WorkerDocument wd = new WorkerDocument();

                                    // With more than one row, only an active row counts, and a
                                    // single row is used whatever its state.
                                    if (all_wd.Count > 1)
                                    {
                                        wd = all_wd.FirstOrDefault(d => d.active);
                                    }
                                    else if (all_wd.Count == 1)
                                        wd = all_wd.First();

                                    if (all_wd.Count == 0 || wd == null)
                                    {
                                        docs.Add(new EventBasedDocument
                                        {
                                            DocumentTypeID = workerDoc.DocumentTypeId.Value,
                                            DocumentName = workerDoc.DocName,
                                            DocumentAbbreviation = workerDoc.DocAbreviation,
                                            IsContractor = false,
                                            IsGeneric = true,
                                            IsMissing = true,
                                            WorkerName = worker.Surnames + ", " + worker.Names
                                        });
                                    }
                                    else
                                    {
                                        if (wd.ExpirationDate != null && wd.ExpirationDate <= DateTime.Today.AddDays(15))
                                        {
                                            docs.Add(new EventBasedDocument
                                            {
                                                DocumentTypeID = workerDoc.DocumentTypeId.Value,
                                                DocumentName = workerDoc.DocName,
                                                DocumentAbbreviation = workerDoc.DocAbreviation,
                                                ExpirationDate = wd.ExpirationDate,
                                                IsContractor = false,
                                                IsGeneric = true,
                                                IsMissing = false,
                                                WorkerName = worker.Surnames + ", " + worker.Names
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        // Specific worker types are checked on every work against rows tied to
                        // that work.
                        foreach (var workerDoc in wd2.Where(d => d.Specific == 1))
                        {
                            if (workerDoc.DocumentTypeId != null)
                            {
                                List<WorkerDocument> all_wd = db.WorkerDocument.Where(m => m.DocumentTypeId == workerDoc.DocumentTypeId.Value &&
                                                                                m.WorkerId == worker.WorkerId && m.WorkId == work.WorkId).ToList();

                                WorkerDocument wd = new WorkerDocument();

                                if (all_wd.Count > 1)
                                {
                                    wd = all_wd.FirstOrDefault(d => d.active);
                                }
                                else if (all_wd.Count == 1)
                                    wd = all_wd.First();

                                if (all_wd.Count == 0 || wd == null)
                                {
                                    docs.Add(new EventBasedDocument
                                    {
                                        DocumentTypeID = workerDoc.DocumentTypeId.Value,
                                        DocumentName = workerDoc.DocName,
                                        DocumentAbbreviation = workerDoc.DocAbreviation,
                                        IsContractor = false,
                                        IsGeneric = false,
                                        IsMissing = true,
                                        WorkerName = worker.Surnames + ", " + worker.Names,
                                        WorkName = work.Alias
                                    });
                                }
                                else
                                {
                                    if (wd.ExpirationDate != null && wd.ExpirationDate <= DateTime.Today.AddDays(15))
                                    {
                                        docs.Add(new EventBasedDocument
                                        {
                                            DocumentTypeID = workerDoc.DocumentTypeId.Value,
                                            DocumentName = workerDoc.DocName,
                                            DocumentAbbreviation = workerDoc.DocAbreviation,
                                            ExpirationDate = wd.ExpirationDate,
                                            IsContractor = false,
                                            IsGeneric = false,
                                            IsMissing = false,
                                            WorkerName = worker.Surnames + ", " + worker.Names,
                                            WorkName = work.Alias
                                        });
                                    }
                                }
                            }
                        }
                    }
                    // Cleared after the whole first work is processed, workers included, so the
                    // later works add only specific entries.
                    isFirstElement = false;
                }

                // Generic entries come first with contractor entries before worker entries, then
                // the work-specific ones sorted by work alias.
                var a = docs.Where(d => d.IsGeneric).OrderByDescending(d => d.IsContractor).ToList();
                var b = docs.Where(d => !d.IsGeneric).OrderBy(d => d.WorkName).ThenByDescending(d => d.IsContractor).ToList();
                
                a.AddRange(b);
                // As in GetEventBasedDocumentsList, only entries that EventBasedDocument's
                // equality treats as equal are merged.
                return a.Distinct().ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A row with a null expiration date is not returned, because the comparison with null is
        /// not true. The filter does not look at active, so inactive rows are counted too.
        /// </summary>
        public List<int> ContractorsWithExpiredDocuments()
        {
            try
            {
                // A row is included when its expiration date is on or before today plus 15 days. A
                // null contractor id is returned as 0.
                return db.SubContractorDocument.Include(d => d.DocumentType).Where(d => d.ExpirationDate <= DateTime.Today.AddDays(15)).Select(d => d.SubContractorId ?? 0).Distinct().ToList();
               
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Rows with a null expiration date are left out, and inactive rows are included, as in
        /// ContractorsWithExpiredDocuments.
        /// </summary>
        public List<int> WorkersWithExpiredDocuments()
        {
            try
            {
                // A row is included when its expiration date is on or before today plus 15 days. A
                // null worker id is returned as 0.
                return db.WorkerDocument.Include(d => d.DocumentType).Where(d => d.ExpirationDate <= DateTime.Today.AddDays(15)).Select(d => d.WorkerId ?? 0).Distinct().ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }




        /// <summary>
        /// Adds attachment names to the type's comma-separated list. Example: stored "a.pdf" plus
        /// "b.pdf" gives "a.pdf,b.pdf". An unknown type id returns false.
        /// </summary>
        public bool SaveAttachments(int documentTypeId, string attachments)
        {
            try
            {
                var rowsAffected = 0;
                // FirstOrDefault returns null for an unknown type, and the null check skips the
                // save.
                var documentType = db.DocumentType.FirstOrDefault(d => d.DocumentTypeId == documentTypeId);
                if (documentType != null)
                {
                    // An empty or null stored list takes the new value as it is, without a leading
                    // comma.
                    if (string.IsNullOrEmpty(documentType.Attachments))
                        documentType.Attachments = attachments;
                    else
                        documentType.Attachments = documentType.Attachments + "," + attachments;
                    db.DocumentType.Update(documentType);
                    rowsAffected = db.SaveChanges();
                }
                return rowsAffected > 0;
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Replaces the whole attachment list instead of appending to it. An unknown type id
        /// returns false.
        /// </summary>
        public bool UpdateAttachments(int documentTypeId, string attachments)
        {
            try
            {
                var rowsAffected = 0;
                var documentType = db.DocumentType.FirstOrDefault(d => d.DocumentTypeId == documentTypeId);
                if (documentType != null)
                {
                    // Update marks the row modified, so SaveChanges writes it and returns 1 even
                    // when the value is unchanged.
                    documentType.Attachments = attachments;
                    db.DocumentType.Update(documentType);
                    rowsAffected = db.SaveChanges();
                }
                return rowsAffected > 0;
            }
            catch (Exception e)
            {

                throw e;
            }
        }
        /// <summary>
        /// Copies expiry, note and role onto a stored worker document. When role 4 changes the
        /// expiry, Approved is reset to 0. Any other role, or an unchanged date, leaves Approved as
        /// it is. An unknown id returns false.
        /// </summary>
        public bool UpdateWorkerDocumentDetails(WorkerDocument workerDocument)
        {
            try
            {
                var statusCode = 0;
                var dbWorkerDoc = db.WorkerDocument.FirstOrDefault(m => m.WorkerDocumentId == workerDocument.WorkerDocumentId);
                if (dbWorkerDoc != null)
                {
                    // The role checked is the one arriving on the argument, not the role stored on
                    // the row.
                    if (workerDocument.RoleId == 4)
                    {
                        // Nullable dates are compared, so changing the expiry from null to a date,
                        // or from a date to null, also counts as a change.
                        if(dbWorkerDoc.ExpirationDate != workerDocument.ExpirationDate){
                            dbWorkerDoc.Approved = 0;
                        }
                    }
                    // Expiry, note and role are copied whatever the role is, so the incoming role
                    // replaces the stored one.
                    dbWorkerDoc.ExpirationDate = workerDocument.ExpirationDate;
                    dbWorkerDoc.Note = workerDocument.Note;
                    dbWorkerDoc.RoleId = workerDocument.RoleId;
                    db.WorkerDocument.Update(dbWorkerDoc);
                    statusCode = db.SaveChanges();
                }
                return statusCode > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Contractor counterpart of UpdateWorkerDocumentDetails. Role 4 changing the expiry sets
        /// Approved to 0, and expiry, note and role are always copied. Update forces the write, so
        /// an existing row returns true.
        /// </summary>
        public bool UpdateContractorDocumentDetails(SubContractorDocument contractorDocument)
        {
            try
            {
                var statusCode = 0;
                var dbContractorDoc = db.SubContractorDocument.FirstOrDefault(m => m.SubContractorDocumentId == contractorDocument.SubContractorDocumentId);
                if (dbContractorDoc != null)
                {
                    // Here too the role on the argument decides, and nullable dates mean
                    // null-to-value counts as a change.
                    if (contractorDocument.RoleId == 4)
                    {
                        if (dbContractorDoc.ExpirationDate != contractorDocument.ExpirationDate)
                        {
                            dbContractorDoc.Approved = 0;
                        }
                    }
                    dbContractorDoc.ExpirationDate = contractorDocument.ExpirationDate;
                    dbContractorDoc.Note = contractorDocument.Note;
                    dbContractorDoc.RoleId = contractorDocument.RoleId;
                    db.SubContractorDocument.Update(dbContractorDoc);
                    statusCode = db.SaveChanges();
                }
                return statusCode > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
