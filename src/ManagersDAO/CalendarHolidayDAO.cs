/*
 * Queries and changes CalendarHoliday rows for a single calendar id, without following the parent
 * chain. The id lookup and the date lookup return null instead of throwing. The date-range query
 * widens its end so the whole last day is included. Writes commit through SaveChanges, except bulk
 * removal, which runs a raw DELETE directly against the database.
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
    public class CalendarHolidayDAO : BaseDAO
    {
        public CalendarHolidayDAO(IConfiguration configuration) : base(configuration)
        {
        }

        public List<CalendarHoliday> GetAll()
        {
            try
            {
                return db.CalendarHoliday.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<CalendarHoliday> GetCalenderHolidays(int? id = 0)
        {
            try
            {
                // Matches only holidays whose CalendarId equals the given id. The default is 0.
                return db.CalendarHoliday.Where(u => u.CalendarId == id).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<CalendarHoliday> GetCalenderHolidays(DateTime startDate, DateTime endDate, int? id = 0)
        {
            try
            {
                // Example: a start at 14:00 becomes midnight of that day. An end on day D at any
                // hour becomes midnight of D+1. The half-open range from start up to D+1 then
                // includes every holiday falling on D.
                startDate = startDate.Date;
                endDate = endDate.AddDays(1).Date;
                return db.CalendarHoliday.Where(u => u.CalendarId == id && u.Date >= startDate && u.Date < endDate).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public CalendarHoliday GetHoliday(int id)
        {
            CalendarHoliday calh = null;
            try
            {
                // First throws when no holiday has this id. The catch below turns that, or any
                // other error, into a null result.
                calh = db.CalendarHoliday.First(u => u.HolidayId == id);
            }
            catch
            {
                calh = null;
            }

            return calh;
        }

        public int saveHoliday(CalendarHoliday Holiday)
        {
            try
            {
                db.CalendarHoliday.Add(Holiday);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public int editHoliday(CalendarHoliday Holiday)
        {
            try
            {
                db.CalendarHoliday.Update(Holiday);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public int deleteHoliday(CalendarHoliday Holiday)
        {
            try
            {
                db.CalendarHoliday.Remove(Holiday);
                db.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public int deleteAllHolidaysByCalendar(int calendarId)
        {
            try
            {
                // The {0} placeholder becomes a database parameter. The statement runs immediately
                // without SaveChanges, and entities already tracked by the context are not
                // updated.
                db.Database.ExecuteSqlRaw("DELETE FROM calendarholiday WHERE calendarId = {0}", calendarId);
            }
            catch (Exception)
            {
                throw;
            }

            return 0;
        }

        public CalendarHoliday GetHoliday(int? calendarId, DateTime? date)
        {
            try
            {
                // AsNoTracking returns holidays the context does not track. The date comparison
                // happens in memory, one row at a time, and the first match is returned.
                foreach (var holiday in db.CalendarHoliday.AsNoTracking().Where(c => c.CalendarId == calendarId))
                {
                    // Comparing short-date strings ignores the time of day: 09:00 and 17:00 on the
                    // same day match. If either date is null, .Value throws and the catch returns
                    // null.
                    if (holiday.Date.Value.ToShortDateString().Equals(date.Value.ToShortDateString()))
                    {
                        return holiday;
                    }
                }
            }
            catch (Exception)
            {
                // Any error gives the same null result as finding no match.
                return null;
            }
            return null;
        }
    }
}
