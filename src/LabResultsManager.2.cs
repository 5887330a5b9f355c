/*
 * Records change-tracking history for lab result fragments and analytes, sets eager-load options
 * on the data context, and runs small case queries. Each history entry is built as a
 * LABRESULT_CHANGE_TRACKING row, marked as change-tracking root and insert-on-submit, then saved
 * by a new LabResultsTrackingManager. ProcessAnalysisDetailUpdate reads an analyte's modified
 * members from the context's change tracker and sends each through the overloaded
 * CreateHistoryLogEntry chain, which ends in the overload taking a finished description. Linq to
 * SQL load options are fixed once a context has run a query, so the SetLoadWith methods belong
 * right after the context is created.
 */
using System;
using System.Data.Linq;
using System.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
    public partial class LabResultsManager : BaseBO
    {
        /// <summary>
        /// Holds a fragment's numeric id, its entered id and its description.
        /// </summary>
        public class Fragment
        {
            public int FragmentId { get; set; }
            public string FragmentEnteredId { get; set; }
            public string FragmentDescription { get; set; }
        }
        /// <summary>
        /// Builds the entry text from the action string. Any action other than the three cases
        /// leaves CHANGE_FIELD and CHANGE_DESCRIPTION unset, and the entry is still saved. For
        /// "insertFragDetails", info is never read.
        /// </summary>
        private void CreateFragDetailsHistoryLogEntry(string field, FRAGMENT_ANALYSI fragment, ModifiedMemberInfo info, RegistriesLinqDataContext context, int id, string action, string analyteName)
        {
            var change = new LABRESULT_CHANGE_TRACKING();
            // Only the update branches set these values.
            string original = null, updated = null;
            change.SetAsChangeTrackingRoot();
            change.WKF_CASE_ID = id;
            // The timestamp comes from context.GetSystemDate, not the local clock.
            change.CHANGE_DATE = context.GetSystemDate();
            switch (action)
            {
                case "insertFragDetails":
                    change.CHANGE_FIELD = field;
                    change.CHANGE_DESCRIPTION = "Fragment #" + fragment.FRAGMENT_ID_NUMBER + " added.";
                    break;
                case "UpdateFragDetailsField":
                    // The format is chosen by the runtime type of the original value, or of the
                    // current value when the original is null, so at least one of them must be
                    // non-null. Types not listed here, such as Int32, leave both strings null,
                    // which concatenate as empty text.
                    switch ((info.OriginalValue ?? info.CurrentValue).GetType().Name)
                    {
                        case "DateTime":
                            original = (info.OriginalValue as DateTime?)?.ToShortDateString() ?? string.Empty;
                            updated = (info.CurrentValue as DateTime?)?.ToShortDateString() ?? string.Empty;
                            break;
                        case "String":
                            original = info.OriginalValue?.ToString() ?? string.Empty;
                            updated = info.CurrentValue?.ToString() ?? string.Empty;
                            break;
                        case "Boolean":
                            original = (info.OriginalValue as bool?)?.ToString() ?? string.Empty;
                            updated = (info.CurrentValue as bool?)?.ToString() ?? string.Empty;
                            break;
                        case "Char":
                            // A char 'Y' reads "True", any other char "False", and null "Not
                            // Tested". For example, null changed to 'N' is logged as "Not Tested"
                            // to "False".
                            original = ((char?)(info.OriginalValue)).HasValue ? ((char?)(info.OriginalValue)) == 'Y' ? "True" : "False" : "Not Tested";
                            updated = ((char?)(info.CurrentValue)).HasValue ? ((char?)(info.CurrentValue)) == 'Y' ? "True" : "False" : "Not Tested";
                            break;
                    }

                    // For example, fragment 3 with field "Color" changing from "A" to "B" gives:
                    // Fragment #3 field "Color" changed from "A" to "B". The field name goes into
                    // the text because CHANGE_FIELD is the fixed label below.
                    change.CHANGE_DESCRIPTION = "Fragment #" + fragment.FRAGMENT_ID_NUMBER + " field \"" + field + "\" changed from \"" + original + "\" to \"" + updated + "\".";
                    change.CHANGE_FIELD = "Fragment Details";
                    break;
                // The match is case-sensitive and needs the lowercase "u". Null values become
                // empty text in the description.
                case "updateAnalyteField":
                    original = info.OriginalValue?.ToString();
                    updated = info.CurrentValue?.ToString();
                    change.CHANGE_FIELD = "Analyte Data";
                    change.CHANGE_DESCRIPTION = "Fragment #" + fragment.FRAGMENT_ID_NUMBER + " Analyte \"" + analyteName + "\" field \"" + field + " \"" + original + "\" was changed to \"" + updated + "\".";
                    break;
            }

            // The entry is saved through its own LabResultsTrackingManager, not through the
            // context passed in.
            change.SetAsInsertOnSubmit();
            new LabResultsTrackingManager().Update(change);
        }

        /// <summary>
        /// The fragment list reads only the fragments' own columns, so no relation is loaded and
        /// deferred loading is off.
        /// </summary>
        private void SetLoadwithForLabResults(RegistriesDataAccess db)
        {
            db.DeferredLoadingEnabled = false;
        }

        private void SetLoadWithForFragments(RegistriesDataAccess db)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            // The analysis details and the three lookups of each detail load in the same query as
            // the fragments. With deferred loading off, any other relation stays unloaded instead
            // of being queried on access.
            dlo.LoadWith<FRAGMENT_ANALYSI>(e => e.ANALYSIS_DETAILs);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYSISMETHOD);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_ANALYTETYPE);
            dlo.LoadWith<ANALYSIS_DETAIL>(e => e.STD_FRAGMENT_ANALYSIS_TYPE);
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// The whole result graph of an activity, so that the copy holds every specimen and fragment
        /// analysis with their details.
        /// </summary>
        private void SetLoadwithForLabResultsCreateNewCopy(RegistriesDataAccess db)
        {
            DataLoadOptions dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.SPECIMEN_ANALYSIs);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.FRAGMENT_ANALYSIs);
            dlo.LoadWith<SPECIMEN_ANALYSI>(e => e.ANALYSIS_DETAILs);
            dlo.LoadWith<FRAGMENT_ANALYSI>(e => e.ANALYSIS_DETAILs);
            db.LoadOptions = dlo;
            // With deferred loading off, relations not listed above, such as each detail's
            // lookups, are not fetched.
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Writes one history entry per modified member of an analyte, using a display label for
        /// the known columns.
        /// </summary>
        private void ProcessAnalysisDetailUpdate(ANALYSIS_DETAIL details, RegistriesLinqDataContext context, int caseId)
        {
            // GetModifiedMembers compares the tracked entity with its original values, so this
            // must run before SubmitChanges. After the submit, no changes are left to log.
            ModifiedMemberInfo[] modifiedMembers = context.ANALYSIS_DETAILs.GetModifiedMembers(details);
            string fieldDescription = string.Empty;
            foreach (ModifiedMemberInfo item in modifiedMembers)
            {
                switch (item.Member.Name)
                {
                    case "ANALYTE_NAME":
                        fieldDescription = "Analyte";
                        break;
                    case "TEST_NAME":
                        fieldDescription = "Test Name";
                        break;
                    case "RESULT_TEXT":
                        fieldDescription = "Result";
                        break;
                    case "LAB_REFERENCE_RANGE":
                        fieldDescription = "Reference Range";
                        break;
                    default:
                        // Columns without a label are still logged, with an empty field name.
                        fieldDescription = string.Empty;
                        break;
                }

                // The action string is not used by the overload this call reaches.
                CreateHistoryLogEntry(fieldDescription, item, context, caseId, "UpdateAnalyteField");
            }
        }

        /// <summary>
        /// Logs one change-tracking entry for a changed field of the case's results.
        /// </summary>
        private void CreateHistoryLogEntry(string field, ModifiedMemberInfo info, RegistriesLinqDataContext context, int id, string action)
        {
            // Both values pass through FormatHistoryValue. For example, 5 changed to 7 gives '5'
            // was changed to '7'.
            CreateHistoryLogEntry(field, context, id, "'" + FormatHistoryValue(info.OriginalValue) + "' was changed to '" + FormatHistoryValue(info.CurrentValue) + "'");
        }

        /// <summary>
        /// Logs one change-tracking entry for an analyte added to or deleted from the case's results.
        /// </summary>
        private void CreateHistoryLogEntry(string field, RegistriesLinqDataContext context, ANALYSIS_DETAIL details, int id, string action, ModifiedMemberInfo info)
        {
            // Only "deleteAnalyte" gives "deleted."; every other action reads "added.", and info
            // is not used.
            CreateHistoryLogEntry(field, context, id, "Analyte \"" + details.ANALYTE_NAME + "\" " + (action == "deleteAnalyte" ? "deleted." : "added."));
        }

        /// <summary>Saves one change-tracking entry of the case through LabResultsTrackingManager.</summary>
        private void CreateHistoryLogEntry(string field, RegistriesLinqDataContext context, int id, string description)
        {
            var change = new LABRESULT_CHANGE_TRACKING();
            change.SetAsChangeTrackingRoot();
            change.WKF_CASE_ID = id;
            change.CHANGE_DATE = context.GetSystemDate();
            change.CHANGE_FIELD = field;
            change.CHANGE_DESCRIPTION = description;
            change.SetAsInsertOnSubmit();
            new LabResultsTrackingManager().Update(change);
        }

        /// <summary>
        /// A DateTime becomes its short date in the current culture. Any other value goes through
        /// Convert.ToString, which gives an empty string for null.
        /// </summary>
        private static string FormatHistoryValue(object value)
        {
            return value is DateTime ? ((DateTime)value).ToShortDateString() : Convert.ToString(value);
        }

        public int GetLabOrderId(int ActivityId)
        {
            // The shared _db field is set to a new context and disposed when the using block ends,
            // so it is not usable afterwards.
            using (_db = GetDataContext())
            {
                // Returns 0 when no case owns the activity, or the case has no lab results activity
                // or lab order; SingleOrDefault throws if the case has more than one lab results
                // activity.
                return (from wc in _db.WKF_CASEs
                        where wc.WKF_CASE_ACTIVITies.Any(c => c.WKF_CASE_ACTIVITY_ID == ActivityId)
                        select new
                        {
                            wc,
                            c = wc.WKF_CASE_ACTIVITies.Where(c => c.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabResults)).SingleOrDefault()
                        }).Select(h => (int?)h.c.LAB_ORDERs.FirstOrDefault().LAB_ORDER_ID).FirstOrDefault() ?? 0;
            }
        }

        public bool DuplicateLabResultExists(int wcaseId)
        {
            using (_db = GetDataContext())
            {
                // Any() becomes an existence query. It is true when the case has at least one lab
                // results activity in TestComplete status.
                var result = _db.WKF_CASE_ACTIVITies.Where(e => e.WKF_CASE_ID == wcaseId &&
                    e.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.LabResults) &&
                    e.STD_WKFACTIVITYSTS_ID == Convert.ToInt16(WorkflowCaseActivityStatus.TestComplete)).Any();
                return result;
            }
        }

        /// <summary>
        /// Holds one lab result row: report, accepted and received dates, case and activity ids,
        /// patient, lab contact and site.
        /// </summary>
        public class LabResult
        {
            public DateTime? LabReportDate { get; set; }
            public DateTime? AcceptedDate { get; set; }
            public DateTime? ReceivedDate { get; set; }
            public int CaseId { get; set; }
            public string CaseType { get; set; }
            public int ActivityId { get; set; }
            public string PatientName { get; set; }
            public string LabContact { get; set; }
            public string Site { get; set; }
            public string SiteName { get; set; }
        }

        /// <summary>
        /// Returns an activity that is not attached to any context, so the caller must insert and
        /// submit it. It starts in OverallResult status with an empty representative name.
        /// </summary>
        public WKF_CASE_ACTIVITY CreateNewInterpretationActivity(int caseId)
        {
            return new WKF_CASE_ACTIVITY()
            {
                WKF_CASE_ID = caseId,
                STD_WKFACTIVITYSTS_ID = Convert.ToInt16(WorkflowCaseActivityStatus.OverallResult),
                STD_WKFACTIVITYTYPE_ID = Convert.ToInt16(WorkFlowActivityTypes.EFRInterpretation),
                REPRESENTATIVE_NAME = ""
            };
        }

    }
}
