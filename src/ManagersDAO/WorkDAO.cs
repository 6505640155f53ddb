/*
 * Manages works and their scheduling: date-range plans, per-day plans, links between works and
 * contractors or workers, and per-day contractor and worker assignments. It mixes Entity Framework
 * tracking through the inherited `db` context with raw SQL and stored procedures run on the
 * context's own connection. Writes build on each other in order. A WorkContractor link is copied
 * out into WorkWorker rows, a DayPlan makes sure a covering Plan exists and copies active
 * contractors into DayWorkContractor rows, and DayWorkWorker rows point at WorkWorker rows. Reader
 * methods open the connection, read, then close it. After a failed Add, the entity is detached
 * with Remove so the shared context can save again. Many methods rethrow errors, while some return
 * false, -1, 0 or null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using Newtonsoft.Json;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// Data access for works and their plans, built on BaseDAO, which supplies the `db` context
    /// that every method here uses for EF queries and raw SQL alike.
    /// </summary>
    public class WorkDAO : BaseDAO
    {
        /// <summary>
        /// Separate data-access object used only when listing contractors, to fill each
        /// SiteContractor's Status through AuthorizeContractor.
        /// </summary>
        private readonly AuthorizeDAO _authDAO;
        /// <summary>
        /// Builds the AuthorizeDAO from the same configuration, so both objects are set up from one
        /// configuration source.
        /// </summary>
        public WorkDAO(IConfiguration configuration) : base(configuration)
        {
            _authDAO = new AuthorizeDAO(configuration);
        }

        /// <summary>
        /// Lists works that are not flagged InitialAdd (null counts as not flagged), newest WorkId
        /// first. Optional filters are then applied in memory on the loaded list.
        /// </summary>
        public List<Work> GetAllWorks(bool? pending = null, bool havePlan = false)
        {
            try
            {
                // The database query ends with ToList here, so both later filters run over
                // already-loaded entities rather than in SQL.
                List<Work> works = db.Work.Where(m => m.InitialAdd == null || m.InitialAdd == false)
                    .OrderByDescending(m => m.WorkId).ToList();

                // A null or false pending value skips this filter. Only true keeps works whose
                // Status is 0, and a null Status counts as 0.
                if (pending.GetValueOrDefault())
                {
                    works = works.Where(m => m.Status.GetValueOrDefault() == 0).ToList();
                }

                // Keeps only works whose id appears in the WorkId list pulled from DayWorkWorker
                // rows that pass the date test below.
                if (havePlan)
                {
                    // The id list can hold the same WorkId many times. Contains only needs one
                    // match, so duplicates do not change the result.
                    var dayPlans = db.DayWorkWorker.Where(p => p.PlanDate >= DateTime.Today || p.PlanDate < DateTime.Today).Select(y => y.WorkId).ToList();
                    works = works.Where(work => dayPlans.Contains(work.WorkId)).ToList();
                }

                return works;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the usp_GetAllDayPlans procedure for one date. It returns one Plan per row, and
        /// each Plan only has its Work filled in. Other Plan fields keep their defaults.
        /// </summary>
        public List<Entities.Plan> GetAllDayPlans(DateTime date)
        {
            try
            {
                var list = new List<Entities.Plan>();
                // The date is sent as a yyyy-MM-dd literal, so the time of day in the argument is
                // dropped.
                string query = $"CALL `usp_GetAllDayPlans`('{date.ToString("yyyy-MM-dd")}');";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var result = command.ExecuteReader();
                    Work work = null;
                    Entities.Plan plan = null;
                    while (result.Read())
                    {
                        // A new Plan and Work are built for each row, so a work returned on
                        // several rows appears several times in the list.
                        plan = new Entities.Plan();
                        work = new Work()
                        {
                            WorkId = Convert.ToInt32(result["WorkId"].ToString()),
                            Abbreviation = result["Abbreviation"].ToString(),
                            Alias = result["Alias"].ToString(),
                            DisplayName = result["DisplayName"].ToString(),
                            Code = result["Code"].ToString()
                        };
                        // ColorId is only parsed when the column is not empty. A database null
                        // reads as an empty string, which leaves ColorId at its default.
                        if (!string.IsNullOrEmpty(result["ColorId"].ToString()))
                        {
                            work.ColorId = Convert.ToInt32(result["ColorId"].ToString());
                        }

                        plan.Work = work;
                        list.Add(plan);
                    }
                    result.Close();
                }

                conn.Close();
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Returns every DayWorkContractor row for every work and date, with no filter.
        /// </summary>
        public List<DayWorkContractor> GetAllDayPlansContractors()
        {
            try
            {
                return db.DayWorkContractor.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a day-worker assignment in one of three ways. It updates when DayWorkPlanId is
        /// set. It inserts when a WorkWorker link id is given. Otherwise it first creates the
        /// WorkWorker link and then inserts. The return value is the total count reported by
        /// SaveChanges.
        /// </summary>
        public int SaveDayWorkWorker(DayWorkWorker dww)
        {
            int rest = 0;
            try
            {
                // An existing id only marks the entity Modified. The actual write happens in the
                // SaveChanges call at the end of the method.
                if (dww.DayWorkPlanId > 0)
                {
                    db.DayWorkWorker.Update(dww);
                }
                else
                {
                    // A positive WorkWorkerId means the worker is already linked to the work, so
                    // the day row can be inserted directly.
                    if (dww.WorkWorkerId > 0)
                    {
                        try
                        {
                            db.DayWorkWorker.Add(dww);
                            rest = db.SaveChanges();
                        }
                        catch
                        {
                            // Removing an entity still in the Added state detaches it. This stops
                            // a later SaveChanges on the shared context from trying the failed
                            // insert again.
                            db.DayWorkWorker.Remove(dww);
                            throw;
                        }

                    }
                    else
                    {
                        // With no link yet, a WorkWorker row with Status 1 is created and saved
                        // first, because the day row needs the id the database assigns to it.
                        WorkWorker ww = new WorkWorker()
                        {
                            WorkerId = dww.WorkerId,
                            WorkId = dww.WorkId,
                            Status = 1
                        };
                        db.WorkWorker.Add(ww);
                        // This save fills ww.WorkWorkerId. If it fails, the exception leaves the
                        // method before any day row is added.
                        db.SaveChanges();
                        dww.WorkWorkerId = ww.WorkWorkerId;
                        try
                        {
                            db.DayWorkWorker.Add(dww);
                            rest = db.SaveChanges();

                        }
                        catch
                        {
                            db.DayWorkWorker.Remove(dww);
                            throw;
                        }
                    }
                } 

                // Persists the Modified entity from the update path. On the insert paths, the
                // earlier save has already run, so this usually adds 0 to the count.
                rest +=  db.SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return rest;
        }

        /// <summary>
        /// Looks the work up by primary key with Find, which returns null when no work has that id.
        /// </summary>
        public Work GetWorkById(int id)
        {
            try
            {
                return db.Work
                                .Find(id);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Inserts a new work or updates an existing one, filling in a default Expiration when none
        /// is known. It returns true when SaveChanges reports at least one written row.
        /// </summary>
        public bool SaveWork(Work work)
        {
            try
            {
                if (work.WorkId > 0)
                {
                    // An existing work sent without Code or Alias is treated as a date-only
                    // change. The tracked database copy gets the new start and end dates and
                    // replaces the argument, so other stored fields are kept.
                    if (string.IsNullOrEmpty(work.Code) || string.IsNullOrEmpty(work.Alias))
                    {
                        Work w = db.Work.Find(work.WorkId);
                        w.StartDate = work.StartDate;
                        w.EndDate = work.EndDate;
                        work = w;
                    }
                }

                // For an existing work with no Expiration, the stored value is read without
                // tracking, so the update does not clear it. First throws if the id is not in the
                // table.
                if (work.WorkId > 0)
                {
                    if (!work.Expiration.HasValue)
                    {
                        Work w = db.Work.AsNoTracking().Where(w => w.WorkId == work.WorkId).First();
                        work.Expiration = w.Expiration;
                    }
                }

                // Default expiry, in order of preference: the end date, then the start date plus
                // 30 days, then today plus 30 days. For example, a work with only a start date
                // expires 30 days after that start.
                if (!work.Expiration.HasValue)
                {
                    if (work.EndDate.HasValue)
                    {
                        work.Expiration = work.EndDate;
                    }
                    else if (work.StartDate.HasValue)
                    {
                        work.Expiration = work.StartDate.Value.AddDays(30);
                    }
                    else
                    {
                        work.Expiration = DateTime.Today.AddDays(30);
                    }
                }

                // TrackGraph visits the work and every entity reachable from it. Each node gets
                // Added or Modified based on the root work's id, not its own id.
                db.ChangeTracker.TrackGraph(work, node =>
                {
                    var entry = node.Entry;
                    // WorkId 0 or below means a new row. Any positive id updates, and also clears
                    // InitialAdd so the work shows up in GetAllWorks.
                    if (work.WorkId <= 0)
                    {
                        entry.State = EntityState.Added;
                    }
                    else
                    {
                        work.InitialAdd = false;
                        entry.State = EntityState.Modified;
                    }
                });

                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Housekeeping for works. It sets Status 0 on works whose Expiration is before today and
        /// whose Status is 1 or 2, then runs usp_DeleteEmptyWork. If any step fails, it falls back
        /// to deleting works flagged InitialAdd one at a time. No error ever leaves the method.
        /// </summary>
        public void DeleteEmptyWork()
        {
            try
            {
                try
                {
                    // Expiration is compared against today as a yyyy-MM-dd literal. A work
                    // expiring today keeps its status until the next day.
                    string query = $"UPDATE Work SET status=0 WHERE Expiration<'{DateTime.Today.ToString("yyyy-MM-dd")}' and (Status =1 OR Status=2);";
                    db.Database.ExecuteSqlRaw(query);

                    // Relative path, resolved against the process's current directory. A missing
                    // or malformed file throws and sends control to the fallback below.
                    string configFilePath = "wwwroot/OtherConfiguration.json";
                    string jsonString = File.ReadAllText(configFilePath);
                    OtherConfig config = JsonConvert.DeserializeObject<OtherConfig>(jsonString);
                    int today = config.ExpireAlert;
                    // The stored procedure runs on the context's own connection, opened here and
                    // closed right after the command.
                    query = $"CALL `usp_DeleteEmptyWork`()";
                    var conn = db.Database.GetDbConnection();
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // Fallback path, reached only when the main path throws. It loads every work
                    // with InitialAdd set to true.
                    var works = db.Work.Where(w => w.InitialAdd == true).ToList();
                    foreach (var work in works)
                    {
                        try
                        {
                            // Each delete is saved on its own, and a failure is ignored, so one
                            // work that cannot be deleted does not stop the rest.
                            db.Work.Remove(work);
                            db.SaveChanges();
                        }
                        catch (Exception exc)
                        {
                        }
                    }
                }

            }
            catch (Exception exc)
            {

            }

        }

        /// <summary>
        /// Inserts a plan. On failure the entity is detached and false is returned, so the context
        /// stays usable and the caller never sees the exception.
        /// </summary>
        public bool SaveWorkPlan(Entities.Plan plan)
        {
            try
            {
                db.Plan.Add(plan);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                db.Plan.Remove(plan);
                return false;
            }

        }

        /// <summary>
        /// Lists subcontractors that have no DayWorkContractor row for this work on any date,
        /// ordered by Abbreviation. Each one is marked Status 0 and not planned.
        /// </summary>
        public List<SiteContractor> GetWorkWorkerSubContractors(int workid)
        {
            try
            {
                List<SiteContractor> result = new List<SiteContractor>();
                // The NOT IN subquery covers every plan date of the work. A contractor planned on
                // even one day is left out.
                string query = $"SELECT * FROM subcontractor WHERE SubContractorId not in (select ContractorId from DayWorkContractor where WorkId = {workid}) order by subcontractor.Abbreviation";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        SiteContractor item;
                        int contractorId = int.Parse(res["SubContractorId"].ToString());

                        item = new SiteContractor()
                        {
                            ContractorId = contractorId,
                            ContractorName = res["Name"].ToString(),
                            BusinessName = res["CommercialName"].ToString(),
                            Status = 0
                        };
                        item.Planned = false;
                        result.Add(item);

                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For an existing plan, updates its start and end dates and upserts the note for the given
        /// type, plan id and date. A plan without an id is not saved and gets true back.
        /// </summary>
        public bool SaveWorkPlanDay(Entities.Plan plan, string s, int typeid, DateTime date)
        {
            try
            {
                if (plan.PlanId > 0)
                {
                    Entities.Plan pl = db.Plan.Find(plan.PlanId);
                    pl.StartDate = plan.StartDate;
                    pl.EndDate = plan.EndDate;
                    // SingleOrDefault throws if more than one note matches the same type, key and
                    // date, so that combination is expected to be unique.
                    Entities.Note note = db.Note.Where(m => m.TypeId == typeid && m.KeyId == plan.PlanId && m.NoteDate == date).SingleOrDefault();
                    if (note != null)
                    {
                        note.Notes = s;
                    }
                    else
                    {
                        note = new Entities.Note()
                        {
                            KeyId = plan.PlanId,
                            TypeId = typeid,
                            Notes = s,
                            NoteDate = date
                        };
                        db.Note.Add(note);
                    }
                    return db.SaveChanges() > 0;
                }

                // A PlanId of 0 or below skips all writes but still reports success.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a work by id. An unknown id makes Find return null, and Remove then throws.
        /// </summary>
        public bool DeleteWork(int id)
        {
            try
            {
                Work work = db.Work.Find(id);
                db.Work.Remove(work);

                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when the work has no WorkWorker rows, and false when at least one exists.
        /// </summary>
        public bool WorkWorkerExist(int Id)
        {
            try
            {
                if (db.WorkWorker.Where(m => m.WorkId == Id).ToList().Count > 0)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Links a contractor to a work. If a link already exists, either for the contractor itself
        /// or for a row whose ParentId is that contractor, it is reactivated instead of added. Only
        /// a fresh insert triggers the worker sync and returns true.
        /// </summary>
        public bool SaveWorkContractorNew(WorkContractor wc)
        {
            try
            {
                int i = 0;
                if (db.WorkContractor.Where(m => m.WorkId == wc.WorkId && (m.ContractorId == wc.ContractorId || m.ParentId == wc.ContractorId)).FirstOrDefault() != null)
                {
                    // The reactivation matches only rows whose ContractorId equals the contractor.
                    // Rows found through ParentId are not changed by this statement.
                    string q = $"UPDATE WorkContractor SET isactive=1 WHERE workid={wc.WorkId} and ContractorId ={wc.ContractorId}; ";
                    db.Database.ExecuteSqlRaw(q);
                } else
                {
                    db.WorkContractor.Add(wc);
                    i = db.SaveChanges();
                }

                // `i` stays 0 on the reactivation path, so the worker sync is skipped there and
                // the method returns false.
                if (i > 0)
                {
                    // Rebuilds the contractor's workers for this work. It deletes their existing
                    // WorkWorker rows, then inserts one row per worker of that subcontractor with
                    // Status 0.
                    string query = $"DELETE FROM workworker WHERE workid={wc.WorkId} and WorkerId IN ((SELECT WorkerId FROM worker WHERE SubContractorId={wc.ContractorId})); INSERT INTO `workworker` (`Status`,`WorkId`,`WorkerId`) (SELECT 0, {wc.WorkId}, WorkerId FROM worker WHERE SubContractorId={wc.ContractorId});";
                    db.Database.ExecuteSqlRaw(query);
                }
                return i > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every DayPlan with its Work loaded, ordered by WorkId descending.
        /// </summary>
        public List<DayPlan> GetAllDayPlans(bool onlyHavePlan = false)
        {
            try
            {
                if (onlyHavePlan)
                {
                    return db.DayPlan.Include(m => m.Work).OrderByDescending(m => m.WorkId).ToList();
                }
                else
                {
                    return db.DayPlan.Include(m => m.Work).OrderByDescending(m => m.WorkId).ToList();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every Plan with its Work loaded, ordered by WorkId descending.
        /// </summary>
        public List<Entities.Plan> GetAllPlans(bool onlyHavePlan = false)
        {
            try
            {
                if (onlyHavePlan)
                {
                    return db.Plan.Include(m => m.Work).OrderByDescending(m => m.WorkId).ToList();
                }
                else
                {
                    return db.Plan.Include(m => m.Work).OrderByDescending(m => m.WorkId).ToList();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// True when no existing plan of the work overlaps the inclusive day range from start to
        /// end. A work with no plans gives true. For example, with a plan on days 10–15, a request
        /// for days 15–20 overlaps on day 15 and gives false, while days 16–20 gives true.
        /// </summary>
        public bool CheckDatePlan(int workId, DateTime start, DateTime end)
        {
            // Only dates are compared, so the time parts of the arguments and stored values are
            // ignored.
            return db.Plan.Where(m => m.WorkId == workId).All(m => m.StartDate.Value.Date > end.Date || m.EndDate.Value.Date < start.Date);
        }

        /// <summary>
        /// Deletes one plan by id. First throws when the id does not exist.
        /// </summary>
        public bool PlanDelete(int Id)
        {
            try
            {
                Entities.Plan plan = db.Plan.Where(m => m.PlanId == Id).First();
                db.Plan.Remove(plan);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts a day-worker row with no link checks and returns the SaveChanges count.
        /// </summary>
        public int AddDayWorkWorker(DayWorkWorker dww)
        {
            try
            {
                db.DayWorkWorker.Add(dww);
                return db.SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes a contractor's day assignment for one work and date, together with the day rows
        /// of that contractor's workers. It returns the SaveChanges count, 1 when there was no
        /// assignment row, or -1 on any error.
        /// </summary>
        public int DeletWorkContractor(DayWorkContractor dwc)
        {
            try
            {
                // These three queries are composed and not run yet. The RemoveRange call runs them
                // as one database query and marks the matching DayWorkWorker rows Deleted.
                var workers = (from w in db.Worker where w.SubContractorId == dwc.ContractorId select w.WorkerId);
                var workworkers = (from w in db.WorkWorker where w.WorkId == dwc.WorkId && workers.Contains(w.WorkerId.Value) select w.WorkWorkerId);
                var deleteRows = (from w in db.DayWorkWorker where w.PlanDate == dwc.PlanDate && workworkers.Contains(w.WorkWorkerId.Value) select w);
                db.DayWorkWorker.RemoveRange(deleteRows);
                // Looks up the contractor's assignment row for the same work and date. It is
                // tracked so that it can be removed below.
                DayWorkContractor result = db.DayWorkContractor.Where(m => m.PlanDate == dwc.PlanDate && m.ContractorId == dwc.ContractorId && m.WorkId == dwc.WorkId).FirstOrDefault();
                int save = 0;
                if (result != null)
                {
                    db.DayWorkContractor.Remove(result);
                    // A single SaveChanges writes both the worker deletions and the contractor
                    // deletion.
                    save = db.SaveChanges();
                }
                else
                {
                    // With no assignment row, nothing is saved here and 1 is still returned as
                    // success.
                    save = 1;
                }
                return save;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Deletes a contractor's day assignment only when none of its workers have day rows for
        /// that date. It returns -1 if such rows exist, -2 if there is no assignment, 0 on error,
        /// or otherwise the SaveChanges count.
        /// </summary>
        public int CheckDeletWorkContractor(DayWorkContractor dwc)
        {
            try
            {
                // The worker ids are loaded into memory, so the Contains below becomes a fixed IN
                // list in the count query.
                var workers = (from w in db.Worker where w.SubContractorId == dwc.ContractorId select w.WorkerId).ToList();
                var workworkers = (from w in db.WorkWorker where w.WorkId == dwc.WorkId && workers.Contains(w.WorkerId.Value) select w.WorkWorkerId);
                var deleteRows = (from w in db.DayWorkWorker where w.PlanDate == dwc.PlanDate && workworkers.Contains(w.WorkWorkerId.Value) select w);
                // The first query that runs on the database. Any matching worker day row blocks
                // the delete.
                int result_ = deleteRows.Count();
                if (result_ > 0)
                {
                    return -1;
                }
                // Read without tracking. Remove then attaches the entity and marks it Deleted,
                // which is enough for SaveChanges to delete it by key.
                DayWorkContractor result = db.DayWorkContractor.AsNoTracking().Where(m => m.PlanDate == dwc.PlanDate && m.ContractorId == dwc.ContractorId && m.WorkId == dwc.WorkId).FirstOrDefault();
                int save = 0;
                if (result != null)
                {
                    db.DayWorkContractor.Remove(result);
                    save = db.SaveChanges();
                }
                else
                {
                    save = -2;
                }
                return save;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Replaces a contractor's link to a work. It removes the existing rows for that contractor
        /// and for children whose ParentId points to it, inserts the given link, then rebuilds the
        /// contractor's WorkWorker rows.
        /// </summary>
        public bool SaveWorkContractor(WorkContractor wc)
        {
            try
            {
                // Used only to decide whether anything needs removing. The RemoveRange below runs
                // the same filter again to load every matching row.
                var contractors = db.WorkContractor.Where(m => m.WorkId == wc.WorkId && (m.ContractorId == wc.ContractorId || m.ParentId == wc.ContractorId)).FirstOrDefault();
                if (contractors != null)
                {
                    db.WorkContractor.RemoveRange(db.WorkContractor.Where(m => m.WorkId == wc.WorkId && (m.ContractorId == wc.ContractorId || m.ParentId == wc.ContractorId)));
                    db.SaveChanges();
                }
                // The argument itself is inserted, so its key is filled by the database after this
                // save.
                db.WorkContractor.Add(wc);
                int result = db.SaveChanges();

                if (result > 0)
                {
                    // Same worker sync as in SaveWorkContractorNew. It runs only when the insert
                    // wrote at least one row.
                    string query = $"DELETE FROM workworker WHERE workid={wc.WorkId} and WorkerId IN ((SELECT WorkerId FROM worker WHERE SubContractorId={wc.ContractorId})); INSERT INTO `workworker` (`Status`,`WorkId`,`WorkerId`) (SELECT 0, {wc.WorkId}, WorkerId FROM worker WHERE SubContractorId={wc.ContractorId});";
                    db.Database.ExecuteSqlRaw(query);
                }

                return result > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds a contractor's day assignment for a work and date unless one already exists. It
        /// returns true when a row was added or already there. A failed insert is detached and
        /// gives false without throwing.
        /// </summary>
        public bool SaveDayWorkContractor(DayWorkContractor dwc)
        {
            try
            {
                // The work, contractor and date together act as the natural key that stops
                // duplicates.
                DayWorkContractor d = db.DayWorkContractor.Where(m => m.PlanDate == dwc.PlanDate && m.ContractorId == dwc.ContractorId && m.WorkId == dwc.WorkId).FirstOrDefault();
                int save = 0;
                if (d == null)
                {
                    try
                    {
                        // A fresh entity is inserted instead of the argument. The assignment is
                        // also stored in `d` so that the catch block can detach it.
                        db.DayWorkContractor.Add(d = new DayWorkContractor()
                        {
                            ContractorId = dwc.ContractorId,
                            PlanDate = dwc.PlanDate,
                            Status = dwc.Status,
                            WorkId = dwc.WorkId
                        });
                        save = db.SaveChanges();
                    }
                    catch
                    {
                        // The catch detaches the failed insert and does not rethrow, so `save`
                        // stays 0 and the method returns false.
                        db.DayWorkContractor.Remove(d);
                    }
                }
                else
                {
                    // An existing row counts as success without any write.
                    save = 1;
                }
                return save > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Day assignment used from the mobile path. It first makes sure the contractor is linked
        /// to the work, adding an active link and syncing its workers when missing, then delegates
        /// to SaveDayWorkContractor.
        /// </summary>
        public bool SaveDayWorkContractorForMobile(DayWorkContractor dwc)
        {
            try
            {
                // A link for the contractor or one of its ParentId children counts as existing. In
                // that case no link or worker sync is done.
                var contractors = db.WorkContractor.Where(m => m.WorkId == dwc.WorkId && (m.ContractorId == dwc.ContractorId || m.ParentId == dwc.ContractorId)).FirstOrDefault();
                if (contractors == null)
                {
                    WorkContractor wc = new WorkContractor()
                    {
                        ContractorId = dwc.ContractorId,
                        WorkId = dwc.WorkId,
                        isactive = true
                    };
                    db.WorkContractor.Add(wc);
                    if (db.SaveChanges() > 0)
                    {
                        string query = "DELETE FROM workworker WHERE workid = {0} and WorkerId IN ((SELECT WorkerId FROM worker WHERE SubContractorId = {1})); INSERT INTO `workworker` (`Status`,`WorkId`,`WorkerId`) (SELECT 0, {0}, WorkerId FROM worker WHERE SubContractorId = {1});";
                        // The {0} and {1} placeholders become database parameters filled with the
                        // work id and contractor id. Each placeholder is used twice in the
                        // statement.
                        db.Database.ExecuteSqlRaw(query, dwc.WorkId, dwc.ContractorId);
                    }
                }

                return SaveDayWorkContractor(dwc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes every contractor assignment of a work on one date and returns the number of rows
        /// deleted. Workers' day rows are left as they are.
        /// </summary>
        public int DeleteDayWorkContractors(DayWorkContractor dww)
        {
            try
            {
                string query = $"DELETE FROM dayworkcontractor WHERE WorkId={dww.WorkId} AND PlanDate='{dww.PlanDate.ToString("yyyy-MM-dd")}'";
                int result = db.Database.ExecuteSqlRaw(query);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Runs usp_GetWeekPlanWorks for the given date and maps each row to a Work with id, names,
        /// code and optional color. The list is sorted by Abbreviation in memory.
        /// </summary>
        public List<Work> GetAllWeekPlans(DateTime date)
        {
            try
            {
                var list = new List<Work>();
                string query = $"CALL `usp_GetWeekPlanWorks`('{date.ToString("yyyy-MM-dd")}');";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var result = command.ExecuteReader();
                    Work work = null;
                    while (result.Read())
                    {
                        work = new Work()
                        {
                            WorkId = Convert.ToInt32(result["WorkId"].ToString()),
                            Abbreviation = result["Abbreviation"].ToString(),
                            Alias = result["Alias"].ToString(),
                            DisplayName = result["DisplayName"].ToString(),
                            Code = result["Code"].ToString()
                        };
                        // An empty ColorId column, as a database null reads, leaves ColorId unset.
                        if (!string.IsNullOrEmpty(result["ColorId"].ToString()))
                        {
                            work.ColorId = Convert.ToInt32(result["ColorId"].ToString());
                        }
                        list.Add(work);
                    }
                    result.Close();
                }
                conn.Close();
                // The sort is done here in memory, so the order the procedure returns does not
                // matter.
                return list.OrderBy(m => m.Abbreviation).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same mapping and ordering as the overload above, but calls usp_GetWeekPlanWorksOnly. The
        /// integer argument only selects this overload.
        /// </summary>
        public List<Work> GetAllWeekPlans(DateTime date, int i)
        {
            try
            {
                var list = new List<Work>();
                string query = $"CALL `usp_GetWeekPlanWorksOnly`('{date.ToString("yyyy-MM-dd")}');";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var result = command.ExecuteReader();
                    Work work = null;
                    while (result.Read())
                    {
                        work = new Work()
                        {
                            WorkId = Convert.ToInt32(result["WorkId"].ToString()),
                            Abbreviation = result["Abbreviation"].ToString(),
                            Alias = result["Alias"].ToString(),
                            DisplayName = result["DisplayName"].ToString(),
                            Code = result["Code"].ToString()
                        };
                        if (!string.IsNullOrEmpty(result["ColorId"].ToString()))
                        {
                            work.ColorId = Convert.ToInt32(result["ColorId"].ToString());
                        }
                        list.Add(work);
                    }
                    result.Close();
                }
                conn.Close();
                return list.OrderBy(m => m.Abbreviation).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes one contractor's assignment for a work and date. When a row was actually
        /// deleted, it also deletes that contractor's workers' day rows for the same date. It
        /// returns the number of assignment rows deleted.
        /// </summary>
        public int DeleteDayWorkContractor(DayWorkContractor dww)
        {
            try
            {
                string query = $"DELETE FROM dayworkcontractor WHERE WorkId={dww.WorkId} AND PlanDate='{dww.PlanDate.ToString("yyyy-MM-dd")}' AND ContractorId={dww.ContractorId}";
                int result = db.Database.ExecuteSqlRaw(query);
                // With no assignment deleted, the worker rows are left as they are.
                if (result > 0)
                {
                    DeleteDayWorkWorkers(dww.WorkId, dww.ContractorId, dww.PlanDate);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Delegates to CheckDatePlan with the work id moved to the front. The result is true when
        /// the range does not overlap any existing plan.
        /// </summary>
        public bool CheckValidity(DateTime start, DateTime end, int workId)
        {
            try
            {
                return CheckDatePlan(workId, start, end);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// True when the work has a DayPlan on the same calendar day. Year, month and day are
        /// compared separately, so times are ignored.
        /// </summary>
        public bool IsDayPlannedForWork(DateTime d, int workId)
        {
            try
            {
                return db.DayPlan.Where(m => m.PlanDate.Year == d.Year && m.PlanDate.Month == d.Month && m.PlanDate.Day == d.Day && m.WorkId == workId).Count() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Schedules a work for one day. It makes sure a Plan covers the date, optionally copies
        /// the work's active contractors into day assignments, and adds the DayPlan if the day has
        /// none. Any exception gives false.
        /// </summary>
        public bool SaveDayPlan(DayPlan dayPlan, bool addcontractors = true)
        {
            try
            {
                // When no plan range of the work contains the date, a one-day Plan is created and
                // saved before anything else.
                if (db.Plan.Where(m => m.WorkId == dayPlan.WorkId && m.StartDate <= dayPlan.PlanDate && m.EndDate >= dayPlan.PlanDate).Count() == 0)
                {
                    Entities.Plan plan = new Entities.Plan();
                    plan.WorkId = dayPlan.WorkId;
                    plan.StartDate = dayPlan.PlanDate;
                    plan.EndDate = dayPlan.PlanDate;
                    db.Plan.Add(plan);
                    db.SaveChanges();
                }
                // Counted once, before any contractor is copied. Contractors are only copied when
                // the day had no assignments at all.
                int cont = db.DayWorkContractor.Where(m => m.WorkId == dayPlan.WorkId && m.PlanDate == dayPlan.PlanDate).Count();
                // Callers pass false to schedule the day without assigning contractors.
                if (addcontractors)
                {
                    if (cont == 0)
                    {
                        // Only active links with a contractor id are copied. Each copied
                        // assignment starts with Status 1.
                        foreach (WorkContractor wc in db.WorkContractor.Where(m => m.WorkId == dayPlan.WorkId && m.isactive).ToList())
                        {
                            if (wc.ContractorId.HasValue)
                            {
                                DayWorkContractor dwc = new DayWorkContractor();
                                dwc.PlanDate = dayPlan.PlanDate;
                                dwc.WorkId = dayPlan.WorkId;
                                dwc.Status = 1;
                                dwc.ContractorId = wc.ContractorId.Value;
                                try
                                {
                                    // Each assignment is saved on its own, so one failed insert
                                    // does not stop the other contractors.
                                    db.DayWorkContractor.Add(dwc);
                                    db.SaveChanges();
                                }
                                catch
                                {
                                    // Detaches the failed assignment so the following saves do not
                                    // retry it.
                                    db.DayWorkContractor.Remove(dwc);
                                }
                            }
                        }
                    }
                }
                // The DayPlan is added only if none exists for that calendar day. An existing one
                // still returns true.
                if (db.DayPlan.Where(m => m.PlanDate.Year == dayPlan.PlanDate.Year && m.PlanDate.Month == dayPlan.PlanDate.Month && m.PlanDate.Day == dayPlan.PlanDate.Day && m.WorkId == dayPlan.WorkId).Count() == 0)
                {
                    db.DayPlan.Add(dayPlan);
                    return db.SaveChanges() > 0;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Every failure, including one from the Plan or DayPlan save, is turned into
                // false.
                return false;
            }
        }

        /// <summary>
        /// Lists every contractor linked to the work, for one day. Each entry gets an authorization
        /// status, whether the contractor has a positive count in usp_GetWorkersCountForWorkOnDay
        /// (NotAssist), and whether it has a day assignment (Planned).
        /// </summary>
        public List<SiteContractor> GetContractorsForWorkByDay(int workid, DateTime d)
        {
            try
            {
                List<SiteContractor> result = new List<SiteContractor>();
                // The LEFT JOIN keeps contractors with no assignment that day. Their
                // PlannedContractor column is null, and that is how Planned gets set.
                string query = $@"SELECT wc.ContractorId, s.Name, IFNULL(dwc.Status, 0) AS Status, dwc.ContractorId AS PlannedContractor ,s.CommercialName FROM workcontractor wc 
                                            LEFT JOIN dayworkcontractor dwc ON wc.ContractorId = dwc.ContractorId && dwc.PlanDate = '{d.ToString("yyyy-MM-dd")}' AND dwc.WorkId={workid} 
                                            INNER JOIN subcontractor s ON wc.ContractorId = s.SubContractorId WHERE wc.WorkId = {workid}";

                // Maps contractor id to the count returned by the procedure. Dictionary.Add throws
                // if the procedure returns the same contractor twice.
                var availableBySubcontractor = new Dictionary<int, int>();
                string innerquery = $"CALL `usp_GetWorkersCountForWorkOnDay`({workid},'{d.ToString("yyyy-MM-dd")}');";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = innerquery;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        // The procedure's first two columns are read by position, as contractor id
                        // and then count.
                        availableBySubcontractor.Add(int.Parse(res[0].ToString()), int.Parse(res[1].ToString()));
                    }
                }
                conn.Close();

                // The connection was closed after the procedure call and is opened again here for
                // the second command.
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    conn.Open();
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        SiteContractor item;
                        int contractorId = int.Parse(res["ContractorId"].ToString());

                        // NotAssist is true only when the contractor has a count above 0. For
                        // example, a count of 2 gives true, while 0 or no entry gives false.
                        item = new SiteContractor()
                        {
                            ContractorId = contractorId,
                            ContractorName = res["Name"].ToString(),
                            Status = _authDAO.AuthorizeContractor(contractorId, workid),
                            BusinessName = res["CommercialName"].ToString(),
                            NotAssist = availableBySubcontractor.Count > 0 && availableBySubcontractor.ContainsKey(contractorId) && availableBySubcontractor[contractorId] > 0
                        };
                        // A null PlannedContractor reads as an empty string, so Planned is only
                        // set for contractors that have an assignment that day.
                        if (!string.IsNullOrEmpty(res["PlannedContractor"].ToString()))
                        {
                            item.Planned = true;
                        }
                        result.Add(item);

                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Lists only the contractors that have a day assignment for the work on the given date.
        /// The entries have the same shape as in GetContractorsForWorkByDay, but the counts come
        /// from usp_GetAssistWorkersCountForWorkOnDay.
        /// </summary>
        public List<SiteContractor> GetPlannedContractorsForWorkByDate(int workid, DateTime d)
        {
            try
            {
                List<SiteContractor> result = new List<SiteContractor>();
                // The join starts from DayWorkContractor, so every row has PlannedContractor set
                // and every entry is marked Planned.
                string query = $@"SELECT C.SubContractorId AS ContractorId, C.Name, IFNULL(DWC.Status, 0) AS Status, DWC.ContractorId AS PlannedContractor, C.CommercialName
                                                FROM DayWorkContractor DWC JOIN SubContractor C ON DWC.ContractorId = C.SubContractorId
                                                WHERE DWC.PlanDate = '{d.ToString("yyyy-MM-dd")}' AND DWC.WorkId = {workid};";
                // Contractor id to count from the procedure. As above, a repeated contractor id
                // makes Add throw.
                var availableBySubcontractor = new Dictionary<int, int>();
                string innerquery = $"CALL `usp_GetAssistWorkersCountForWorkOnDay`({workid},'{d.ToString("yyyy-MM-dd")}');";  
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = innerquery;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        availableBySubcontractor.Add(int.Parse(res[0].ToString()), int.Parse(res[1].ToString()));
                    }
                }
                conn.Close();

                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    conn.Open();
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        SiteContractor item;
                        int contractorId = int.Parse(res["ContractorId"].ToString());

                        // NotAssist is the opposite of the test in GetContractorsForWorkByDay. It
                        // is true when the contractor has no count above 0, so a count of 3 gives
                        // false and no entry gives true.
                        item = new SiteContractor()
                        {
                            ContractorId = contractorId,
                            ContractorName = res["Name"].ToString(),
                            Status = _authDAO.AuthorizeContractor(contractorId, workid),
                            BusinessName = res["CommercialName"].ToString(),
                            NotAssist = !(availableBySubcontractor.Count > 0 && availableBySubcontractor.ContainsKey(contractorId) && availableBySubcontractor[contractorId] > 0)
                        };
                        if (!string.IsNullOrEmpty(res["PlannedContractor"].ToString()))
                        {
                            item.Planned = true;
                        }
                        result.Add(item);

                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        
        /// <summary>
        /// Returns the ids of the contractors assigned to the work on that date, in ascending
        /// order.
        /// </summary>
        public List<int> GetContractorsForWorkDay(int workid, DateTime workday)
        {
            try
            {
                List<int> result = new List<int>();
                string query = $@"SELECT ContractorId FROM dayworkcontractor WHERE PlanDate = '{workday.ToString("yyyy-MM-dd")}' AND WorkId = {workid} ORDER BY ContractorId;";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        result.Add(Convert.ToInt32(res[0].ToString()));
                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Collects contact e-mails, filtered by contractor and work when the matching id is
        /// positive and sorted by address. Any error returns null instead of throwing.
        /// </summary>
        public string[] GetInformEmailList(int contractorId, int workId)
        {
            try
            {
                List<string> mails = new List<string>();
                string query = "";
                // The filter depends on which ids are positive. For example, contractor 5 with
                // work 0 uses the contractor-only query, and 0 with 0 returns every address.
                if (contractorId > 0 && workId > 0)
                    query = $"SELECT email FROM contactemail WHERE contractorId = {contractorId} AND workid = {workId} ORDER BY email;";
                else if (contractorId > 0)
                    query = $"SELECT email FROM contactemail WHERE contractorId = {contractorId} ORDER BY email;";
                else if (workId > 0)
                    query = $"SELECT email FROM contactemail WHERE workid = {workId} ORDER BY email;";
                else
                    query = $"SELECT email FROM contactemail ORDER BY email;";

                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        mails.Add(res[0].ToString());
                    }
                    res.Close();
                }
                conn.Close();
                return mails.ToArray();
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Checks a role-2 user by code and password. On a match it returns every distinct DayPlan
        /// date as a yyyy-MM-dd string. Otherwise it returns a single "Invalid user" entry. A valid
        /// user with no day plans gets an empty list.
        /// </summary>
        public List<string> ValidateLogin(string username, string password)
        {
            try
            {
                List<string> result = new List<string>();
                if (db.User.Where(m => m.RoleId == 2 && m.Code == username && m.Password == password).FirstOrDefault() != null)
                {
                    // DISTINCT over every DayPlan, with no filter by work or user.
                    string query = $"SELECT DISTINCT(PlanDate) FROM dayplan;";
                    DateTime sdate = DateTime.Now;
                    var conn = db.Database.GetDbConnection();
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = query;
                        var res = command.ExecuteReader();
                        while (res.Read())
                        {
                            sdate = Convert.ToDateTime(res[0].ToString());
                            result.Add(sdate.ToString("yyyy-MM-dd"));
                        }
                        res.Close();
                    }
                    conn.Close();
                }
                else
                {
                    // Callers can tell a failed check by this single entry, because a valid result
                    // only contains date strings.
                    result.Add("Invalid user");
                }
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists the works that have a DayPlan on the given date, in ascending WorkId order, with a
        /// null Status read as 0.
        /// </summary>
        public List<Work> GetSitesByDayold(DateTime workday)
        {
            try
            {
                List<Work> result = new List<Work>();
                string query = $@"SELECT w.* FROM dayplan dp
                                             INNER JOIN work w ON dp.WorkId=w.WorkId
                                             WHERE dp.PlanDate= '{workday.ToString("yyyy-MM-dd")}' order by WorkId  ASC";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        Work work = new Work()
                        {
                            WorkId = int.Parse(res["WorkId"].ToString()),
                            Abbreviation = res["Abbreviation"].ToString(),
                            Alias = res["Alias"].ToString(),
                            Code = res["Code"].ToString(),
                            Status = !string.IsNullOrEmpty(res["Status"].ToString()) ? int.Parse(res["Status"].ToString()) : 0,
                            DisplayName = res["DisplayName"].ToString()
                        };
                        result.Add(work);
                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Lists the works day-planned on the given date, sorted by Code. A work whose Expiration
        /// is before today is reported with Status 0, whatever its stored status is.
        /// </summary>
        public List<Work> GetSitesByDay(DateTime workday, int excount)
        {
            try
            {
                List<Work> result = new List<Work>();
                string query = $@"SELECT w.* FROM dayplan dp
                                             INNER JOIN work w ON dp.WorkId=w.WorkId
                                             WHERE dp.PlanDate= '{workday.ToString("yyyy-MM-dd")}' order by WorkId  ASC";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    DateTime today = DateTime.Now;
                    today = today.AddDays(excount);
                    while (res.Read())
                    {
                        // A null Expiration gives a null DateTime?. The comparison below is then
                        // false, and the stored status is kept.
                        DateTime? exp = res["Expiration"] as DateTime?;
                        int status = !string.IsNullOrEmpty(res["Status"].ToString()) ? int.Parse(res["Status"].ToString()) : 0;
                        // For example, a work with stored Status 2 and an Expiration of yesterday
                        // is returned with Status 0.
                        if (exp < DateTime.Today )
                        {
                            status = 0;
                        }
                        Work work = new Work()
                        {
                            WorkId = int.Parse(res["WorkId"].ToString()),
                            Abbreviation = res["Abbreviation"].ToString(),
                            Alias = res["Alias"].ToString(),
                            Code = res["Code"].ToString(),
                            Status = status,
                            DisplayName = res["DisplayName"].ToString()
                        };
                        result.Add(work);
                    }
                    res.Close();
                }
                conn.Close();
                // The SQL sorts by WorkId, but this in-memory sort by Code sets the final order.
                return result.OrderBy(u => u.Code).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists the works with no DayPlan on the given date, all with Status 0, sorted by Code in
        /// memory.
        /// </summary>
        public List<Work> GetNotAddedSitesByDay(DateTime workday)
        {
            try
            {
                List<Work> result = new List<Work>();
                // Any work at all without a DayPlan that day is included, whatever its status or
                // expiration.
                string query = $@"SELECT * FROM work WHERE workid NOT IN (SELECT workid FROM dayplan WHERE PlanDate= '{workday.ToString("yyyy-MM-dd")}') order by WorkId  ASC";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        Work work = new Work()
                        {
                            WorkId = int.Parse(res["WorkId"].ToString()),
                            Abbreviation = res["Abbreviation"].ToString(),
                            Alias = res["Alias"].ToString(),
                            Code = res["Code"].ToString(),
                            Status = 0,
                            DisplayName = res["DisplayName"].ToString()
                        };
                        result.Add(work);
                    }
                    res.Close();
                }
                conn.Close();
                return result.OrderBy(u => u.Code).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the contractors assigned to the work on the date, each as a SubContractor with
        /// only the id and a name set.
        /// </summary>
        public List<SubContractor> GetAssignedContractorsForWorkDay(int workid, DateTime workday)
        {
            try
            {
                List<SubContractor> result = new List<SubContractor>();
                string query = $@"SELECT dwc.ContractorId, s.Abbreviation FROM dayworkcontractor dwc
                                               INNER JOIN subcontractor s ON dwc.ContractorId = s.SubContractorId
                                               WHERE PlanDate = '{workday.ToString("yyyy-MM-dd")}' AND WorkId = {workid};";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        // Name is filled from the subcontractor's Abbreviation column, not from
                        // its Name column.
                        SubContractor contractor = new SubContractor()
                        {
                            SubContractorId = Convert.ToInt32(res["ContractorId"].ToString()),
                            Name = res["Abbreviation"].ToString()
                        };
                        result.Add(contractor);
                    }
                    res.Close();
                }
                conn.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the Planned flag of one day-worker row by id. A non-positive id does nothing and
        /// returns false. Otherwise it returns true without checking whether a row matched.
        /// </summary>
        public bool SaveDayPlanWorkWorker(int dwpid, bool planned)
        {
            try
            {
                bool result = false;
                if (dwpid > 0)
                {
                    // The bool is written as True or False, which MySQL reads as boolean literals.
                    string query = $"UPDATE dayworkworker SET Planned={planned} WHERE DayWorkPlanId={dwpid}";
                    db.Database.ExecuteSqlRaw(query);
                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets a worker's Planned flag for a day, creating whatever is missing. It updates the day
        /// row when its id is known, inserts one when the WorkWorker link is known, and otherwise
        /// creates the link and then the day row. Any error gives false.
        /// </summary>
        public bool SaveDayPlanWorkWorkerFix(int dwpid, bool planned, int workid, int workworkerid, string plandate, int worker = 0)
        {
            try
            {
                bool result = false;
                // Update path. The change goes straight to the database, and the SaveChanges that
                // follows only writes changes still pending in the context.
                if (dwpid > 0)
                {
                    string query = $"UPDATE dayworkworker SET Planned={planned} WHERE DayWorkPlanId={dwpid}";
                    db.Database.ExecuteSqlRaw(query);
                    db.SaveChanges();
                    result = true;
                }
                else if (workworkerid > 0)
                {
                    // plandate is parsed with the current culture's date rules. New rows always
                    // start with AssistStatus false.
                    DayWorkWorker dww = new DayWorkWorker()
                    {
                        WorkId = workid,
                        Planned = planned,
                        WorkWorkerId = workworkerid,
                        PlanDate = DateTime.Parse(plandate),
                        AssistStatus = false
                    };
                    try
                    {
                        db.DayWorkWorker.Add(dww);
                    }
                    catch
                    {
                        db.DayWorkWorker.Remove(dww);
                    }
                    db.SaveChanges();
                    result = true;
                }
                else
                {
                    // No link yet. A WorkWorker with Status 0 is created for the given worker id
                    // (0 when the argument is left out) and saved first, so its generated id can
                    // be used by the day row.
                    WorkWorker ww = new WorkWorker()
                    {
                        WorkId = workid,
                        Status = 0,
                        WorkerId = worker,
                        CategoryName = null
                    };
                    db.WorkWorker.Add(ww);
                    db.SaveChanges();
                    DayWorkWorker dww = new DayWorkWorker()
                    {
                        WorkId = workid,
                        Planned = planned,
                        WorkWorkerId = ww.WorkWorkerId,
                        PlanDate = DateTime.Parse(plandate),
                        AssistStatus = false
                    };
                    db.DayWorkWorker.Add(dww);
                    db.SaveChanges();
                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Errors from any path, including a bad plandate string, are returned as false.
                return false;
            }
        }

        /// <summary>
        /// Records assistance on one day-worker row: the status flag and who set it. It returns
        /// true when a row was updated.
        /// </summary>
        public bool AssistDayPlanWorkWorker(int dwpid, bool assist, string assistedby)
        {
            try
            {
                string query = "UPDATE dayworkworker SET AssistStatus={0}, AssistedBy={1} WHERE DayWorkPlanId={2}";

                // Values are passed as parameters. A null assistedby is stored as an empty string.
                return db.Database.ExecuteSqlRaw(query, assist, assistedby ?? string.Empty, dwpid) > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists the works where the contractor has an active link. With isUserContractor, it only
        /// keeps works where the contractor has a day assignment today or later, without
        /// duplicates. Each Work also carries the link's ParentId and the contractor's type.
        /// </summary>
        public List<Work> ListWorkByContractor(int contractorId, bool isUserContractor = false)
        {
            try
            {
                List<Work> retVal = new List<Work>();
                // Columns are read by position below. WorkId appears twice (positions 0 and 1), so
                // changing this select list means changing every index in the mapping too.
                string query = "SELECT w.WorkId, wc.WorkId, w.Abbreviation, c.SubContractorId, wc.ContractorId, w.Alias, c.Name, w.ColorId, wc.ParentId, c.SubContractorType,w.DisplayName,w.Code"
                + " FROM work w join workcontractor wc on w.workid = wc.workid join subcontractor c on c.subcontractorid = wc.contractorid"
                + " where c.SubContractorId = " + contractorId.ToString() + " AND wc.isactive = true";
                // The join with dayworkcontractor can repeat a work once per assigned day, which
                // is why this variant uses DISTINCT.
                if (isUserContractor)
                {
                    query = "SELECT distinct w.WorkId, wc.WorkId, w.Abbreviation, c.SubContractorId, wc.ContractorId, w.Alias, c.Name, w.ColorId, wc.ParentId, c.SubContractorType,w.DisplayName,w.Code"
                        + " FROM work w join workcontractor wc on w.workid = wc.workid join subcontractor c on c.subcontractorid = wc.contractorid join dayworkcontractor dwc on dwc.contractorid = c.subcontractorid and dwc.workid = wc.workid"
                        + " where c.SubContractorId = " + contractorId.ToString() + " AND dwc.PlanDate >= '" + DateTime.Today.ToString("yyyy-MM-dd") + "' AND wc.isactive = true";
                }
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        // Positions used: 0 id, 2 Abbreviation, 5 Alias, 7 ColorId, 8 ParentId, 9
                        // SubContractorType (stored in freelancer), 10 DisplayName, 11 Code.
                        // Database nulls become null for the three nullable ones.
                        Work w = new Work
                        {
                            WorkId = Convert.ToInt32(res[0].ToString()),
                            Abbreviation = res[2].ToString(),
                            Code = res[11].ToString(),
                            DisplayName = res[10].ToString(),
                            Alias = res[5].ToString(),
                            ColorId = res[7] == DBNull.Value ? (int?)null : int.Parse(res[7].ToString()),
                            parentId = res[8] == DBNull.Value ? (int?)null : int.Parse(res[8].ToString()),
                            freelancer = res[9] == DBNull.Value ? (int?)null : int.Parse(res[9].ToString())
                        };
                        retVal.Add(w);
                    }
                    res.Close();
                }
                conn.Close();
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds one contractor link with its Work loaded. It looks up a specific work when workid
        /// is positive, otherwise the first link whose work ends today or later for user
        /// contractors, otherwise any first link. It returns null when nothing matches.
        /// </summary>
        public WorkContractor GetWorkByContractor(int contractorId, int workid, bool isUserContractor = false)
        {
            try
            {
                WorkContractor retVal = new WorkContractor();
                // Every branch replaces the empty WorkContractor created above, so the caller gets
                // null rather than an empty object when nothing matches.
                if (workid > 0)
                {
                    retVal = db.WorkContractor.Include(m => m.Work).Where(m => m.ContractorId == contractorId && m.WorkId == workid).FirstOrDefault();
                }
                else if (isUserContractor)
                {
                    // A work with a null EndDate fails this comparison and is skipped.
                    retVal = db.WorkContractor.Include(m => m.Work).Where(m => m.ContractorId == contractorId && m.Work.EndDate >= DateTime.Today).FirstOrDefault();
                }
                else
                {
                    retVal = db.WorkContractor.Include(m => m.Work).Where(m => m.ContractorId == contractorId ).FirstOrDefault();
                }

                return retVal;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Joins the names of every contractor linked to the work into one string, each followed by
        /// ", ". For example, two contractors A and B give "A, B, ", and none gives an empty
        /// string.
        /// </summary>
        public string GetContractorsForWork(int workId)
        {
            try
            {
                string query = @"SELECT Name FROM workcontractor wc INNER JOIN subcontractor s ON wc.ContractorId = s.SubContractorId WHERE workid=" + workId.ToString();
                string retVal = "";
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        // Inactive links are included too, because the query does not filter on
                        // isactive.
                        retVal += res[0].ToString() + ", ";
                    }
                    res.Close();
                }
                conn.Close();
                return retVal;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Sets the work's Status to 1 and, when exp is given, also its Expiration date. It returns
        /// true when a row was updated.
        /// </summary>
        public bool WorkToExecution(int workId, DateTime? exp = null)
        {
            try
            {
                string query = $"UPDATE work SET Status=1 WHERE WorkId={workId};";
                if (exp != null)
                {
                    query = $"UPDATE work SET Status=1,Expiration='{exp.Value.ToString("yyyy-MM-dd")}' WHERE WorkId={workId};";
                }

                return db.Database.ExecuteSqlRaw(query) > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the work's Status to the given value (0 by default) and returns true when a row was
        /// updated.
        /// </summary>
        public bool WorkToStatus(int workId, int status = 0)
        {
            try
            {
                string query = $"UPDATE work SET Status={status} WHERE WorkId={workId};";
                return db.Database.ExecuteSqlRaw(query) > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Detaches a contractor from a work, children first. It deletes the contractor's future
        /// unconfirmed day assignments, deactivates the link, deletes the link when eliminate is
        /// true, and deactivates its documents for the work.
        /// </summary>
        public bool DeleteWorkContractor(int workId, int contractorId, bool eliminate = true)
        {
            try
            {
                // Child links are the rows whose ParentId is this contractor. A null child
                // ContractorId becomes 0 before the recursive call.
                List<int> childs = db.WorkContractor.Where(m => m.WorkId == workId && m.ParentId == contractorId).Select(m => m.ContractorId ?? 0).ToList();
                int result = 0;
                // Each child goes through the same steps, recursively, before the parent's rows
                // are touched.
                foreach (int child in childs)
                {
                    DeleteWorkContractor(workId, child, eliminate);
                }

                string date = DateTime.Today.ToString("yyyy-MM-dd");
                // Only assignments dated after today with Status 0 are deleted. Today's rows, past
                // rows and confirmed ones stay.
                string query = $"DELETE FROM dayworkcontractor WHERE WorkId={workId} AND ContractorId={contractorId} AND PlanDate>'{date}' AND Status=0;";
                result = db.Database.ExecuteSqlRaw(query);

                query = $"UPDATE workcontractor SET isactive=0 WHERE WorkId={workId} AND ContractorId={contractorId};";
                result = db.Database.ExecuteSqlRaw(query);

                // With eliminate false the link row stays but is inactive. With true it is deleted
                // after being deactivated.
                if (eliminate)
                {
                    query = $"DELETE FROM workcontractor WHERE WorkId={workId} AND ContractorId={contractorId};";
                    result = db.Database.ExecuteSqlRaw(query);
                }

                query = $"UPDATE subcontractordocument SET active = false WHERE WorkId={workId} AND SubContractorId={contractorId};";
                // The return value adds the document count to the count from the last link
                // statement. The day-assignment and child counts are not included.
                result += db.Database.ExecuteSqlRaw(query);
                return result > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Deletes the day rows of one contractor's workers for a work and date. It first selects
        /// them through their WorkWorker and Worker joins, then deletes each by DayWorkPlanId.
        /// </summary>
        public bool DeleteDayWorkWorkers(int workId, int contractorId, DateTime plandate)
        {
            try
            {
                // Selects every dayworkworker column. The loop below uses only column 0 as the row
                // id.
                string query = $@"select dww.* from dayworkworker dww
                                               inner join workworker ww on dww.WorkWorkerId = ww.WorkWorkerId
                                               inner join worker w on ww.WorkerId = w.WorkerId
                                               where plandate = '{plandate.ToString("yyyy-MM-dd")}' && dww.workid = {workId} && w.SubContractorId = {contractorId};";
                List<int> workers = new List<int>();
                var conn = db.Database.GetDbConnection();
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    var res = command.ExecuteReader();
                    while (res.Read())
                    {
                        // The value in column 0 is the key used by the deletes, so this depends on
                        // DayWorkPlanId being the table's first column.
                        workers.Add(int.Parse(res[0].ToString()));
                    }
                    res.Close();
                }
                conn.Close();
                int result = 0;
                // Each row is deleted by its own statement. Only the last statement's count ends
                // up in `result`, so the method returns true if the final delete removed a row.
                foreach (int i in workers)
                {
                    result = db.Database.ExecuteSqlRaw("delete from dayworkworker where DayWorkPlanId=" + i.ToString());
                }
                return result > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes one day from a work's schedule. It deletes that day's worker rows, contractor
        /// assignments and DayPlan, then splits the Plan that covered the day into the parts before
        /// and after it.
        /// </summary>
        public bool DeleteDayPlan(int workId, DateTime planDate)
        {
            try
            {
                // Three deletes are sent as one batch, children first: worker rows, then
                // contractor assignments, then the day plan.
                string query = $@"DELETE FROM dayworkworker WHERE WorkId={workId} AND PlanDate='{planDate.ToString("yyyy-MM-dd")}'; 
                                               DELETE FROM dayworkcontractor WHERE WorkId={workId} AND PlanDate='{planDate.ToString("yyyy-MM-dd")}';
                                               DELETE FROM dayplan WHERE WorkId={workId} AND PlanDate='{planDate.ToString("yyyy-MM-dd")}';";
                int result = db.Database.ExecuteSqlRaw(query);
                // Takes the plan with the earliest start among those whose range contains the
                // removed day.
                Entities.Plan plan = db.Plan.Where(m => m.WorkId == workId).OrderBy(m => m.StartDate).Where(m => m.StartDate <= planDate && m.EndDate >= planDate)
                    .FirstOrDefault();
                if (plan != null)
                {
                    // The original end is kept so the part after the removed day can be rebuilt.
                    DateTime end = plan.EndDate.Value;
                    // The covering plan is cut to end the day before. For example, a plan on days
                    // 10–15 with day 12 removed becomes 10–11.
                    plan.EndDate = planDate.AddDays(-1);
                    // Removing the first day of a plan leaves an end before its start, so that
                    // plan is removed. Days 10–15 with day 10 removed loses the original plan.
                    if (plan.EndDate < plan.StartDate) db.Plan.Remove(plan);
                    result = db.SaveChanges();
                    // The remainder starts the day after the removed day. In the example that
                    // gives 13–15, or 11–15 when day 10 was removed.
                    Entities.Plan plan1 = new Entities.Plan()
                    {
                        WorkId = workId,
                        StartDate = planDate.AddDays(1),
                        EndDate = end
                    };
                    // Removing the last day leaves nothing after it. With day 15 removed from
                    // 10–15, start 16 is after end 15 and no new plan is added.
                    if (plan1.StartDate <= end) db.Plan.Add(plan1);
                    result += db.SaveChanges();
                }
                return result > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
         
        /// <summary>
        /// True when the work has any contractor assignment on exactly that date value. Any error,
        /// including a null work, gives false.
        /// </summary>
        public bool HasPlan(Work w, DateTime d) {
            try
            {
                // Compared with plain equality, so the time part of d must match the stored
                // PlanDate.
                DayWorkContractor plan = db.DayWorkContractor.Where(m => m.PlanDate == d && m.WorkId == w.WorkId).FirstOrDefault();
                if (plan == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// True when the contractor has no link to the work. When it does have one, true when the
        /// work has at most one Plan, and false when it has two or more.
        /// </summary>
        public bool IsInitialWokAssignment(int workId, int contractorId)
        {
            try
            {
                WorkContractor wc = db.WorkContractor.Where(c => c.WorkId == workId && c.ContractorId == contractorId).FirstOrDefault();
                if (wc != null)
                {
                    int pcount = db.Plan.Where(p => p.WorkId == workId).Count();
                    // The plan count covers all of the work's plans, whoever they belong to. For
                    // example, 0 or 1 plans give true and 2 give false.
                    return pcount == 1 || pcount == 0;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the plan with the given id, or null when there is none.
        /// </summary>
        public Entities.Plan GetPlanById(int planId)
        {
            try
            {
                return db.Plan.Where(p => p.PlanId == planId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shape of the TopBar object in the JSON configuration, with three integer properties
        /// filled by name when the file is read.
        /// </summary>
        private class ColorTheme
        {
            public int R { get; set; }
            public int G { get; set; }
            public int B { get; set; }
        }

        /// <summary>
        /// Target type for the JSON in wwwroot/OtherConfiguration.json, deserialized with
        /// Newtonsoft.Json in DeleteEmptyWork. A missing property keeps its default value.
        /// </summary>
        private class OtherConfig
        {
            public ColorTheme TopBar { get; set; }
            public int Port { get; set; }
            /// <summary>
            /// Integer read from the configuration in DeleteEmptyWork. A missing property reads as
            /// 0.
            /// </summary>
            public int ExpireAlert { get; set; }
        }
    }
}
