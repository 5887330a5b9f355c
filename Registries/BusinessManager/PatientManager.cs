/*
 * Looks up one patient by id. With deferred loading off, the returned PATIENT's related rows are
 * not fetched later.
 */
using System.Linq;
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    public class PatientManager : BaseBO
    {
        /// <summary>The patient with this id, or null.</summary>
        public PATIENT SelectByPatientID(int patientId)
        {
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                return _db.PATIENTs.FirstOrDefault(p => p.PATIENT_ID == patientId);
            }
        }
    }
}
