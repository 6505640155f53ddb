/*
 * Reads and writes workers, their links to works (WorkWorker rows) and their per-day plan rows
 * (DayWorkWorker), using the Entity Framework Core context `db` inherited from the base class.
 * Simple lookups and edits go through LINQ and SaveChanges. The list readers instead run stored
 * procedures or hand-built SQL on the context's own connection and map the columns into entities
 * or view models. A link's Status also marks removal: JoinTerminateWorker shifts it by 9, and the
 * plan readers keep only values below 9. Deleting a worker only sets IsDeleted, while
 * DeleteWorkWorker removes the link row.
 */
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;

namespace rPlanControl.dal.ManagersDAO
{
    public class WorkerDAO : BaseDAO
    {
        /// <summary>
        /// Created once per instance with the same configuration, and called for every row in the
        /// two day-plan readers to fill WorkWorkerStatus.
        /// </summary>
        AuthorizeDAO _authDAO = null;

        public WorkerDAO(IConfiguration configuration) : base(configuration)
        {
            _authDAO = new AuthorizeDAO(configuration);
        }
        /// <summary>
        /// Deleted workers are left out of the count. Any query error is swallowed and reported as
        /// false, the same as "no workers".
        /// </summary>
        public bool IsWorkersAvailableForSubContractor(int subContractorId)
        {
            try
            {
                return db.Worker.Where(w => w.SubContractorId == subContractorId && !w.IsDeleted).Count() > 0 ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// withDeleted defaults to true, so soft-deleted workers are returned unless the caller
        /// passes false. The results are sorted by surname and come with their SubContractor
        /// navigation loaded.
        /// </summary>
        public List<Worker> GetWorkersBySubContractorId(int Id, bool withDeleted = true)
        {
            try
            {
                if (!withDeleted)
                {
                    return db.Worker.OrderBy(m => m.Surnames).Where(m => m.SubContractorId == Id && m.IsDeleted == false).Include(m => m.SubContractor).ToList();
                }
                else
                {
                    return db.Worker.OrderBy(m => m.Surnames).Where(m => m.SubContractorId == Id).Include(m => m.SubContractor).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matches on both the subcontractor and the worker id, so the list holds one worker or
        /// none when ids are unique. It is sorted by Names, not Surnames.
        /// </summary>
        public List<Worker> GetWorkersBySubContractorWorkerId(int subContrId, int workerId, bool withDeleted = true)
        {
            try
            {
                if (!withDeleted)
                {
                    return db.Worker.OrderBy(m => m.Names).Where(m => m.SubContractorId == subContrId && m.WorkerId == workerId && m.IsDeleted == false).Include(m => m.SubContractor).ToList();
                }
                else
                {
                    return db.Worker.OrderBy(m => m.Names).Where(m => m.SubContractorId == subContrId && m.WorkerId == workerId).Include(m => m.SubContractor).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When onlyplan is true the worker itself is not touched, and only the plan row's machine
        /// and category strings are rewritten. Every failure, including a missing worker or plan
        /// row, is caught and reported as false.
        /// </summary>
        public bool SaveWorker(Worker worker, int[] machineId = null, int[] categoryId = null, int DayWorkPlanId = 0, bool onlyplan = false)
        {
            try
            {
                if (onlyplan == false)
                {
                    // A WorkerId of 0 means a new worker. Any other id must already exist, or
                    // `edit` is null and the assignments throw, which the catch turns into false.
                    if (worker.WorkerId == 0)
                    {
                        db.Add(worker);
                    }
                    else
                    {
                        // Only these four columns are copied onto the tracked row. Photos,
                        // subcontractor and IsDeleted keep their stored values.
                        var edit = db.Worker.Where(m => m.WorkerId == worker.WorkerId).SingleOrDefault();
                        edit.Names = worker.Names;
                        edit.Surnames = worker.Surnames;
                        edit.Dninumber = worker.Dninumber;
                        edit.WorkerType = worker.WorkerType;
                    }
                    db.SaveChanges();
                }
                // Builds a comma-separated list with a trailing comma, e.g. machineId [3, 5] gives
                // "3,5,". A null or empty array gives "".
                string m = "";
                if (machineId != null)
                {
                    for (var i = 0; i < machineId.Length; i++)
                    {
                        m += machineId[i] + ",";
                    }
                }
                string c = "";
                if (categoryId != null)
                {
                    for (var i = 0; i < categoryId.Length; i++)
                    {
                        c += categoryId[i] + ",";
                    }
                }
                // A DayWorkPlanId of 0 or below skips the plan update. In that case the second
                // SaveChanges below writes nothing unless the worker branch left pending changes.
                if (DayWorkPlanId > 0)
                {
                    // Looked up by the plan row's own key. If no row matches, `daywork` is null,
                    // the assignment throws and the method returns false.
                    var daywork = db.DayWorkWorker.FirstOrDefault(m => m.DayWorkPlanId == DayWorkPlanId);
                    daywork.Machines = m;
                    daywork.Categories = c;
                    db.DayWorkWorker.Update(daywork);
                }
                db.SaveChanges();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Inserts the worker only when it has no id yet, then links it either to every work of the
        /// given contractor or to the single WorkId. Only the single-link path also creates a
        /// day-plan row. Any exception, such as a null WorkId in WorkContractor, yields false.
        /// </summary>
        public bool SaveWorker(WorkerMV Worker)
        {
            try
            {

                if (Worker.Worker.WorkerId < 1)
                {
                    db.Add(Worker.Worker);

                }
                // resultWorker is the number of rows written. For a worker that already has an id
                // nothing is pending, so it is 0 and the else branch runs even when ForAllWork is
                // set.
                var resultWorker = db.SaveChanges();
                int wwId = 0;
                // Example: a new worker with ForAllWork true and a contractor listed on works 4
                // and 7 gets two WorkWorker rows with Status 0 and no DayWorkWorker row, because
                // wwId stays 0.
                if (resultWorker > 0 && Worker.ForAllWork)//Parametro para habilitar para todos los works 
                {
                    var WorkContractorId = db.WorkContractor.Where(y => y.ContractorId == Worker.ContractorId).Select(y => y.WorkId.Value).ToList();
                    foreach (int w in WorkContractorId)
                    {
                        var workworker = new WorkWorker()
                        {
                            WorkerId = Worker.Worker.WorkerId,
                            WorkId = w,
                            Status = 0

                        };
                        db.WorkWorker.Add(workworker);
                    }
                }
                else
                {
                    var workworker = new WorkWorker()
                    {
                        WorkerId = Worker.Worker.WorkerId,
                        WorkId = Worker.WorkId,
                        Status = 0

                    };
                    db.WorkWorker.Add(workworker);
                    // The link is saved first so that its new id can be read. The plan row below
                    // is only created when this value is above 0.
                    db.SaveChanges();
                    wwId = workworker.WorkWorkerId;

                }

                // Writes the links added in the ForAllWork branch; after the else branch there is
                // usually nothing left to save.
                db.SaveChanges();
                if (wwId > 0)
                {
                    // The plan row starts unplanned with no attendance, for the date carried in
                    // the view model.
                    var daywork = new DayWorkWorker()
                    {
                        WorkId = Worker.WorkId,
                        PlanDate = Worker.Date,
                        Planned = false,
                        AssistStatus = false,
                        WorkWorkerId = wwId
                    };
                    db.DayWorkWorker.Add(daywork);
                    db.SaveChanges();


                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Soft delete: the row is read without tracking, then attached through Update, which marks
        /// every column modified so the whole row is written back. First throws when the id is
        /// missing, and the exception is rethrown. The return value is the number of rows saved.
        /// </summary>
        public int WorkerDelete(int Id)
        {
            try
            {
                var disable = db.Worker.AsNoTracking().First(x => x.WorkerId == Id);
                disable.IsDeleted = true;
                db.Worker.Update(disable);
                return db.SaveChanges();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when no worker has this id. Soft-deleted workers are still returned.
        /// </summary>
        public Worker GetWorkerById(int Id)
        {
            try
            {
                return db.Worker.FirstOrDefault(x => x.WorkerId == Id);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// type "F" clears the front photo and "B" the back photo. Any other value changes nothing,
        /// so SaveChanges returns 0 and the result is false. A missing worker throws a
        /// NullReferenceException, which is rethrown.
        /// </summary>
        public bool WorkerPhotoDelete(int Id, string type)
        {
            try
            {
                var worker = db.Worker.Where(m => m.WorkerId == Id).SingleOrDefault();
                if (type == "F")
                {
                    worker.FrontPhotoName = null;

                }
                if (type == "B")
                {
                    worker.BackPhotoName = null;
                }
                return db.SaveChanges() > 0 ? true : false;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists the links of one work for workers of one subcontractor, with name, number, front
        /// photo and link status. The two ids are formatted into the SQL text as integers.
        /// </summary>
        public List<WorkerFilterVM> GetAllByFilterId(int WorkId, int Sub)
        {
            try
            {
                var workers = new List<WorkerFilterVM>();
                var sql = "SELECT WorkWorker.WorkWorkerId,WorkWorker.WorkId, WorkWorker.WorkerId, Worker.Names, Worker.Surnames, Worker.DNINumber, Worker.FrontPhotoName ,WorkWorker.Status FROM WorkWorker INNER JOIN Worker ON WorkWorker.WorkerId = Worker.WorkerId where WorkId = " + WorkId + " and SubContractorId = " + Sub;

                // The using block disposes the connection taken from the context when reading
                // ends.
                using (DbConnection connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = (sql);
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // Columns are read by position, so the order here must match the
                            // SELECT list above.
                            int OrdWorkWorkerId = Convert.ToInt32(reader[0]);
                            int OrdWorkId = Convert.ToInt32(reader[1]);
                            int OrdWorkerId = Convert.ToInt32(reader[2]);
                            // A NULL column reads as DBNull, whose ToString is "", so a missing
                            // name comes back as an empty string.
                            var OrdNames = (reader[3]).ToString() != "" ? (reader[3]).ToString() : "";
                            var OrdSurnames = (reader[4]).ToString() != "" ? (reader[4]).ToString() : "";
                            var OrdDNINumber = (reader[5]).ToString() != "" ? (reader[5]).ToString() : "";
                            var OrdDNIPhotos = (reader[6]).ToString() != "" ? (reader[6]).ToString() : "";
                            // A NULL status becomes 0; any other value is converted to int.
                            var Status = (reader[7]).ToString() != "" ? Convert.ToInt32(reader[7]) : 0;

                            var workerVM = new WorkerFilterVM()
                            {
                                WorkWorkerId = OrdWorkWorkerId,
                                WorkId = OrdWorkId,
                                WorkerId = OrdWorkerId,
                                Names = OrdNames,
                                Surnames = OrdSurnames,
                                DNINumber = OrdDNINumber,
                                DNIPhotos = OrdDNIPhotos,
                                Status = Status
                            };
                            workers.Add(workerVM);
                        }
                    }
                }
                return workers;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Id is the WorkWorker primary key. Find returns null for an unknown key, so the
        /// assignment throws and the exception is rethrown.
        /// </summary>
        public void ChangeAutorizats(int Id, int Status)
        {
            try
            {
                var EditOrdWorkWorker = db.WorkWorker.Find(Id);
                EditOrdWorkWorker.Status = Status;
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns true when the worker has no WorkWorker rows at all, and false when at least one
        /// link exists.
        /// </summary>
        public bool WorkWorkerExist(int Id)
        {
            try
            {
                return db.WorkWorker.Where(m => m.WorkerId == Id).ToList().Count() <= 0;
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }
        /// <summary>
        /// Returns the link id for this work and worker. When none exists, First throws and the
        /// catch turns that into 0, so 0 means "no link".
        /// </summary>
        public int WorkWorkerExist(int workid, int workerid)
        {
            try
            {
                return db.WorkWorker.Where(m => m.WorkerId == workerid && m.WorkId == workid).First().WorkWorkerId;
            }
            catch
            {
                return 0;
            }

        }


        /// <summary>
        /// Any change other than 0 adds 9 to a status below 9; change 0 subtracts 9 from a status
        /// of 9 or more. The WHERE guards make repeats harmless: status 2 becomes 11, and a second
        /// call with the same change leaves 11 unchanged. The original status comes back by
        /// subtracting. The return value is the number of rows updated.
        /// </summary>
        public int JoinTerminateWorker(int workerId, int workId, int change)
        {
            try
            {
                string query = String.Format("UPDATE workworker SET status =status+9 WHERE status<9 AND WorkerId={0} AND workid={1};", workerId, workId);
                if (change == 0) { query = String.Format("UPDATE workworker SET status =status-9 WHERE status>=9 AND WorkerId={0} AND workid={1};", workerId, workId); }
                return db.Database.ExecuteSqlRaw(query);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// The Added/Modified choice is made from the root link's WorkWorkerId for every node
        /// TrackGraph visits, so reachable related entities, such as an attached Worker, get the
        /// same state as the link.
        /// </summary>
        public bool SaveWorkWorker(WorkWorker w)
        {
            try
            {
                db.ChangeTracker.TrackGraph(w, node =>
                {
                    var entry = node.Entry;
                    if (w.WorkWorkerId <= 0)
                    {
                        entry.State = EntityState.Added;
                    }
                    else
                    {
                        entry.State = EntityState.Modified;
                    }
                });

                return db.SaveChanges() > 0 ? true : false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Finds the single link for the worker and work and copies its category id and name.
        /// SingleOrDefault throws on duplicates, a missing link makes `categoria` null, and both
        /// failures are rethrown.
        /// </summary>
        public bool SaveWorkWorkerCatergory(WorkWorker w)
        {
            try
            {
                var categoria = db.WorkWorker.Where(m => m.WorkerId == w.WorkerId).Where(m => m.WorkId == w.WorkId).SingleOrDefault();
                categoria.CategoryId = w.CategoryId;
                categoria.CategoryName = w.CategoryName;
                return db.SaveChanges() > 0 ? true : false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The {0} and {1} placeholders are sent as parameters by FromSqlRaw. The result holds
        /// workers of the given subcontractor with no link to the work, including soft-deleted
        /// ones. Any error returns null rather than an empty list.
        /// </summary>
        public List<Worker> GetFreeWorkersBySubContractorAndWorkId(int ContractorId, int WorkId)
        {
            try
            {
                return db.Worker.FromSqlRaw("SELECT * FROM Worker WHERE WorkerId NOT IN (SELECT WorkerId FROM WorkWorker WHERE WorkId={0}) AND SubContractorId={1}", WorkId, ContractorId).ToList();
            }
            catch
            {
                return null;
            }

        }



        /// <summary>
        /// Maps each row of the stored procedure into a WorkWorker with a partly filled Worker.
        /// With NotRemovedOnly true, links whose status is 9 or more are dropped, which are the
        /// ones JoinTerminateWorker has shifted.
        /// </summary>
        public List<WorkWorker> GetWorkersBySubContractorAndWorkId(int ContractorId, int WorkId, bool NotRemovedOnly = false)
        {
            try
            {

                var WorkersSub = new List<WorkWorker>();
                var query = String.Format("CALL `usp_GetWorkWorkersForContractor`({0}, {1});", ContractorId, WorkId);

                // The context's connection is opened here and closed explicitly after the reader
                // finishes.
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Link id, work id and status fall back to 0 when the column is NULL.
                        // WorkerId and SubContractorId are parsed directly, so a NULL there raises
                        // a FormatException, which is rethrown.
                        var WorkerSubc = new WorkWorker
                        {
                            WorkWorkerId = !string.IsNullOrEmpty(reader["WorkWorkerId"].ToString()) ? int.Parse(reader["WorkWorkerId"].ToString()) : 0,
                            WorkId = !string.IsNullOrEmpty(reader["WorkId"].ToString()) ? int.Parse(reader["WorkId"].ToString()) : 0,
                            WorkerId = int.Parse(reader["WorkerId"].ToString()),
                            Status = !string.IsNullOrEmpty(reader["Status"].ToString()) ? int.Parse(reader["Status"].ToString()) : 0,
                            CategoryName = reader["CategoryName"].ToString(),
                            Worker = new Worker()
                            {
                                BackPhotoName = reader["BackPhotoName"].ToString(),
                                FrontPhotoName = reader["FrontPhotoName"].ToString(),
                                SubContractorId = int.Parse(reader["SubContractorId"].ToString()),
                                Names = reader["Names"].ToString()
                            }
                        };
                        if (NotRemovedOnly == false)
                        {
                            WorkersSub.Add(WorkerSubc);
                        }
                        else
                        {
                            if (WorkerSubc.Status < 9)
                            {
                                WorkersSub.Add(WorkerSubc);
                            }
                        }
                    }

                    reader.Close();
                }
                connection.Close();
                return WorkersSub;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Removes the link row itself, unlike the soft delete used for workers. If no link
        /// matches, Remove receives null and throws, and the exception is rethrown.
        /// </summary>
        public bool DeleteWorkWorker(int workerId, int workId)
        {
            try
            {
                var del = db.WorkWorker.Where(m => m.WorkerId == workerId).Where(m => m.WorkId == workId).FirstOrDefault();
                db.WorkWorker.Remove(del);
                return db.SaveChanges() > 0 ? true : false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Only non-null photo names overwrite the stored ones, so this cannot clear a photo;
        /// WorkerPhotoDelete does that. It returns false when nothing changed, for example when
        /// both names are null.
        /// </summary>
        public bool WorkerFotoSave(Worker worker)
        {
            try
            {
                var edit = db.Worker.Where(m => m.WorkerId == worker.WorkerId).SingleOrDefault();
                if (worker.FrontPhotoName != null)
                {
                    edit.FrontPhotoName = worker.FrontPhotoName;
                }
                if (worker.BackPhotoName != null)
                {
                    edit.BackPhotoName = worker.BackPhotoName;
                }
                return db.SaveChanges() > 0 ? true : false;

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Looks at every link of the worker, whatever its work, and returns true as soon as any of
        /// them has a plan row on this date. It runs one query per link. The date is compared
        /// exactly, time part included, and no exceptions are caught here.
        /// </summary>
        public bool CheckAvailable(int WorkerId, int WorkId, DateTime date)
        {
            var WorkWorkers = db.WorkWorker.Where(m => m.WorkerId == WorkerId).ToList();
            foreach (var item in WorkWorkers)
            {
                var dayworker = db.DayWorkWorker.Any(m => m.WorkWorkerId == item.WorkWorkerId && m.PlanDate == date);
                if (dayworker == true) return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike CheckAvailable, this compares against date.Date, so a time part on the argument
        /// is ignored. Rows with a NULL PlanDate do not match.
        /// </summary>
        public List<DayWorkWorker> GetDayWorkWorker(int wid, DateTime date)
        {
            try
            {
                return (db.DayWorkWorker.Where(m => m.WorkId == wid && m.PlanDate.Value == date.Date)).ToList();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The string argument is written into CategoryName, not CategoryId. It returns false when
        /// no link exists; SaveChanges is still called and writes nothing. Duplicate links make
        /// SingleOrDefault throw.
        /// </summary>
        public bool WorkerCategory(int WorkId, int WorkerId, string CategoryId)
        {
            try
            {
                var update = false;
                var worker = db.WorkWorker.Where(m => m.WorkId == WorkId && m.WorkerId == WorkerId).SingleOrDefault();
                if (worker != null)
                {
                    worker.CategoryName = CategoryId;
                    update = true;
                }
                db.SaveChanges();
                return update;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Uses a different stored procedure from GetWorkersBySubContractorAndWorkId and always
        /// keeps only links with status below 9. CategoryName and the worker's SubContractorId are
        /// not filled.
        /// </summary>
        public List<WorkWorker> GetWorkersBySubContractorAndWorkIdForPlan(int ContractorId, int WId)
        {
            try
            {

                var WorkersSub = new List<WorkWorker>();
                var query = String.Format("CALL `usp_GetWorkWorkersForPlan`({0}, {1});", ContractorId, WId);

                var connection = db.Database.GetDbConnection();
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var WorkerSubc = new WorkWorker
                        {
                            WorkWorkerId = !string.IsNullOrEmpty(reader["WorkWorkerId"].ToString()) ? int.Parse(reader["WorkWorkerId"].ToString()) : 0,
                            WorkId = !string.IsNullOrEmpty(reader["WorkId"].ToString()) ? int.Parse(reader["WorkId"].ToString()) : 0,
                            WorkerId = int.Parse(reader["WorkerId"].ToString()),
                            Status = !string.IsNullOrEmpty(reader["Status"].ToString()) ? int.Parse(reader["Status"].ToString()) : 0,
                            Worker = new Worker()
                            {
                                BackPhotoName = reader["BackPhotoName"].ToString(),
                                FrontPhotoName = reader["FrontPhotoName"].ToString(),
                                Names = reader["Names"].ToString()

                            }
                        };
                        if (WorkerSubc.Status < 9)
                            WorkersSub.Add(WorkerSubc);
                    }

                    reader.Close();
                }
                connection.Close();
                return WorkersSub;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matches any worker with this number, soft-deleted ones included.
        /// </summary>
        public bool CheckNifExist(string Dni)
        {
            try
            {
                var worker = db.Worker.FirstOrDefault(w => w.Dninumber.Equals(Dni));
                return (worker != null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the subcontractor of the first worker found with this number. The result is null
        /// when no worker matches or the worker's subcontractor row is not found.
        /// </summary>
        public SubContractor CheckNifExistSubc(string Dni)
        {
            try
            {
                var worker = db.Worker.FirstOrDefault(w => w.Dninumber.Equals(Dni));
                if (worker != null)
                {
                    return db.SubContractor.FirstOrDefault(s => s.SubContractorId.Equals(worker.SubContractorId));
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every worker with this number, deleted or not. The value is passed as a
        /// parameter through the {0} placeholder.
        /// </summary>
        public List<Worker> getWorkersByNif(string nif)
        {
            try
            {
                return db.Worker.FromSqlRaw("SELECT * FROM Worker WHERE DNINumber={0}", nif).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Only non-deleted workers count. Two active workers with the same number make
        /// SingleOrDefault throw, and the exception is rethrown.
        /// </summary>
        public Worker getActiveWorkerByNif(string nif)
        {
            try
            {
                return db.Worker.Where(w => w.Dninumber == nif && w.IsDeleted == false).SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists every contractor on the work with its day status. The LEFT JOIN keeps contractors
        /// that have no dayworkcontractor row for that day: IFNULL gives them Status 0 and
        /// PlannedContractor is NULL. The date is formatted as yyyy-MM-dd inside the SQL text.
        /// </summary>
        public List<SiteContractor> GetContractorsForWorkByDay(int workid, DateTime d)
        {
            try
            {
                var lista = new List<SiteContractor>();
                var query = string.Format("SELECT wc.ContractorId, s.Name, IFNULL(dwc.Status, 0) AS Status, dwc.ContractorId AS PlannedContractor FROM syvinor.workcontractor wc\r\n" +
                                            "LEFT JOIN dayworkcontractor dwc ON wc.ContractorId = dwc.ContractorId && dwc.PlanDate = '{0}' AND dwc.WorkId = {1}\r\n" +
                                            "INNER JOIN subcontractor s ON wc.ContractorId = s.SubContractorId\r\n" +
                                            "WHERE wc.WorkId = {1}",d.ToString("yyyy-MM-dd"), workid);
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var contractor = new SiteContractor()
                        {
                            ContractorId = int.Parse((reader["ContractorId"].ToString())),
                            ContractorName = (reader["Name"].ToString()),
                            Status = int.Parse((reader["Status"].ToString()))
                        };
                        // A NULL PlannedContractor reads as "", so Planned is set only when a plan
                        // row exists for that contractor, work and date.
                        if (!string.IsNullOrEmpty(reader["PlannedContractor"].ToString()))
                            contractor.Planned = true;
                        lista.Add(contractor);
                    }
                    reader.Close();
                }
                connection.Close();

                return lista;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the day's workers for one contractor and work from the stored procedure, then
        /// fills each row's authorization status through AuthorizeDAO, one call per row.
        /// </summary>
        public List<DayPlanedContractorWorkWorkerVM> GetWorkersForPlannedDayWorkContractor(int WorkId, int ContractorId, DateTime d)
        {
            try
            {
                var lista = new List<DayPlanedContractorWorkWorkerVM>();
                var query = string.Format("CALL `usp_GetWorkersForPlannedDayWorkContractor`({0}, {1}, '{2}');", WorkId, ContractorId, d.ToString("yyyy-MM-dd"));

                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Planned and AssistStatus arrive as 0/1 integers and become booleans;
                        // NULL gives false. DayWorkPlanId is parsed directly, so a NULL there
                        // throws and the exception is rethrown.
                        var pWor = new DayPlanedContractorWorkWorkerVM()
                        {
                            WorkerId = int.Parse((reader["WorkerId"].ToString())),
                            WorkerName = (reader["WorkerName"].ToString()),
                            Planned = !string.IsNullOrEmpty(reader["Planned"].ToString()) ? Convert.ToBoolean(int.Parse((reader["Planned"].ToString()))) : false,
                            FrontPhotoName = (reader["FrontPhotoName"].ToString()),
                            BackPhotoName = (reader["BackPhotoName"].ToString()),
                            DayWorkPlanId = int.Parse((reader["DayWorkPlanId"].ToString())),
                            AssistStatus = !string.IsNullOrEmpty(reader["AssistStatus"].ToString()) ? Convert.ToBoolean(int.Parse((reader["AssistStatus"].ToString()))) : false,
                        };
                        pWor.WorkWorkerStatus = _authDAO.AuthorizeWorker(pWor.WorkerId, ContractorId, WorkId);
                        lista.Add(pWor);
                    }
                    reader.Close();
                }
                connection.Close();
                return lista;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same view model and per-row authorization as GetWorkersForPlannedDayWorkContractor, but
        /// read from a different procedure and parsed more leniently.
        /// </summary>
        public List<DayPlanedContractorWorkWorkerVM> GetWorkersForContractor(int WorkId, int ContractorId, DateTime d)
        {
            try
            {
                var lista = new List<DayPlanedContractorWorkWorkerVM>();
                var query = string.Format("CALL `usp_GetWorkersForContractor`({0}, {1}, '{2}');", WorkId, ContractorId, d.ToString("yyyy-MM-dd"));

                var connection = db.Database.GetDbConnection();
                connection.Open();
                int DayWorkPlanId = 0;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var pWor = new DayPlanedContractorWorkWorkerVM()
                        {
                            WorkerName = (reader["WorkerName"].ToString()),
                            FrontPhotoName = (reader["FrontPhotoName"].ToString()),
                            BackPhotoName = (reader["BackPhotoName"].ToString()),
                            WorkerId = int.Parse((reader["WorkerId"].ToString())),
                            Planned = false,
                            AssistStatus = false
                        };
                        // TryParse writes 0 when the column is NULL or not a number, so a worker
                        // with no plan row gets DayWorkPlanId 0. The shared variable carries
                        // nothing over from the previous row.
                        int.TryParse(reader["DayWorkPlanId"].ToString(), out DayWorkPlanId);
                        pWor.DayWorkPlanId = DayWorkPlanId;
                        // DBNull is not null, but its text is "", so only a value of exactly "1"
                        // sets the flag.
                        if (reader["AssistStatus"]!=null && reader["AssistStatus"].ToString()=="1")
                        {
                            pWor.AssistStatus = true;
                        }                                                       
                        if (reader["Planned"] != null && reader["Planned"].ToString() == "1")
                        {
                            pWor.Planned = true;
                        }
                        pWor.WorkWorkerStatus = _authDAO.AuthorizeWorker(pWor.WorkerId, ContractorId, WorkId);
                        lista.Add(pWor);
                    }
                    reader.Close();
                }
                connection.Close();
                return lista;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// dwwId is the plan row's DayWorkPlanId. The result is null when no row matches.
        /// </summary>
        public DayWorkWorker GetDayWorkWorkerById(int dwwId)
        {
            try
            {
                return db.DayWorkWorker.Where(m => m.DayWorkPlanId == dwwId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Both values go through ExecuteSqlRaw placeholders as parameters, and a null note is
        /// stored as an empty string. It returns true when at least one row was affected.
        /// </summary>
        public bool SaveWorkerNote(int dayworkplanId, string note)
        {
            try
            {
                string query = "UPDATE dayworkworker SET WorkerNote={1} WHERE DayWorkPlanId={0};";
                return db.Database.ExecuteSqlRaw(query, dayworkplanId, note ?? "") > 0 ? true : false;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Sets one worker column by name. The name must be letters, digits and underscores only,
        /// or the method returns false without running anything. The name is then wrapped in
        /// backticks, while the value is passed as a parameter, with null stored as "".
        /// </summary>
        public bool EditWorkerFields(int workerId, string fieldName, string fieldvalue)
        {
            try
            {
                if (fieldName == null || !Regex.IsMatch(fieldName, "^[A-Za-z0-9_]+$")) return false;
                string query = "UPDATE worker SET `" + fieldName + "` ={1} WHERE WorkerId={0};";
                return db.Database.ExecuteSqlRaw(query, workerId, fieldvalue ?? "") > 0 ? true : false;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Same procedure and mapping as GetWorkersBySubContractorAndWorkId, and it keeps every
        /// row, as that method does when NotRemovedOnly is false.
        /// </summary>
        public List<WorkWorker> GetWorkersBySubContractorAndWorkId2(int ContractorId, int WorkId)
        {

            try
            {

                var WorkersSub = new List<WorkWorker>();
                var query = String.Format("CALL `usp_GetWorkWorkersForContractor`({0}, {1});", ContractorId, WorkId);

                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = (query);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var WorkerSubc = new WorkWorker
                        {
                            WorkWorkerId = !string.IsNullOrEmpty(reader["WorkWorkerId"].ToString()) ? int.Parse(reader["WorkWorkerId"].ToString()) : 0,
                            WorkId = !string.IsNullOrEmpty(reader["WorkId"].ToString()) ? int.Parse(reader["WorkId"].ToString()) : 0,
                            WorkerId = int.Parse(reader["WorkerId"].ToString()),
                            Status = !string.IsNullOrEmpty(reader["Status"].ToString()) ? int.Parse(reader["Status"].ToString()) : 0,
                            CategoryName = reader["CategoryName"].ToString(),
                            Worker = new Worker()
                            {
                                BackPhotoName = reader["BackPhotoName"].ToString(),
                                FrontPhotoName = reader["FrontPhotoName"].ToString(),
                                SubContractorId = int.Parse(reader["SubContractorId"].ToString()),
                                Names = reader["Names"].ToString()
                            }
                        };
                        WorkersSub.Add(WorkerSubc);
                    }

                    reader.Close();
                }
                connection.Close();
                return WorkersSub;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        /// <summary>
        /// Loads every worker, soft-deleted ones included, in no particular order.
        /// </summary>
        public List<Worker> GetAllWorkers()
        {
            return db.Worker.ToList();
        }

        /// <summary>
        /// SubContractorId is nullable. The method returns 0 both when the worker does not exist
        /// and when it has no subcontractor.
        /// </summary>
        public int GetSubcontractorIdOfWorker(int workerId)
        {
            try
            {
                var id =  db.Worker.Where(w=>w.WorkerId == workerId).Select(w=>w.SubContractorId).FirstOrDefault();
                if (id!=null && id.HasValue)
                {
                    return id.Value;
                }
                return 0;
            }
            catch
            {
                throw;  
            }
        }

        /// <summary>
        /// Returns 0 when the link is missing, when its WorkerId is null, or when the query fails,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public int GetWorkerIdByWorkWorker(int workWorkerId)
        {
            try
            {
                var ww = db.WorkWorker.FirstOrDefault(w=>w.WorkWorkerId == workWorkerId);
                if (ww!=null)
                {
                    return ww.WorkerId.HasValue ? ww.WorkerId.Value : 0;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
