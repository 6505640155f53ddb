/*
 * Holds the AuthorizeType enum, nested in AppEnums, with explicit values 1 through 6 so integers
 * map to fixed members; 0 matches none of them.
 */
using System.Reflection.Emit;
using System.Reflection.PortableExecutable;
using System.ComponentModel.DataAnnotations;

namespace rPlanControl.dal.Models
{
    public class AppEnums
    {
        public AppEnums()
        {

        }
        public enum AuthorizeType

        {
           ContractorWorkAuth = 1 ,
           SalariedWorkerWorkAuth = 2,
           ContractorPayAuth = 3,
           WorkerPayAuth =4,
           IndividualWorkerWorkAuth=5,
            FreelanceWorkerWorkAuth=6
        }

    }
}
