/*
 * Defines the result and search shapes of the assistance and authorization reports. These cover
 * per-contractor totals with a notes string, and attendance counts by work, date and assisting
 * user. They also cover authorization counts split into authorized, incidence-authorized and
 * not-authorized, and the criteria that choose works and a date range.
 */
using System;
using System.Collections.Generic;

namespace rPlanControl.dal.Models
{
    public class WorkersAssistanceReportViewModel
    {
        public int TotalPlanned { get; set; }
        public int TotalNonPlanned { get; set; }
        public int DateByTotal { get; set; }
        public string Notas { get; set; }

        public List<WorkersAssistanceModelForList> WorkersCountByContractors { get; set; }
    }

    public class AttendanceReportViewModel
    {
        public int selectWorkCount { get; set; }
        public int selecterDateCount { get; set; }
        public int PlannedCount { get; set; }
        public int AssistanceCount { get; set; }
        public string AssistedBy { get; set; }
        public int AssistedByCount { get; set; }
        public string[] selectedWorkList { get; set; }
        public List<AssistedUser> assitedByUser { get; set; }
        public string ExcelFileName { get; set; }
    }
    public class AuthoWorkerViewModel
    {
        public int selectWorkCount { get; set; }
        public int selecterDateCount { get; set; }
        public int totalPlannedCount { get; set; }
        public int totalAuthorizedCount { get; set; }
        public int totalIncAuthorizedCount { get; set; }
        public int totalNoAuthorizedCount { get; set; }
        public string[] selectedWorkList { get; set; }
        public List<AuthoWorker> authList { get; set; }
        public string ExcelFileName { get; set; }
    }
    public class AuthoWorker
    {
        public string detail { get; set; }
        public int authorizedCount { get; set; }
        public int incAuthorizedCount { get; set; }
        public int noAuthorizedCount { get; set; }
        /// <summary>
        /// total is its own stored field and is not computed from the three counts.
        /// </summary>
        public int total { get; set; }
    }
    public class AssistedUser
    {
        public int userId { get; set; }
        public string userName { get; set; }
        public int assistedCount { get; set; }
    }
    public class WorkersAssistanceSearchCriteria
    {
        public int WorkId { get; set; }
        /// <summary>
        /// Both dates are nullable, so a missing bound stays null. The works can be given as an int
        /// array or as comma-separated text, in two separate properties, and neither is derived
        /// from the other.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int? HiddenState { get; set; }
        public int[] WorkIds { get; set; }
        public string WorkIdsWithCommas { get; set; }
    }
}
