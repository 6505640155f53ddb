/*
 * Reads and writes Machine rows through the shared context db. A raw SQL query reports whether a
 * machine id appears in any day-worker record's comma-separated Machines column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace rPlanControl.dal.ManagersDAO
{
    public class MachineDAO : BaseDAO
    {
        public MachineDAO(IConfiguration configuration) : base(configuration)
        {
        }

        public List<Machine> GetAll()
        {
            try
            {
                return db.Machine.OrderBy(m => m.Alias).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void MachineEdit(Machine machine)
        {
            try
            {
                // A MachineId of 0 marks a new machine to insert. Any other id updates the
                // existing row, copying only Alias and Code.
                if (machine.MachineId == 0)
                {
                    db.Machine.Add(machine);
                }
                else
                {
                    // SingleOrDefault yields null when no row has this id, so the next line then
                    // throws NullReferenceException. More than one match throws
                    // InvalidOperationException.
                    var Machine = db.Machine.Where(m => m.MachineId == machine.MachineId).SingleOrDefault();
                    Machine.Alias = machine.Alias;
                    Machine.Code = machine.Code;
                }

                db.SaveChanges();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void MachineDelete(int Id)
        {
            try
            {
                // First throws InvalidOperationException when no machine has this id, so nothing
                // is removed.
                var machine = db.Machine.First(x => x.MachineId == Id);
                db.Machine.Remove(machine);
                db.SaveChanges();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool CheckMachineUse(int Id)
        {
            try
            {
                bool exists = false;
                // Machines holds a comma-separated id list; the four patterns catch the id in the
                // middle, as the whole value, at the end or at the start. For id 5: ",5," in
                // "3,5,8", "5" alone, ",5" in "3,5", or "5," in "5,8,".
                string SQL = $"SELECT * FROM syvinor.dayworkworker where Machines like '%,{Id},%' or Machines like '{Id}' or Machines like '%,{Id}' or Machines like '{Id},%' ; ";
                // The raw command runs on the context's own connection, which must be opened
                // before executing and is closed again afterwards.
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = SQL;
                    // Only whether any row came back is used; the row contents are never read.
                    exists = command.ExecuteReader().HasRows;
                }
                connection.Close();
                return exists;
            }
            catch (Exception)
            {

                throw;
            }
        }

        public Machine GetMachineById(int Id)
        {
            // Returns null when the id is not found.
            return db.Machine.FirstOrDefault(m => m.MachineId == Id);
        }




    }
}
