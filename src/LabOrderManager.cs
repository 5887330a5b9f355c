/*
 * Reads and updates lab-order workflow activities (WKF_CASE_ACTIVITY rows, activity type 3 in the
 * filters) through a LINQ to SQL data context. SelectByStatus and SelectByStatusCount share
 * SelectByStatusLinqFilter, so a grid's page rows and its total come from the same filter. Each
 * public method opens a fresh context in a using block and stores it in the inherited _db field.
 * Methods that hand back entities for use after that context is disposed first call SetLoadWith so
 * the related rows come back with them. Update registers a detached activity with the context,
 * writes history rows for changed LAB_ORDER fields, then submits, retrying once after a
 * concurrency conflict.
 */
using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Data.Linq.SqlClient;
using System.Data.Linq;
using VeteransAffairs.Registries.BusinessManager;
using VeteransAffairs.Registries.Business;
using System.Collections.Generic;

namespace EFR_Lib
{
    /// <summary>
    /// Business object for lab orders; every query method replaces _db with a new context, so two
    /// calls must not overlap on one instance.
    /// </summary>
    public class LabOrderManager : BaseBO
    {
        public LabOrderManager()
        {
            // The "Workflow." prefix names the property of the anonymous projection built in
            // SelectByStatus, so any sort string must name members of that projection.
            _defaultSortField = "Workflow.WKF_CASE_ID desc";
        }

        /// <summary>
        /// Eager-loads the activity graph (case, status, type, referral institution, patient with
        /// demographics, branch and institution state, orders and order details) in the same query.
        /// It must be called before the context runs its first query, and anything read from the
        /// returned entities after disposal has to be listed here.
        /// </summary>
        private void SetLoadWith(RegistriesDataAccess db)
        {
            var options = new DataLoadOptions();

            options.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            options.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            options.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            options.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);

            options.LoadWith<WKF_CASE>(e => e.REFERRAL);
            options.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);

            options.LoadWith<WKF_CASE>(e => e.PATIENT);

            options.LoadWith<PATIENT>(e => e.REGISTRY_DEMOGRAPHICs);

            options.LoadWith<PATIENT>(e => e.STD_INSTITUTION);
            options.LoadWith<PATIENT>(e => e.STD_SERVICEBRANCH);
            options.LoadWith<STD_INSTITUTION>(e => e.STD_STATE);

            options.LoadWith<WKF_CASE_ACTIVITY>(e => e.LAB_ORDERs);
            options.LoadWith<LAB_ORDER>(e => e.LAB_ORDER_DETAILs);

            db.LoadOptions = options;
            // With deferred loading off, navigation properties not listed above stay unloaded
            // instead of querying on access.
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Base query for the status search: archived activities are always excluded.
        /// </summary>
        IQueryable<WKF_CASE_ACTIVITY> LinqAll()
        {
            var query = _db.WKF_CASE_ACTIVITies
                .Where(e => e.ARCHIVED_FLAG == false);

            return query;
        }

        /// <summary>
        /// Limits results to lab-order activities (type 3) in status id, then applies at most one
        /// extra filter chosen by valueType. An unrecognised valueType adds nothing, and an empty
        /// value for LAST_NAME or BSO_NUMBER adds an always-true predicate.
        /// </summary>
        System.Linq.IQueryable<WKF_CASE_ACTIVITY> SelectByStatusLinqFilter(string valueType, string value, int id)
        {
            System.Linq.IQueryable<WKF_CASE_ACTIVITY> query = LinqAll();
            
            // Lab Orders with the given status
            query = query.Where(t => t.STD_WKFACTIVITYTYPE_ID == 3 && t.STD_WKFACTIVITYSTS_ID == id);

            // Filter By Last Name
            if (valueType == "LAST_NAME")
            {
                // The cast gives both branches of the conditional one expression type; Contains
                // becomes a SQL LIKE substring match on the patient's last name.
                query = query.Where(string.IsNullOrEmpty(value) ? (Expression<Func<WKF_CASE_ACTIVITY, bool>>)(s => true) :
                    (s => s.WKF_CASE.PATIENT.LAST_NAME.Contains(value)));
            }

            // Filter By BSO Number
            if (valueType == "BSO_NUMBER")
            {
                // Exact match: the activity qualifies if any of its orders has this BSO number.
                query = query.Where(string.IsNullOrEmpty(value) ? (Expression<Func<WKF_CASE_ACTIVITY, bool>>)(s => true) :
                    (s => s.LAB_ORDERs.Any(e => e.BSO_NUMBER == value)));
            }

            // Filter By LabRequest Number
            if (valueType == "LAB_REQUEST_NUMBER" && !string.IsNullOrEmpty(value))
            {
                int orderId = 0;
                // Default predicate for a value that is not an integer: "abc" keeps a filter on
                // order id -1 instead of dropping the filter, while "42" is replaced below by a
                // match on order id 42.
                Expression<Func<WKF_CASE_ACTIVITY, bool>> expression = (s => s.LAB_ORDERs.Any(e => e.LAB_ORDER_ID.Equals(-1)));

                if (Int32.TryParse(value, out orderId))
                    expression = (s => s.LAB_ORDERs.Any(e => e.LAB_ORDER_ID == orderId));

                query = query.Where(expression);
            }

            return query;
        }

