using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager.Utilities;
using System.Linq.Expressions;


namespace EFR_Lib
{
    /// <summary>
    /// Each public method opens its own data context and assigns it to the shared _db field, so one
    /// instance must not run two calls at once.
    /// </summary>
    public class DoDFragmentManager : VeteransAffairs.Registries.BusinessManager.BaseBO
    {
        #region private variables
        /// <summary>
        /// The count fields hold the size of the last list each select returned (for the paged
        /// details, of all their pages) and are read back by the matching Count methods, so a Count
        /// call is only meaningful after its select on the same instance.
        /// </summary>
        private int _selectFragmentsByPatientIdCount;
        private int _selectDoDFragmentDetailsCount;
        private int _selectDoDFragmentsRawDataByPatientIdCount;
        #endregion

        #region SelectBySSN

        /// <summary>
        /// Selects fragment raw data by SSN.
        /// </summary>
        /// <returns>A DoD_FRAGMENT_DATA_RECEIVELOG</returns>
        public DoD_FRAGMENT_DATA_RECEIVELOG SelectBySSN(string ssn)
        {
            using (_db = GetDataContext())
            {
                return SelectBySSNLinqFilter(ssn).FirstOrDefault();
            }
        }

        private IQueryable<DoD_FRAGMENT_DATA_RECEIVELOG> SelectBySSNLinqFilter(string ssn)
        {
            // Spaces and dashes are stripped from both sides before comparing, so "123-45-6789",
            // "123 45 6789" and "123456789" all match the same row. A null ssn throws when the
            // query is translated.
            return _db.DoD_FRAGMENT_DATA_RECEIVELOGs.Where(e => e.PATIENTSNUM.Replace(" ", "").Replace("-","").Equals(ssn.Replace(" ", "").Replace("-", "")));
        }

