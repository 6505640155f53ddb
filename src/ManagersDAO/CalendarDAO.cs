/*
 * Reads and writes Calendar rows and their CalendarHoliday entries through the inherited db
 * property. GetCalenderWithParent walks a calendar's ParentId chain upward. GetCalenderHolidays
 * then loads the holidays of every calendar on that chain, so the result covers the calendar and
 * all its ancestors. Save, edit and delete each apply one change and commit it at once with
 * SaveChanges. Every read and write rethrows any exception unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using rPlanControl.dal.Entities;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace rPlanControl.dal.ManagersDAO
{
    public class CalendarDAO : BaseDAO
    {
        public CalendarDAO(IConfiguration configuration) : base(configuration)
        {
        }

        public List<Calendar> GetAll()
        {
            try
            {
                // Calendars come back sorted by Name.
                return db.Calendar.OrderBy(f => f.Name).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Calendar GetCalendar(int id)
        {
            try
            {
                // Returns null when no calendar has this id.
                return db.Calendar.FirstOrDefault(p => p.CalendarId == id);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the starting calendar first, then its parent, grandparent and so on. A null or
        /// unknown starting id gives an empty list.
        /// </summary>
        public List<Calendar> GetCalenderWithParent(int? id)
        {
            try
            {
                var calendarlist = new List<Calendar>();

                // Trace: id 5 finds a calendar whose ParentId is 2, and calendar 2 has ParentId 0.
                // The list becomes [5, 2] and the loop ends because the next id is 0.
                do
                {
                    // An id that matches no calendar ends the walk.
                    var calendar = db.Calendar.FirstOrDefault(p => p.CalendarId == id);
                    if (calendar == null) break;

                    calendarlist.Add(calendar);

                    // A ParentId of 0 or null both mean "no parent" to the loop condition below.
                    id = calendar.ParentId;

                } while (id != 0 && id != null);

                return calendarlist;
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// Gathers the holidays of the calendar and of each calendar in its parent chain.
        /// </summary>
        public List<CalendarHoliday> GetCalenderHolidays(int? id = 0)
        {
            try
            {
                var CalendarList = GetCalenderWithParent(id);

                var HoliList = new List<CalendarHoliday>();

                foreach (var Cal in CalendarList)
                {
                    // The calendars come back without their holiday collections, so each one is
                    // loaded explicitly before it is read.
                    db.Entry(Cal).Collection(c => c.CalendarHoliday).Load();
                    foreach (var holi in Cal.CalendarHoliday)
                    {
                        HoliList.Add(holi);
                    }
                }
                return HoliList;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Returns only the holidays attached directly to this calendar id, without the parent
        /// chain. The default id 0 is queried like any other id.
        /// </summary>
        public List<CalendarHoliday> GetHolidays(int id = 0)
        {
            try
            {
                return db.CalendarHoliday.Where(c => c.CalendarId == id).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Add marks the calendar as new and SaveChanges inserts it. The method returns 0 whenever
        /// no exception occurs.
        /// </summary>
        public int saveCalender(Calendar Calendar)
        {
            try
            {
                db.Calendar.Add(Calendar);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public int editCalender(Calendar Calendar)
        {
            try
            {
                // Update tracks the given calendar as modified, so SaveChanges writes all of its
                // columns rather than only the changed ones.
                db.Calendar.Update(Calendar);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public int deleteCalender(Calendar Calendar)
        {
            try
            {
                // Remove marks the entity as deleted and SaveChanges issues the delete. Like save
                // and edit, a successful call returns 0.
                db.Calendar.Remove(Calendar);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

    }
}
