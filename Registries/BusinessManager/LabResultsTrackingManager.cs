/*
 * Saves one change-history entry in its own data context, raises Save with the entry's id, and
 * then returns that same id.
 */
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    /// <summary>Saves the change-history entries of lab results.</summary>
    public class LabResultsTrackingManager : BaseBO
    {
        public int Update(LABRESULT_CHANGE_TRACKING change)
        {
            using (_db = GetDataContext())
            {
                // The context is disposed when the method returns, so lazy loading of related rows
                // is turned off.
                _db.DeferredLoadingEnabled = false;
                change.SynchroniseWithDataContext(_db);
                _db.SubmitChanges();
                RaiseSaveEvent(this, new BOSaveSuccessEventArgs { SavedItemId = change.LABRESULT_CHANGE_TRACKING_ID, SaveStatusArg = SaveStatus.Saved });
                return change.LABRESULT_CHANGE_TRACKING_ID;
            }
        }
    }
}
