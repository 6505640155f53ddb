/*
 * A free-text note with an optional type id, key id and date; TypeId and KeyId are plain ints with
 * no navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Entities
{
    public class Note
    {
        public int NoteId { get; set; }
        public string Notes { get; set; }
        public int? TypeId { get; set; }
        public int? KeyId { get; set; }
        public DateTime? NoteDate { get; set; }
    }
}
