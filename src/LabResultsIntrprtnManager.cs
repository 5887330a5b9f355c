/*
 * Serves the lab result interpretation screens and letters through LINQ to SQL. It lists and
 * counts lab acceptance activities of a given status whose case has an approved interpretation,
 * and loads a case with the associations for its workflow type. It also reads, updates or deletes
 * interpretation letters and the batch printing status. Each method that touches the database
 * opens its own data context, stores it in the shared _db field and disposes it on return, so
 * returned entities and lists are detached. Reads therefore install load options that eagerly
 * fetch what callers use, with deferred loading off. Writes submit through a new context and, on a
 * change conflict, keep the local values and submit once more.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using VeteransAffairs.Registries.BusinessManager.Utilities;

namespace EFR_Lib
{
    /// <summary>
    /// Business object for the interpretation workflow; it uses the _db context field, the default
    /// sort field and the save event from BaseBO, and each method below replaces _db with a new
    /// context, so _db only refers to the context of the most recent call.
    /// </summary>
    public class LabResultsIntrprtnManager:BaseBO
    {
        public LabResultsIntrprtnManager()
        {
            // Dynamic LINQ sort string used by GetInterpretationActivities when the caller passes
            // no sort: WKF_CASE_ID descending, so the highest case ids come first.
            _defaultSortField = "WKF_CASE_ID desc";
        }
        #region Private Methods
        /// <summary>
        /// Eager-loads everything the GetInterpretationActivities projection reads: the activity's
        /// case, its referral with institution and patient, the case type, and the activity's type
        /// and status. Load options must be set before the first query on a context, which is why
        /// the caller applies this right after creating it.
        /// </summary>
        private  void SetLoadwithForLabResults(RegistriesDataAccess db)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            db.LoadOptions = dlo;
            // With deferred loading off, an association not listed above is not fetched on access,
            // so the projection must only follow these paths.
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Builds, without running it, the query behind the interpretation grid and its count:
        /// non-archived lab acceptance activities in the given status whose case also has an
        /// Interpretation activity in Approved status. A non-empty value further keeps only
        /// activities whose case patient's LAST_NAME contains it.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> SelectByStatusLinqFilter(string value, WorkflowCaseActivityStatus status)
        {
            var ints = (from act in _db.WKF_CASE_ACTIVITies 
                          where act.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabAcceptance) 
                          && (act.ARCHIVED_FLAG == false) 
                          && (act.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(status)) 
                          && (act.WKF_CASE.WKF_CASE_ACTIVITies.Any(a => (a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.Interpretation)) && (a.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.Approved))))
                            select act);
            // Identity projection; the name filter below is applied to it.
            var selectexpression = from ints1 in ints select ints1;

            string propertyName = "LAST_NAME";
            // The predicate is built by hand as an expression tree so it can be translated to SQL;
            // the lambda parameter is a WKF_CASE_ACTIVITY named PATIENT, and the member path is
            // parameter.WKF_CASE.PATIENT.LAST_NAME.
            ParameterExpression pe = Expression.Parameter(typeof(WKF_CASE_ACTIVITY), "PATIENT");
            MemberExpression patientExpression = Expression.PropertyOrField(Expression.PropertyOrField(Expression.PropertyOrField(pe, "WKF_CASE"), "PATIENT"), propertyName);
            ConstantExpression searchExpression = Expression.Constant(value, typeof(string));
            // Calls string.Contains on the last name with the search text as a constant; LINQ to
            // SQL turns this into a LIKE test, so a value of "mit" matches a LAST_NAME of "Smith".
            MethodCallExpression patientFilterExpression = Expression.Call(patientExpression, "Contains", null, searchExpression);
            Expression<Func<WKF_CASE_ACTIVITY, bool>> predicate;
            // The tree above is built on every call but used only when value has text; a null or
            // empty value gets an always-true predicate, so all rows of the base query are kept.
            if (string.IsNullOrEmpty(value))
            {
                predicate = x => true;
            }
            else
            {
                predicate = Expression.Lambda<Func<WKF_CASE_ACTIVITY, bool>>(patientFilterExpression, pe);
            }

            // Still deferred: callers add ordering, paging or Count, and the SQL runs on the
            // context they opened.
            var linqFilter = selectexpression.Where(predicate);
            return linqFilter;

        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Deletes the interpretation letter of one workflow activity; returns 0 on success and -1
        /// when the submit fails with an error other than a change conflict.
        /// </summary>
        public int DeleteInterpretationLetter(int workflowActivityId)
        {
            int returnCode = 0;
            if (workflowActivityId > 0)
            {
                // The using variable db and the field _db refer to the same new context; the
                // method works through _db and the using block disposes it.
                using (RegistriesDataAccess db = (_db = GetDataContext()))
                {
                    INTERPRETATION_LETTER letter = (from e in _db.INTERPRETATION_LETTERs
                                                    where e.WKF_CASE_ACTIVITY_ID == workflowActivityId
                                                    select e).FirstOrDefault();
                    // The letter is looked up by its workflow activity; a workflow activity id of
                    // zero or less, or an activity without a letter, skips the delete and returns 0.
                    if (letter != null) _db.INTERPRETATION_LETTERs.DeleteOnSubmit(letter);
                    try
                    {
                        // ContinueOnConflict attempts every pending change and reports all
                        // conflicts together in one ChangeConflictException rather than stopping
                        // at the first.
                        _db.SubmitChanges(ConflictMode.ContinueOnConflict);

                        returnCode = 0;
                    }
                    catch (ChangeConflictException)
                    {
                        // A conflict keeps the delete made here, submits it again and returns 0.
                        _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                        _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        returnCode = 0;
                    }
                    catch (Exception e)
                    {
                        // Any other exception ends in -1 and is not rethrown, so the caller sees
                        // only the code.
                        returnCode = -1;
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Saves a batch printing status entity through a new context: returns 0 when the entity is
        /// null, when synchronising queues no inserts, updates or deletes, or when the submit
        /// succeeds, and -1 on a failure other than a change conflict.
        /// </summary>
        public int UpdateLetterBatchPrintingStatus(LETTER_BATCH_PRINTING_STATUS batchPrintStatus)
        {
            int returnCode = 0;
            if (batchPrintStatus != null)
            {
                using (RegistriesDataAccess db = (_db = GetDataContext()))
                {
                    _db.DeferredLoadingEnabled = false;
                    batchPrintStatus.SynchroniseWithDataContext(_db);
                    // What SynchroniseWithDataContext queued is read back from the change set; an
                    // empty set means nothing to write, and the submit is skipped.
                    ChangeSet cs = _db.GetChangeSet();
                    if (cs.Deletes.Count > 0 || cs.Inserts.Count > 0 || cs.Updates.Count > 0)
                    {
                        try
                        {
                            _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        catch (ChangeConflictException)
                        {
                            // On a conflict the changes made here are kept over the values in the
                            // database and submitted again; the return code stays 0.
                            _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                            _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        catch (Exception e)
                        {
                            returnCode = -1;
                        }
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Sets or clears a letter's PRINT_QUEUE flag and saves it. When letter is null or the flag
        /// already has the requested value, no context is opened and 0 is returned; otherwise the
        /// codes follow the other update methods.
        /// </summary>
        public int UpdateInterpretationLetterPrintQueue(INTERPRETATION_LETTER letter, bool printQueue)
        {
            int returnCode = 0;
            if (letter != null)
            {
                if (letter.PRINT_QUEUE != printQueue)
                {
                    // These three calls keep this order: the letter is made a change-tracking
                    // root, the flag is changed, then the letter is marked for update, all before
                    // it is synchronised with the new context below.
                    letter.SetAsChangeTrackingRoot();
                    letter.PRINT_QUEUE = printQueue;
                    letter.SetAsUpdateOnSubmit();
                    using (RegistriesDataAccess db = (_db = GetDataContext()))
                    {
                        _db.DeferredLoadingEnabled = false;
                        letter.SynchroniseWithDataContext(_db);
                        ChangeSet cs = _db.GetChangeSet();
                        if (cs.Deletes.Count > 0 || cs.Inserts.Count > 0 || cs.Updates.Count > 0)
                        {
                            try
                            {
                                _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                            }
                            catch (ChangeConflictException)
                            {
                                _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                                _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                            }
                            catch (Exception e)
                            {
                                returnCode = -1;
                            }
                        }
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Saves the changes a caller made to a detached interpretation letter; 0 also comes back
        /// when the change set is empty, and -1 on a failure other than a change conflict.
        /// </summary>
        public int UpdateInterpretationLetter(INTERPRETATION_LETTER letter)
        {
            int returnCode = 0;

            if (letter != null)
            {
                using (RegistriesDataAccess db = (_db = GetDataContext()))
                {
                    _db.DeferredLoadingEnabled = false;
                    letter.SynchroniseWithDataContext(_db);
                    ChangeSet cs = _db.GetChangeSet();
                    if (cs.Deletes.Count > 0 || cs.Inserts.Count > 0 || cs.Updates.Count > 0)
                    {
                        try
                        {
                            _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                            returnCode = 0;
                        }
                        catch (ChangeConflictException)
                        {
                            _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                            _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                        }
                        catch (Exception e)
                        {
                            returnCode = -1;
                        }
                    }
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Returns the first row of the batch printing status table, or null when the table is
        /// empty; no ordering is applied, so with several rows the one returned is whichever the
        /// database yields first.
        /// </summary>
        public LETTER_BATCH_PRINTING_STATUS GetBatchPrintingStatus()
        {
            LETTER_BATCH_PRINTING_STATUS batch = null;
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                batch = (from e in _db.LETTER_BATCH_PRINTING_STATUS
                         select e).FirstOrDefault();
                 
            }
            return batch;
        }

        /// <summary>
        /// Returns the letters flagged for the print queue whose case type id equals type, each
        /// with its activity and that activity's case loaded; a type with no letters gives an empty
        /// list, not null.
        /// </summary>
        public List<INTERPRETATION_LETTER> GetAllInterpretationLettersInPrintQueue(int type)
        {
            List<INTERPRETATION_LETTER> entity = null;
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                SetLoadWithForInterpretationLetters(_db);
                 entity = (from e in _db.INTERPRETATION_LETTERs where (e.PRINT_QUEUE) == true && e.WKF_CASE_ACTIVITY.WKF_CASE.STD_WKFCASETYPE_ID == type  select e).ToList();
            }
            return entity;
        }
        
        /// <summary>
        /// Returns one page of the interpretation grid. sort is a Dynamic LINQ ordering over
        /// WKF_CASE_ACTIVITY properties; startRow is a row offset, not a page number, so startRow
        /// 20 with maxRows 10 yields rows 21 to 30 of the sorted set. Each activity becomes a
        /// LabResultInterpetation, with an empty patient name when the referral has no patient.
        /// </summary>
        public IEnumerable<LabResultInterpetation> GetInterpretationActivities(string searchValue, WorkflowCaseActivityStatus status, string sort, int maxRows, int startRow)
        {
            if (String.IsNullOrEmpty(sort))
                sort = _defaultSortField;

            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                // Load options go on before the query is composed, since LINQ to SQL rejects them
                // once a query on the context has returned results.
                SetLoadwithForLabResults(_db);
               // Distinct, the sort, Skip and Take run in the database on the filtered query; Distinct
               // comes before the sort, since one after the page would drop its order. ToList runs
               // the query while the context is still open, because the projection afterwards reads
               // loaded associations with deferred loading switched off.
               return SelectByStatusLinqFilter(searchValue, status).Distinct().OrderBy(sort)
                    .Skip(startRow)
                    .Take(maxRows)
                    .ToList()
                    .Select(t => new LabResultInterpetation
                    {
                        CaseId = t.WKF_CASE_ID,
                        ActivityId = t.WKF_CASE_ACTIVITY_ID,
                        AcceptedDate = t.UPDATED,
                        PatientName = t.WKF_CASE.REFERRAL.PATIENT == null ? string.Empty : t.WKF_CASE.REFERRAL.PATIENT.FullName,
                        CaseTypeId = t.WKF_CASE.STD_WKFCASETYPE.ID,
                        CaseType = t.WKF_CASE.STD_WKFCASETYPE.Name,
                        StationNumber = t.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER,
                        Institution = t.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME
                    }).Distinct();
                   
            }
        }

        /// <summary>
        /// Returns how many activities the same filter as GetInterpretationActivities matches for
        /// the given search text and status, counted in SQL with no Distinct or paging.
        /// </summary>
        public int GetInterpretationActivitiesCount(string searchValue, WorkflowCaseActivityStatus status)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                return SelectByStatusLinqFilter(searchValue, status).Count();
            }
        }

        /// <summary>
        /// responsible for bringing the related tables with a single hit to Database
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadwithForLabResultDetails(RegistriesDataAccess db, int caseID)
        {
            // Eager-loads a biochemical case: referral, patient with gender and demographics,
            // institution with country and state, and the kept activities with their status,
            // letters, specimen analyses, analysis details and the detail lookups. Must run before
            // the case query on this context.
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            dlo.LoadWith<STD_INSTITUTION>(e => e.STD_COUNTRY);
            dlo.LoadWith<STD_INSTITUTION>(e => e.STD_STATE);
            dlo.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);
            // AssociateWith trims a loaded collection: a patient gets only the demographics rows
            // whose registry equals UserMgr.RegistryId.
            dlo.AssociateWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs.Where(d => d.STD_REGISTRY_ID == UserMgr.RegistryId));
            dlo.LoadWith<PATIENT>(e => e.STD_GENDER);
            dlo.LoadWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies);
            // The case's activities are limited to this case's non-archived ones that are either
            // an Interpretation in Approved status or a LabAcceptance in any status; other
            // activity types are not loaded.
            dlo.AssociateWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ID == caseID && a.ARCHIVED_FLAG == false && ((a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.Interpretation) && a.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.Approved)) || (a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabAcceptance)))));
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.INTERPRETATION_LETTERs);
            dlo.LoadWith<SPECIMEN_ANALYSI>(e => e.ANALYSIS_DETAILs);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYTETYPE);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_TEST_NAME);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_UNIT);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_UNIT1);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_UNIT2);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Loads one case with the associations for its workflow type and returns it detached, or
        /// null when no case has this id; the workflow type is looked up first through
        /// WorkflowManager, before this method's context is opened.
        /// </summary>
        public WKF_CASE GetLabInterpretationDetails(int caseId)
        {
            WorkflowManager work = new WorkflowManager();
            WorkFlowTypes workflow = work.GetWorkflowCaseType(caseId);
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                if (workflow == WorkFlowTypes.BioChemicalPathology)
                { 
                    SetLoadwithForLabResultDetails(_db, caseId);
                }
                if (workflow == WorkFlowTypes.MolecularPathology)
                {
                    SetLoadwithForFragLabResultDetails(_db, caseId);
                }
                
                      // The query runs only after the load options above are set; for a workflow
                      // type other than these two none are set, and no associations are eagerly
                      // loaded.
                      return (from t in  _db.WKF_CASEs where t.WKF_CASE_ID == caseId
                              select t).FirstOrDefault();
                
            }
        }

        /// <summary>
        /// Load options for the print-queue letter list: each letter comes with its workflow
        /// activity and that activity's case.
        /// </summary>
        private void SetLoadWithForInterpretationLetters(RegistriesDataAccess db)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<INTERPRETATION_LETTER>(e => e.WKF_CASE_ACTIVITY);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// responsible for bringing the related tables with a single hit to Database
        /// </summary>
        /// <param name="db"></param>
        private void SetLoadwithForFragLabResultDetails(RegistriesDataAccess db, int caseId)
        {
            // Molecular pathology counterpart of the biochemical load set: it loads fragment
            // analyses and lab orders instead of specimen analyses, and the fragment analysis type
            // on details, but not institution country and state, test names or units.
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            
            dlo.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);
            dlo.AssociateWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs.Where(d => d.STD_REGISTRY_ID == UserMgr.RegistryId));
            dlo.LoadWith<PATIENT>(e => e.STD_GENDER);
            dlo.LoadWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies);
            // Activities kept are this case's non-archived ones that are an approved
            // Interpretation, or a LabAcceptance or QualityAssurance in any status.
            dlo.AssociateWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ID == caseId && a.ARCHIVED_FLAG == false && ((a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.Interpretation) && a.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.Approved)) || (a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabAcceptance)) || (a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.QualityAssurance)))));
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.LAB_ORDERs);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.INTERPRETATION_LETTERs);
            dlo.LoadWith<FRAGMENT_ANALYSI>(e => e.ANALYSIS_DETAILs);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_FRAGMENT_ANALYSIS_TYPE);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYTETYPE);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Update Interpretation Activity
        /// </summary>
        /// <param name="patient"></param>
        public void UpdateInterpretationActivity(PATIENT patient)
        {
            // Saves the patient synchronised into a new context; the save event carrying the
            // patient id is raised only when the first submit succeeds. SubmitChanges uses the
            // default mode, which stops at the first conflict, and exceptions other than a change
            // conflict reach the caller.
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                patient.SynchroniseWithDataContext(_db, true);
                try
                {
                    _db.SubmitChanges();
                    BaseBO.BOSaveSuccessEventArgs savedEventArg = new BaseBO.BOSaveSuccessEventArgs();
                    savedEventArg.SavedItemId = patient.PATIENT_ID;
                    this.RaiseSaveEvent(this, savedEventArg);
                }
                catch (ChangeConflictException)
                {
                    // On a conflict the changes made here are kept and submitted again, and no save
                    // event is raised.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Update Interpretation Activity
        /// </summary>
        /// <param name="activity"></param>
        public void UpdateInterpretationActivity(WKF_CASE_ACTIVITY activity)
        {
            // Same save path for a workflow activity, with no save event; a failure other than a
            // change conflict propagates to the caller.
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                activity.SynchroniseWithDataContext(_db, true);
                try
                {
                    _db.SubmitChanges();
                    
                }
                catch (ChangeConflictException)
                {
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Gets the Interpretation Activity list to be displayed on the Lab Result Interpretation grid
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public IQueryable<WKF_CASE_ACTIVITY> LinqGetIntrprtnActivity(int activityId)
        {
            // Returns the non-archived Interpretation activities in WAITING_FOR_REVIEW status
            // within the current user's registry whose case has a non-archived LabAcceptance
            // activity in Approved status in that registry.
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                IQueryable<WKF_CASE_ACTIVITY> intprtsActivity = (from act in _db.WKF_CASE_ACTIVITies
                    where act.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabAcceptance)
                                              && (act.ARCHIVED_FLAG == false)
                                              && (act.WKF_CASE.REFERRAL.STD_REGISTRY_ID == UserMgr.RegistryId)
                                              && (act.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.Approved))
                                              select act);

                // Each approved lab acceptance is joined to every activity of its case. The where
                // clause tests the joined row's columns, so DefaultIfEmpty adds no rows for cases
                // without a match, and a case with two approved lab acceptances returns its
                // waiting interpretation twice.
                var selectexpression = from intprtsActivity1 in intprtsActivity
                                       join t in _db.WKF_CASE_ACTIVITies on intprtsActivity1.WKF_CASE_ID equals t.WKF_CASE_ID into rg
                                       from t1 in rg.DefaultIfEmpty()
                                       where
                                                  t1.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.Interpretation)
                                              && (t1.ARCHIVED_FLAG == false)
                                              && (t1.WKF_CASE.REFERRAL.STD_REGISTRY_ID == UserMgr.RegistryId)
                                              && (t1.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.WAITING_FOR_REVIEW))
                                       select t1;
                // The query runs here, before the using block disposes its context.
                return selectexpression.Select(x => x).ToList().AsQueryable();
            }
        }

        /// <summary>
        /// Gets the letter content for the patient ("0") or the provider ("1")
        /// </summary>
        /// <param name="intActivityId"></param>
        /// <param name="rptType"></param>
        /// <returns></returns>
        public IEnumerable<Letter> GetLetterContent(int intActivityId, string rptType)
        {
            // The test is an exact match on the strings "0" and "1"; null or any other value
            // returns null, not an empty sequence.
            if (rptType == "0")
                return GetPatientLetterContent(intActivityId);

            if (rptType == "1")
                return GetProviderLetterContent(intActivityId);

            return null;
        }
    

        /// <summary>
        /// Builds one Letter per interpretation letter row of the activity. The four helper calls
        /// cannot become SQL, so they run in memory for each row as ToList reads it, each opening
        /// its own context and running its own query; one letter row costs five queries in all.
        /// </summary>
        private IEnumerable<Letter> GetPatientLetterContent(int intActivityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                IEnumerable<Letter> patientLetter = (from t in _db.INTERPRETATION_LETTERs
                                                     where t.WKF_CASE_ACTIVITY_ID == intActivityId
                                                     select (new Letter
                                                     {
                                                         // Name and address come from the PATIENT_ columns
                                                         // stored on the letter row, while Gender, Last4SSN,
                                                         // PatientLastName and WorkflowType are read live
                                                         // through the activity's case and referral;
                                                         // GetPatientGender yields first and last name joined
                                                         // by a space.
                                                         Name = t.PATIENT_NAME,
                                                         AddressPart1 = t.PATIENT_ADDR1,
                                                         AddressPart2 = t.PATIENT_ADDR2,
                                                         AddressPart3 = t.PATIENT_ADDR3,
                                                         City = t.PATIENT_CITY,
                                                         Country = t.PATIENT_COUNTRY,
                                                         State = t.PATIENT_STATE,
                                                         Zip = t.PATIENT_POSTAL,
                                                         InterpretationText = t.PATIENT_INTERPRETATION_TEXT,
                                                         Gender = GetPatientGender(intActivityId),
                                                         Last4SSN = GetLast4DigitsOfSSN(intActivityId),
                                                         PatientLastName = GetPatientLastName(intActivityId),
                                                         WorkflowType = GetWorkflowType(intActivityId)
                                                     })).ToList();

                // The list is already materialised, so the caller can enumerate it after the
                // context is disposed.
                return patientLetter;
            }
        }

        /// <summary>
        /// Builds the provider copy of the letter: name and address come from the PROVIDER_
        /// columns, while the interpretation text is the patient one.
        /// </summary>
        private IEnumerable<Letter> GetProviderLetterContent(int intActivityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                IEnumerable<Letter> providerLetter = (from t in _db.INTERPRETATION_LETTERs
                                                      where t.WKF_CASE_ACTIVITY_ID == intActivityId
                                                      select (new Letter
                                                      {
                                                          // Gender here holds the stored patient name, a dash
                                                          // and the GetLast4DigitsOfSSN result, so "A B" and
                                                          // "1234" give "A B-1234"; Last4SSN is not set, and
                                                          // the helpers run per row as in the patient letter.
                                                          Name = t.PROVIDER_NAME,
                                                          AddressPart1 = t.PROVIDER_ADDR1,
                                                          AddressPart2 = t.PROVIDER_ADDR2,
                                                          AddressPart3 = t.PROVIDER_ADDR3,
                                                          City = t.PROVIDER_CITY,
                                                          Country = t.PROVIDER_COUNTRY,
                                                          State = t.PROVIDER_STATE,
                                                          Zip = t.PROVIDER_POSTAL,
                                                          InterpretationText = t.PATIENT_INTERPRETATION_TEXT,
                                                          Gender = t.PATIENT_NAME + "-" + GetLast4DigitsOfSSN(intActivityId),
                                                          PatientLastName = GetPatientLastName(intActivityId),
                                                          WorkflowType = GetWorkflowType(intActivityId)
                                                      })).ToList();

                return providerLetter;
            }
        }

        /// <summary>
        /// Reads the patient's Snum through the activity's case and referral in one projected SQL
        /// query and passes it to LastChars(4); FirstOrDefault gives null when no activity has this
        /// id.
        /// </summary>
        private string GetLast4DigitsOfSSN(int intActivityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                System.Data.Linq.DataLoadOptions dlo = new System.Data.Linq.DataLoadOptions();
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
                dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
                dlo.LoadWith<REFERRAL>(e => e.PATIENT);
                
                string last4SSNDigits = (from e in _db.WKF_CASE_ACTIVITies
                                         where e.WKF_CASE_ACTIVITY_ID == intActivityId
                                         select e.WKF_CASE.REFERRAL.PATIENT.Snum).FirstOrDefault().LastChars(4);
                                         
                return last4SSNDigits;
            }
        }

        /// <summary>
        /// Returns the patient's FIRST_NAME and LAST_NAME joined by a single space, built in the
        /// SQL projection, or null when no activity has this id.
        /// </summary>
        private string GetPatientGender(int activityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                System.Data.Linq.DataLoadOptions dlo = new System.Data.Linq.DataLoadOptions();
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
                dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
                dlo.LoadWith<REFERRAL>(e => e.PATIENT);
                
                string patientGender = (from e in _db.WKF_CASE_ACTIVITies
                                        where e.WKF_CASE_ACTIVITY_ID == activityId
                                        select e.WKF_CASE.REFERRAL.PATIENT.FIRST_NAME + " " + e.WKF_CASE.REFERRAL.PATIENT.LAST_NAME).FirstOrDefault();
                return patientGender;
            }
        }

        /// <summary>
        /// Returns only the patient's LAST_NAME for the activity, or null when no activity has this
        /// id.
        /// </summary>
        private string GetPatientLastName(int activityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                System.Data.Linq.DataLoadOptions dlo = new System.Data.Linq.DataLoadOptions();
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
                dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
                dlo.LoadWith<REFERRAL>(e => e.PATIENT);
                
                string patientLastName = (from e in _db.WKF_CASE_ACTIVITies
                                          where e.WKF_CASE_ACTIVITY_ID == activityId
                                          select e.WKF_CASE.REFERRAL.PATIENT.LAST_NAME).FirstOrDefault();
                return patientLastName;
            }
        }

        /// <summary>
        /// Returns the case type CODE string for the activity, unlike
        /// WorkflowManager.GetWorkflowType, which returns a number; null when no activity has this
        /// id.
        /// </summary>
        private string GetWorkflowType(int activityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                System.Data.Linq.DataLoadOptions dlo = new System.Data.Linq.DataLoadOptions();
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
                dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
                string wkflowType = (from e in _db.WKF_CASE_ACTIVITies
                                     where e.WKF_CASE_ACTIVITY_ID == activityId
                                     select e.WKF_CASE.STD_WKFCASETYPE.CODE).FirstOrDefault();
                return wkflowType;
            }
        }

        /// <summary>
        /// Picks the analyte query by workflow type: biochemical pathology gives test name and
        /// result per detail, molecular pathology gives the analysis method code; any other type
        /// returns null rather than an empty list.
        /// </summary>
        public IEnumerable<ANALYTE_DETAILS> GetLetterAnalytes(int activityId)
        {
            WorkflowManager work = new WorkflowManager();
            int workflowtype = work.GetWorkflowType(activityId);
            
            // The int id from WorkflowManager is compared with each enum value converted to a
            // short.
            if(workflowtype == Convert.ToInt16(WorkFlowTypes.BioChemicalPathology))
                return GetBioAnalytes(activityId);
            if(workflowtype == Convert.ToInt16(WorkFlowTypes.MolecularPathology))
                return GetFragmentAnalytes(activityId);

            return null;
        }

        private IEnumerable<ANALYTE_DETAILS> GetBioAnalytes(int activityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                SetLoadwithForBioAnalytesForLetters(_db, activityId);
                // Both analyte queries share this filter: a detail matches when either its
                // specimen analysis or its fragment analysis belongs to the activity. Only the
                // four mapped columns are selected, and ToList runs the query before the context
                // closes.
                IEnumerable<ANALYTE_DETAILS> analytes = (from t in _db.ANALYSIS_DETAILs
                                                         where t.SPECIMEN_ANALYSI.WKF_CASE_ACTIVITY_ID == activityId || t.FRAGMENT_ANALYSI.WKF_CASE_ACTIVITY_ID == activityId
                                                         select new ANALYTE_DETAILS
                                                         { TestMethod = t.TEST_NAME,
                                                           Analyte = t.ANALYTE_NAME,
                                                           Result = t.RESULT_TEXT,
                                                           Range = t.LAB_REFERENCE_RANGE
                                                         }
                                                        ).ToList();
                return analytes;
            }
        }

        private IEnumerable<ANALYTE_DETAILS> GetFragmentAnalytes(int activityId)
        {
            using (RegistriesDataAccess db = (_db = GetDataContext()))
            {
                SetLoadwithForFragmentAnalytesForLetters(_db, activityId);
                // Same filter as GetBioAnalytes; TestMethod comes from the analysis method's CODE
                // instead of TEST_NAME, and Result is not set, so it keeps its default.
                IEnumerable<ANALYTE_DETAILS> analytes = (from t in _db.ANALYSIS_DETAILs
                                                         where t.SPECIMEN_ANALYSI.WKF_CASE_ACTIVITY_ID == activityId || t.FRAGMENT_ANALYSI.WKF_CASE_ACTIVITY_ID == activityId
                                                         select new ANALYTE_DETAILS
                                                         { TestMethod = t.STD_ANALYSISMETHOD.CODE,
                                                           Analyte = t.ANALYTE_NAME,
                                                           Range = t.LAB_REFERENCE_RANGE
                                                         }
                                                        ).ToList();
                return analytes;
            }
        }

        /// <summary>
        /// Load options for the biochemical analyte read: an activity's specimen analyses, limited
        /// to those of this activity, and their analysis details.
        /// </summary>
        private void SetLoadwithForBioAnalytesForLetters(RegistriesDataAccess db, int activityId)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs);
            dlo.AssociateWith<WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs.Where(s => s.WKF_CASE_ACTIVITY_ID == activityId));
            dlo.LoadWith<SPECIMEN_ANALYSI>(e => e.ANALYSIS_DETAILs);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Fragment counterpart: an activity's fragment analyses limited to this activity, their
        /// details, and each detail's analysis method.
        /// </summary>
        private void SetLoadwithForFragmentAnalytesForLetters(RegistriesDataAccess db, int activityId)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs);
            dlo.AssociateWith<WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs.Where(s => s.WKF_CASE_ACTIVITY_ID == activityId));
            dlo.LoadWith<FRAGMENT_ANALYSI>(e => e.ANALYSIS_DETAILs);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        #endregion
    }
}
