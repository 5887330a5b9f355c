/*
 * Reads the health-factor codes attached to one referral through a LINQ to SQL data context from
 * the inherited workflow base. The method opens a fresh context, stores it in the inherited _db
 * field, sets eager-load options, and projects each referral detail to its health factor code.
 */
using System.Collections.Generic;
using System.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using System.Data.Linq;

namespace EFR_Lib
{
    public class BiomonitoringManager : WorkflowManager
    {
        #region ---------- Constructor ----------
        public BiomonitoringManager()
        {
            _defaultSortField = "WKF_CASE_ID";
        }
        #endregion
        #region ---------- Public Functions ----------
        /// <summary>
        /// Empty if no referral has this id.
        /// </summary>
        public IEnumerable<string> GetReferralIndicators(int referralId)
        {
            using (RegistriesDataAccess context = (_db = GetDataContext()))
            {
                DataLoadOptions options = new DataLoadOptions();
                options.LoadWith<REFERRAL>(i => i.REFERRAL_DETAILs);
                options.LoadWith<REFERRAL_DETAIL>(i => i.STD_HEALTHFACTOR);
                // Load options must be set before the first query on this context, and with
                // tracking off lazy loading is unavailable, so these LoadWith calls are what bring
                // in the details and their health factors.
                _db.LoadOptions = options;
                _db.ObjectTrackingEnabled = false;
                // An unknown id gives null from FirstOrDefault, so ?. skips the projection and ??
                // yields an empty sequence; the Select runs later, over details already loaded.
                return _db.REFERRALs.Where(t => t.REFERRAL_ID == referralId).FirstOrDefault()?.REFERRAL_DETAILs.Select(t => t.STD_HEALTHFACTOR.CODE) ?? Enumerable.Empty<string>();
            }
        }
        #endregion

    }
}
