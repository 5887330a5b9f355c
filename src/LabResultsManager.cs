/*
 * Reads, copies and saves the lab results of workflow case activities through LINQ to SQL contexts
 * that are created per call and held in the shared _db field. Query helpers build on whatever
 * context is in _db at the moment they are called, so each public method assigns _db first.
 * Detached entity graphs are attached to a new context with SynchroniseWithDataContext before they
 * are submitted. A change conflict is handled by keeping the local values and submitting again.
 * For a Results activity on a case with archived records, UpdateResultActivity reads the pending
 * change set and writes history entries for the changed fields and for inserted and deleted
 * analytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Linq;
using System;
using VeteransAffairs.Registries.BusinessManager.Utilities;

using Registries = VeteransAffairs.Registries;
using RegistriesDA = VeteransAffairs.Registries.Business;
using RegistriesBO = VeteransAffairs.Registries.BusinessManager;
using RegistriesMag = VeteransAffairs.Registries.BusinessManager.Utilities;

namespace EFR_Lib
{
  public partial class LabResultsManager : RegistriesBO.BaseBO
  {
        /// <summary>
        /// The source is taken from _db when this method is called, so the query binds to the
        /// context assigned just before it.
        /// </summary>
        private IQueryable<RegistriesDA.FRAGMENT_ANALYSI> LinqAll()
        {
            return from e in _db.FRAGMENT_ANALYSIs select e;
        }

        /// <summary>
        /// Returns a query that is not yet run; the caller decides on paging, counting or sorting,
        /// and runs it while its context is still open.
        /// </summary>
        private IQueryable<RegistriesDA.FRAGMENT_ANALYSI> SelectByActivityIdLinqFilter(int id)
        {
            return LinqAll().Where(t => t.WKF_CASE_ACTIVITY_ID == id);
        }

        /// <summary>
        /// Pages the fragments of one activity. For example, startRow 20 and maxRows 10 return the
        /// 21st to 30th rows in sort order. The sort string is passed to OrderBy as text, so it
        /// must name a column and may add a direction.
        /// </summary>
        public IEnumerable<Fragment> SelectFragmentsByActivityId(int id, string sort, int maxRows, int startRow)
        {
            if (string.IsNullOrEmpty(sort))
            {
                sort = "FRAGMENT_ANALYSIS_ID desc";
            }

            using (_db = GetDataContext())
            {
                SetLoadwithForLabResults(_db);

                // ToList runs the query inside the using block, before the context is disposed;
                // the projection to Fragment then runs later, in memory, over the loaded list.
                return SelectByActivityIdLinqFilter(id).OrderBy(sort).Skip(startRow).Take(maxRows).ToList()
                    .Select(e => new Fragment
                    {
                        FragmentId = e.FRAGMENT_ANALYSIS_ID,
                        FragmentDescription = e.FRAGMENT_DESCR,
                        FragmentEnteredId = e.FRAGMENT_ID_NUMBER
                    });
            }
        }

        /// <summary>
        /// Returns null when no fragment analysis has this id. The related data set up by
        /// SetLoadWithForFragments is loaded together with it, before the context is disposed.
        /// </summary>
        public RegistriesDA.FRAGMENT_ANALYSI getFragByFragmentID(int id)
        {
            RegistriesDA.FRAGMENT_ANALYSI fragmentAnalysis;
            using (_db = GetDataContext())
            {
                SetLoadWithForFragments(_db);
                fragmentAnalysis = _db.FRAGMENT_ANALYSIs.Where(fa => fa.FRAGMENT_ANALYSIS_ID == id).FirstOrDefault();                
            }

          return fragmentAnalysis;
        }

        /// <summary>
        /// Copies an activity and its specimen analyses, fragment analyses and their details as new
        /// rows. It uses two contexts: one to read the source graph and a second to insert the
        /// clone.
        /// </summary>
        public Int32 CreateNewCopyOfCurrentLabResults(int activityId)
        {
            Int32 result = 0;
            RegistriesDA.WKF_CASE_ACTIVITY oldActivity = null;
            using (_db = GetDataContext())
            {
                SetLoadwithForLabResultsCreateNewCopy(_db);

                // The source activity is read under the load options for the copy, so its child
                // collections are loaded before the context is disposed.
                oldActivity = _db.WKF_CASE_ACTIVITies.Where(c => c.WKF_CASE_ACTIVITY_ID == activityId).FirstOrDefault();
                oldActivity.SetAsChangeTrackingRoot();
            }
            // The serializer clone is a separate object graph, so marking it for insert leaves the
            // loaded source untouched.
            RegistriesDA.WKF_CASE_ACTIVITY newActivity = RegistriesDA.SerializerUtil.Clone(oldActivity);
            newActivity.SetAsChangeTrackingRoot();
            newActivity.SetAsInsertOnSubmit();

            // The copy gets status id 1, whatever status the source activity had.
            newActivity.STD_WKFACTIVITYSTS_ID = 1;

            // Each child and detail is marked one by one, so every one of them is inserted with
            // the new activity when it is synchronised.
            foreach (RegistriesDA.SPECIMEN_ANALYSI analyte in newActivity.SPECIMEN_ANALYSIs)
            {
                foreach (RegistriesDA.ANALYSIS_DETAIL details in analyte.ANALYSIS_DETAILs)
                {
                    details.SetAsInsertOnSubmit();
                }
                analyte.SetAsInsertOnSubmit();
            }
            foreach (RegistriesDA.FRAGMENT_ANALYSI fragment in newActivity.FRAGMENT_ANALYSIs)
            {
                foreach (RegistriesDA.ANALYSIS_DETAIL details in fragment.ANALYSIS_DETAILs)
                {
                    details.SetAsInsertOnSubmit();
                }
                fragment.SetAsInsertOnSubmit();
            }

            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                // SynchroniseWithDataContext attaches the clone to the new context, where the
                // insert marks set above decide how each entity is submitted.
                newActivity.SynchroniseWithDataContext(_db);

                // Returns 0 both on success and after a change conflict. Conflicts are resolved
                // keeping local values and submitted again. Other exceptions propagate.
                result = -1;

                try
                {
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    result = 0;
                }
                catch (ChangeConflictException e)
                {
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    result = 0;
                }
            }

            return result;
        }

    /// <summary>
    /// Uses the same filter as SelectFragmentsByActivityId, without paging, so a caller can get the
    /// total row count for the pages.
    /// </summary>
    public int SelectFragmentsByActivityIdCount(int id)
    {
      using (_db = GetDataContext())
      {
        return SelectByActivityIdLinqFilter(id).Count();
      }
    }

    /// <summary>
    /// Sets which related rows load together with a case for a Lab workflow. The AssociateWith
    /// calls limit the loaded activities and specimen analyses to the one activity.
    /// </summary>
    private void SetLoadwithForLabResultDetails(RegistriesDA.RegistriesDataAccess db, int activityId)
    {
      DataLoadOptions DataOptions = new DataLoadOptions();
       DataOptions.LoadWith<RegistriesDA.WKF_CASE>(e => e.REFERRAL);
      DataOptions.LoadWith<RegistriesDA.REFERRAL>(e => e.PATIENT);
      DataOptions.LoadWith<RegistriesDA.PATIENT>(e => e.STD_GENDER);
      DataOptions.LoadWith<RegistriesDA.WKF_CASE>(e => e.WKF_CASE_ACTIVITies);
      DataOptions.AssociateWith<RegistriesDA.WKF_CASE>(e => e.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ACTIVITY_ID == activityId));
      DataOptions.LoadWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs);
      DataOptions.AssociateWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs.Where(s => s.WKF_CASE_ACTIVITY_ID == activityId));
      DataOptions.LoadWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
    
     

      DataOptions.LoadWith<RegistriesDA.SPECIMEN_ANALYSI>(e => e.ANALYSIS_DETAILs);
      DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
      DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_UNIT);
      DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_UNIT1);
      DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_UNIT2);

      db.LoadOptions = DataOptions;
      // With deferred loading off, only the associations set here can be read once the context is
      // disposed; all others stay empty.
      db.DeferredLoadingEnabled = false;
    }

    /// <summary>
    /// Returns the case that holds the activity, or null. The workflow type of the activity decides
    /// which related rows are loaded with it.
    /// </summary>
    public RegistriesDA.WKF_CASE GetLabResultDetails(int activityId)
    {
      RegistriesBO.WorkflowManager wkfMgr = new RegistriesBO.WorkflowManager();
      int wkfCaseTypeId = wkfMgr.GetWorkflowType(activityId);

      using (RegistriesDA.RegistriesDataAccess db = GetDataContext())
      {
        _db = db;
        // When the type is neither Lab nor FragLab, no load options are set, and the case comes
        // back with deferred loading left at the context's setting.
        if (wkfCaseTypeId == Convert.ToInt16(RegistriesBO.WorkFlowTypes.Lab))
        {
          SetLoadwithForLabResultDetails(_db, activityId);
        }
        if (wkfCaseTypeId == Convert.ToInt16(RegistriesBO.WorkFlowTypes.FragLab))
        {
          SetLoadwithForFragLabResultDetails(_db, activityId);
        }
        return _db.WKF_CASEs.Where(c => c.WKF_CASE_ACTIVITies.Any(t => t.WKF_CASE_ACTIVITY_ID == activityId)).FirstOrDefault();  
      }
    }

    /// <summary>
    /// Load options for a FragLab workflow. They follow the Lab options but load fragment analyses
    /// in place of specimen analyses, together with their analyte and fragment analysis types.
    /// LAB_ORDERs are loaded for the activity without a filter.
    /// </summary>
    private void SetLoadwithForFragLabResultDetails(RegistriesDA.RegistriesDataAccess db, int activityId)
    {
        DataLoadOptions DataOptions = new DataLoadOptions();
        DataOptions.LoadWith<RegistriesDA.WKF_CASE>(e => e.REFERRAL);
        DataOptions.LoadWith<RegistriesDA.REFERRAL>(e => e.PATIENT);
        DataOptions.LoadWith<RegistriesDA.PATIENT>(e => e.STD_GENDER);
        DataOptions.LoadWith<RegistriesDA.WKF_CASE>(e => e.WKF_CASE_ACTIVITies);
        DataOptions.AssociateWith<RegistriesDA.WKF_CASE>(e => e.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ACTIVITY_ID == activityId));
        DataOptions.LoadWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs);
        DataOptions.LoadWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.LAB_ORDERs);
        DataOptions.AssociateWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs.Where(s => s.WKF_CASE_ACTIVITY_ID == activityId));
        DataOptions.LoadWith<RegistriesDA.WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);

        DataOptions.LoadWith<RegistriesDA.FRAGMENT_ANALYSI>(e => e.ANALYSIS_DETAILs);
        DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
        DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_ANALYTETYPE);
        DataOptions.LoadWith<RegistriesDA.ANALYSIS_DETAIL>(e => e.STD_FRAGMENT_ANALYSIS_TYPE);
        db.LoadOptions = DataOptions;
        db.DeferredLoadingEnabled = false;
    }
    /// <summary>
    /// Saves one detached analysis detail. On success, the save event carries the detail's id.
    /// </summary>
    public void UpdateAnalyte(RegistriesDA.ANALYSIS_DETAIL detail)
    {
      using (_db = GetDataContext())
      {
        _db.DeferredLoadingEnabled = false;
        detail.SynchroniseWithDataContext(_db);

        try
        {
          ChangeSet changeSet = _db.GetChangeSet();
       
          _db.SubmitChanges();      
          
          RegistriesBO.BaseBO.BOSaveSuccessEventArgs args = new RegistriesBO.BaseBO.BOSaveSuccessEventArgs();
          args.SavedItemId = detail.ANALYSIS_DETAIL_ID;
          RaiseSaveEvent(this, args);
        }
        catch (ChangeConflictException e)
        {
          // After a conflict the changes are submitted again, and the save event is not raised.
          _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
          _db.SubmitChanges();
        }
      }
    }

    /// <summary>
    /// Saves a detached case graph and, while doing so, logs history for the Results activities of
    /// a case that has archived records.
    /// </summary>
    public void UpdateResultActivity(RegistriesDA.WKF_CASE wCase)
    {
      RegistriesBO.WorkflowManager _workflow = new RegistriesBO.WorkflowManager();

      using (_db = GetDataContext())
      {
        _db.DeferredLoadingEnabled = false;
        wCase.SynchroniseWithDataContext(_db);

        try
        {
          // The change set is read before SubmitChanges, while the pending updates, inserts and
          // deletes and their original values are still tracked. After the submit they no longer
          // appear as changes.
          ChangeSet changeSet = _db.GetChangeSet();
          // Only activities whose type is Results are checked. AnyArchivedRecords is asked once
          // for each matching entity.
          foreach (RegistriesDA.WKF_CASE_ACTIVITY activity in changeSet.Updates.OfType<RegistriesDA.WKF_CASE_ACTIVITY>().Where(a => a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(RegistriesBO.WorkFlowActivityTypes.Results)))
          {
            if (_workflow.AnyArchivedRecords(wCase.WKF_CASE_ID))
                ProcessLabResultUpdate(activity, _db);
          }

          foreach (RegistriesDA.SPECIMEN_ANALYSI analyte in changeSet.Updates.OfType<RegistriesDA.SPECIMEN_ANALYSI>().Where(a => a.WKF_CASE_ACTIVITY.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(RegistriesBO.WorkFlowActivityTypes.Results)))
          {
            if (_workflow.AnyArchivedRecords(wCase.WKF_CASE_ID))
                ProcessSpecimenAnalysisUpdate(analyte, _db, wCase.WKF_CASE_ID);
          }

          // The filter goes through SPECIMEN_ANALYSI, so a detail of a fragment analysis, or one
          // whose specimen analysis is not loaded, is not logged.
          foreach (RegistriesDA.ANALYSIS_DETAIL details in changeSet.Updates.OfType<RegistriesDA.ANALYSIS_DETAIL>().Where(a => a.SPECIMEN_ANALYSI?.WKF_CASE_ACTIVITY.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(RegistriesBO.WorkFlowActivityTypes.Results)))
          {
            if (_workflow.AnyArchivedRecords(wCase.WKF_CASE_ID))
                ProcessAnalysisDetailUpdate(details, _db, wCase.WKF_CASE_ID);
          }

          // Inserted and deleted details use the same filter through SPECIMEN_ANALYSI as the
          // updates above.
          foreach (RegistriesDA.ANALYSIS_DETAIL details in changeSet.Inserts.OfType<RegistriesDA.ANALYSIS_DETAIL>().Where(a => a.SPECIMEN_ANALYSI?.WKF_CASE_ACTIVITY.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(RegistriesBO.WorkFlowActivityTypes.Results)))
          {
            if (_workflow.AnyArchivedRecords(wCase.WKF_CASE_ID))
                ProcessAnalysisDetailInsert(details, _db, wCase.WKF_CASE_ID);
          }

          foreach (RegistriesDA.ANALYSIS_DETAIL details in changeSet.Deletes.OfType<RegistriesDA.ANALYSIS_DETAIL>().Where(a => a.SPECIMEN_ANALYSI?.WKF_CASE_ACTIVITY.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(RegistriesBO.WorkFlowActivityTypes.Results)))
          {
            if (_workflow.AnyArchivedRecords(wCase.WKF_CASE_ID))
                ProcessAnalysisDetailDelete(details, _db, wCase.WKF_CASE_ID);
          }

          // All history entries are created before this call, in the same context as the case
          // changes.
          _db.SubmitChanges();


          RegistriesBO.BaseBO.BOSaveSuccessEventArgs args = new RegistriesBO.BaseBO.BOSaveSuccessEventArgs();
          args.SavedItemId = wCase.WKF_CASE_ID;
          RaiseSaveEvent(this, args);
        }
        catch (ChangeConflictException e)
        {
          _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
          _db.SubmitChanges();
        }
      }     
    }

    /// <summary>
    /// GetModifiedMembers compares the current values with the originals kept by the context. Only
    /// a change to CONTACT_NAME is logged; changes to other fields of the activity are ignored.
    /// </summary>
    private void ProcessLabResultUpdate(RegistriesDA.WKF_CASE_ACTIVITY activity, RegistriesDA.RegistriesLinqDataContext context)
    {
      System.Data.Linq.ModifiedMemberInfo[] modifiedMembers = context.WKF_CASE_ACTIVITies.GetModifiedMembers(activity);

      foreach (System.Data.Linq.ModifiedMemberInfo item in modifiedMembers)
      {
        string fieldDescription = "";
        switch (item.Member.Name)
        {
          case "CONTACT_NAME":          
            fieldDescription = "Lab Contact";
            CreateHistoryLogEntry(fieldDescription, item, context, activity.WKF_CASE_ID, "UpdateField");
            break;
        }
      }
    }

    private void ProcessSpecimenAnalysisUpdate(RegistriesDA.SPECIMEN_ANALYSI analyte, RegistriesDA.RegistriesLinqDataContext context, int caseId)
    {
      // Unlike the activity, every modified member of the analysis gets one history entry, whether
      // or not its field has a label.
      System.Data.Linq.ModifiedMemberInfo[] modifiedMembers = context.SPECIMEN_ANALYSIs.GetModifiedMembers(analyte);
      // A field not listed below is logged with an empty label.
      string fieldDescription = string.Empty;
      foreach (System.Data.Linq.ModifiedMemberInfo item in modifiedMembers)
      {
        switch (item.Member.Name)
        {
          case "LAB_UID_NUMBER":
            fieldDescription = "Accession [UID]";
            break;
          case "LAB_REPORT_DATE":
            fieldDescription = "Lab Report Date";
            break;
          case "SPECIMEN_COLLECTION_DATE":
            fieldDescription = "Specimen Collection Date";
            break;
          case "TIME_ELAPSED_NUMBER":
            fieldDescription = "Elapsed Time";
            break;
          case "TOTAL_VOLUME_NUMBER":
            fieldDescription = "Total Volume";
            break;
          case "ANALYTE_VOLUME_NUMBER":
            fieldDescription = "Volume of Analyte Test";
            break;
          default:
            fieldDescription = string.Empty;
            break;
        }

        CreateHistoryLogEntry(fieldDescription, item, context, caseId, "UpdateField");
      }
    }

    /// <summary>
    /// A deleted detail has no modified member, so a default ModifiedMemberInfo is passed. The
    /// overload that takes the detail entity writes the entry under the action name deleteAnalyte.
    /// </summary>
    private void ProcessAnalysisDetailDelete(RegistriesDA.ANALYSIS_DETAIL details, RegistriesDA.RegistriesLinqDataContext context, int caseId)
    {
      string fieldDescription = "Analyte";
      CreateHistoryLogEntry(fieldDescription, context, details, caseId, "deleteAnalyte", default(System.Data.Linq.ModifiedMemberInfo));
    }

    /// <summary>
    /// Works like the delete path, but logs the new detail under the action name insertAnalyte.
    /// </summary>
    private void ProcessAnalysisDetailInsert(RegistriesDA.ANALYSIS_DETAIL details, RegistriesDA.RegistriesLinqDataContext context, int caseId)
    {
      string fieldDescription = "Analyte";
      CreateHistoryLogEntry(fieldDescription, context, details, caseId, "insertAnalyte", default(System.Data.Linq.ModifiedMemberInfo));
    }
  }
}
