/*
 * Reads and updates workflow case activity records through a LINQ to SQL data context. Each public
 * method opens a new context with GetDataContext, stores it in the shared _db field and sets load
 * options where needed. It then runs its query before the using block disposes the context.
 * Because deferred loading is turned off, returned entities carry only the associations named in
 * the chosen load options. LinqAll and SelectByStatusLinqFilter read _db, so they work only while
 * a public method has it open.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
    public class SurveyManager : BaseBO
    {
        public SurveyManager()
        {
            // Sorts descending by the case id reached through Workflow, so the highest case ids
            // come first wherever this default is applied.
            _defaultSortField = "Workflow.WKF_CASE_ID desc";
        }

        /// <summary>
        /// Eager load graph for getSurveyBySurveyID: from the activity to its case, referral and
        /// patient with their lookup rows, plus both kit collections. Load options must be assigned
        /// before the context runs any query, and with deferred loading off any association not
        /// listed stays unloaded.
        /// </summary>
        private void SetLoadWith(RegistriesDataAccess db)
        {
            DataLoadOptions loadOptions = new DataLoadOptions();
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            loadOptions.LoadWith<WKF_CASE>(e => e.REFERRAL);
            loadOptions.LoadWith<REFERRAL>(e => e.PATIENT);
            loadOptions.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            loadOptions.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            loadOptions.LoadWith<WKF_CASE>(e => e.PATIENT);
            loadOptions.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);
            loadOptions.LoadWith<PATIENT>(e => e.STD_INSTITUTION);
            loadOptions.LoadWith<PATIENT>(e => e.STD_GENDER);
            loadOptions.LoadWith<STD_INSTITUTION>(e => e.STD_STATE);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs);
            db.LoadOptions = loadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Narrower than SetLoadWith: it leaves out the referral's patient, patient demographics,
        /// gender, patient institution, institution state and fragment kit forms.
        /// </summary>
        private void SetLoadWithByStatus(RegistriesDataAccess db)
        {
            DataLoadOptions loadOptions = new DataLoadOptions();
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            loadOptions.LoadWith<WKF_CASE>(e => e.REFERRAL);
            loadOptions.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs);
            loadOptions.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            loadOptions.LoadWith<WKF_CASE>(e => e.PATIENT);
            db.LoadOptions = loadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Only the case and the status row, which is all getSurveyStatusByActivityID reads.
        /// </summary>
        private void SetLoadWithSurveyStatus(RegistriesDataAccess db)
        {
            DataLoadOptions loadOptions = new DataLoadOptions();
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST );
            db.LoadOptions = loadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// These are the associations GetPatientByActivityId reads. Without them and with deferred
        /// loading off, REGISTRY_DEMOGRAPHICs would be empty and STD_GENDER null.
        /// </summary>
        private void SetLoadWithPatient(RegistriesDataAccess db)
        {
            DataLoadOptions loadOptions = new DataLoadOptions();
            loadOptions.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            loadOptions.LoadWith<WKF_CASE>(e => e.PATIENT);
            loadOptions.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);
            loadOptions.LoadWith<PATIENT>(e => e.STD_GENDER);
            db.LoadOptions = loadOptions;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Nothing runs until the caller enumerates the query, and that must happen before the
        /// current _db is disposed.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> LinqAll()
        {
            return from e in _db.WKF_CASE_ACTIVITies
                   select e;
        }

        public class Questionnaire
        {
            public int SurveyId { get; set; }

            public int CaseId { get; set; }

            public string ReceivedDate { get; set; }

            public string PatientName { get; set; }

            public string SurveyStatus { get; set; }

            public string SurveyType { get; set; }

            public string StationNumber { get; set; }

            public string Institution { get; set; }

            public string Version { get; set; }
        }
        
        /// <summary>
        /// Filled by GetPatientByActivityId, with the birth date and zip already formatted as text.
        /// </summary>
        public class QuestionnairePatient
        {
            public int PatientId { get; set; }

            public string PatientName { get; set; }

            public string PatientDOB { get; set; }

            public string PatientGender { get; set; }

            public string PatientSSN { get; set; }

            public string PatientAddress1 { get; set; }

            public string PatientAddress2 { get; set; }

            public string PatientAddress3 { get; set; }

            public string PatientCity { get; set; }

            public string PatientState { get; set; }

            public string PatientZip { get; set; }

            public string PatientHomePhone { get; set; }

            public string PatientWorkPhone { get; set; }

            public string PatientCellPhone { get; set; }
        }

        public class QuestionnaireStatus
        {
            public string Name { get; set; }
            public int CaseId { get; set; }
        }

        /// <summary>
        /// Keeps activities of type id 2 with the given status id, optionally narrowed to patients
        /// whose last name contains value. The name test is built by hand as an expression tree for
        /// x.WKF_CASE.PATIENT.LAST_NAME.Contains(value), where the parameter named PATIENT is the
        /// activity, so LINQ to SQL can translate it into SQL. For example, value "son" keeps a
        /// patient named Johnson.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> SelectByStatusLinqFilter(string value, int id)
        {
            IQueryable<WKF_CASE_ACTIVITY> query = LinqAll();
            query = query.Where(t => t.STD_WKFACTIVITYTYPE_ID == 2 && t.STD_WKFACTIVITYSTS_ID == id);

            string propertyName = "LAST_NAME";
            ParameterExpression parameter = Expression.Parameter(typeof(WKF_CASE_ACTIVITY), "PATIENT");
            MemberExpression property = Expression.PropertyOrField(Expression.PropertyOrField(Expression.PropertyOrField(parameter, "WKF_CASE"), "PATIENT"), propertyName);
            ConstantExpression searchValue = Expression.Constant(value, typeof(string));
            MethodCallExpression containsCall = Expression.Call(property, "Contains", null, searchValue);

            Expression<Func<WKF_CASE_ACTIVITY, bool>> filter;
            // A null or empty value leaves only the type and status conditions, and the built tree
            // goes unused.
            if (string.IsNullOrEmpty(value))
                filter = x => true;
            else
                filter = Expression.Lambda<Func<WKF_CASE_ACTIVITY, bool>>(containsCall, parameter);

            return query.Where(filter);
        }

        /// <summary>
        /// The count runs inside the using block because the query depends on the context just
        /// assigned to _db.
        /// </summary>
        public int SelectByStatusCount(string searchValue, int id)
        {
            using (var db = _db = GetDataContext())
            {
                return SelectByStatusLinqFilter(searchValue, id).Count();
            }
        }

        /// <summary>
        /// Values come first from the PATIENT row and are then overridden by the first
        /// REGISTRY_DEMOGRAPHIC row. Each phone is replaced on its own when it is non-empty. The
        /// address is replaced as a whole block when any one address field is non-empty, so a
        /// demographic row holding only a city also replaces the address lines with its own,
        /// possibly empty, values.
        /// </summary>
        public QuestionnairePatient GetPatientByActivityId(int id)
        {
            using (var db = _db = GetDataContext())
            {
                SetLoadWithPatient(_db);
                // If no activity has this id, there is no patient and null is returned.
                WKF_CASE_ACTIVITY activityPatient = _db.WKF_CASE_ACTIVITies.Where(acts => acts.WKF_CASE_ACTIVITY_ID == id).FirstOrDefault();
                if (activityPatient == null) return null;
                
                //set them to defaults
                QuestionnairePatient p = new QuestionnairePatient();
                // The case and patient are dereferenced without checks, so the activity must have
                // both.
                p.PatientId = activityPatient.WKF_CASE.PATIENT.PATIENT_ID;
                p.PatientName = activityPatient.WKF_CASE.PATIENT.FullName;
                // Uses the short date pattern of the current culture, such as 3/4/1950 under
                // en-US.
                p.PatientDOB = String.Format("{0:d}", activityPatient.WKF_CASE.PATIENT.BIRTH_DATE);
                p.PatientSSN = activityPatient.WKF_CASE.PATIENT.Snum;
                if (activityPatient.WKF_CASE.PATIENT.STD_GENDER != null) 
                    p.PatientGender = activityPatient.WKF_CASE.PATIENT.STD_GENDER.NAME;
                p.PatientAddress1 = activityPatient.WKF_CASE.PATIENT.ADDRESS_LINE1;
                p.PatientAddress2 = activityPatient.WKF_CASE.PATIENT.ADDRESS_LINE2;
                p.PatientAddress3 = activityPatient.WKF_CASE.PATIENT.ADDRESS_LINE3;
                p.PatientCity = activityPatient.WKF_CASE.PATIENT.CITY;
                p.PatientState = activityPatient.WKF_CASE.PATIENT.STATE;
                // With postal code 12345 and plus-four 6789 the zip is 12345-6789; with no
                // plus-four it is 12345.
                p.PatientZip = String.IsNullOrEmpty(activityPatient.WKF_CASE.PATIENT.ZIP_PLUS_4) ?
                    activityPatient.WKF_CASE.PATIENT.POSTAL_CODE :
                    activityPatient.WKF_CASE.PATIENT.POSTAL_CODE + "-" + activityPatient.WKF_CASE.PATIENT.ZIP_PLUS_4;
                p.PatientHomePhone = activityPatient.WKF_CASE.PATIENT.HOME_PHONE;
                p.PatientWorkPhone = activityPatient.WKF_CASE.PATIENT.WORK_PHONE;
                p.PatientCellPhone = activityPatient.WKF_CASE.PATIENT.CELL_PHONE;

                //now load from the demographic to see if any of these values are available
                if (activityPatient.WKF_CASE.PATIENT.REGISTRY_DEMOGRAPHICs.Count > 0)
                {
                    REGISTRY_DEMOGRAPHIC registryPatient = activityPatient.WKF_CASE.PATIENT.REGISTRY_DEMOGRAPHICs.FirstOrDefault();
                    if (!String.IsNullOrEmpty(registryPatient.HOME_PHONE))
                        p.PatientHomePhone = registryPatient.HOME_PHONE;
                    if (!String.IsNullOrEmpty(registryPatient.WORK_PHONE))
                        p.PatientWorkPhone = registryPatient.WORK_PHONE;
                    if (!String.IsNullOrEmpty(registryPatient.CELL_PHONE))
                        p.PatientCellPhone = registryPatient.CELL_PHONE;
                    if (!String.IsNullOrEmpty(registryPatient.ADDRESS_LINE1)  ||
                        !String.IsNullOrEmpty(registryPatient.ADDRESS_LINE2)  ||
                        !String.IsNullOrEmpty(registryPatient.ADDRESS_LINE3)  ||
                        !String.IsNullOrEmpty(registryPatient.CITY)           ||
                        !String.IsNullOrEmpty(registryPatient.STATE)          ||
                        !String.IsNullOrEmpty(registryPatient.POSTAL_CODE))
                    {
                        p.PatientAddress1 = registryPatient.ADDRESS_LINE1;
                        p.PatientAddress2 = registryPatient.ADDRESS_LINE2;
                        p.PatientAddress3 = registryPatient.ADDRESS_LINE3;
                        p.PatientCity = registryPatient.CITY;
                        p.PatientState = registryPatient.STATE;
                        p.PatientZip = String.IsNullOrEmpty(registryPatient.ZIP_PLUS_4) ?
                            registryPatient.POSTAL_CODE :
                            registryPatient.POSTAL_CODE + "-" + registryPatient.ZIP_PLUS_4;
                     }
                   }
                return p;
            }
        }

        /// <summary>
        /// Returns null when no status row has the id.
        /// </summary>
        public STD_WKFACTIVITYST GetNameByStatusId(int id)
        {
            using (var db = _db = GetDataContext())
            {
                return _db.STD_WKFACTIVITYSTs.Where(st => st.ID == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns a QuestionnaireStatus typed as object, or null when no activity has the id.
        /// SingleOrDefault throws if more than one row matches.
        /// </summary>
        public object getSurveyStatusByActivityID(int id)
        {
            using (var db = _db = GetDataContext())
            {
                SetLoadWithSurveyStatus(_db);
                return _db.WKF_CASE_ACTIVITies
                    .Where(r => r.WKF_CASE_ACTIVITY_ID == id)
                    .Select(wfs => new QuestionnaireStatus()
                    {
                        CaseId = wfs.WKF_CASE_ID,
                        Name = wfs.STD_WKFACTIVITYST.NAME
                    }).SingleOrDefault();
            }
        }

        /// <summary>
        /// The SetLoadWith graph is loaded here, so callers can walk the case, referral, patient
        /// and kit data after the context is disposed. The result is null when the id is not found.
        /// </summary>
        public WKF_CASE_ACTIVITY getSurveyBySurveyID(int id)
        {
            using (var db = _db = GetDataContext())
            {
                SetLoadWith(_db);
                return _db.WKF_CASE_ACTIVITies.Where(srv => srv.WKF_CASE_ACTIVITY_ID == id).FirstOrDefault();
            }
        }

        public WKF_CASE_ACTIVITY Update(WKF_CASE_ACTIVITY caseActivity)
        {
            using (var db = _db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;

                caseActivity.SynchroniseWithDataContext(_db);

                try
                {
                    // ContinueOnConflict attempts every pending change and raises
                    // ChangeConflictException only after collecting all conflicts.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    return caseActivity;
                }
                catch (ChangeConflictException)
                {
                    // Conflicts are resolved by keeping this caller's changes, which are then
                    // submitted again.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    // A second failure is not caught and propagates to the caller. On success,
                    // control falls through to the final return.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }
            return caseActivity;
        }
    }
}
