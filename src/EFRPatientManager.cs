/*
 * Reads and saves registry patients through a LINQ to SQL data context. Each public method opens a
 * new context with GetDataContext and also stores it in the inherited _db field, because the
 * private filter methods build their queries from _db. Each one sets eager-load options, then runs
 * the query with ToList, SingleOrDefault or Count before the using block disposes the context. The
 * base set is patients with at least one EFR_REFERRAL, and a search can target patients with none
 * instead. Each paged query has a matching Count method that uses the same filter, and searches
 * also pass the returned page's ICNs to the imaging manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using VeteransAffairs.Registries.BusinessManager.Utilities;
using System.Data.Linq;
using BitFactory.Logging;

namespace EFR_Lib
{
    // List of patients for Patient Selection control and Patient Admin form
    public class EFRPatientManager : BaseBO
    {

        // imaging
        private readonly PatientImagingManager _patientImagingManager;

        public EFRPatientManager()
        {
            // Used when sort is null or empty, and passed to Dynamic LINQ OrderBy as a property
            // name.
            _defaultSortField = "PATIENT_ID";
            _patientImagingManager = new PatientImagingManager();
        }

        private IQueryable<PATIENT> LinqAll()
        {
            // A patient qualifies only if at least one of its REFERRALs is an EFR_REFERRAL. This
            // reads _db, so the caller must assign the context first.
            return _db.PATIENTs.Where(e => e.REFERRALs.OfType<EFR_REFERRAL>().Any());
        }

        // Sets loadoptions to retrieve child objects - this reduces N+1 problem
        private void SetLoadWith(RegistriesDataAccess db)
        {
            // Eager-loads the related lookups in one query. Since deferred loading is turned off
            // below, any association not listed here stays unloaded once the context is disposed.
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<PATIENT>(e => e.STD_INSTITUTION);
            dlo.LoadWith<STD_INSTITUTION>(e => e.STD_INSTITUTION_PARENT);
            dlo.LoadWith<PATIENT>(e => e.STD_COMBATLOCATION);
            dlo.LoadWith<PATIENT>(e => e.STD_GENDER);
            dlo.LoadWith<PATIENT>(e => e.STD_MARITALSTATUS);
            dlo.LoadWith<PATIENT>(e => e.STD_RACE);
            dlo.LoadWith<PATIENT>(e => e.STD_ETHNICITY);
            dlo.LoadWith<PATIENT>(e => e.STD_SERVICEBRANCH);
            dlo.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);
            // Limits the loaded demographics to those whose registry CODE is "EFR".
            dlo.AssociateWith<PATIENT>(p => p.REGISTRY_DEMOGRAPHICs.Where(rd => rd.STD_REGISTRY.CODE.Equals("EFR")));
            dlo.LoadWith<REGISTRY_DEMOGRAPHIC>(e => e.STD_ADDRESSTYPE);
            dlo.LoadWith<PATIENT>(e => e.EFR_ICD9_DIAGs);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }
        private void SetLoadWithForGridViews(RegistriesDataAccess db)
        {
            // A lighter set for grid rows that adds lab tests but leaves out the demographic
            // lookups.
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<PATIENT>(e => e.STD_INSTITUTION);
            dlo.LoadWith<STD_INSTITUTION>(e => e.STD_INSTITUTION_PARENT);
            dlo.LoadWith<PATIENT>(e => e.STD_SERVICEBRANCH);
            dlo.LoadWith<PATIENT>(e => e.EFR_ICD9_DIAGs);
            dlo.LoadWith<PATIENT>(e => e.RELATED_LAB_TESTs);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        public IEnumerable<PATIENT> Select(string sort, int startRow, int maxRows)
        {
            if (string.IsNullOrEmpty(sort))
                sort = _defaultSortField;

            // Assigns both the local and _db, so SelectLinqFilter queries this context.
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                SetLoadWithForGridViews(registriesDataAccess);
                // ToList runs the query before the context is disposed. For example, startRow 20
                // and maxRows 10 return rows 21 to 30 in sort order.
                return SelectLinqFilter().OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }

        /// <summary>
        /// sort, startRow and maxRows are unused here. The signature mirrors Select, so a paging
        /// source can pass both the same arguments.
        /// </summary>
        public int SelectCount(string sort, int startRow, int maxRows)
        {
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                SetLoadWithForGridViews(registriesDataAccess);
                return SelectLinqFilter().Count();
            }
        }

        private IQueryable<PATIENT> SelectLinqFilter()
        {
            return LinqAll();
        }

        public PATIENT SelectByID(int id)
        {
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                SetLoadWith(registriesDataAccess);
                // Returns null when no patient with an EFR referral has this id.
                return SelectByIDLinqFilter(id).SingleOrDefault();
            }
        }

        private IQueryable<PATIENT> SelectByIDLinqFilter(int id)
        {
            return LinqAll().Where(t => t.PATIENT_ID == id);
        }

        public IEnumerable<PATIENT> SelectBySearchCriteria(string searchStringFirstName, string searchStringLastName, string searchStringSSN, string searchStringICN, string sort, int startRow, int maxRows, bool efrPatients, string userId)
        {
            IEnumerable <PATIENT> patients;
            if (string.IsNullOrEmpty(sort))
                sort = _defaultSortField;

            // Get patients
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                SetLoadWithForGridViews(registriesDataAccess);
                patients = SelectBySearchCriteriaLinqFilter(searchStringFirstName, searchStringLastName, searchStringSSN, searchStringICN, efrPatients).OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }

            //Add tooltip params for patients where applicable
            try
            {
                // This query runs in memory over the list that is already loaded, after its
                // context is gone.
                IEnumerable<string> ICNs = (IEnumerable<string>)(from e in patients select e.PATIENT_ICN);
                // Any exception from the image check is logged and caught, so the patient page is
                // still returned.
                _patientImagingManager.CheckForImages(ICNs, userId);
            } catch (Exception ex) {
                Logging.WriteLog(userId, "EFRPatientManager.SelectBySearchCriteria.CheckForImages", ex);
            }

            return patients;
        }

        public int SelectBySearchCriteriaCount(string searchStringFirstName, string searchStringLastName, string searchStringSSN, string searchStringICN, string sort, int startRow, int maxRows, bool efrPatients, string userId)
        {
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                SetLoadWithForGridViews(registriesDataAccess);
                return SelectBySearchCriteriaLinqFilter(searchStringFirstName, searchStringLastName, searchStringSSN, searchStringICN, efrPatients).Count();
            }
        }

        private IQueryable<PATIENT> SelectBySearchCriteriaLinqFilter(string searchStringFirstName, string searchStringLastName, string searchStringSSN, string searchStringICN, bool efrPatients)
        {
            IQueryable<PATIENT> patients;
            // Patient withn EFR
            if (efrPatients)
                patients = LinqAll();
            else
                patients = _db.PATIENTs.Where(e => !e.REFERRALs.OfType<EFR_REFERRAL>().Any());

            // The filters below combine with AND, and a blank criterion adds no condition, so all
            // blanks return the whole base set.
            if (searchStringFirstName.NotNullOrEmpty())
                patients = patients.Where(t => t.FIRST_NAME.Contains(searchStringFirstName.Trim()));

            if (searchStringLastName.NotNullOrEmpty())
                patients = patients.Where(t => t.LAST_NAME.Contains(searchStringLastName.Trim()));

            if (searchStringSSN.NotNullOrEmpty())
                patients = patients.Where(t => t.Snum.Replace("-","").Equals(searchStringSSN.Replace("-", "")));

            if (searchStringICN.NotNullOrEmpty())
                patients = patients.Where(t => t.PATIENT_ICN.Equals(searchStringICN.Trim()));

            return patients;
        }

        public int Update(PATIENT patient)
        {
            int retVal = 0;
            using (RegistriesDataAccess registriesDataAccess = _db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                BOSaveSuccessEventArgs boSaveSuccessEvent = new BOSaveSuccessEventArgs();
                // Runs before SubmitChanges, so the submit on this new context sees the patient
                // passed in.
                patient.SynchroniseWithDataContext((DataContext)_db);

                // The status starts as Failed and changes only after a submit returns.
                boSaveSuccessEvent.SaveStatusArg = SaveStatus.Failed;

                try
                {
                    // ContinueOnConflict tries every update and reports all conflicts together in
                    // one ChangeConflictException.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // PATIENT_ID is read after the submit and is both returned and reported in the
                    // event.
                    retVal = boSaveSuccessEvent.SavedItemId = patient.PATIENT_ID;
                    boSaveSuccessEvent.SaveStatusArg = SaveStatus.Success;
                }
                catch (ChangeConflictException)
                {
                    // Resolve changes and submit them again
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    // After ResolveAll with KeepChanges, this submit writes this patient's values
                    // over concurrent edits. An exception here is not caught, so it leaves the
                    // method without raising the save event.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    retVal = boSaveSuccessEvent.SavedItemId = patient.PATIENT_ID;
                    boSaveSuccessEvent.SaveStatusArg = SaveStatus.Success;
                }
                // Raised on every path that returns, so subscribers can rely on SaveStatusArg and
                // SavedItemId being set.
                RaiseSaveEvent(this, boSaveSuccessEvent);
            }
            return retVal;
        }

    }
}
