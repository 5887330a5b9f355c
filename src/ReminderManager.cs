using System.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Data.Linq.SqlClient;

namespace EFR_Lib
{
    public class ReminderManager : BaseBO
    {
        #region Basic Reminder Manager Methods

        /// <summary>
        /// Returns the instance of STD_REMINDERCLASSes for Given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A single instance of STD_REMINDERCLASS based on a Reminder ID</returns>
        public STD_REMINDERCLASS getReminderByReminderID(int id)
        {
            // The context is disposed when the block ends, so only a materialized entity leaves
            // it; FirstOrDefault runs the query here and yields null when no row has this ID.
            using (_db = GetDataContext())
            {
                STD_REMINDERCLASS reminder = (from rc in _db.STD_REMINDERCLASSes
                                              where rc.ID == id
                                              select rc).FirstOrDefault();
                return reminder;
            }
        }
        #endregion

    }
}
