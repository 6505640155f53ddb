/*
 * Describes one document in an event listing: its type, name, abbreviation and optional expiry,
 * the worker and work it belongs to, and flags for contractor, generic and missing documents.
 */
using System;

namespace rPlanControl.dal.Models
{
    public class EventBasedDocument
    {
        public int DocumentTypeID { get; set; }
        public string DocumentName { get; set; }
        public string DocumentAbbreviation { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string WorkerName { get; set; }
        public string WorkName { get; set; }
        public bool IsContractor { get; set; }
        public bool IsGeneric { get; set; }
        public bool IsMissing { get; set; }
    }
}