        /// <summary>
        /// Sorts with a dynamic string via System.Linq.Dynamic over a projection carrying the
        /// activity as Workflow and its first order as AssociatedOrder, so callers may sort on
        /// either. Sorting, Skip and Take run in SQL; ToList materialises the page while the
        /// context is open. The mapping to LabOrder runs in memory after disposal and relies on the
        /// graph loaded by SetLoadWith.
        /// </summary>
        public IEnumerable<LabOrder> SelectByStatus(string searchCriteria, string searchValue, int id, string sort, int maxRows, int startRow)
        {
            // A null or empty sort falls back to newest case first.
            if (string.IsNullOrEmpty(sort))
                sort = _defaultSortField;

            // LabRequestId is built from the first order: its send date formatted "yy" (today's
            // when unset), then "-TEF", then the order id padded to five digits, so id 42 gives
            // "yy-TEF00042". Activities with no orders get empty strings for the id and all three
            // dates.
            using (_db = GetDataContext())
            {
                // Set LoadWith Options
                SetLoadWith(_db);

                // Perform LINQ filtering
                var query = SelectByStatusLinqFilter(searchCriteria, searchValue, id);

                // Apply sorting and paging
                var workflows = query.Select(t => new { Workflow = t, AssociatedOrder = t.LAB_ORDERs.FirstOrDefault() })
                                .OrderBy(sort)
                                .Select(p => p.Workflow)
                                .Skip(startRow)
                                .Take(maxRows)
                                .ToList();

                // Create NEW Object
                return workflows.Select(e => new LabOrder
                {
                    LabOrderId = e.WKF_CASE_ACTIVITY_ID,
                    CaseId = e.WKF_CASE_ID,
                    LabRequestId = e.LAB_ORDERs.Count() != 0 ? (e.LAB_ORDERs.First().LAB_SEND_DATE.HasValue ? e.LAB_ORDERs.First().LAB_SEND_DATE.Value.ToString("yy") : DateTime.Today.ToString("yy")) + "-TEF" + e.LAB_ORDERs.First().LAB_ORDER_ID.ToString().PadLeft(5, '0') : string.Empty,
                    PatientName = e.WKF_CASE.PATIENT.LAST_NAME + ", " +
                        e.WKF_CASE.PATIENT.FIRST_NAME + " " + e.WKF_CASE.PATIENT.MIDDLE_NAME,
                    StationNumber = e.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER,
                    Institution = e.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME,
                    RequestDate = e.LAB_ORDERs.Count() != 0 ? String.Format("{0:d}", e.LAB_ORDERs.First().LAB_SEND_DATE) : string.Empty,
                    ReportDate = e.LAB_ORDERs.Count() != 0 ? String.Format("{0:d}", e.LAB_ORDERs.First().LAB_RETURN_DATE) : string.Empty,
                    ReceivedByMetalsLabDate = e.LAB_ORDERs.Count() != 0 ? string.Format("{0:d}", e.LAB_ORDERs.First().LAB_RECEIVED_DATE) : string.Empty,
                    LabOrderStatus = e.STD_WKFACTIVITYST.NAME,
                    LabOrderType = e.WKF_CASE.STD_WKFCASETYPE.Name,
                    BSONumber = new Func<WKF_CASE_ACTIVITY, string>(item =>
                    {
                        // Empty when there are no orders; the first order's BSO number only for
                        // case type 3, otherwise "N/A".
                        return item.LAB_ORDERs.Count() == 0 ? string.Empty : (item.WKF_CASE.STD_WKFCASETYPE_ID == 3 ? item.LAB_ORDERs.First().BSO_NUMBER : "N/A");
                    }).Invoke(e)
                });
            }
        }

