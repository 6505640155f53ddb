/*
 * A join row placing a machine on a work; both ids are nullable.
 */
namespace rPlanControl.dal.Entities
{
    public class WorkMachine
    {
        public int WorkMachineId { get; set; }
        public int? WorkId { get; set; }
        public int? MachineId { get; set; }

        public Machine Machine { get; set; }
    }
}
