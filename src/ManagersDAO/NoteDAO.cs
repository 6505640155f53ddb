/*
 * Saves and fetches Note rows keyed by a KeyId and TypeId pair, optionally narrowed by date. It
 * also reads a worker's day note from DayWorkWorker.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.ManagersDAO
{
    public class NoteDAO:BaseDAO
    {

        public NoteDAO(IConfiguration configuration) : base(configuration)
        {
        }
        public bool SaveNote(Note note)
        {
            try
            {
                if (note.NoteId == 0)
                {
                    db.Note.Add(note);
                    // The result is true when SaveChanges reports at least one written row.
                    return db.SaveChanges()>0;
                }
                else
                {
                    // Find returns null for an unknown id, so the next line throws. Only Notes is
                    // copied, and if it is unchanged SaveChanges writes nothing and false is
                    // returned.
                    var note_current = db.Note.Find(note.NoteId);
                    note_current.Notes = note.Notes;
                    return  db.SaveChanges() > 0;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public Note GetNoteByKeyType(int key, int type,DateTime? d=null)
        {
            try
            {
                Note note;

                if (d != null)
                {
                    // The time part of d is dropped before comparing, so a d of 14:30 matches only
                    // a NoteDate stored at midnight of that day.
                    note = db.Note.Where(m => m.KeyId == key && m.TypeId == type && m.NoteDate==d.Value.Date).FirstOrDefault();

                }
                else
                {
                    // Without a date, whichever matching note the database returns first is
                    // chosen, since no order is given.
                    note = db.Note.Where(m => m.KeyId == key && m.TypeId == type).FirstOrDefault();
                }
                return note;


            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public Note GetNoteByKeyTypeDate(int key, int type, DateTime date)
        {
            try
            {
                // Unlike GetNoteByKeyType, the date is compared as given, with its time included.
                var note = db.Note.Where(m =>m.KeyId ==key && m.TypeId==type && m.NoteDate==date).FirstOrDefault();
                return note;

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public string GetNoteByKeyTypeDate(int workWorkerId, DateTime date)
        {
            try
            {
                // With no matching day record there is no note, and null is returned.
                var note = db.DayWorkWorker.Where(m => m.WorkWorkerId == workWorkerId && m.PlanDate == date).FirstOrDefault()?.WorkerNote;
                return note;

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
