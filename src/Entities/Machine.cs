/*
 * A machine with a code and alias, linked to works through WorkMachine rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace rPlanControl.dal.Entities
{
    public class Machine
    {
        public Machine()
        {
            WorkMachine = new HashSet<WorkMachine>();
        }

        public int MachineId { get; set; }
        public string Code { get; set; }
        public string Alias { get; set; }

        public ICollection<WorkMachine> WorkMachine { get; set; }
        /// <summary>
        /// Id and Name are unmapped and not kept in step with MachineId or Alias, so code must set
        /// them itself.
        /// </summary>
        [NotMapped]
        public int Id {get;set;}
        [NotMapped]
        public string Name {get;set;}
    }
}
