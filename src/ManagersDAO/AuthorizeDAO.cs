/*
 * Decides whether contractors and workers may work on, or be paid for, a work by checking that
 * each required document type has a current document on file. Authorize turns an authorization
 * kind into a set of active document types and looks up one matching document per type. It returns
 * 0 when any document is missing or expired, 1 when some expire within the coming days, and 2
 * otherwise. The public wrappers run it over a contractor and its chain of parents for that work,
 * built by ContractorHierarchy, and keep the lowest score. Worker checks run only after the chain
 * passes. GetExpiryContractors uses raw SQL to list contractor names by work alias for documents
 * expiring today.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// All queries go through the db context that the base class supplies from the configuration
    /// passed to the constructor.
    /// </summary>
    public class AuthorizeDAO : BaseDAO
    {

        public AuthorizeDAO(IConfiguration configuration) : base(configuration) { }

        /// <summary>
        /// The id is a contractor id for the two Contractor kinds and a worker id for every other
        /// kind. A null workId is matched as work 0 when the contractor's link to the work is
        /// looked up.
        /// </summary>
        public int Authorize(int id, AppEnums.AuthorizeType authType, int? workId = null)
        {
            try
            {
                SubContractor c = new SubContractor();
                WorkContractor? wc = null;
                // The contractor row and its link to the work are loaded only for contractor
                // kinds. For worker kinds wc stays null, so the document lookups below compare
                // WorkId against 0 and workId.
                if(authType == AppEnums.AuthorizeType.ContractorWorkAuth || authType == AppEnums.AuthorizeType.ContractorPayAuth)
                {
                    c = db.SubContractor.Find(id);
                    wc = db.WorkContractor.Where(m => m.WorkId == (workId ?? 0) && m.ContractorId == id).FirstOrDefault();
                }
                var documentTypes = new List<DocumentType>();
                var missingDocs = new List<DocumentType>();
                var toBeExpiredDocs = new List<DocumentType>();
                switch (authType)
                {
                    case AppEnums.AuthorizeType.ContractorWorkAuth:
                        // A link with no ParentId means the contractor is hired directly on the
                        // work, so its SubContractorType picks the Company, Autonoma or
                        // CompanyIndi columns. A missing link, or one with a parent, uses the
                        // Subcontractor set instead.
                        if (wc != null && wc.ParentId == null)
                        {
                            if (c.SubContractorType == (int)ContractorType.Company)
                                documentTypes = db.DocumentType.Where(m => m.Company == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                            else if (c.SubContractorType == (int)ContractorType.Freelancer)
                                documentTypes = db.DocumentType.ToList().Where(m => m.Autonoma == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                            else
                                documentTypes = db.DocumentType.ToList().Where(m => m.CompanyIndi == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                        }
                        else
                        {
                            //Subcontractors d'empresa o autònoma
                            documentTypes = db.DocumentType.Where(m => m.Subcontractor == 1 && m.IsActive == 1).ToList();
                        }
                        break;
                    case AppEnums.AuthorizeType.SalariedWorkerWorkAuth:
                        documentTypes = db.DocumentType.Where(m => m.Worker == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                        break;
                    case AppEnums.AuthorizeType.FreelanceWorkerWorkAuth:
                        documentTypes = db.DocumentType.Where(m => m.Freelancer == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                        break;
                    case AppEnums.AuthorizeType.IndividualWorkerWorkAuth:
                        documentTypes = db.DocumentType.Where(m => m.FreelancerCompany == 1 && m.AuthWork == 1 && m.IsActive == 1).ToList();
                        break;
                    case AppEnums.AuthorizeType.ContractorPayAuth:
                        if (wc != null && wc.ParentId == null)
                        {
                            // c is read inside the query: a freelancer contractor needs the types
                            // flagged Freelancer, and any other contractor type needs those
                            // flagged Company.
                            documentTypes = db.DocumentType.Where(m => ((c.SubContractorType != (int)ContractorType.Freelancer && m.Company == 1) || (c.SubContractorType == (int)ContractorType.Freelancer && m.Freelancer == 1)) && m.AuthPay == 1 && m.IsActive == 1).ToList();
                        }
                        else
                        {
                            documentTypes = db.DocumentType.Where(m => m.Subcontractor == 1 && m.AuthPay == 1 && m.IsActive == 1).ToList();
                        }
                        break;
                    case AppEnums.AuthorizeType.WorkerPayAuth:
                        documentTypes = db.DocumentType.Where(m => m.Worker == 1 && m.AuthPay == 1 && m.IsActive == 1).ToList();
                        break;
                }
                // Each required type is checked separately and lands in missingDocs,
                // toBeExpiredDocs or neither.
                foreach (DocumentType docType in documentTypes)
                {
                    KeyValuePair<int, DateTime?> doc = new KeyValuePair<int, DateTime?>();
                    if(authType == AppEnums.AuthorizeType.ContractorWorkAuth || authType == AppEnums.AuthorizeType.ContractorPayAuth)
                    {
                        // Rows with a null SubContractorId count for every contractor. Only active
                        // rows in state 1 or 2 qualify. When nothing matches, FirstOrDefault
                        // yields a pair with Key 0, which the check below treats as missing. The
                        // query has no ordering, so which row is used when several match is not
                        // fixed.
                        doc = db.SubContractorDocument.Where(m => ((m.SubContractorId == id || m.SubContractorId == null) && m.DocumentTypeId == docType.DocumentTypeId && (m.State == 1 || m.State == 2)) && m.active == true
                            && (m.WorkId == (wc == null ? 0 : wc.WorkId) || m.WorkId == workId))
                            .Select(m => new KeyValuePair<int, DateTime?>(m.SubContractorDocumentId, m.ExpirationDate)).FirstOrDefault();
                        
                    }
                    else
                    {
                        // Worker documents have no state filter, and wc is always null here. As a
                        // result, a document counts when its WorkId is 0 or equals workId.
                        doc = db.WorkerDocument.Where(m => ((m.WorkerId == id || m.WorkerId == null) && m.active == true && m.DocumentTypeId == docType.DocumentTypeId)
                            && (m.WorkId == (wc == null ? 0 : wc.WorkId) || m.WorkId == workId))
                            .Select(m => new KeyValuePair<int, DateTime?>(m.WorkerDocumentId, m.ExpirationDate)).FirstOrDefault();
                    }
                    if (doc.Key <= 0)
                    {
                        missingDocs.Add(docType);
                    }
                    else
                    {
                        // Only types with Expired set to 1 are date-checked, and a document with
                        // no ExpirationDate passes. A date equal to today is already earlier than
                        // DateTime.Now, so it counts as missing. Example: today the 10th, an
                        // expiry on the 16th is before the 17th and goes to toBeExpiredDocs, while
                        // one on the 17th passes.
                        if (docType.Expired == 1 && doc.Value.HasValue && doc.Value.Value.Date < DateTime.Now)
                        {
                            missingDocs.Add(docType);
                        }
                        else if (docType.Expired == 1 && doc.Value.HasValue && doc.Value.Value.Date < DateTime.Now.AddDays(7).Date)
                        {
                            toBeExpiredDocs.Add(docType);
                        }
                    }
                }
                // A single missing document outweighs any number that are about to expire.
                return missingDocs.Count > 0 ? 0 : toBeExpiredDocs.Count > 0 ? 1 : 2;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int AuthorizeWorker(int workerId, int contractorId, int workId)
        {
            // auth starts at the best score, 2, and only ever drops to the lowest result seen. The
            // loop stops at 0 because nothing can lower it further.
            int auth = 2;
            int aux = 0;
            foreach (var cId in ContractorHierarchy(contractorId, workId))
            {
                // Each contractor in the chain, starting with the worker's own contractor, must
                // hold its work documents.
                aux = Authorize(cId, AppEnums.AuthorizeType.ContractorWorkAuth, workId);
                auth = aux < auth ? aux : auth;
                if (auth == 0)
                    break;
            }
            // The worker is checked only when the chain did not fail. If the worker is not found,
            // or its WorkerType matches no case, aux stays 0 and the result becomes 0.
            if (auth > 0)
            {
                Worker w = db.Worker.Find(workerId);
                aux = 0;
                if (w != null)
                {
                    switch (w.WorkerType)
                    {
                        // A WorkerType of 0 is handled the same as a salaried worker.
                        case 0:
                        case (int)WorkerType.Salaried:
                            aux = Authorize(workerId, AppEnums.AuthorizeType.SalariedWorkerWorkAuth, workId);
                            break;
                        case (int)WorkerType.Self:
                            aux = Authorize(workerId, AppEnums.AuthorizeType.FreelanceWorkerWorkAuth, workId);
                            break;
                        case (int)WorkerType.SelfCompany:
                            aux = Authorize(workerId, AppEnums.AuthorizeType.IndividualWorkerWorkAuth, workId);
                            break;
                    }
                }
                auth = aux < auth ? aux : auth;
            }   
            return auth;
        }

        /// <summary>
        /// Scores the contractor and its parents for work permission only. A null workId is treated
        /// as work 0 both when building the chain and when finding the link.
        /// </summary>
        public int AuthorizeContractor(int contractorId, int? workId = null)
        {
            int auth = 2;
            foreach (var cId in ContractorHierarchy(contractorId,workId??0))
            {
                int aux = Authorize(cId, AppEnums.AuthorizeType.ContractorWorkAuth, workId);
                auth = aux < auth ? aux : auth;
                if (auth == 0)
                    break;
            }
            return auth;
        }
        /// <summary>
        /// Unlike AuthorizeWorker, the worker's pay documents are checked with WorkerPayAuth
        /// whatever the worker's type is.
        /// </summary>
        public int AuthorizeWorkerPay(int wid, int cid, int workId)
        {
            try
            {
                int auth = 2;
                foreach (var id in ContractorHierarchy(cid, workId))
                {
                    int aux = Authorize(id, AppEnums.AuthorizeType.ContractorPayAuth, workId);
                    auth = aux < auth ? aux : auth;
                    if (auth == 0)
                        break;
                }
                // The worker's own pay documents matter only when the contractor chain scored 1 or
                // 2.
                if (auth != 0)
                {
                    int aux = Authorize(wid, AppEnums.AuthorizeType.WorkerPayAuth, workId);
                    auth = aux < auth ? aux : auth;
                }
                return auth;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Pay counterpart of AuthorizeContractor, using the same chain and the same lowest-score
        /// rule.
        /// </summary>
        public int AuthorizeContractorPay(int cid, int? wid = null)
        {
            try
            {
                int auth = 2;
                foreach (var id in ContractorHierarchy(cid,wid??0))
                {
                    int aux = Authorize(id, AppEnums.AuthorizeType.ContractorPayAuth, wid);
                    auth = aux < auth ? aux : auth;
                    if (auth == 0)
                        break;
                }
                return auth;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The list begins with the given contractor, followed by its ancestors in order. Example:
        /// contractor 5 whose parent is 3, whose parent 1 has no parent, gives [5, 3, 1].
        /// </summary>
        private List<int> ContractorHierarchy(int wcid, int? wid = null)
        {
            List<int> list = new List<int>() { wcid };
            ContractorHierarchy(wcid, list, wid);
            return list;
        }

        /// <summary>
        /// Each step reads the contractor's link for the same work and recurses into a non-zero
        /// ParentId. The walk ends when no link exists or the parent is null or 0.
        /// </summary>
        private void ContractorHierarchy(int wcid, List<int> list, int? wid = null)
        {
            var wc = db.WorkContractor.Where(m => m.ContractorId == wcid && m.WorkId == (wid ?? 0)).FirstOrDefault();
            var parentId = wc == null ? 0 : wc.ParentId;
            if (parentId != null && parentId != 0)
            {
                list.Add((int)parentId);
                ContractorHierarchy((int)parentId, list, wid);
            }
        }

        /// <summary>
        /// Returns a map from each work's alias to the names of subcontractors whose documents on
        /// that work expire today.
        /// </summary>
        public Dictionary<string, List<string>> GetExpiryContractors()
        {
            try
            {
                Dictionary<string, List<string>> list = new Dictionary<string, List<string>>();
                // Grouping by work and contractor keeps each contractor to one row per work,
                // whatever the number of expiring documents.
                string query = @"select sd.WorkId, w.Alias, s.Name from syvinor.subcontractordocument sd
                                               inner join work w on sd.WorkId = w.WorkId
                                               inner join subcontractor s on sd.SubContractorId = s.SubContractorId
                                               where ExpirationDate = @expirationDate
                                               group by sd.WorkId, sd.SubContractorId;";
                // The context's own connection is opened and closed by hand around the raw
                // command.
                DbConnection connection = db.Database.GetDbConnection();
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@expirationDate";
                    // Today's date is sent as a yyyy-MM-dd string, so only documents with today's
                    // ExpirationDate match.
                    parameter.Value = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    command.Parameters.Add(parameter);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var workAlias = reader["Alias"].ToString();
                        // Rows with an alias already seen append the name to that list. Works that
                        // share an alias therefore share one entry.
                        if (list.Keys.Contains(workAlias))
                        {
                            list.Where(m => m.Key.Equals(workAlias)).First().Value.Add(reader["Name"].ToString());
                        }
                        else
                        {
                            list.Add(workAlias, new List<string>() { reader["Name"].ToString()});
                        }
                    }
                    reader.Close();
                }
                connection.Close();
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
