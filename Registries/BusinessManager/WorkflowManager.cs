using System.Linq;
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    /// <summary>Questions about workflow cases and their activities.</summary>
    public class WorkflowManager : BaseBO
    {
        /// <summary>True when any activity of the case has been archived.</summary>
        public bool AnyArchivedRecords(int caseId)
        {
            using (_db = GetDataContext())
            {
                return _db.WKF_CASE_ACTIVITies.Any(a => a.WKF_CASE_ID == caseId && a.ARCHIVED_FLAG);
            }
        }

        /// <summary>The case type id of the case that holds the activity, or 0 for an unknown activity.</summary>
        public int GetWorkflowType(int activityId)
        {
            using (_db = GetDataContext())
            {
                return _db.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ACTIVITY_ID == activityId)
                    .Select(a => (int?)a.WKF_CASE.STD_WKFCASETYPE_ID).FirstOrDefault() ?? 0;
            }
        }

        public WorkFlowTypes GetWorkflowCaseType(int caseId)
        {
            using (_db = GetDataContext())
            {
                return (WorkFlowTypes)_db.WKF_CASEs.Where(c => c.WKF_CASE_ID == caseId)
                    .Select(c => c.STD_WKFCASETYPE_ID).FirstOrDefault();
            }
        }
    }
}
