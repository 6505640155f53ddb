/*
 * Builds report data sets from the planning tables (dayworkworker, workworker, worker,
 * subcontractor, work, note, authpaylog and dayworkcontractor) and returns them as lists or
 * dictionaries of view models. Most methods follow one path: work out the from and to dates, put
 * SQL text together, open the context's DbConnection, read the rows with a data reader, and fold
 * them into entries keyed by a dd/MM/yyyy date string and a subcontractor. GetNotes supplies
 * per-day note text to the assistance and note reports, and those reports look it up with the same
 * date-key format. The authorization reports first ask AuthorizeDAO for each worker's status and
 * write it into workworker.Status, and only then run the grouping query that reads that column, so
 * the update must come before the select. The two Excel methods build, for each worker or
 * subcontractor, one cell per calendar day, and fill the cells with abbreviations joined by "/".
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// The db context and Configuration used throughout come from BaseDAO. Each method opens its
    /// own connection, reads everything it needs, and closes it before returning.
    /// </summary>
    public class ReportDAO : BaseDAO
    {
        /// <summary>
        /// Computes a worker's authorization status for the three authorization reports; the
        /// integer it returns is what they write to workworker.Status or count directly.
        /// </summary>
        private readonly AuthorizeDAO authDAO;
        /// <summary>
        /// Used only by GetWorkersAuthorizationReportNew, to fetch day records and the workers of a
        /// subcontractor on a work.
        /// </summary>
        private readonly WorkerDAO workerDAO;
        /// <summary>
        /// Used only by GetWorkersAuthorizationReportNew, for the contractors of a work day and a
        /// work's display name.
        /// </summary>
        private readonly WorkDAO workDAO;
        /// <summary>
        /// Used only by GetWorkersAuthorizationReportNew, to label entries by subcontractor
        /// abbreviation when a single work is requested.
        /// </summary>
        private readonly ContractistesDAO contractistesDAO;
        /// <summary>
        /// Each helper DAO is built from the same IConfiguration that is passed to the base class.
        /// </summary>
        public ReportDAO(IConfiguration configuration) : base(configuration)
        {
            this.authDAO = new AuthorizeDAO(configuration);
            this.workerDAO = new WorkerDAO(configuration);
            this.workDAO = new WorkDAO(configuration);
            this.contractistesDAO = new ContractistesDAO(configuration);
        }

        /// <summary>
        /// Splits on commas, trims each piece, keeps only the pieces int.TryParse accepts, and
        /// joins them again. For example " 3, x,12 ,4a" becomes "3,12", and "-5" is kept because
        /// TryParse accepts a sign. Null or empty input comes back unchanged. Input with no valid
        /// piece gives an empty string, which the callers then place inside IN ( ).
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return ids;
            return string.Join(",", ids.Split(',').Select(x => x.Trim()).Where(x => int.TryParse(x, out _)));
        }

        /// <summary>
        /// Uses command.CreateParameter so the parameter matches whatever provider the context's
        /// connection uses. A null value is stored as DBNull.Value, so the database receives SQL
        /// NULL.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Returns one entry per distinct AssistedBy value among the rows of the listed works in
        /// the date range where Planned or AssistStatus is positive. IFNULL makes a missing flag
        /// count as 0. Example: three rows with AssistedBy "X", Planned 1,0,1 and AssistStatus
        /// 0,1,1 give PlannedCount 2, AssistanceCount 2 and AssistedByCount 3.
        /// </summary>
        public List<AttendanceReportViewModel> GetAttendanceReport(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {

                var report = new List<AttendanceReportViewModel>();
                var item = new AttendanceReportViewModel();
                // A missing date falls back to DateTime.Now. Only the yyyy-MM-dd part reaches the
                // SQL, so the time of day is dropped, and with both dates missing the range covers
                // today only.
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);
                // The work ids pass through ToSafeIdList and the dates through a fixed yyyy-MM-dd
                // format before they are put into the text. The BETWEEN covers both end dates.
                string mysqlSelect = $@"SELECT sum(IFNULL(Planned,0)) as PlannedWorkers, sum(IFNULL(AssistStatus,0)) as NonPlannedWorkers,AssistedBy ,Count(AssistedBy) as AssistedCount
                                        FROM dayworkworker 
                                        WHERE (AssistStatus>0 OR Planned>0) AND WorkId in ( {ToSafeIdList(searchCriteria.WorkIdsWithCommas)}) AND PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                        Group by AssistedBy
                                        ORDER BY AssistedBy;";

                // The using block disposes the context's connection after the reader loop.
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();

                        while (result.Read())
                        {
                            // Each count is read through its string form and Int32.Parse, so a
                            // value whose text is not a whole number throws FormatException, which
                            // the catch then rethrows. A NULL AssistedBy group converts through
                            // DBNull.ToString to an empty string.
                            item = new AttendanceReportViewModel
                            {
                                PlannedCount = Int32.Parse(result["PlannedWorkers"].ToString()),
                                AssistanceCount = Int32.Parse(result["NonPlannedWorkers"].ToString()),
                                AssistedBy = result["AssistedBy"].ToString() ?? "v",
                                AssistedByCount = Int32.Parse(result["AssistedCount"].ToString()),
                            };

                            report.Add(item);
                        }
                        // The reader is closed before the connection closes; the connection cannot
                        // run another command while a reader is open on it.
                        result.Close();
                    }
                    connection.Close();
                }

                return report;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds a per-day dictionary for one work. Each day holds one list entry per
        /// subcontractor plus day totals of planned, non-planned and row counts. Note text from
        /// GetNotes is attached when a day's entry is first created.
        /// </summary>
        public Dictionary<string, WorkersAssistanceReportViewModel> GetWorkersAssitanceReport(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {
                // The notes are read completely into a dictionary before the raw connection below
                // is opened, so no EF query runs while the reader is active.
                var days = GetNotes(searchCriteria.WorkId);

                var workersList = new List<WorkersAssistanceModelForList>();
                Dictionary<string, WorkersAssistanceReportViewModel> report = new Dictionary<string, WorkersAssistanceReportViewModel>();
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);
                // The inner select changes NULL flags to 0. Despite their aliases, Assisted is the
                // sum of Planned and AssistCount is the sum of AssistStatus; they feed
                // PlannedWorkers and NonPlannedWorkers. T counts the rows for each (date,
                // subcontractor) group.
                var mysqlSelect = $@"SELECT dww.PlanDate, w.SubContractorId, c.Abbreviation, sum(P) as Assisted, sum(A) as `AssistCount`,Count(dww.WorkWorkerId) as T
                                            FROM (SELECT WorkWorkerId,WorkId,IFNULL(AssistStatus,0) as A,IFNULL(Planned,0) AS P,PlanDate FROM dayworkworker) dww  
                                            INNER JOIN workworker ww ON dww.WorkWorkerId=ww.WorkWorkerId
                                            INNER JOIN worker w ON ww.WorkerId=w.WorkerId
                                            INNER JOIN subcontractor c ON w.SubContractorId=c.SubContractorId
                                            WHERE dww.WorkId={searchCriteria.WorkId.ToString()} AND dww.PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            GROUP BY dww.PlanDate, w.SubContractorId
                                            ORDER BY dww.PlanDate;";
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();


                        while (result.Read())
                        {
                            // The date is read as text, parsed back with the current culture, and
                            // formatted as dd/MM/yyyy, where "/" is the culture's date separator.
                            // The key matches GetNotes' keys because both use this same format
                            // under the same culture.
                            string plandate = Convert.ToDateTime(result["PlanDate"].ToString()).ToString("dd/MM/yyyy");
                            int cid = int.Parse(result["SubContractorId"].ToString());
                            int pL = int.Parse(result["Assisted"].ToString());
                            int pN = int.Parse(result["AssistCount"].ToString());
                            int total = int.Parse(result["T"].ToString());

                            // The query groups by date and subcontractor, so a pair normally
                            // arrives once and the first branch builds it. The else branch runs
                            // only when two rows format to the same day string.
                            var itemForListLocal = workersList.Find(m => m.SubContractorId == cid && m.PlanDate == plandate);
                            if (itemForListLocal == null)
                            {
                                itemForListLocal = new WorkersAssistanceModelForList(Configuration);
                                itemForListLocal.PlanDate = plandate;
                                itemForListLocal.SubContractorId = cid;
                                itemForListLocal.ContractorName = result["Abbreviation"].ToString();
                                itemForListLocal.PlannedWorkers = pL;
                                itemForListLocal.NonPlannedWorkers = pN;
                                itemForListLocal.TotalCount = total;
                                workersList.Add(itemForListLocal);
                            }
                            else
                            {
                                itemForListLocal.PlannedWorkers = pN;
                                itemForListLocal.NonPlannedWorkers = pN;
                                itemForListLocal.TotalCount += pN;
                            }

                            // Set on every row, so the entry carries the requested work whichever
                            // branch produced it.
                            itemForListLocal.WorkId = searchCriteria.WorkId;
                            // The date already has an entry, so this subcontractor is merged into
                            // its list and its numbers are added to the day totals.
                            if (report != null && report.ContainsKey(plandate))
                            {
                                var itemLocal = report.GetValueOrDefault(plandate);
                                // If the day's list already holds this subcontractor, the list is
                                // rebuilt from workersList for this date. Otherwise the entry is
                                // appended.
                                if (itemLocal.WorkersCountByContractors.Where(m => m.SubContractorId == cid && m.PlanDate == plandate).ToList().Count > 0)
                                {
                                    itemLocal.WorkersCountByContractors = workersList.Where(m => m.PlanDate == plandate).ToList();

                                }
                                else
                                {
                                    itemLocal.WorkersCountByContractors.Add(itemForListLocal);
                                }

                                // The totals grow with each subcontractor row. Example:
                                // subcontractor A with 3 planned, 1 non-planned and T 5, then B
                                // with 2, 0 and 4, leave the day at TotalPlanned 5,
                                // TotalNonPlanned 1 and DateByTotal 9.
                                int totalPlanned = itemLocal.TotalPlanned + itemForListLocal.PlannedWorkers;
                                int totalNonPlanned = itemLocal.TotalNonPlanned + itemForListLocal.NonPlannedWorkers;
                                int datebytotal = itemLocal.DateByTotal + itemForListLocal.TotalCount;

                                itemLocal.TotalPlanned = totalPlanned;
                                itemLocal.TotalNonPlanned = totalNonPlanned;
                                itemLocal.DateByTotal = datebytotal;
                                report[plandate] = itemLocal;

                            }
                            else
                            {
                                // First row for this date: the day entry starts with a
                                // single-element list, and its totals start from this
                                // subcontractor's values.
                                var workersByContractor = new List<WorkersAssistanceModelForList>();
                                workersByContractor.Add(itemForListLocal);
                                var item = new WorkersAssistanceReportViewModel();
                                item.WorkersCountByContractors = workersByContractor;
                                int totalPlanned = itemForListLocal.PlannedWorkers;
                                int totalNonPlanned = itemForListLocal.NonPlannedWorkers;
                                int datebytotal = itemForListLocal.TotalCount;

                                // Notes are attached only here, when a day's entry is created. A
                                // note whose date has no dayworkworker row in the range never
                                // appears in this report.
                                if (days != null && days.ContainsKey(plandate))
                                {
                                    item.Notas = days[plandate];
                                }

                                item.TotalPlanned = totalPlanned;
                                item.TotalNonPlanned = totalNonPlanned;
                                item.DateByTotal = datebytotal;
                                report.Add(plandate, item);
                            }
                        }
                        result.Close();
                    }
                    connection.Close();
                }



                return report;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Returns note text for one work, keyed by dd/MM/yyyy, with at most one note per day. Only
        /// notes with KeyId equal to workId and TypeId 5 are read. Every matching note must have a
        /// NoteDate, because .Value on a null date throws InvalidOperationException.
        /// </summary>
        public Dictionary<string, string> GetNotes(int workId)
        {
            Dictionary<string, string> daysWithNotes = new Dictionary<string, string>();

            try
            {
                // This only builds a deferred query. Nothing runs against the database until the
                // foreach below enumerates dict1.
                var mysqlSelect = db.Note.Where(x => x.KeyId == workId && x.TypeId == 5);


                // Distinct removes only identical date and text pairs. Two different notes can
                // still fall on the same day.
                var dict1 = mysqlSelect
                .Select(p => new { p.NoteDate, p.Notes })
                .Distinct()
                .AsEnumerable()
                 .Select(kvp => KeyValuePair.Create(kvp.NoteDate.Value.ToString("dd/MM/yyyy"), kvp.Notes));

                // The HashSet keeps only the first note per date key.
                var noteDateHashset = new HashSet<string>();
                // Enumerating runs the query. It has no ordering, so which note wins for a date
                // with several notes depends on the order the database returns them in.
                foreach (var kvp in dict1)
                {
                    if (noteDateHashset.Add(kvp.Key))
                    {
                        daysWithNotes.Add(kvp.Key, kvp.Value);
                    }
                }
                return daysWithNotes;

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Same grouping by day and subcontractor as the assistance report, but with only the row
        /// count T for each pair. A day enters the result only when GetNotes has a note for it, so
        /// days without notes are left out entirely.
        /// </summary>
        public Dictionary<string, NoteReportModelForList> GetNoteReport(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {
                var days = GetNotes(searchCriteria.WorkId);


                var workersList = new List<WorkersAssistanceModelForList>();
                Dictionary<string, NoteReportModelForList> report = new Dictionary<string, NoteReportModelForList>();
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);
                // T counts the dayworkworker rows for each (date, subcontractor) group in the
                // range. No flags are read here.
                var mysqlSelect = $@"SELECT dww.PlanDate, w.SubContractorId, c.Abbreviation,Count(dww.WorkWorkerId) as T
                                            FROM (SELECT WorkWorkerId,WorkId,PlanDate FROM dayworkworker) dww  
                                            INNER JOIN workworker ww ON dww.WorkWorkerId=ww.WorkWorkerId
                                            INNER JOIN worker w ON ww.WorkerId=w.WorkerId
                                            INNER JOIN subcontractor c ON w.SubContractorId=c.SubContractorId
                                            WHERE dww.WorkId={searchCriteria.WorkId.ToString()} AND dww.PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            GROUP BY dww.PlanDate, w.SubContractorId
                                            ORDER BY dww.PlanDate;";
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();


                        while (result.Read())
                        {
                            string plandate = Convert.ToDateTime(result["PlanDate"].ToString()).ToString("dd/MM/yyyy");
                            int cid = int.Parse(result["SubContractorId"].ToString());
                            int total = int.Parse(result["T"].ToString());

                            // When a pair is seen for the first time, an entry is built with only
                            // its name and count. A repeated pair keeps its first count.
                            var itemForListLocal = workersList.Find(m => m.SubContractorId == cid && m.PlanDate == plandate);
                            if (itemForListLocal == null)
                            {
                                itemForListLocal = new WorkersAssistanceModelForList(Configuration);
                                itemForListLocal.PlanDate = plandate;
                                itemForListLocal.SubContractorId = cid;
                                itemForListLocal.ContractorName = result["Abbreviation"].ToString();
                                itemForListLocal.TotalCount = total;
                                workersList.Add(itemForListLocal);
                            }

                            itemForListLocal.WorkId = searchCriteria.WorkId;
                            // This branch runs only for days that were stored, which means days
                            // with a note. Later subcontractors for that day are merged into its
                            // list.
                            if (report != null && report.ContainsKey(plandate))
                            {
                                var itemLocal = report.GetValueOrDefault(plandate);
                                // A subcontractor already listed for the day causes the list to be
                                // rebuilt from workersList. A new one is appended.
                                if (itemLocal.WorkersCountByContractors.Where(m => m.SubContractorId == cid && m.PlanDate == plandate).ToList().Count > 0)
                                {
                                    itemLocal.WorkersCountByContractors = workersList.Where(m => m.PlanDate == plandate).ToList();

                                }
                                else
                                {
                                    itemLocal.WorkersCountByContractors.Add(itemForListLocal);
                                }


                                report[plandate] = itemLocal;
                            }
                            else
                            {
                                // A first row for a date without a note builds an item that is
                                // dropped. The next row for that date comes here again and is
                                // dropped too, which keeps note-less days out of the result.
                                var workersByContractor = new List<WorkersAssistanceModelForList>();
                                workersByContractor.Add(itemForListLocal);
                                var item = new NoteReportModelForList();
                                item.WorkersCountByContractors = workersByContractor;

                                if (days != null && days.ContainsKey(plandate))
                                {
                                    item.Note = days[plandate];
                                    report.Add(plandate, item);

                                }


                            }
                        }
                        result.Close();
                    }
                    connection.Close();
                }



                return report;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Runs in two phases for one work. It first recomputes each worker's authorization status
        /// and writes it to workworker.Status. It then counts rows per day and subcontractor by
        /// status and by planned flag, and keeps day totals.
        /// </summary>
        public Dictionary<string, WorkersAuthorizationReportViewModel> GetWorkersAuthorizationReport(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {

                int workId = searchCriteria.WorkId;
                var workersWithoutAuth = new List<WorkersAuthorizationModelForList>();
                Dictionary<string, WorkersAuthorizationReportViewModel> report = new Dictionary<string, WorkersAuthorizationReportViewModel>();
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);

                // DISTINCT applies to the whole selected row, not only to the parenthesised
                // WorkerId, so each (WorkerId, SubContractorId, WorkWorkerId) combination in the
                // range appears once.
                string sql = $@"select distinct(w.WorkerId), w.SubContractorId, ww.WorkWorkerId FROM dayworkworker dww
                                            inner join workworker ww on dww.WorkWorkerId=ww.WorkWorkerId
                                            inner join worker w on ww.WorkerId=w.WorkerId
                                            where dww.workid={workId.ToString()} and plandate between '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}';";
                // Holds (WorkWorkerId, status) pairs that are collected while the reader is open
                // and written after it closes.
                var dwws = new List<KeyValuePair<int, int>>();
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = sql;
                        var d = mysqlCommand.ExecuteReader();

                        while (d.Read())
                        {

                            var WorkerId = int.Parse(d["WorkerId"].ToString());
                            var SubCId = int.Parse(d["SubContractorId"].ToString());
                            var WorkWorkerId = int.Parse(d["WorkWorkerId"].ToString());
                            // The status comes from AuthorizeDAO for this worker, subcontractor
                            // and work. It is an integer, stored below as the workworker Status.
                            var authStatus = authDAO.AuthorizeWorker(WorkerId, SubCId, workId);

                            dwws.Add(new KeyValuePair<int, int>(WorkWorkerId, authStatus));

                        }

                        d.Close();
                    }

                    connection.Close();
                }

                // The updates run after the reader and connection are closed, one statement per
                // pair. They must finish before the grouping query below, because that query reads
                // ww.Status.
                foreach (var item in dwws)
                {
                    db.Database.ExecuteSqlRaw("update workworker set Status=" + item.Value.ToString() + " where WorkWorkerId=" + item.Key.ToString());
                }
                ;

                // Each result row is one (date, subcontractor, status, planned) combination. COUNT
                // of an IFNULL expression is never NULL, so AuthCount and PlanCount both equal the
                // number of rows in the group. Example: subcontractor 7 on a day with rows (status
                // 2, planned 1, count 4) and (status 0, planned 0, count 2) ends with Authorized
                // 4, NonAuthorized 2, PlannedWorkers 4 and TotalCount 6.
                string mysqlSelect = $@"SELECT dww.PlanDate, w.SubContractorId, c.Abbreviation, IFNULL(ww.Status,0) as Status, COUNT(IFNULL(ww.Status,0)) as `AuthCount`, IFNULL(dww.Planned,0) as Planned, COUNT(IFNULL(dww.Planned,0)) as `PlanCount`  FROM dayworkworker dww  
                                            INNER JOIN workworker ww ON dww.WorkWorkerId=ww.WorkWorkerId
                                            INNER JOIN worker w ON ww.WorkerId=w.WorkerId
                                            INNER JOIN subcontractor c ON w.SubContractorId=c.SubContractorId
                                            WHERE dww.WorkId={workId.ToString()} AND dww.PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            GROUP BY dww.PlanDate, w.SubContractorId, ww.Status, dww.Planned ORDER BY dww.PlanDate;";

                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();


                        while (result.Read())
                        {
                            string plandate = Convert.ToDateTime(result["PlanDate"].ToString()).ToString("dd/MM/yyyy");
                            int cid = int.Parse(result["SubContractorId"].ToString());


                            // The lookup is keyed by subcontractor and formatted date, so the
                            // several status and planned rows of one pair fold into one entry.
                            var itemForListLocal = workersWithoutAuth.Find(m => m.SubContractorId == cid && m.PlanDate == plandate);
                            var status = int.Parse(result["Status"].ToString());
                            var val = int.Parse(result["AuthCount"].ToString());
                            var plannedVal = int.Parse(result["Planned"].ToString());
                            var plannedCountVal = int.Parse(result["PlanCount"].ToString());
                            // First combination seen for this pair: its count goes into the column
                            // that matches its status. A status other than 0, 1 or 2 is counted
                            // only in TotalCount.
                            if (itemForListLocal == null)                          
                            {

                                itemForListLocal = new WorkersAuthorizationModelForList();
                                itemForListLocal.PlanDate = plandate;
                                itemForListLocal.SubContractorId = cid;
                                itemForListLocal.ContractorName = result["Abbreviation"].ToString();
                                if (status == 0)
                                {
                                    itemForListLocal.NonAuthorizedWorkers = val;
                                }
                                else if (status == 1)
                                {
                                    itemForListLocal.IncidenceAuthorizedWorkers = val;
                                }
                                else if (status == 2)
                                {
                                    itemForListLocal.AuthorizedWorkers = val;
                                }

                                // Only rows with Planned equal to 1 set PlannedWorkers. A later
                                // planned row adds to it.
                                if (plannedVal == 1)
                                {
                                    itemForListLocal.PlannedWorkers = plannedCountVal;                                
                                }

                                // TotalCount counts rows of every status, including any status
                                // outside 0 to 2.
                                itemForListLocal.TotalCount = val;
                                workersWithoutAuth.Add(itemForListLocal);
                            }
                            else
                            {
                                // Later combinations for the same pair add their count to the
                                // matching status column, to PlannedWorkers when planned, and
                                // always to TotalCount.
                                if (status == 0)
                                {
                                    itemForListLocal.NonAuthorizedWorkers += val ;
                                }
                                else if (status == 1)
                                {
                                    itemForListLocal.IncidenceAuthorizedWorkers += val ;
                                }
                                else if (status == 2)
                                {
                                    itemForListLocal.AuthorizedWorkers += val ;
                                }
                                if (plannedVal == 1)
                                {
                                    itemForListLocal.PlannedWorkers += plannedCountVal;
                                }
                                itemForListLocal.TotalCount += val;
                            }

                            // The day exists, so the entry is merged into its list and the day
                            // totals are recomputed from the whole list.
                            if (report != null && report.ContainsKey(plandate))
                            {
                                var itemLocal = report.GetValueOrDefault(plandate);
                                // If the pair is already listed, the list is rebuilt from
                                // workersWithoutAuth for this date. The entries in it were updated
                                // in place above, so the rebuilt list carries the new counts.
                                if (itemLocal.WorkersCountByContractors.Where(m => m.SubContractorId == cid && m.PlanDate == plandate).ToList().Count > 0)
                                {
                                    itemLocal.WorkersCountByContractors = workersWithoutAuth.Where(m => m.PlanDate == plandate).ToList();
                                    
                                }
                                else
                                {
                                    itemLocal.WorkersCountByContractors.Add(itemForListLocal);
                                }

                                report[plandate] = itemLocal;

                                // The day totals are summed again over the list instead of being
                                // incremented. DateByTotal is authorized plus incidence plus
                                // non-authorized, so it leaves out any status outside 0 to 2,
                                // while TotalPlanned sums PlannedWorkers.
                                if (report != null && report.ContainsKey(plandate))
                                {
                                    var rep1 = report.GetValueOrDefault(plandate);
                                    int a = rep1.WorkersCountByContractors.Sum(m => m.AuthorizedWorkers);
                                    int b = rep1.WorkersCountByContractors.Sum(m => m.IncidenceAuthorizedWorkers);
                                    int c = rep1.WorkersCountByContractors.Sum(m => m.NonAuthorizedWorkers);
                                    int datebytotal = rep1.WorkersCountByContractors.Sum(m => m.PlannedWorkers );
                                    int secondDatebytotal = a + b + c;

                                    rep1.TotalAuthorized = a;
                                    rep1.TotalIncidenceAuthorized = b;
                                    rep1.TotalNonAuthorized = c;
                                    rep1.DateByTotal = secondDatebytotal;
                                    rep1.TotalPlanned = datebytotal;

                                }

                            }
                            else
                            {
                                // First row of a new day: the totals are computed over the
                                // one-element list with the same formulas used when merging, so
                                // both paths give the same shape.
                                List<WorkersAuthorizationModelForList> workersByContractor = new List<WorkersAuthorizationModelForList>();
                                workersByContractor.Add(itemForListLocal);
                                var item = new WorkersAuthorizationReportViewModel();
                                item.WorkersCountByContractors = workersByContractor;
                                int a = workersByContractor.Sum(m => m.AuthorizedWorkers);
                                int b = workersByContractor.Sum(m => m.IncidenceAuthorizedWorkers);
                                int c = workersByContractor.Sum(m => m.NonAuthorizedWorkers);
                                int datebytotal = workersByContractor.Sum(m => m.PlannedWorkers);
                                int secondDatebytotal = a + b + c;

                                item.TotalAuthorized = a;
                                item.TotalIncidenceAuthorized = b;
                                item.TotalNonAuthorized = c;
                                item.DateByTotal = secondDatebytotal;
                                item.TotalPlanned = datebytotal;
                                report.Add(plandate, item);

                            }
                        }
                        result.Close();
                    }
                    connection.Close();
                }

                return report;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Covers several works and returns a list that holds at most one view model. Its authList
        /// has one entry per subcontractor abbreviation when WorkId is positive, or one per work
        /// display name when it is not. Statuses are recomputed and written to workworker before
        /// counting, as in the single-work report.
        /// </summary>
        public List<AuthoWorkerViewModel> GetWorkersAuthorizationReport2(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {
                var workersWithoutAuth = new List<AuthoWorker>();
                var report = new List<AuthoWorkerViewModel>();
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);

                // Worker ids come from every work in WorkIdsWithCommas. The status is computed
                // against the row's own work.
                string sql = $@"select distinct(w.WorkerId), w.SubContractorId, ww.WorkWorkerId, ww.WorkId FROM dayworkworker dww
                                            inner join workworker ww on dww.WorkWorkerId=ww.WorkWorkerId
                                            inner join worker w on ww.WorkerId=w.WorkerId
                                            where dww.workid in ({ToSafeIdList(searchCriteria.WorkIdsWithCommas)}) and plandate between '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            ;";
                // Holds (WorkWorkerId, status) pairs from every pass below. A repeated
                // WorkWorkerId only writes the same status again.
                var dwws = new List<KeyValuePair<int, int>>();

                // The query uses WorkIdsWithCommas, not WorkId. WorkId only decides whether this
                // first pass runs.
                if (searchCriteria.WorkId>0)
                {
                    using (var connection = db.Database.GetDbConnection())
                    {
                        connection.Open();
                        using (var mysqlCommand = connection.CreateCommand())
                        {
                            mysqlCommand.CommandText = sql;
                            var d = mysqlCommand.ExecuteReader();

                            while (d.Read())
                            {
                                var WorkerId = int.Parse(d["WorkerId"].ToString());
                                var SubCId = int.Parse(d["SubContractorId"].ToString());
                                var WorkWorkerId = int.Parse(d["WorkWorkerId"].ToString());
                                var authStatus = authDAO.AuthorizeWorker(WorkerId, SubCId, int.Parse(d["WorkId"].ToString()));

                                dwws.Add(new KeyValuePair<int, int>(WorkWorkerId, authStatus));
                            }

                            d.Close();
                        }

                        connection.Close();
                    }
                }                
                // The same query runs once per entry in WorkIds, and again above when WorkId is
                // positive. A WorkWorkerId can therefore be queued several times, with the same
                // status.
                if (searchCriteria.WorkIds != null)
                {
                    // Each pass opens and closes its own connection before the next one starts.
                    foreach (var workId1 in searchCriteria.WorkIds)
                    {
                        using (var connection = db.Database.GetDbConnection())
                        {
                            connection.Open();
                            using (var mysqlCommand = connection.CreateCommand())
                            {
                                mysqlCommand.CommandText = sql;
                                var d = mysqlCommand.ExecuteReader();

                                while (d.Read())
                                {
                                    var WorkerId = int.Parse(d["WorkerId"].ToString());
                                    var SubCId = int.Parse(d["SubContractorId"].ToString());
                                    var WorkWorkerId = int.Parse(d["WorkWorkerId"].ToString());
                                    var authStatus = authDAO.AuthorizeWorker(WorkerId, SubCId, int.Parse(d["WorkId"].ToString()));

                                    dwws.Add(new KeyValuePair<int, int>(WorkWorkerId, authStatus));
                                }

                                d.Close();
                            }

                            connection.Close();
                        }
                    }

                }

                // The writes must come before the select below, because it groups on ww.Status.
                foreach (var item in dwws)
                {
                    db.Database.ExecuteSqlRaw("update workworker set Status=" + item.Value.ToString() + " where WorkWorkerId=" + item.Key.ToString());
                }

                // The default grouping is per subcontractor across all listed works and dates.
                // Each row is one status and planned combination, with AuthCount equal to the
                // group's row count.
                string mysqlSelect = $@"SELECT w.SubContractorId, c.Abbreviation, IFNULL(ww.Status,0) as Status, COUNT(IFNULL(ww.Status,0)) as `AuthCount`, 
                                            IFNULL(dww.Planned,0) as Planned, COUNT(IFNULL(dww.Planned,0)) as `PlanCount`  
                                            FROM dayworkworker dww  
                                            INNER JOIN workworker ww ON dww.WorkWorkerId=ww.WorkWorkerId
                                            INNER JOIN worker w ON ww.WorkerId=w.WorkerId
                                            INNER JOIN subcontractor c ON w.SubContractorId=c.SubContractorId
                                            WHERE dww.WorkId in ({ToSafeIdList(searchCriteria.WorkIdsWithCommas)}) AND dww.PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            GROUP BY w.SubContractorId,c.Abbreviation,ww.Status,dww.Planned ORDER BY dww.PlanDate;";
                // With no single work, rows are grouped by work instead. The work id and
                // DisplayName are aliased as SubContractorId and Abbreviation, so the reading loop
                // below handles both shapes unchanged.
                if (searchCriteria.WorkId < 1)
                {
                    mysqlSelect = $@"SELECT dww.WorkId as SubContractorId,wk.DisplayName as Abbreviation, IFNULL(ww.Status,0) as Status, COUNT(IFNULL(ww.Status,0)) as `AuthCount`, 
                                            IFNULL(dww.Planned,0) as Planned, COUNT(IFNULL(dww.Planned,0)) as `PlanCount`  
                                            FROM dayworkworker dww  
                                            INNER JOIN workworker ww ON dww.WorkWorkerId=ww.WorkWorkerId
                                            INNER JOIN worker w ON ww.WorkerId=w.WorkerId
                                            INNER JOIN work wk ON ww.WorkId=wk.WorkId
                                            INNER JOIN subcontractor c ON w.SubContractorId=c.SubContractorId
                                            WHERE dww.WorkId in ({ToSafeIdList(searchCriteria.WorkIdsWithCommas)}) AND dww.PlanDate BETWEEN '{fromDate.ToString("yyyy-MM-dd")}' AND '{toDate.ToString("yyyy-MM-dd")}'
                                            GROUP BY dww.WorkId,wk.DisplayName,ww.Status,dww.Planned ORDER BY dww.PlanDate;";
                }
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();

                        while (result.Read())
                        {
                            var cName = result["Abbreviation"].ToString();
                            var status = int.Parse(result["Status"].ToString());
                            var val = int.Parse(result["AuthCount"].ToString());

                            // Entries are matched by label text, so two subcontractors or works
                            // that share a name are merged into one entry.
                            var cDetails = workersWithoutAuth.Find(m => m.detail == cName);
                            if (cDetails == null)
                            {
                                cDetails = new AuthoWorker();
                                cDetails.detail = cName;
                                // Each result row is one status and planned combination. Status 0,
                                // 1 and 2 map to not authorized, authorized with incidence, and
                                // authorized. A later row with the same status adds to that
                                // column's count, as to total.
                                if (status == 0)
                                {
                                    cDetails.noAuthorizedCount = val;
                                }
                                else if (status == 1)
                                {
                                    cDetails.incAuthorizedCount = val;
                                }
                                else if (status == 2)
                                {
                                    cDetails.authorizedCount = val;
                                }

                                cDetails.total = val;
                                workersWithoutAuth.Add(cDetails);
                            }
                            else
                            {
                                if (status == 0)
                                {
                                    cDetails.noAuthorizedCount += val ;
                                }
                                else if (status == 1)
                                {
                                    cDetails.incAuthorizedCount += val ;
                                }
                                else if (status == 2)
                                {
                                    cDetails.authorizedCount += val;
                                }

                                cDetails.total += val;
                            }                            
                        }

                        result.Close();
                    }

                    connection.Close();
                }

                // When no rows were read, an empty list is returned instead of a model with zero
                // totals.
                if (workersWithoutAuth.Count>0)
                {
                    var item = new AuthoWorkerViewModel();
                    item.authList = workersWithoutAuth;
                    item.totalAuthorizedCount= workersWithoutAuth.Sum(m => m.authorizedCount);
                    item.totalIncAuthorizedCount=workersWithoutAuth.Sum(m => m.incAuthorizedCount);
                    item.totalNoAuthorizedCount=workersWithoutAuth.Sum(m => m.noAuthorizedCount);
                    report.Add(item);
                }                
                
                return report;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

       /// <summary>
       /// Yields each date from from.Date through thru.Date, both included, at midnight. Example:
       /// 30 January to 2 February yields four days. A from date later than thru yields nothing.
       /// The sequence is lazy and is computed again on each enumeration.
       /// </summary>
       public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
        /// <summary>
        /// Builds the authorization summary in memory through the other DAOs, without the raw SQL
        /// used by the other reports. A worker counts at most once for each (contractor, work)
        /// pair, and only if they have an assisted day record in the range. Entries are labelled by
        /// work, or by subcontractor when a single work is asked for.
        /// </summary>
        public List<AuthoWorkerViewModel> GetWorkersAuthorizationReportNew(WorkersAssistanceSearchCriteria searchCriteria)
        {
            try
            {
                var workersWithoutAuth = new List<AuthoWorker>();
                var report = new List<AuthoWorkerViewModel>();
                DateTime fromDate = Convert.ToDateTime(searchCriteria.FromDate != null ? searchCriteria.FromDate : DateTime.Now);
                DateTime toDate = Convert.ToDateTime(searchCriteria.ToDate != null ? searchCriteria.ToDate : DateTime.Now);

                // A single WorkId above 0 replaces any WorkIds list. Otherwise WorkIds must be
                // non-null, or the foreach below throws.
                if (searchCriteria.WorkId > 0)
                {
                    // This changes the caller's criteria object, which keeps WorkIds set to the
                    // single work after the call.
                    searchCriteria.WorkIds = new int[] { searchCriteria.WorkId };                    
                }
                var contractorWorks = new List<KeyValuePair<int, int>>();
                var daysWithAssistance = new List<DayWorkWorker>();
                
                foreach (var workId in searchCriteria.WorkIds)
                {
                    foreach (DateTime day in EachDay(fromDate, toDate))
                    {
                        // The day records of every work and every day in the range are gathered
                        // into one list, before filtering.
                        daysWithAssistance.AddRange( workerDAO.GetDayWorkWorker(workId, day));

                        // Every contractor of each work day is paired with that work. The same
                        // pair repeats across days until it is deduplicated below.
                        var contractorIds = workDAO.GetContractorsForWorkDay(workId, day);
                        foreach (var contractor in contractorIds)
                        {
                            contractorWorks.Add(new KeyValuePair<int, int>(contractor , workId));
                        }
                    }

                }
                // Keeps only records whose AssistStatus is set and true.
                daysWithAssistance = daysWithAssistance.Where(w=>w.AssistStatus.HasValue && w.AssistStatus.Value).Distinct().ToList();
                // KeyValuePair compares by value, so a (contractor, work) pair seen on several
                // days is visited once.
                foreach (var contractorWork in contractorWorks.Distinct())
                {
                    // Only workers whose own WorkId equals this pair's work are kept.
                    foreach (var item in workerDAO.GetWorkersBySubContractorAndWorkId(contractorWork.Key, contractorWork.Value).Where(m => m.WorkId.HasValue && m.WorkId.Value == contractorWork.Value))
                    {
                            {
                                // FirstOrDefault takes one assisted record per worker, so a worker
                                // assisted on several days still adds one to the counts for the
                                // pair.
                                var dwwLocal = daysWithAssistance.FirstOrDefault(m => m.WorkWorkerId == item.WorkWorkerId);
                                if (dwwLocal!=null)
                                {
                                    dwwLocal.Status = dwwLocal.Status.HasValue ? dwwLocal.Status : 0;
                                    dwwLocal.Status = authDAO.AuthorizeWorker(item.WorkerId.Value, contractorWork.Key, contractorWork.Value);

                                    // The label is the work's display name, or the subcontractor's
                                    // abbreviation when WorkId is positive. Entries with the same
                                    // label are counted together.
                                    var details = workDAO.GetWorkById(contractorWork.Value).DisplayName;
                                    if (searchCriteria.WorkId>0)
                                    {
                                        details = contractistesDAO.GetSubContractorById(contractorWork.Key).Abbreviation;
                                    }
                                    // For an existing label the matching column grows by one:
                                    // status 2 goes to authorized, 1 to incidence, and any other
                                    // value, null included, to not authorized. The total then
                                    // grows by one.
                                    if (workersWithoutAuth.FirstOrDefault(a => a.detail.Equals(details)) != null)
                                    {
                                        if (dwwLocal.Status == 2)
                                        {
                                            var authoWorkerViewModel1 = workersWithoutAuth.FirstOrDefault(a => a.detail.Equals(details));
                                            authoWorkerViewModel1.authorizedCount = authoWorkerViewModel1.authorizedCount + 1;
                                        }
                                        else if (dwwLocal.Status == 1)
                                        {
                                            var authoWorkerViewModel1 = workersWithoutAuth.FirstOrDefault(a => a.detail.Equals(details));
                                            authoWorkerViewModel1.incAuthorizedCount = authoWorkerViewModel1.incAuthorizedCount + 1;
                                        }
                                        else
                                        {
                                            var authoWorkerViewModel1 = workersWithoutAuth.FirstOrDefault(a => a.detail.Equals(details));
                                            authoWorkerViewModel1.noAuthorizedCount = authoWorkerViewModel1.noAuthorizedCount + 1;
                                        }
                                        var a = workersWithoutAuth.FirstOrDefault(a => a.detail.Equals(details));
                                        a.total = a.total + 1;

                                    }
                                    else
                                    {
                                        // For a new label, the count matching status 2, 1 or 0
                                        // starts at 1, and total starts at 1.
                                        workersWithoutAuth.Add(new AuthoWorker() { authorizedCount = dwwLocal.Status == 2 ? 1 : 0, incAuthorizedCount = dwwLocal.Status == 1 ? 1 : 0, noAuthorizedCount = dwwLocal.Status == 0 ? 1 : 0, total = 1, detail = details });
                                    }
                                }
                                


                            }
                        }
                }

                // An empty list is returned when no assisted worker matched any contractor and
                // work pair.
                if (workersWithoutAuth.Count > 0)
                {
                    var item = new AuthoWorkerViewModel();
                    item.authList = workersWithoutAuth;
                    item.totalAuthorizedCount = workersWithoutAuth.Sum(m => m.authorizedCount);
                    item.totalIncAuthorizedCount = workersWithoutAuth.Sum(m => m.incAuthorizedCount);
                    item.totalNoAuthorizedCount = workersWithoutAuth.Sum(m => m.noAuthorizedCount);
                    report.Add(item);
                }

                return report;
            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged.
                throw;
            }
            
        }

        /// <summary>
        /// Builds a calendar grid for the workers of subcontractor id: one row per worker and one
        /// cell per day from st through end. Each cell holds the abbreviations of the worker's
        /// planned rows for that day, joined by "/". Rows are keyed by WorkerId.
        /// </summary>
        public Dictionary<int, ReportWorkerModel> GetWorkersExcelReport(string st, string end, int id)
        {
            try
            {
                // The same st and end strings are parsed here for the grid and passed as raw text
                // to @st and @end for the SQL. They must therefore be in a form both accept, such
                // as yyyy-MM-dd.
                DateTime startDate = Convert.ToDateTime(st);
                DateTime endDate = Convert.ToDateTime(end);
                List<KeyValuePair<string, string>> dayCells = null;
                Dictionary<int, ReportWorkerModel> WorkerByPlanDate = new Dictionary<int, ReportWorkerModel>();
                // MySQL reads && as AND, and the bare Planned as true when it is non-zero. The
                // ordering groups each worker's rows together by date.
                string mysqlSelect = $@"select * from dayworkworker dww
                                               inner join workworker ww on dww.workworkerid = ww.workworkerid
                                               inner join worker w on ww.WorkerId = w.WorkerId
                                               inner join work wk on ww.WorkId=wk.WorkId
                                               where plandate between @st and @end && Planned && w.SubContractorId={id}
                                               order by ww.WorkerId, PlanDate;";

                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        // The dates go in as parameters, while the integer id is placed directly
                        // in the text.
                        AddParameter(mysqlCommand, "@st", st);
                        AddParameter(mysqlCommand, "@end", end);
                        var result = mysqlCommand.ExecuteReader();

                        while (result.Read())
                        {
                            int WorkerId = int.Parse(result["WorkerId"].ToString());
                            // The date key uses the same dd/MM/yyyy format as the grid cells, so
                            // FindIndex below can match it.
                            string plandate = Convert.ToDateTime(result["PlanDate"].ToString()).ToString("dd/MM/yyyy");
                            string abbreviation = result["Abbreviation"].ToString();
                            string WorkerName = result["Names"].ToString() + " " + result["Surnames"].ToString();

                            // si nunca he accedido a la key del diccionario, crea una nueva
                            // para el diccionario que no está en la lista al inicio
                            if (WorkerByPlanDate.GetValueOrDefault(WorkerId) == null)
                            {
                                // A worker's first row creates a full row of empty cells, one per
                                // day. Example: a range of three days gives three cells, each
                                // keyed by its date with an empty value.
                                dayCells = new List<KeyValuePair<string, string>>();
                                for (var sd = startDate; sd <= endDate; sd = sd.AddDays(1))
                                {
                                    string pd = sd.ToString("dd/MM/yyyy");
                                    dayCells.Add(new KeyValuePair<string, string>(pd, ""));
                                }

                                // ContractorType 1 marks worker rows. GetContractorsExcelReport
                                // builds its rows with 0.
                                var newDic = new ReportWorkerModel()
                                {
                                    ContractorType = 1,
                                    WorkerName = WorkerName,
                                    KVPList = dayCells,
                                };
                                WorkerByPlanDate.Add(WorkerId, newDic);
                            }

                            //asign last dictonary saved
                            var last = WorkerByPlanDate.GetValueOrDefault(WorkerId);
                            // The query's date range matches the cell range built from the same st
                            // and end, so each row's date is expected to have a cell.
                            if (last != null && last.KVPList.Count > 0)
                            {

                                // Find and FindIndex look for the same key: Find returns the
                                // cell's current text, and FindIndex gives its position for the
                                // replacement.
                                int indexOfDate = last.KVPList.FindIndex(n => n.Key.Equals(plandate));
                                string tmp = last.KVPList.Find(n => n.Key.Equals(plandate)).Value; ;
                                if (!string.IsNullOrEmpty(tmp))
                                {
                                    // A second planned row for the same worker and day is appended
                                    // after a slash. For example, abbreviations "A" then "B" give
                                    // "A/B", in the order the query returns them.
                                    tmp = tmp + "/" + abbreviation;
                                }
                                else tmp = abbreviation;

                                // KeyValuePair is immutable, so the cell is replaced by a new pair
                                // at the same index.
                                last.KVPList[indexOfDate] = new KeyValuePair<string, string>(plandate, tmp);

                            }

                        }
                        result.Close();
                    }
                    connection.Close();
                }

                return WorkerByPlanDate;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }


        /// <summary>
        /// Same day grid as the worker report, but with one row per subcontractor from
        /// dayworkcontractor, excluding subcontractor id. Each cell lists the abbreviations of the
        /// works that subcontractor is planned on that day.
        /// </summary>
        public Dictionary<int, ReportWorkerModel> GetContractorsExcelReport(string st, string end, int id)
        {
            try
            {
                DateTime startDate = Convert.ToDateTime(st);
                DateTime endDate = Convert.ToDateTime(end);
                List<KeyValuePair<string, string>> dayCells = null;
                Dictionary<int, ReportWorkerModel> WorkerByPlanDate = new Dictionary<int, ReportWorkerModel>();
                // The work's abbreviation is aliased to Abbr so that it does not clash with the
                // subcontractor's Abbreviation in the same row.
                string mysqlSelect = $@"select dwc.ContractorId, dwc.PlanDate, w.Abbreviation AS Abbr, s.Abbreviation from dayworkcontractor dwc
                                               inner join subcontractor s on dwc.ContractorId = s.SubContractorId                                           
                                               inner join work w on dwc.WorkId = w.WorkId
                                               where plandate between @st and @end && dwc.ContractorId <> {id}
                                               order by s.SubContractorId, PlanDate;";

                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        AddParameter(mysqlCommand, "@st", st);
                        AddParameter(mysqlCommand, "@end", end);
                        var result = mysqlCommand.ExecuteReader();

                        while (result.Read())
                        {
                            // Rows are keyed by ContractorId, and the ordering keeps each
                            // subcontractor's days together.
                            int SubContractorId = int.Parse(result["ContractorId"].ToString());
                            string plandate = Convert.ToDateTime(result["PlanDate"].ToString()).ToString("dd/MM/yyyy");
                            // Abbr (the work abbreviation) fills the cells, while Abbreviation
                            // (the subcontractor's) names the row.
                            string workAbbreviation = result["Abbr"].ToString();
                            string contractorAbbreviation = result["Abbreviation"].ToString();

                            // si nunca he accedido a la key del diccionario, crea una nueva
                            // para el diccionario que no está en la lista al inicio
                            if (WorkerByPlanDate.GetValueOrDefault(SubContractorId) == null)
                            {
                                // A subcontractor's first row creates one empty cell per day in
                                // the range, as in the worker grid.
                                dayCells = new List<KeyValuePair<string, string>>();
                                for (var sd = startDate; sd <= endDate; sd = sd.AddDays(1))
                                {
                                    string pd = sd.ToString("dd/MM/yyyy");
                                    dayCells.Add(new KeyValuePair<string, string>(pd, ""));
                                }

                                // ContractorType 0 marks subcontractor rows, and WorkerName holds
                                // the subcontractor's abbreviation here.
                                var newDic = new ReportWorkerModel()
                                {
                                    ContractorType = 0,
                                    WorkerName = contractorAbbreviation,
                                    KVPList = dayCells,
                                };
                                WorkerByPlanDate.Add(SubContractorId, newDic);
                            }

                            //asign last dictonary saved
                            var last = WorkerByPlanDate.GetValueOrDefault(SubContractorId);
                            if (last != null && last.KVPList.Count > 0)
                            {

                                // Several works on the same day join into one cell, for example
                                // "W1/W2".
                                int indexOfDate = last.KVPList.FindIndex(n => n.Key.Equals(plandate));
                                string tmp = last.KVPList.Find(n => n.Key.Equals(plandate)).Value; ;
                                if (!string.IsNullOrEmpty(tmp))
                                {
                                    tmp = tmp + "/" + workAbbreviation;
                                }
                                else tmp = workAbbreviation;

                                last.KVPList[indexOfDate] = new KeyValuePair<string, string>(plandate, tmp);

                            }

                        }
                        result.Close();
                    }
                    connection.Close();
                }

                return WorkerByPlanDate;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Reads authpaylog entries joined to their subcontractor, newest first. They can be
        /// filtered by work and by a date range. With HiddenState 1 only the newest entry for each
        /// contractor is kept.
        /// </summary>
        public List<ContractorAuthPayModel> GetContractorAuthToPayReport(WorkersAssistanceSearchCriteria sc)
        {
            try
            {
                var authPaylogList = new List<ContractorAuthPayModel>();
                String conditions = "";

                // append IDs
                if (sc.WorkId > 0)
                    conditions = "(a.WorkId = "+ sc.WorkId +")";

                // ToString on a null nullable date gives an empty string, so both dates must be
                // present for the range to apply. The "s" format keeps the time, so the bounds are
                // exact to the second.
                if (!String.IsNullOrEmpty(sc.FromDate.ToString()) && !String.IsNullOrEmpty(sc.ToDate.ToString()))
                {
                    if (conditions != "")
                        conditions = conditions + " AND ( a.Date BETWEEN '" + sc.FromDate.Value.ToString("s") + "' AND '" + sc.ToDate.Value.ToString("s") + "' )";
                    else conditions = "( a.Date BETWEEN '" + sc.FromDate.Value.ToString("s") + "' AND '" + sc.ToDate.Value.ToString("s") + "' )";
                }

                // With no conditions, the WHERE TRUE placeholder keeps the statement valid.
                string mysqlSelect = "";
                // With WorkId 0 or less and either date missing, there are no conditions and every
                // entry is read.
                mysqlSelect = "SELECT a.Id, a.ContractorId, a.AuthorizedToPay, a.Date, a.LastChangedBy, a.WorkId, a.WorkerId, c.Name FROM authpaylog a join subcontractor c on a.ContractorId = c.subContractorId WHERE " + (conditions != "" ? conditions : "TRUE") + " order by a.Date desc";
                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();

                        // Columns are read by position: 0 Id, 1 ContractorId, 2 AuthorizedToPay, 3
                        // Date, 5 WorkId, 7 Name.
                        ContractorAuthPayModel item;
                        var contractorIds = new List<string>();

                        while (result.Read())
                        {
                            // if its hidden the contractor alway will pick the newer date

                            if (sc.HiddenState == 1  )
                            {
                                // Rows come ordered by date descending, so the first row seen for
                                // a contractor is its newest. Contractors are compared by the
                                // string form of the id.
                                if(contractorIds.Any(xy => xy == result[1].ToString())) 
                                   continue;

                                contractorIds.Add(result[1].ToString());
                                // A positive AuthorizedToPay becomes "Autoritzat" and anything
                                // else "No autoritzat". A NULL date stays null.
                                item = new ContractorAuthPayModel
                                {
                                    Id = Int32.Parse(result[0].ToString()),
                                    ContractorId = Int32.Parse(result[1].ToString()),
                                    AuthorizedToPay = Int32.Parse(result[2].ToString()) > 0 ? "Autoritzat" : "No autoritzat",
                                    Date = result[3] != DBNull.Value ? Convert.ToDateTime(result[3].ToString()) : null,
                                    WorkId = Int32.Parse(result[5].ToString()),
                                    ContrcatorName = result[7].ToString()

                                };
                                authPaylogList.Add(item);

                            }
                            else
                            {
                                // Without HiddenState 1, every entry is returned, including
                                // several for the same contractor.
                                item = new ContractorAuthPayModel
                                {
                                    Id = Int32.Parse(result[0].ToString()),
                                    ContractorId = Int32.Parse(result[1].ToString()),
                                    AuthorizedToPay = Int32.Parse(result[2].ToString()) > 0 ? "Autoritzat" : "No autoritzat",
                                    Date = result[3] != DBNull.Value ? Convert.ToDateTime(result[3].ToString()) : null,
                                    WorkId = Int32.Parse(result[5].ToString()),
                                    ContrcatorName = result[7].ToString()
                                };

                                authPaylogList.Add(item);
                            }


                        }
                    }
                }

                // The reader and connection are released by the using blocks when they end.
                return authPaylogList; 
            }
            catch (Exception ex)
            {

                throw ex;
            }
          
        }

        /// <summary>
        /// Lists the workers of one subcontractor on one work and day whose AssistStatus is 1, with
        /// their notes, categories and machines. The work defaults to 1 when not given.
        /// </summary>
        public List<AssistedWorkersModel> GetAssistedWorkers(int contractorId, string date, int workId = 1)
        {
            try
            {
                
                // The date must be exactly dd/MM/yyyy. Any other shape throws FormatException, and
                // the catch rethrows it. It is turned into yyyy-MM-dd for the SQL.
                string finalDate = DateTime.ParseExact(date,
                                       "dd/MM/yyyy",
                                       System.Globalization.CultureInfo.GetCultureInfo("es")).ToString("yyyy-MM-dd");
                
                var workersList = new List<AssistedWorkersModel>();
                // The plan date is compared for equality, so only that one day is returned.
                string mysqlSelect = $@"select w.Names, w.Surnames, dww.AssistedBy, dww.Categories, dww.Machines, dww.WorkerNote,dww.PlanNote from dayworkworker dww 
                                               inner join workworker ww on dww.WorkWorkerId = ww.WorkWorkerId
                                               inner join worker w on ww.WorkerId = w.WorkerId
                                               where plandate = '{finalDate}' and AssistStatus = 1 and w.SubContractorId={contractorId} and dww.WorkId={workId}; ";

                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();

                        AssistedWorkersModel item = null;
                        while (result.Read())
                        {
                            // Each row becomes one entry, with the name built from Names and
                            // Surnames separated by a space.
                            item = new AssistedWorkersModel
                            {
                                WorkerName = result["Names"].ToString() + " " + result["Surnames"].ToString(),
                                AssistedBy = result["AssistedBy"].ToString(),
                                Categories = result["Categories"].ToString(),
                                Machines = result["Machines"].ToString(),
                                WorkerNote = result["WorkerNote"].ToString(),
                                PlanNote = result["PlanNote"].ToString()
                            };

                            workersList.Add(item);
                        }

                        result.Close();
                    }
                    connection.Close();
                }

                return workersList;
            }
            catch (Exception ex)
            {
                throw ex;

            }


        }


        /// <summary>
        /// Same lookup as GetAssistedWorkers, but it takes every worker with a non-null WorkerNote,
        /// whatever their assistance status. AssistedBy is not filled in.
        /// </summary>
        public List<AssistedWorkersModel> GetWorkersWithNotes(int contractorId, string date, int workId = 1)
        {
            try
            {

                // The date must be exactly dd/MM/yyyy, or a FormatException is thrown.
                string finalDate = DateTime.ParseExact(date,
                                       "dd/MM/yyyy",
                                       System.Globalization.CultureInfo.GetCultureInfo("es")).ToString("yyyy-MM-dd");

                var workersList = new List<AssistedWorkersModel>();
                string mysqlSelect = $@"select w.Names, w.Surnames, dww.AssistedBy, dww.Categories, dww.Machines, dww.WorkerNote,dww.PlanNote from dayworkworker dww 
                                               inner join workworker ww on dww.WorkWorkerId = ww.WorkWorkerId
                                               inner join worker w on ww.WorkerId = w.WorkerId
                                               where plandate = '{finalDate}' and w.SubContractorId={contractorId} and dww.WorkId={workId} and dww.WorkerNote IS NOT NULL ; ";

                using (var connection = db.Database.GetDbConnection())
                {
                    connection.Open();
                    using (var mysqlCommand = connection.CreateCommand())
                    {
                        mysqlCommand.CommandText = mysqlSelect;
                        var result = mysqlCommand.ExecuteReader();

                        AssistedWorkersModel item = null;
                        while (result.Read())
                        {
                            // A NULL column reads as an empty string through DBNull.ToString.
                            item = new AssistedWorkersModel
                            {
                                WorkerName = result["Names"].ToString() + " " + result["Surnames"].ToString(),                                
                                Categories = result["Categories"].ToString(),
                                Machines = result["Machines"].ToString(),
                                WorkerNote = result["WorkerNote"].ToString(),
                                PlanNote = result["PlanNote"].ToString()
                            };

                            workersList.Add(item);
                        }

                        result.Close();
                    }
                    connection.Close();
                }

                return workersList;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Groups every worker note dated on or after startDate into plan date, then work label,
        /// then subcontractor, with a list of notes for each subcontractor. Unlike the other
        /// methods it has no try block, so exceptions reach the caller directly.
        /// </summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>> GenerateDailyNotesReport(string startDate)
        {

            // The date must be exactly dd/MM/yyyy, or a FormatException is thrown.
            string finalDate = DateTime.ParseExact(startDate,
                                   "dd/MM/yyyy",
                                   System.Globalization.CultureInfo.GetCultureInfo("es")).ToString("yyyy-MM-dd");

            // The UNION ALL halves differ only in NAMES: rows of subcontractor 52 carry the
            // worker's full name, and all others a blank. The work label is DisplayName followed
            // by the code in parentheses. The ordering is by date, then work, then subcontractor.
            string mysqlSelect = $@"SELECT r.* FROM (
                                            SELECT dww.workid, CONCAT(dww.PlanDate) AS PlanDate, dww.WorkerNote, CONCAT(w.DisplayName, ' (', w.code,')') AS Work, CONCAT(wk.names, ' ', wk.Surnames) AS NAMES, sc.Abbreviation AS Subcontractor, sc.SubContractorId FROM dayworkworker dww INNER JOIN work w ON dww.workid = w.workid INNER JOIN workworker ww ON dww.WorkWorkerId = ww.WorkWorkerId INNER JOIN worker wk ON ww.WorkerId = wk.WorkerId INNER JOIN subcontractor sc ON wk.SubContractorId = sc.SubContractorId WHERE dww.workernote IS NOT NULL AND dww.plandate >= '{finalDate}' AND sc.SubContractorId = 52 UNION ALL SELECT dww.workid, CONCAT(dww.PlanDate) AS PlanDate, dww.WorkerNote, CONCAT(w.DisplayName, ' (', w.code, ')') AS Work, ' ' AS NAMES, sc.Abbreviation AS Subcontractor, sc.SubContractorId FROM dayworkworker dww INNER JOIN work w ON dww.workid = w.workid INNER JOIN workworker ww ON dww.WorkWorkerId = ww.WorkWorkerId INNER JOIN worker wk ON ww.WorkerId = wk.WorkerId INNER JOIN subcontractor sc ON wk.SubContractorId = sc.SubContractorId WHERE dww.workernote IS NOT NULL AND dww.plandate >= '{finalDate}' AND sc.SubContractorId <> 52 ) r ORDER BY r.PlanDate ASC, r.work ASC, r.Subcontractor ASC ; ";

            var finalTable = new Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>();

            using (var connection = db.Database.GetDbConnection())
            {
                connection.Open();
                using (var mysqlCommand = connection.CreateCommand())
                {
                    mysqlCommand.CommandText = mysqlSelect;
                    var result = mysqlCommand.ExecuteReader();

                    while (result.Read())
                    {
                        // CONCAT turns PlanDate into the server's text form, so these keys are
                        // that text and not the dd/MM/yyyy keys used by the other reports.
                        var planDate = result["PlanDate"].ToString();
                        var work = result["Work"].ToString();
                        var sub = result["Subcontractor"].ToString();

                        // Only subcontractor 52's notes get the worker name, followed by the HTML
                        // arrow entity, before the text. Other notes are used as they are.
                        var note = !result["SubcontractorId"].ToString().Equals("52") ?  result["WorkerNote"].ToString() : result["Names"].ToString()+"  &rarr; "+ result["WorkerNote"].ToString();


                        // get values
                        Dictionary<string, List<string>> subcontractorNotes;
                        List<string> notes;
                        // Each level is looked up and reused, or created when missing. Example:
                        // rows (d1,W,S,n1), (d1,W,S,n2) and (d1,W,T,n3) end as
                        // finalTable[d1][W][S] = [n1, n2] and finalTable[d1][W][T] = [n3].
                        if (finalTable.TryGetValue(planDate, out var workNotes))
                        {
                            if (workNotes.TryGetValue(work, out subcontractorNotes))
                            {
                                if (subcontractorNotes.TryGetValue(sub, out notes))
                                {
                                    notes.Add(note);
                                }
                                else
                                {
                                    // A subcontractor not yet seen under an existing work gets a
                                    // fresh list, which is attached below.
                                    notes = new List<string>();
                                    notes.Add(note);
                                }
                                
                            }
                            else
                            {
                                // A new work under an existing date gets a fresh subcontractor map
                                // and list.
                                subcontractorNotes = new Dictionary<string, List<string>>();
                                notes = new List<string>();
                                notes.Add(note);
                            }
                        }
                        else
                        {
                            // A new date starts all three levels fresh.
                            workNotes = new Dictionary<string, Dictionary<string, List<string>>>();
                            subcontractorNotes = new Dictionary<string, List<string>>();
                            notes = new List<string>();
                            notes.Add(note);
                        }
                        
                        // These three writes attach any newly created containers. For existing
                        // ones they store the same objects back, so both paths end in one place.
                        subcontractorNotes[sub] = notes;
                        workNotes[work] = subcontractorNotes;
                        finalTable[planDate] = workNotes;

                    }

                    result.Close();
                }

                connection.Close();
            }

            // An empty dictionary is returned when no note matches.
            return finalTable;
        }
    }
}