        /// <summary>
        /// Set more flexible with load options.
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadWith(RegistriesDataAccess db)
        {
            // Each SetLoadWith variant builds a fresh DataLoadOptions and turns off deferred
            // loading, so only the listed relations are filled and any other navigation property
            // stays empty once the context is disposed.
            DataLoadOptions dataLoadOptions = new DataLoadOptions();
            // Lab loads with its fragments and each fragment with its details, so
            // GetDoDFragmentLabById returns the whole tree in one read.
            dataLoadOptions.LoadWith<DOD_FRAGMENT_LAB>(e => e.DOD_FRAGMENTs);
            dataLoadOptions.LoadWith<DOD_FRAGMENT>(e => e.DOD_FRAGMENT_DETAILs);
            db.LoadOptions = dataLoadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Set more flexible with load options.
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadWithAnalytes(RegistriesDataAccess db)
        {
            DataLoadOptions dataLoadOptions = new DataLoadOptions();
            dataLoadOptions.LoadWith<DOD_FRAGMENT>(e => e.DOD_FRAGMENT_DETAILs);
            // Details carry their analysis type, so callers can show the analyte name after the
            // context is gone.
            dataLoadOptions.LoadWith<DOD_FRAGMENT_DETAIL>(e => e.STD_FRAGMENT_ANALYSIS_TYPE);
            db.LoadOptions = dataLoadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Set more flexible with load options.
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadWithFragment(RegistriesDataAccess db)
        {
            DataLoadOptions dataLoadOptions = new DataLoadOptions();
            dataLoadOptions.LoadWith<DOD_FRAGMENT>(e => e.DOD_FRAGMENT_DETAILs);
            db.LoadOptions = dataLoadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Set more flexible with load options.
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadWithFragmentDetail(RegistriesDataAccess db)
        {
            DataLoadOptions dataLoadOptions = new DataLoadOptions();
            dataLoadOptions.LoadWith<DOD_FRAGMENT_DETAIL>(e => e.STD_FRAGMENT_ANALYSIS_TYPE);
            db.LoadOptions = dataLoadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Set more flexible with load options.
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadWithDoDRawData(RegistriesDataAccess db)
        {
            DataLoadOptions dataLoadOptions = new DataLoadOptions();
            // The raw data row is loaded with each receive log entry because the results are used
            // after the context is disposed.
            dataLoadOptions.LoadWith<DoD_FRAGMENT_DATA_RECEIVELOG>(e => e.DOD_FRAGMENT_RAW_DATA);
            db.LoadOptions = dataLoadOptions;
            db.DeferredLoadingEnabled = false;
        }
        #endregion
        #region GetLastExtractDateForAllLabs
        /// <summary>
        /// Get Extract date for all the labs
        /// </summary>
        /// <returns>List<DoDFragmentDataExtractByLab></returns>
        public List<DoDFragmentDataExtractByLab> GetLastExtractDateForAllLabs()
        {
            using (_db = GetDataContext())
            {
                // One row per SOURCE_LAB with the newest CREATED value in that lab's raw data; a
                // lab with no raw data rows does not appear.
                return _db.DOD_FRAGMENT_RAW_DATAs
                    .GroupBy(e => e.SOURCE_LAB)
                    .Select(g => new DoDFragmentDataExtractByLab
                    {
                        LabName = g.Key,
                        LastExtractReceivedDate = g.Max(e => e.CREATED)
                    })
                    .ToList();
            }
        }
        #endregion

        #region GetLastExtractDate
        /// <summary>
        /// Get Extract date by SSN
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime? GetLastExtractDate(string ssn)
        {
            using (_db = GetDataContext())
            {
                DateTime? originalInputDate = null;

                // Max/Min over an empty set fails when the column is not nullable, so the count
                // check guards the aggregate and an unmatched ssn returns null.
                if (_db.DoD_FRAGMENT_DATA_RECEIVELOGs
                    .Where(e => e.PATIENTSNUM.Replace(" ", "").Replace("-", "").Equals(ssn.Replace(" ", "").Replace("-", ""))).Count() > 0)
                {
                    // The newest ORIGINALINPUTDATE among the patient's receive log rows.
                    originalInputDate = _db.DoD_FRAGMENT_DATA_RECEIVELOGs
                                    .Where(e => e.PATIENTSNUM.Replace(" ", "").Replace("-", "").Equals(ssn.Replace(" ", "").Replace("-", "")))
                                                    .Select(e => e.ORIGINALINPUTDATE).Max();
                }

                return originalInputDate;
            }
        }

        #endregion

        #region SelectDoDFragmentsRawDataByPatientId

        /// <summary>
        /// Select all fragmentsRawData by patient Id.
        /// </summary>
        /// <param name="patientId">patientId of type int</param>
        /// <param name="sort">sort of type string</param>
        /// <param name="maxRows">maxRows of type int</param>
        /// <param name="startRow">startRow of type int</param>
        /// <returns>An IEnumerable<VeteransAffairs.Registries.Business.DoD_FRAGMENT_DATA_RECEIVELOG></returns>
        public IEnumerable<VeteransAffairs.Registries.Business.DoD_FRAGMENT_DATA_RECEIVELOG> SelectDoDFragmentsRawDataByPatientId(int patientId, string sort, int maxRows, int startRow)
        {
            IEnumerable<DoD_FRAGMENT_DATA_RECEIVELOG> dodFragmentsRawData = null;

            // A patientId of zero or below, or an unknown patient, returns null rather than an
            // empty list; callers must check for null.
            if (patientId > 0)
            {
                var patient = new VeteransAffairs.Registries.BusinessManager.PatientManager().SelectByPatientID(patientId);

                if (patient != null)
                {
                    // sort is a dynamic ordering string of a property name and optional "desc"; an
                    // unknown property name fails at run time.
                    if (string.IsNullOrEmpty(sort)) { sort = "DOD_FRAGMENT_RAW_DATA_ID desc"; }
                    using (_db = GetDataContext())
                    {
                        SetLoadWithDoDRawData(_db);
                        // maxRows and startRow are not applied here, so the full list is always
                        // returned.
                        dodFragmentsRawData = SelectDoDFragmentsRawDataByPatientIdLinqFilter(patient.Snum)
                            .OrderBy(sort)
                            .ToList();
                        // The stored count is read later by
                        // SelectDoDFragmentsRawDataByPatientIdCount; it is not updated when the
                        // patient lookup fails, so an older count can remain.
                        _selectDoDFragmentsRawDataByPatientIdCount = dodFragmentsRawData.Count();
                    }
                }
            }

            return dodFragmentsRawData;
        }

        /// <summary>
        /// Select all fragmentsRawData count by patientid.
        /// </summary>
        /// <param name="patientId">patientId of type int</param>
        /// <returns>An integer</returns>
        public int SelectDoDFragmentsRawDataByPatientIdCount(int patientId)
        {
            // patientId is ignored; the value comes from the last
            // SelectDoDFragmentsRawDataByPatientId call on this instance.
            return _selectDoDFragmentsRawDataByPatientIdCount;
        }

        #endregion

        #region Select DoDFragmentData By ID

        /// <summary>
        /// Select dodFragmentData by RawData Id
        /// </summary>
        /// <param name="rawDataId"></param>
        /// <returns></returns>
        public DOD_FRAGMENT_RAW_DATA SelectByRawDataId(int rawDataId)
        {
            using (_db = GetDataContext())
            {
                // Returns null when no row has that id.
                return _db.DOD_FRAGMENT_RAW_DATAs.Where(e => e.DOD_FRAGMENT_RAW_DATA_ID == rawDataId).FirstOrDefault();
            }
        }

        #endregion

        #region SelectFragmentsByPatientId

        /// <summary>
        /// Select all fragments by patient Id.
        /// </summary>
        /// <param name="patientId">patientId of type int</param>
        /// <returns>An IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_LAB></returns>
        public IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_LAB> SelectFragmentsByPatientId(int patientId)
        {
            IEnumerable<DOD_FRAGMENT_LAB> dodFragments = null;

            // A non-positive id returns null and leaves the stored count unchanged.
            if (patientId > 0)
            {
                using (_db = GetDataContext())
                {
                    dodFragments = SelectFragmentsByPatientIdLinqFilter(patientId)
                        .OrderBy("LAB_NAME")
                        .ToList();
                    _selectFragmentsByPatientIdCount = dodFragments.Count();
                }
            }

            return dodFragments;
        }

        /// <summary>
        /// Select all fragments count by patientid.
        /// </summary>
        /// <param name="patientId">patientId of type int</param>
        /// <returns>An integer</returns>
        public int SelectFragmentsByPatientIdCount(int patientId)
        {
            // patientId is ignored; the value comes from the last SelectFragmentsByPatientId call.
            return _selectFragmentsByPatientIdCount;
        }

        #endregion

        #region SelectFragmentsByLabId

        /// <summary>
        /// Select all fragments by patient lab Id.
        /// </summary>
        /// <param name="labId">labId of type int</param>
        /// <returns>An IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT></returns>
        public IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT> SelectFragmentsByLabId(int labId)
        {
            IEnumerable<DOD_FRAGMENT> dodFragments = null;

            // A non-positive labId returns null, not an empty list.
            if (labId > 0)
            {
                using (_db = GetDataContext())
                {
                    dodFragments = SelectFragmentsByLabIdLinqFilter(labId)
                        .OrderBy("DOD_FRAGMENT_ID")
                        .ToList();
                }
            }

            return dodFragments;
        }

        #endregion

        #region SelectFragmentAnalytesByFragmentId

        /// <summary>
        /// Select all fragment analytes by fragment Id.
        /// </summary>
        /// <param name="fragmentId">fragmentId of type int</param>
        /// <returns>An IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL></returns>
        public IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL> SelectFragmentAnalytesByFragmentId(int fragmentId)
        {
            IEnumerable<DOD_FRAGMENT_DETAIL> dodFragmentDetails = null;

            // A non-positive fragmentId returns null, not an empty list.
            if (fragmentId > 0)
            {
                using (_db = GetDataContext())
                {
                    SetLoadWithAnalytes(_db);
                    dodFragmentDetails = SelectFragmentAnalytesByFragmentIdLinqFilter(fragmentId)
                        .OrderBy("DOD_FRAGMENT_DETAIL_ID")
                        .ToList();
                }
            }

            return dodFragmentDetails;
        }

        #endregion

        #region SelectRawData Filters
        private IQueryable<DOD_FRAGMENT_LAB> SelectFragmentsByPatientIdLinqFilter(int patientId)
        {
            return _db.DOD_FRAGMENT_LABs
                .Where(t => t.PATIENT_ID == patientId);
        }

        private IQueryable<DOD_FRAGMENT> SelectFragmentsByLabIdLinqFilter(int labId)
        {
            return _db.DOD_FRAGMENTs
                .Where(t => t.DOD_FRAGMENT_LAB_ID == labId);
        }

        private IQueryable<DOD_FRAGMENT_DETAIL> SelectFragmentAnalytesByFragmentIdLinqFilter(int fragmentId)
        {
            return _db.DOD_FRAGMENT_DETAILs
                .Where(t => t.DOD_FRAGMENT_ID == fragmentId);
        }

        private IQueryable<DoD_FRAGMENT_DATA_RECEIVELOG> SelectDoDFragmentsRawDataByPatientIdLinqFilter(string ssn)
        {
            IQueryable<VeteransAffairs.Registries.Business.DoD_FRAGMENT_DATA_RECEIVELOG> query = null;
            IQueryable<VeteransAffairs.Registries.Business.DoD_FRAGMENT_DATA_RECEIVELOG> resultQuery = null;

            query = _db.DoD_FRAGMENT_DATA_RECEIVELOGs
                    .Where(t => t.PATIENTSNUM.Replace(" ", "").Replace("-", "").Equals(ssn.Replace(" ", "").Replace("-", "")));

                if (query != null)
                {
                    // Keeps one receive log row per raw data id, taking the one with the latest
                    // LAB_REPORT_DATE, so duplicates of one raw data record show once.
                    resultQuery = query.GroupBy(n => n.DOD_FRAGMENT_RAW_DATA_ID)
                                        .Select(g => g.OrderByDescending(t => t.LAB_REPORT_DATE).FirstOrDefault());
                                           
                }

            return resultQuery;
            
        }
        #endregion

        #region SelectDoDFragmentDetailsByDoDFragmentId

        /// <summary>
        /// Select all fragmentDetails by DoD fragment Id.
        /// </summary>
        /// <param name="dodFragmentId">dodFragmentId of type int</param>
        /// <param name="sort">sort of type string</param>
        /// <param name="maxRows">maxRows of type int</param>
        /// <param name="startRow">startRow of type int</param>
        /// <returns>An IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL></returns>
        public IEnumerable<VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL> SelectDoDFragmentDetails(int dodFragmentId, string sort, int maxRows, int startRow)
        {
            IEnumerable<DOD_FRAGMENT_DETAIL> dodFragmentDetails = null;

            using (_db = GetDataContext())
            {
                // maxRows of 0 means no limit and is turned into 9999, so at most 9999 rows come
                // back per page.
                if (string.IsNullOrEmpty(sort)) { sort = "DOD_FRAGMENT_DETAIL_ID desc"; } if (maxRows == 0) { maxRows = 9999; }
                // Skip and Take run after ordering, so startRow is a zero-based row offset into
                // the sorted details.
                dodFragmentDetails = SelectDoDFragmentDetailsLinqFilter(dodFragmentId)
                    .OrderBy(sort)
                    .Skip(startRow)
                    .Take(maxRows)
                    .ToList();
                // The stored count is the total number of matching details, not the size of this
                // page.
                _selectDoDFragmentDetailsCount = SelectDoDFragmentDetailsLinqFilter(dodFragmentId).Count();
            }

            return dodFragmentDetails;
        }

        private IQueryable<DOD_FRAGMENT_DETAIL> SelectDoDFragmentDetailsLinqFilter(int dodFragmentId)
        {
            return _db.DOD_FRAGMENT_DETAILs
                .Where(t => t.DOD_FRAGMENT_ID == dodFragmentId);
        }

        /// <summary>
        /// Select all fragmentDetails count by DoD fragment Id.
        /// </summary>
        /// <param name="dodFragmentId">dodFragmentId of type int</param>
        /// <returns>An integer</returns>
        public int SelectDoDFragmentDetailsCount(int dodFragmentId)
        {
            // dodFragmentId is ignored; the value comes from the last SelectDoDFragmentDetails
            // call.
            return _selectDoDFragmentDetailsCount;
        }

        #endregion

        #region GetDoDFragmentById
        /// <summary>
        /// Get the fragments Data by the DOD fragment ID
        /// </summary>
        /// <param name="dodFragmentId"></param>
        /// <returns></returns>
        public DOD_FRAGMENT GetDoDFragmentById(int dodFragmentId)
        {
            using (_db = GetDataContext())
            {
                SetLoadWithFragment(_db);
                return _db.DOD_FRAGMENTs.Where(f => f.DOD_FRAGMENT_ID == dodFragmentId).FirstOrDefault();
            }
        }
        #endregion

        #region GetFragmentAnalyteById
        /// <summary>
        /// Get the fragments Data by the DOD fragment Analyte Id
        /// </summary>
        /// <param name="analyteId"></param>
        /// <returns></returns>
        public DOD_FRAGMENT_DETAIL GetFragmentAnalyteById(int analyteId)
        {
            using (_db = GetDataContext())
            {
                SetLoadWithFragmentDetail(_db);
                return _db.DOD_FRAGMENT_DETAILs.Where(f => f.DOD_FRAGMENT_DETAIL_ID == analyteId).FirstOrDefault();
            }
        }
        #endregion
        #region GetDoDFragmentLabById
        /// <summary>
        /// Get the fragment lab Data by the DOD fragment lab ID
        /// </summary>
        /// <param name="labId"></param>
        /// <returns></returns>
        public DOD_FRAGMENT_LAB GetDoDFragmentLabById(int labId)
        {
            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                return _db.DOD_FRAGMENT_LABs.Where(f => f.DOD_FRAGMENT_LAB_ID == labId).FirstOrDefault();
            }
        }
        #endregion
        #region UpdateDoDFragmentLab
        /// <summary>
        /// Updates a DOD Fragment Lab.
        /// </summary>
        /// <param name="lab">lab of type VeteransAffairs.Registries.Business.DOD_FRAGMENT_LAB</param>
        /// <returns>An VeteransAffairs.Registries.Business.DOD_FRAGMENT_LAB</returns>
        public DOD_FRAGMENT_LAB Update(DOD_FRAGMENT_LAB lab)
        {
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                // The entity is attached to the new context so its changes are tracked for
                // SubmitChanges.
                lab.SynchroniseWithDataContext(_db);

                try
                {
                    // ContinueOnConflict tries every change before reporting, so all conflicts are
                    // gathered at once.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                catch (ChangeConflictException)
                {
                    // On conflict the caller's values are kept over the database values and
                    // submitted again.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }

            // The same instance passed in is returned.
            return lab;
        }
        #endregion
        #region UpdateDoDFragment
        /// <summary>
        /// Updates a DOD Fragment.
        /// </summary>
        /// <param name="fragment">fragment of type VeteransAffairs.Registries.Business.DOD_FRAGMENT</param>
        /// <returns>An VeteransAffairs.Registries.Business.DOD_FRAGMENT</returns>
        public DOD_FRAGMENT Update(DOD_FRAGMENT fragment)
        {
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                fragment.SynchroniseWithDataContext(_db);

                try
                {
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                catch (ChangeConflictException)
                {
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }

            return fragment;
        }
        #endregion
        #region UpdateDoDFragmentAnalyte
        /// <summary>
        /// Updates a DOD Fragment Analyte.
        /// </summary>
        /// <param name="fragmentAnalyte">fragmentAnalyte of type VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL</param>
        /// <returns>An VeteransAffairs.Registries.Business.DOD_FRAGMENT_DETAIL</returns>
        public DOD_FRAGMENT_DETAIL Update(DOD_FRAGMENT_DETAIL fragmentAnalyte)
        {
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                fragmentAnalyte.SynchroniseWithDataContext(_db);

                try
                {
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                catch (ChangeConflictException)
                {
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }

            return fragmentAnalyte;
        }
        #endregion
    }
}
