using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VeteransAffairs.Registries.Business.Utilities;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
    /// <summary>
    /// Coordinates the image-indicator cache, the database flags and the imaging study service, and
    /// raises save events around review writes.
    /// </summary>
    public class PatientImagingManager : BaseBO
    {
        private const string CACHE_KEY_NAMESPACE = "VeteransAffairs.Registries.BusinessManager";
        private const string CACHE_KEY_CLASS = "PatientImagingManager";

        private const string IMAGING_SERVICES_NOT_AVAILABLE = "VistA Imaging Services are not currently available.  Please try again later.";

        private readonly PatientImageRepository _patientImageRepository;
        private readonly StudyService _studyService;

        /// <summary>
        /// Per-instance lock: it serializes refresh-then-read only for callers sharing this
        /// manager, not across instances.
        /// </summary>
        private readonly object _locker;

        /// <summary>
        /// Runs once per process, so the shared check-for-images dictionary never survives from an
        /// earlier type load into this one.
        /// </summary>
        static PatientImagingManager()
        {
            CacheHelper.Clear(GetCheckForImagesCacheKey());
        }

        public PatientImagingManager()
        {
            _patientImageRepository = new PatientImageRepository();
            _studyService = new StudyService();

            _locker = new object();
        }

        public static string ImagingServicesNotAvailableMessage => IMAGING_SERVICES_NOT_AVAILABLE;

        #region Patient Image Analysis Reference Values

        public static IEnumerable<string> LoadReferenceImageFragmentSizes()
        {
            return PatientImageRepository.LoadReferenceImageFragmentSizes();
        }

        #endregion
        
        public PatientImageAnalysis GetPatientImageAnalysis(string patientIcn)
        {
            return _patientImageRepository.GetPatientImageAnalysis(patientIcn);
        }

        /// <summary>
        /// Body parts imaged based on image analysis standard list
        /// </summary>
        /// <param name="patientImageId"></param>
        /// <returns></returns>
        public string GetBodyPartsImaged(int patientImageId)
        {
            return _patientImageRepository.GetBodyPartsImaged(patientImageId);
        }

        public int DeleteImageAnalysis(string patientIcn)
        {
            var args = new BOSaveSuccessEventArgs
            {
                SaveStatusArg = SaveStatus.BeginSave
            };
            
            // BeginSave is set on args but only the EndSave state is ever raised; if the delete
            // throws, no save event fires.
            var returnVal = _patientImageRepository.DeleteImageAnalysis(patientIcn);
            
            args.SaveStatusArg = SaveStatus.EndSave;
            RaiseSaveEvent(this, args);

            return returnVal;
        }

        public void InsertUpdateImageAnalysis(object[] parameters)
        {
            var args = new BOSaveSuccessEventArgs
            {
                SaveStatusArg = SaveStatus.BeginSave
            };
            
            // As with delete, a failing insert/update propagates before EndSave is raised, so
            // listeners see no event.
            _patientImageRepository.InsertUpdateImageAnalysis(parameters);
            
            args.SaveStatusArg = SaveStatus.EndSave;
            RaiseSaveEvent(this, args);
        }

        public bool ImageAnalysisHistoryExists(string patientIcn)
        {
            return _patientImageRepository.ImageAnalysisHistoryExists(patientIcn);
        }
        
        private void ClearCachedImagesForPatient(string patientIcn)
        {
            CacheHelper.Clear(GetPatientImagesCacheKey(patientIcn));
        }

        private string GetPatientImagesCacheKey(string patientIcn)
        {
            return new CacheKey(CACHE_KEY_NAMESPACE, CACHE_KEY_CLASS, nameof(GetPatientImagesDataTable)).
                AddPart(patientIcn).
                Build();
        }

        /// <summary>
        /// Returns the patient image data table.
        ///
        /// If the repository indicates that the data should be refreshed, it calls to VistA to get the latest first.
        /// </summary>
        /// <param name="patientIcn"></param>
        /// <param name="patientId"></param>
        /// <param name="context"></param>
        public DataTable GetPatientImagesDataTable(string patientIcn, int patientId, string context)
        {
            // Holding the lock across the check, the service call and the read keeps two callers
            // from both refreshing and then reading a half-written table.
            lock (_locker)
            {
                var refreshData = _patientImageRepository.ShouldRefreshImageData(patientId);
                if (refreshData)
                {
                    RefreshImageData(patientIcn, context);
                }

                return _patientImageRepository.GetPatientImagesDataTable(patientIcn);
            }
        }

        private void RefreshImageData(string patientIcn, string context)
        {
            // The service result may be null or hold a null or empty array; any of these skips the
            // write but the patient's cached images are still cleared.
            var studies = _studyService.GetStudiesForPatient(patientIcn, context);

            // only insert non-zero length arrays
            if (studies?.studies != null && studies.studies.Any())
            {
                _studyService.InsertUpdateStudies(studies.studies);
            }

            // Cleared after the insert so the next read cannot return rows cached from before the
            // refresh.
            ClearCachedImagesForPatient(patientIcn);
        }

        #region CheckForImages/cached ui indicator

        /// <summary>
        /// to determine if the image indicator has to be set on search page
        /// this method checks the cache to get the image studies counts for the patients
        /// then checks db and then checks vista for the work.
        /// </summary>
        /// <param name="patientIcns"></param>
        /// <param name="userId"></param>
        public void CheckForImages(IEnumerable<string> patientIcns, string userId)
        {
            var existingPatients = CacheHelper.Get<Dictionary<string, bool?>>(GetCheckForImagesCacheKey());
            // Returns early only if every requested ICN is already cached; one unseen ICN sends
            // the whole list to the database check.
            if (existingPatients != null && existingPatients.Keys.ToList().ContainsAllItems(patientIcns.ToList()))
            {
                 return;
            }

            CheckDatabaseForImages(patientIcns, userId);
            
        }

        private void CheckDatabaseForImages(IEnumerable<string> patientIcns, string userId)
        {
            // look in the database for patients whose images have not been validated, and refresh those patients info from VistA
            var existingPatients = _patientImageRepository.GetImagesValidatedPatientIcns(patientIcns);
            // A null flag means the patient has never been checked against the imaging service;
            // true or false means a result is already stored.
            var notCheckedIcns = existingPatients.Keys.Where(k => !existingPatients[k].HasValue);

            if (notCheckedIcns.Any())
            {
                // The full list goes in but only unchecked ICNs are sent to the service; the
                // re-fetch then reads all requested patients with the new flags.
                CheckVistAForImages(patientIcns, notCheckedIcns, userId);
                // now re-fetch the patients that we did a check on
                existingPatients = _patientImageRepository.GetImagesValidatedPatientIcns(patientIcns);
            }

            // An empty result leaves the cache untouched, so the next call for these ICNs goes
            // back to the database.
            if (existingPatients != null && existingPatients.Any())
            {
                UpdateCheckImagesCache(existingPatients);
            }
        }

        /// <summary>
        /// Do patient study count for patient icns that are not verified in the database already
        /// </summary>
        /// <param name="notCheckedIcns"></param>
        /// <param name="userId"></param>
        private void CheckVistAForImages(IEnumerable<string> patientIcns, IEnumerable<string> notCheckedIcns, string userId)
        {
            var patientStudyCounts = _studyService.CheckPatientsForImages(notCheckedIcns, userId);
            if (patientStudyCounts != null && patientStudyCounts.Any()) 
            {
                _patientImageRepository.InsertUpdateImageAnalysisPatientStudiesFlags(patientStudyCounts);
            }
        }

        /// <summary>
        /// Merges the given patients into the cached check for images values.
        /// </summary>
        /// <param name="existingPatients"></param>
        private void UpdateCheckImagesCache(Dictionary<string, bool?> existingPatients)
        {
            var cacheKey = GetCheckForImagesCacheKey();
            // Copied into a new dictionary rather than changed in place, so readers holding the
            // cached instance never see it mutate mid-enumeration.
            var updatedPatients = CacheHelper.Get<Dictionary<string, bool?>>(GetCheckForImagesCacheKey());
            if (updatedPatients == null)
            {
                updatedPatients = new Dictionary<string, bool?>();
            }

            updatedPatients = new Dictionary<string, bool?>(updatedPatients);
            foreach (var patient in existingPatients)
            {
                // New values overwrite cached ones per ICN; ICNs not in this batch keep their
                // earlier cached values.
                updatedPatients[patient.Key] = patient.Value;
            }

            // Stored with a lifetime of 60 in CacheHelper's units; after expiry every ICN is
            // checked again.
            CacheHelper.Add(cacheKey, updatedPatients, 60);
        }

        /// <summary>
        /// Determine if we have previously retrieved a value for this patient, and if so; whether that value is true or false.
        /// This should never be called for a patient who's data hasn't been previously retrieved.
        ///
        /// If for some reason the get fails, or isn't present, we move on without doing anything.
        /// </summary>
        /// <param name="patientIcn"></param>
        /// <returns></returns>
        public bool CheckForImages(string patientIcn)
        {
            var existingPatients = CacheHelper.Get<Dictionary<string, bool?>>(GetCheckForImagesCacheKey());
            if (existingPatients != null && existingPatients.Keys.Contains(patientIcn))
            {
                var result = existingPatients[patientIcn];
                // A cached null (not yet checked) reads as no images, the same as a missing entry.
                return result.HasValue && result.Value;
            }

            return false;
        }

        public string CheckForImagesToolTip(string patientIcn)
        {
            var existingPatients = CacheHelper.Get<Dictionary<string, bool?>>(GetCheckForImagesCacheKey());
            // A missing cache entry is taken to mean the imaging service could not be reached, not
            // that the patient has no studies.
            if (existingPatients == null)
            {
                return "VistA imaging services are not available.";
            }

            var tooltip = "Patient was not found in VistA Imaging.";
            // Present with a null value, or absent from a non-empty cache, both keep the not-found
            // text.
            if (existingPatients.Any() && existingPatients.Keys.Contains(patientIcn))
            {
                var result = existingPatients[patientIcn];
                if (result.HasValue)
                {
                    tooltip = result.Value ? "Patient has image studies." : "No image studies were found for patient.";
                }
            }

            return tooltip;
        }

        /// <summary>
        /// One shared key for all patients: the cache holds a single ICN-to-flag dictionary.
        /// </summary>
        private static string GetCheckForImagesCacheKey()
        {
            return new CacheKey(CACHE_KEY_NAMESPACE, CACHE_KEY_CLASS, nameof(CheckForImages)).
                Build();
        }

        #endregion
    }
    
    
}
