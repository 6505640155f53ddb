/*
 * Writes a new actions-log entry through the inherited db. It inserts the entry only when its Id
 * is 0 and otherwise leaves it untouched.
 */
using Microsoft.Extensions.Configuration;
using System;


namespace rPlanControl.dal.ManagersDAO
{
    public class ActionsLogDAO : BaseDAO
    {
        #region 01.CONSTRUCTOR
        public ActionsLogDAO(IConfiguration configuration) : base(configuration) { }
        #endregion

        #region 02.METHODS

        public void SaveActionsLog(Entities.ActionsLog actionsLog)
        {
            try
            {
                // An Id of 0 marks an unsaved row. Any other Id returns without a write or an
                // error.
                if (actionsLog.Id==0)
                {
                    db.ActionsLog.Add(actionsLog);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
