/*
 * Reads and maintains subcontractor records and their links to works, for dropdowns and tree
 * views. Single-record lookups and edits go through the Entity Framework context `db`, inherited
 * from `BaseDAO`. List and tree queries are raw SQL run on the context's own connection and read
 * row by row into `SelectListItem` or `TreeDropDown` objects. Each tree method calls the
 * `AuthorizeDAO` built in the constructor once per row, and maps its integer result to a status
 * string on the node. Every method catches any exception and throws the caught object again, so
 * callers see the same exception types.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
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
    public class ContractistesDAO : BaseDAO
    {
        /// <summary>
        /// Created once per instance from the same configuration, and used only by the three
        /// hierarchy methods to get a per-node authorization result.
        /// </summary>
        private readonly AuthorizeDAO _authDAO;

        public ContractistesDAO(IConfiguration configuration) : base(configuration)
        {
            _authDAO = new AuthorizeDAO(configuration);
        }

        public List<SubContractor> GetAll()
        {
            try
            {
                // Returns every subcontractor, sorted by `Abbreviation` so dropdowns list them
                // alphabetically.
                return db.SubContractor.OrderBy(x => x.Abbreviation).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public List<SubContractor> GetById(int id)
        {
            try
            {
                // Returns a list rather than a single entity, and the list is empty when no row
                // has this id.
                return db.SubContractor.Where(m => m.SubContractorId == id).ToList();
            }
            catch (Exception i)
            {
                throw i;
            }
        }

        /// <summary>
        /// Lists subcontractors not yet linked to work `Id`, as text `Abbreviation` and value
        /// `SubContractorId`. `IsActive` only narrows the excluded set. With null, any link
        /// excludes a contractor. With true, only active links exclude, so a contractor whose only
        /// link is inactive still appears. With false, only inactive links exclude.
        /// </summary>
        public List<SelectListItem> GetContractorWork(int Id, bool? IsActive = null)
        {
            try
            {
                List<SelectListItem> result = new List<SelectListItem>();
                // Default query for `IsActive == null`. The two branches below replace it with the
                // same text plus an `IsActive` condition inside the subquery.
                string query = string.Format("SELECT subcontractor.SubContractorId,subcontractor.Abbreviation FROM subcontractor WHERE SubContractorId not in (select ContractorId from workcontractor where WorkId = {0}) order by subcontractor.Abbreviation", Id);
                if (IsActive == true)
                {
                    query = string.Format("SELECT subcontractor.SubContractorId,subcontractor.Abbreviation FROM subcontractor WHERE " +
                    "SubContractorId not in (select ContractorId from workcontractor where WorkId = {0} AND IsActive=1) order by subcontractor.Abbreviation", Id);
                }
                else if (IsActive == false)
                {
                    query = string.Format("SELECT subcontractor.SubContractorId,subcontractor.Abbreviation FROM subcontractor WHERE " +
                    "SubContractorId not in (select ContractorId from workcontractor where WorkId = {0} AND IsActive=0) order by subcontractor.Abbreviation", Id);
                }
                // The connection belongs to the context, is opened here and closed explicitly
                // after reading, rather than through a `using` block.
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Column order follows the SELECT list: index 1 is `Abbreviation`, shown
                        // as text, and index 0 is `SubContractorId`, used as the value.
                        SelectListItem a = new SelectListItem
                        {
                            Text = reader[1].ToString(),
                            Value = reader[0].ToString()
                        };
                        result.Add(a);
                    }
                    reader.Close();
                }
                connection.Close();
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public SubContractor GetSubContractorById(int id)
        {
            try
            {
                // `Find` searches by primary key, first among entities the context already tracks
                // and then in the database. It returns null when nothing matches.
                return db.SubContractor.Find(id);
            }
            catch (Exception a)
            {

                throw a;
            }
        }

        /// <summary>
        /// Returns the subcontractor assigned on the `work` row itself, with only `SubContractorId`
        /// and `Name` filled. The list is empty when work `id` does not exist or has no matching
        /// subcontractor.
        /// </summary>
        public List<SubContractor> SubContractorDropDown(int id)
        {
            try
            {
                string query = "SELECT work.SubContractorId, subcontractor.Name FROM work INNER JOIN subcontractor ON work.SubContractorId = subcontractor.SubContractorId where  work.WorkId=" + id.ToString();
                List<SubContractor> subContractors = new List<SubContractor>();
                // Unlike the other raw queries, this one wraps the connection in `using`, so it is
                // disposed when the block ends instead of being closed by a call.
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            SubContractor z = new SubContractor
                            {
                                SubContractorId = Convert.ToInt32(reader[0]),
                                Name = reader[1].ToString()
                            };
                            subContractors.Add(z);
                        }
                    }
                }
                return subContractors;
            }
            catch (Exception c)
            {
                throw c;
            }
        }

        public void SubContractorEdit(SubContractor subContractor)
        {
            try
            {
                // An id of 0 marks a new record, which is added as is. Any other id updates an
                // existing row.
                if (subContractor.SubContractorId == 0)
                {
                    db.SubContractor.Add(subContractor);
                }
                else
                {
                    // `SingleOrDefault` throws if more than one row shares the id. If none
                    // matches, `result` is null and the next line throws `NullReferenceException`.
                    var result = db.SubContractor.Where(m => m.SubContractorId == subContractor.SubContractorId).SingleOrDefault();
                    // Only the fields copied here are updated. Other properties, such as `Owner`,
                    // keep their stored values.
                    result.Name = subContractor.Name;
                    result.CommercialName = subContractor.CommercialName;
                    result.Abbreviation = subContractor.Abbreviation;
                    result.Cif = subContractor.Cif;
                    result.ContactPerson = subContractor.ContactPerson;
                    result.ContactPhone = subContractor.ContactPhone;
                    result.Email = subContractor.Email;
                    result.SubContractorType = subContractor.SubContractorType;
                    
                }
                // One `SaveChanges` call commits both the insert and the update path.
                db.SaveChanges();
            }
            catch (Exception a)
            {
                throw a;
            }
        }

        public void SubContractorDelete(int Id)
        {
            try
            {
                // `First` throws `InvalidOperationException` when no subcontractor has this id, so
                // deleting a missing id fails instead of doing nothing.
                var result = db.SubContractor.First(x => x.SubContractorId == Id);
                db.SubContractor.Remove(result);
                db.SaveChanges();
            }
            catch (Exception a)
            {
                throw a;
            }
        }

        /// <summary>
        /// Builds the full subcontractor tree from `subcontractor.ParentId`, one node per
        /// subcontractor row. Each node's `status` comes from `Authorize` with
        /// `ContractorWorkAuth`.
        /// </summary>
        public List<TreeDropDown> GetContractorHierarchy()
        {
            try
            {
                List<TreeDropDown> tempList = new();
                string query = @"SELECT s.SubContractorId, s.ParentId, s.Abbreviation FROM subcontractor s 
                                LEFT OUTER JOIN subcontractor s2 ON s.ParentId=s2.SubContractorId";
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Values are read by column name and parsed from their string form.
                        int cId = Int32.Parse(reader["SubContractorId"].ToString());
                        TreeDropDown a = new TreeDropDown
                        {
                            id = cId,
                            pid = !string.IsNullOrEmpty(reader["ParentId"].ToString()) ? Int32.Parse(reader["ParentId"].ToString()) : 0,
                            name = reader["Abbreviation"].ToString(),
                            hasChild = true
                        };
                        // One authorization call per row, so the number of calls grows with the
                        // number of subcontractors.
                        int auth = _authDAO.Authorize(cId, Models.AppEnums.AuthorizeType.ContractorWorkAuth);
                        string authClass = "";
                        // Here 1 maps to `ts-ok` and 2 to `ts-both`. 0 and any other value map to
                        // `ts-ko`.
                        switch (auth)
                        {
                            case 0:
                                authClass = "ts-ko";
                                break;
                            case 1:
                                authClass = "ts-ok";
                                break;
                            case 2:
                                authClass = "ts-both";
                                break;
                            default:
                                authClass = "ts-ko";
                                break;
                        }
                        a.status = authClass;

                        tempList.Add(a);
                    }
                    reader.Close();
                }
                connection.Close();
                return tempList;
            }
            catch (Exception q)
            {
                throw q;
            }
        }

        /// <summary>
        /// Builds the contractor tree of one work from active `workcontractor` rows only. Parents
        /// come from `workcontractor.ParentId`, not from the subcontractor table, so the shape can
        /// differ from `GetContractorHierarchy`. Nodes are ordered by `ContractorId`.
        /// </summary>
        public List<TreeDropDown> GetContractorWorkHierarchy(int id)
        {
            try
            {
                List<TreeDropDown> tempList = new();
                string query = "SELECT wc.ContractorId, wc.ParentId, s.Abbreviation FROM (select * from workcontractor WHERE isactive=1) wc " +
                                 "INNER JOIN subcontractor s ON wc.ContractorId=s.SubContractorId " +
                                 "WHERE wc.WorkId=" + id.ToString() + " ORDER BY wc.ContractorId";
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {

                        TreeDropDown a = new TreeDropDown
                        {
                            id = Int32.Parse(reader["ContractorId"].ToString()),
                            pid = !string.IsNullOrEmpty(reader["ParentId"].ToString()) ? Int32.Parse(reader["ParentId"].ToString()) : 0,
                            name = reader["Abbreviation"].ToString(),
                            hasChild = true
                        };
                        // Authorization here is checked per contractor within work `id`, through
                        // `AuthorizeContractor` rather than `Authorize`.
                        int auth = _authDAO.AuthorizeContractor(a.id, id);
                        string authClass = "";
                        // This mapping is the reverse of `GetContractorHierarchy`: 1 gives
                        // `ts-both` and 2 gives `ts-ok`.
                        switch (auth)
                        {
                            case 0:
                                authClass = "ts-ko";
                                break;
                            case 1:
                                authClass = "ts-both";
                                break;
                            case 2:
                                authClass = "ts-ok";
                                break;
                            default:
                                authClass = "ts-ko";
                                break;
                        }
                        a.status = authClass;

                        tempList.Add(a);
                    }
                    reader.Close();
                }
                connection.Close();
                return tempList;
            }
            catch (Exception q)
            {
                throw q;
            }
        }

        /// <summary>
        /// True when the contractor appears in any `workcontractor` row of any work, whether that
        /// row is active or not. Example: one inactive link gives a count of 1, so the result is
        /// true.
        /// </summary>
        public bool CheckWorkExist(int Id)
        {
            try
            {
                int result = db.WorkContractor.Where(m => m.ContractorId == Id).Count();
                return result > 0;
            }
            catch (Exception a)
            {
                throw a;
            }
        }

        /// <summary>
        /// The complement of `GetContractorWork` with `IsActive == true`. It lists only the
        /// subcontractors with an active link to work `Id`, in the same text/value shape.
        /// </summary>
        public List<SelectListItem> GetContractorWorkToDelete(int Id)
        {
            try
            {
                List<SelectListItem> result = new List<SelectListItem>();
                string query = string.Format("SELECT subcontractor.SubContractorId,subcontractor.Abbreviation FROM subcontractor WHERE " +
                    "SubContractorId in (select ContractorId from workcontractor where WorkId = {0} AND IsActive=1) order by subcontractor.Abbreviation", Id);
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        SelectListItem a = new SelectListItem
                        {
                            Text = reader[1].ToString(),
                            Value = reader[0].ToString()
                        };
                        result.Add(a);
                    }
                    reader.Close();
                }
                connection.Close();
                return result;
            }
            catch (Exception s)
            {
                throw s;
            }

        }

        public SubContractor GetSubContractorByEmail(string email)
        {
            try
            {
                // Returns null when no subcontractor has this email. `SingleOrDefault` throws when
                // two or more share it.
                return db.SubContractor.Where(m => m.Email == email).SingleOrDefault();
            }
            catch (Exception q)
            {

                throw q;
            }
        }

        public int GetSyvinorID()
        {
            try
            {
                // Takes the first subcontractor with `Owner == 1`. No ordering is applied, so
                // which row wins among several is left to the database. With none,
                // `FirstOrDefault` yields null and reading `SubContractorId` throws
                // `NullReferenceException`.
                return db.SubContractor.Where(m => m.Owner == 1).FirstOrDefault().SubContractorId;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Same node building and status mapping as `GetContractorWorkHierarchy`, but limited to
        /// one contractor and its direct children in the work.
        /// </summary>
        public List<TreeDropDown> GetContractorWorkHierarchyByContractor(int workId ,int contractorId)
        {
            try
            {
                List<TreeDropDown> tempList = new();
                // The OR keeps the contractor's own row and rows whose parent is that contractor,
                // one level only. Example: for `contractorId` 5 it returns the row with
                // `ContractorId` 5 and rows with `ParentId` 5, but not children of those children.
                string query = "SELECT wc.ContractorId, wc.ParentId, s.Abbreviation FROM (select * from workcontractor WHERE isactive=1) wc " +
                                 "INNER JOIN subcontractor s ON wc.ContractorId=s.SubContractorId " +
                                 "WHERE wc.WorkId=" + workId.ToString() + " AND (wc.ParentId =" + contractorId.ToString() 
                                 + " OR wc.ContractorId =" + contractorId.ToString() + ") ORDER BY wc.ContractorId";
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {

                        TreeDropDown a = new TreeDropDown
                        {
                            id = Int32.Parse(reader["ContractorId"].ToString()),
                            pid = !string.IsNullOrEmpty(reader["ParentId"].ToString()) ? Int32.Parse(reader["ParentId"].ToString()) : 0,
                            name = reader["Abbreviation"].ToString(),
                            hasChild = true
                        };
                        // Authorization uses `workId`, the work being shown, not `contractorId`.
                        int auth = _authDAO.AuthorizeContractor(a.id, workId);
                        string authClass = "";
                        switch (auth)
                        {
                            case 0:
                                authClass = "ts-ko";
                                break;
                            case 1:
                                authClass = "ts-both";
                                break;
                            case 2:
                                authClass = "ts-ok";
                                break;
                            default:
                                authClass = "ts-ko";
                                break;
                        }
                        a.status = authClass;

                        tempList.Add(a);
                    }
                    reader.Close();
                }
                connection.Close();
                return tempList;
            }
            catch (Exception q)
            {
                throw q;
            }
        }

		public List<string> GetContractorEmailList(int contractorId)
        {
            try
            {
                // Projects only the `Email` column. The list is empty when the id matches no row,
                // and an entry is null when that row has no email.
                return db.SubContractor.Where(c=>c.SubContractorId==contractorId).Select(c=>c.Email).ToList();
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }
}
