/*
 * Declares an empty model with only a parameterless constructor and no members.
 */
using Microsoft.Extensions.Configuration;

namespace rPlanControl.dal.Models
{
    public class LoginUserModel
    {
        public LoginUserModel()
        {
         
        }
    }
}