        /*A public method to get Lab Orders count by Status*/
        public int SelectByStatusCount(string searchCriteria, string searchValue, int id)
        {
            // Uses the same filter as SelectByStatus but skips load options and sorting, since
            // only a row count is produced.
            using (_db = GetDataContext())
            {
                /* get COUNT*/
                var query = SelectByStatusLinqFilter(searchCriteria, searchValue, id);
                return query.Count();
            }
        }

        /// <summary>
        /// Returns a LabOrderStatus or null when no activity has this id; SingleOrDefault throws if
        /// more than one matches. Archived activities are not excluded here.
        /// </summary>
        public object getOrderStatusByActivityID(int id)
        {
            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                return _db.WKF_CASE_ACTIVITies.Where(r => r.WKF_CASE_ACTIVITY_ID == id)
                        .Select(wfs => new LabOrderStatus
                {
                    CaseId = wfs.WKF_CASE_ID,
                    Name = wfs.STD_WKFACTIVITYST.NAME
                }).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns the status row for this id, or null when none exists.
        /// </summary>
        public STD_WKFACTIVITYST GetNameByStatusId(int id)
        {
            STD_WKFACTIVITYST activity;

            using (_db = GetDataContext())
            {
                activity = _db.STD_WKFACTIVITYSTs.Where(st => st.ID == id)
                           .FirstOrDefault();
            }

            return activity;
        }

        /// <summary>
        /// Returns the first LAB_ORDER_STATIC row with no ordering applied, or null when the table
        /// is empty.
        /// </summary>
        public LAB_ORDER_STATIC GetLabOrderStaticInfo()
        {
            LAB_ORDER_STATIC labOrderStatic;

            using (_db = GetDataContext())
            {
                labOrderStatic = _db.LAB_ORDER_STATICs.Select(lo => lo)
                                                .FirstOrDefault();   
            }

            return labOrderStatic;
        }

        /// <summary>
        /// Row shape for the status search; LabOrderId holds the workflow activity id, not
        /// LAB_ORDER_ID, and the date fields are preformatted short-date strings.
        /// </summary>
        public class LabOrder
        {
            public int LabOrderId { get; set; }
            public int CaseId { get; set; }
            public string LabRequestId { get; set; }
            public string PatientName { get; set; }
            public string RequestDate { get; set; }
            public string ReportDate { get; set; }
            public string ReceivedByMetalsLabDate { get; set; } 
            public string LabOrderStatus { get; set; }
            public string LabOrderType { get; set; }
            public string BSONumber { get; set; }
            public string StationNumber { get; set; }
            public string Institution { get; set; }
        }

        /// <summary>
        /// Projects patient fields for the activity's case in a single query, so no load options
        /// are needed; returns null when the id matches nothing.
        /// </summary>
        public LabOrderPatient GetPatientByActivityId(int id)
        {
            using (_db = GetDataContext())
            {
                return _db.WKF_CASE_ACTIVITies.Where(acts => acts.WKF_CASE_ACTIVITY_ID == id)
                            .Select(acts => new LabOrderPatient
                            {
                                PatientId = acts.WKF_CASE.PATIENT.PATIENT_ID,
                                PatientName = acts.WKF_CASE.PATIENT.FullName,
                                PatientServiceBranch = acts.WKF_CASE.PATIENT.STD_SERVICEBRANCH.NAME,
                                PatientSSN = acts.WKF_CASE.PATIENT.Snum,
                                PatientIcn = acts.WKF_CASE.PATIENT.PATIENT_ICN,
                                PatientServiceStatus = acts.WKF_CASE.PATIENT.SERVICE_STATUS,
                                PatientZip = acts.WKF_CASE.PATIENT.POSTAL_CODE
                            }).FirstOrDefault();
            }
        }

        public class LabOrderPatient
        {
            public int PatientId { get; set; }
            public string PatientName { get; set; }
            public string PatientServiceBranch { get; set; }
            public string PatientSSN { get; set; }
            public string PatientIcn { get; set; }
            public string PatientServiceStatus { get; set; }
            public string PatientZip { get; set; }
        }

        public class LabOrderStatus
        {
            public string Name { get; set; }
            public int CaseId { get; set; }
        }

        /// <summary>
        /// The id is compared with WKF_CASE_ACTIVITY_ID; load options are set so the returned
        /// activity's case, patient and orders stay readable after the context closes.
        /// </summary>
        public WKF_CASE_ACTIVITY getLabOrderByOrderID(int id)
        {
            WKF_CASE_ACTIVITY caseActivity;

            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                caseActivity = _db.WKF_CASE_ACTIVITies.Where(srv => srv.WKF_CASE_ACTIVITY_ID == id).FirstOrDefault();
            }

            return caseActivity;
        }

        /* Label Parameters being Updated for Metals Lab Requests */
        public void Update(WKF_CASE_ACTIVITY caseActivity)
        {
            WorkflowManager manager = new WorkflowManager();

            using (_db = GetDataContext())
            {
                // Turned off so that examining the change set does not pull further rows into
                // tracking.
                _db.DeferredLoadingEnabled = false;

                // The change set read below holds only what this call registers with _db, so it
                // must run before GetChangeSet.
                caseActivity.SynchroniseWithDataContext(_db);

                BOSaveSuccessEventArgs args = new BOSaveSuccessEventArgs();

                try
                {
                    //generate history before finalizing any updates which may be pushed into the db
                    foreach (var item in _db.GetChangeSet().Updates.OfType<LAB_ORDER>())
                    {
                        // History is written only when the case already has archived records; the
                        // check runs once per modified order with the same case id.
                        if (manager.AnyArchivedRecords(caseActivity.WKF_CASE_ID))
                            ProcessLabOrderUpdate(item, _db, caseActivity.WKF_CASE_ID);
                    }

                    // ContinueOnConflict attempts every update and reports all conflicts together
                    // instead of stopping at the first.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);

                    args.SavedItemId = caseActivity.WKF_CASE_ACTIVITY_ID;

                    // Subscribers are notified only after the first submit succeeds.
                    RaiseSaveEvent(this, args);

                }
                catch (ChangeConflictException)
                {
                    // On a conflict, this caller's values are kept and submitted again, and the save
                    // event is not raised; any other failure reaches the caller.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    // A second conflict here is not caught and reaches the caller.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }
        }

        /// <summary>
        /// Writes one history row per modified column of the order, labelling the five known
        /// columns and using an empty label for any other.
        /// </summary>
        private void ProcessLabOrderUpdate(LAB_ORDER order, RegistriesLinqDataContext context, int caseId)
        {
            System.Data.Linq.ModifiedMemberInfo[] modList = context.LAB_ORDERs.GetModifiedMembers(order);

            string field = string.Empty;

            foreach (System.Data.Linq.ModifiedMemberInfo info in modList)
            {
                switch (info.Member.Name)
                {
                    case "BSO_NUMBER":
                        field = "Accession #";
                        break;
                    case "LAB_REPORT_DATE":
                        field = "Metals Lab Report Date";
                        break;
                    case "LAB_ID_NUMBER":
                        field = "Lab ID";
                        break;
                    case "METALS_LAB_CODE":
                        field = "Lab Code";
                        break;
                    case "FRAGMENT_PROD_EVENT_DATE":
                        field = "Producing Event Date";
                        break;
                    default:
                        field = string.Empty;
                        break;
                }

                // An unlisted column has an empty label.
                CreateHistoryLogEntry(field, info, context, caseId, "UpdateField");
            }
        }

        /// <summary>
        /// Builds a LABRESULT_CHANGE_TRACKING row stamped with the database's system date and saves
        /// it through LabResultsTrackingManager; context supplies only that date. The value type is
        /// taken from the original value, or from the current value when the original is null.
        /// Example: original "A1", current "B2" gives "'A1' was changed to 'B2'"; dates are
        /// rendered with ToShortDateString, so their format follows the current culture.
        /// </summary>
        private void CreateHistoryLogEntry(string field, ModifiedMemberInfo info, RegistriesLinqDataContext context, int id, string action)
        {
            LABRESULT_CHANGE_TRACKING item = new LABRESULT_CHANGE_TRACKING();
            
            string originalValue = null;
            string currentValue = null;
            
            item.SetAsChangeTrackingRoot();
            item.WKF_CASE_ID = id;
            item.CHANGE_DATE = context.GetSystemDate();

            // Only DateTime and String members produce values (a null one gives empty quotes); other
            // types leave the description with empty quotes.
            switch ((info.OriginalValue ?? info.CurrentValue)?.GetType().Name)
            {
                case "DateTime":
                    originalValue = (info.OriginalValue as DateTime?)?.ToShortDateString();
                    currentValue = (info.CurrentValue as DateTime?)?.ToShortDateString();
                    break;
                case "String":
                    originalValue = info.OriginalValue?.ToString();
                    currentValue = info.CurrentValue?.ToString();
                    break;
            }

            // Both known actions set the same field and description; any other action leaves both
            // unset.
            switch (action)
            {
                case "UpdateField":
                    item.CHANGE_DESCRIPTION = "'" + originalValue + "' was changed to '" + currentValue + "'";
                    item.CHANGE_FIELD = field;
                    break;
                case "UpdateAnalyteField":
                    item.CHANGE_FIELD = field;
                    item.CHANGE_DESCRIPTION = "'" + originalValue + "' was changed to '" + currentValue + "'";
                    break;
            }
            // Marked for insertion before handing it over, so the tracking manager's Update adds a
            // new row.
            item.SetAsInsertOnSubmit();
            LabResultsTrackingManager manager = new LabResultsTrackingManager();
            manager.Update(item);
        }

        /// <summary>
        /// Returns true if current Wkf case has an associated activity of the given type
        /// </summary>
        public bool ActivityExists(int wkfId, WorkFlowActivityTypes type)
        {
            // The enum is converted to a short to compare with the type id; archived activities
            // are ignored.
            using (_db = GetDataContext())
            {
                return _db.WKF_CASE_ACTIVITies
                    .Where(e => e.WKF_CASE_ID == wkfId && 
                                e.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(type) &&
                                e.ARCHIVED_FLAG == false)
                    .Select(t => t.WKF_CASE_ACTIVITY_ID)
                    .Any();
            }
        }

        public WKF_CASE_ACTIVITY GetLabOrderByCaseId(int caseId)
        {
            WKF_CASE_ACTIVITY activity;
            using (_db = GetDataContext())
            {
                // Takes any non-archived lab-order activity for the case, with no ordering if
                // several exist, and returns null when there is none.
                activity = _db.WKF_CASE_ACTIVITies.Where(acts => acts.WKF_CASE_ID == caseId && acts.STD_WKFACTIVITYTYPE_ID == 3 && acts.ARCHIVED_FLAG == false).FirstOrDefault();
                // Only a found activity is marked as change-tracking root.
                if (activity != null)
                    activity.SetAsChangeTrackingRoot();
            }        
            return activity;
        }

        public bool CheckWkfCaseStatusForReOpen(int wkfId, WorkFlowActivityTypes type)
        {
            var exist = false;
            // Status ids that make a case eligible for reopening; Contains on this list is
            // translated into a SQL IN clause.
            var statuscode = new List<int>() { 1, 6 };
            using (_db = GetDataContext())
            {
                // True when the case has a non-archived activity of the given type whose status is
                // 1 or 6.
                exist = _db.WKF_CASE_ACTIVITies.Any(s =>
                                s.WKF_CASE_ID == wkfId && s.STD_WKFACTIVITYTYPE_ID == (int)type &&
                                statuscode.Contains(s.STD_WKFACTIVITYSTS_ID) && s.ARCHIVED_FLAG == false);
            }

            return exist;
        }
    }
}
