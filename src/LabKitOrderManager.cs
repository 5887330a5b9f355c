/*
 * Reads and updates lab kit workflow data through LINQ to SQL. It lists open cases that still need
 * a kit order, either grouped by facility and kit type or flat for one facility, and lists kit
 * ordered activities by activity status; it also inserts or updates case activities. Each public
 * method assigns a fresh data context to the _db field, sets eager-load options on it and disposes
 * it when its using block ends, so entities come back detached with only the loaded associations
 * filled. Several count and graph methods only return values stored by an earlier list call on the
 * same instance, so that list method must run first. Sorting takes a field string passed to
 * OrderBy, then Skip and Take page the result.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using VeteransAffairs.Registries.BusinessManager.Utilities;

namespace EFR_Lib
{
    /// <summary>
    /// Keeps results and counts from list calls in instance fields and reuses the _db field for
    /// every context it opens, so an instance carries state from one call to the next.
    /// </summary>
    public class
        LabKitOrderManager : BaseBO
    {
        /// <summary>
        /// Activities loaded by GetCompletedLabKitOrders, with the facility address filled in where
        /// missing; null until that method runs, and GetCompletedLabKitOrdersGraph returns it as
        /// is.
        /// </summary>
        IEnumerable<WKF_CASE_ACTIVITY> CompletedKitOrders;
        /// <summary>
        /// KitOrdersCount holds the number of groups from the last paged GetPatientsForNewKitOrders
        /// call, and NewKitOrdersCount the number of cases from the last GetNewLabKitOrders call;
        /// both are counted before paging and stay 0 until those calls run.
        /// </summary>
        private int KitOrdersCount, NewKitOrdersCount;
        /// <summary>
        /// Sort used by the ordered, returned and canceled queues when the caller passes none:
        /// highest case id first.
        /// </summary>
        private string QueueDefaultSort;

        /// <summary>
        /// "Facility" names the LabKitOrderGroup property that GetPatientsForNewKitOrders sorts by
        /// when given no sort.
        /// </summary>
        public LabKitOrderManager()
        {
            _defaultSortField = "Facility";
            QueueDefaultSort = "WkfCaseId desc";
        }

        /// <summary>
        /// Returns one page of groups of lab cases without a kit order, one group per facility and
        /// case type. A case passes when it is OPEN, its referral is CLOSED, its type is LAB or
        /// LAB_MF, no KIT_ORDERED activity exists for it, and, if lastName is given, the patient's
        /// last name contains it. All groups are built in memory and counted into KitOrdersCount,
        /// then sorted and paged.
        /// </summary>
        public List<LabKitOrderGroup> GetPatientsForNewKitOrders(string lastName, string facilityId, int startRow,
            string sort, int maxRows)
        {
            if (string.IsNullOrEmpty(sort)) sort = _defaultSortField;

            using (_db = GetDataContext())
            {
                // Load options must be set before the context runs its first query, and deferred
                // loading is off, so referral, patient, institution and case type are eager-loaded
                // here for the grouping below to read them.
                SetLoadWith(_db);
                string lastNameField = "LAST_NAME";
                // Builds x.PATIENT.LAST_NAME.Contains(lastName) as an expression tree on WKF_CASE
                // so LINQ to SQL can translate it into a LIKE match in the database; when lastName
                // is null or empty the tree is still built, but a match-all predicate is used
                // instead.
                ParameterExpression patientParameter = Expression.Parameter(typeof(WKF_CASE), "PATIENT");
                MemberExpression lastNameMember = Expression.PropertyOrField(Expression.PropertyOrField(patientParameter, "PATIENT"), lastNameField);
                ConstantExpression lastNameValue = Expression.Constant(lastName, typeof(string));
                MethodCallExpression containsCall = Expression.Call(lastNameMember, "Contains", null, lastNameValue);
                Expression<Func<WKF_CASE, bool>> nameExpression;
                if (string.IsNullOrEmpty(lastName))
                    nameExpression = x => true;
                else
                    nameExpression = Expression.Lambda<Func<WKF_CASE, bool>>(containsCall, patientParameter);

                var retList = new List<LabKitOrderGroup>();
                //filter for new, not ordered yet kits
                IEnumerable<WKF_CASE> orderedWorkflows = (from wf in _db.WKF_CASEs.Where(nameExpression)
                                                          let ordersPlaced = _db.WKF_CASE_ACTIVITies.Where(r => r.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.KIT_ORDERED)).Select(r => r.WKF_CASE_ID).Distinct().ToArray()
                                                          where !ordersPlaced.Contains(wf.WKF_CASE_ID) && wf.STD_WKFCASESTS_ID == Convert.ToInt16(WorkFlowCaseStatus.OPEN) && wf.REFERRAL.STD_REFERRALSTS_ID == Convert.ToInt16(ReferralStatus.CLOSED) && (wf.STD_WKFCASETYPE_ID == Convert.ToInt16(WorkFlowTypes.LAB) || wf.STD_WKFCASETYPE_ID == Convert.ToInt16(WorkFlowTypes.LAB_MF))
                                                          select wf).ToList();

                //if only to query for a specific facility
                if (!string.IsNullOrEmpty(facilityId))
                {
                    // The query above was materialized by ToList, so this facility filter runs in
                    // memory on the loaded list; a facilityId that does not parse or is 0 or
                    // below, such as "abc" or "0", leaves every facility in.
                    int institutionId = 0;
                    if (int.TryParse(facilityId, out institutionId) && institutionId > 0)
                        orderedWorkflows = orderedWorkflows.Where(c => c.REFERRAL.STD_INSTITUTION_ID == institutionId);
                }

                //group the list
                foreach (var grp in orderedWorkflows.ToLookup(
                    p => $"{p.REFERRAL.STD_INSTITUTION_ID}%{p.REFERRAL.STD_INSTITUTION.NAME}%{p.STD_WKFCASETYPE.ID}%{p.STD_WKFCASETYPE.CODE}%{p.REFERRAL.STD_INSTITUTION.STATIONNUMBER}", p => $"{p.REFERRAL.PATIENT.FullName} - Workflow ID: {p.WKF_CASE_ID}")
                )
                {
                    // Example: a grouping key "12%Main Clinic%3%LAB%500" splits into keys[0]="12"
                    // (institution id), keys[1]="Main Clinic" (name), keys[2]="3" (case type id),
                    // keys[3]="LAB" (type code) and keys[4]="500" (station number); each element
                    // of the group is a string such as "<patient name> - Workflow ID: 42".
                    string[] keys = grp.Key.Split('%');

                    var item = new LabKitOrderGroup
                    {
                        InstitutionId = Convert.ToInt32(keys[0]),
                        StationNumber = keys[4],
                        Facility = keys[1],
                        KitTypeID = Convert.ToInt32(keys[2]),
                        KitTypeCd = keys[3],
                        OrderType = 0
                    };
                    // Patient holds the display strings of the group's cases and Count is taken
                    // from it, so a group of three cases gets Count 3.
                    item.Patient = grp.Select(e => e).ToList();

                    retList.Add(item);
                    item.Count = item.Patient.Count();
                }

                // Counted before Skip and Take, so GetKitsCount and the two-argument
                // GetPatientsForNewKitOrders can give the pager the full number of groups.
                KitOrdersCount = retList.Count();
                return retList.OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }

        /// <summary>
        /// Returns KitOrdersCount as stored by the last paged GetPatientsForNewKitOrders call on
        /// this instance, so it is 0 before that call and reflects that call's filters; no query
        /// runs.
        /// </summary>
        public int GetKitsCount(string lastName, string facilityId)
        {
            return KitOrdersCount;
        }

        /// <summary>
        /// Returns the same stored value as GetKitsCount; no query runs.
        /// </summary>
        public int GetPatientsForNewKitOrders(string lastName, string facilityId)
        {
            return KitOrdersCount;
        }

        /// <summary>
        /// Inserts all given activities with one SubmitChanges on a new context, which LINQ to SQL
        /// runs in one transaction, so a failure inserts none of them.
        /// </summary>
        public void InsertActivities(List<WKF_CASE_ACTIVITY> activities)
        {
            using (_db = GetDataContext())
            {
                _db.WKF_CASE_ACTIVITies.InsertAllOnSubmit(activities);
                _db.SubmitChanges();
            }
        }


        /// <summary>
        /// Attaches the detached activities as modified, so SubmitChanges issues an update for
        /// each; ContinueOnConflict makes the submit try every row and report all conflicts
        /// together before the retry below.
        /// </summary>
        public void UpdateActivities(List<WKF_CASE_ACTIVITY> activities)
        {
            using (_db = GetDataContext())
            {
                _db.WKF_CASE_ACTIVITies.AttachAll(activities, true);
                try
                {
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                catch (ChangeConflictException)
                {
                    // Conflicts are resolved by keeping the local changes, which are then
                    // submitted again; any other failure reaches the caller.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }
        }

        /// <summary>
        /// Adds KIT_COMPLETE and KIT_RECEIVED activities to a case when its first shipping detail
        /// shows the survey received or a received date, then saves the whole case graph. Needs at
        /// least one loaded activity, since index 0 is read. checkDups runs only after the other
        /// conditions hold, because &amp;&amp; stops at the first false, and a false result skips
        /// that activity.
        /// </summary>
        public void UpdateKitActivity(WKF_CASE wCase, Func<bool> checkDups)
        {
            // Only the first loaded activity and its first shipping detail, if it has one, are
            // checked. The KIT_COMPLETE check runs before the KIT_RECEIVED check, so when both
            // apply, KIT_COMPLETE is added to the list first.
            if (wCase.WKF_CASE_ACTIVITies[0].SHIPPING_DETAILs.Count > 0 &&
                wCase.WKF_CASE_ACTIVITies[0].SHIPPING_DETAILs[0].SURVEY_RECEIVED_FLAG && !ActivityExists(wCase.WKF_CASE_ID,
                    WorkFlowActivityTypes.KIT_COMPLETE) && checkDups())
            {
                InitiateActivity(wCase, WorkFlowActivityTypes.KIT_COMPLETE);
            }

            if (wCase.WKF_CASE_ACTIVITies[0].SHIPPING_DETAILs.Count > 0)
            {
                if (wCase.WKF_CASE_ACTIVITies[0].SHIPPING_DETAILs[0].RECEIVED_DATE.HasValue && !ActivityExists(wCase.WKF_CASE_ID,
                        WorkFlowActivityTypes.KIT_RECEIVED) && checkDups())
                {
                    InitiateActivity(wCase, WorkFlowActivityTypes.KIT_RECEIVED);
                }
            }
            // ActivityExists opens and disposes its own context through _db, so this context is
            // created only after those checks are done.
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                wCase.SynchroniseWithDataContext(_db, true);
                try
                {
                    // The save event, carrying the case id, fires only when this first submit
                    // succeeds; when a conflict is resolved and submitted again in the catch, no
                    // event is raised.
                    _db.SubmitChanges();
                    var args = new BOSaveSuccessEventArgs();
                    args.SavedItemId = wCase.WKF_CASE_ID;
                    RaiseSaveEvent(this, args);
                }
                catch (ChangeConflictException)
                {
                    // On a conflict the local values win and the submit runs once more; a second
                    // conflict or any other error reaches the caller.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    _db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Builds a PENDING activity of the given type for the case, copying representative and
        /// contact names from activity index 0, appends it to the case's activity list and marks it
        /// for insert; nothing is saved until UpdateKitActivity submits.
        /// </summary>
        private void InitiateActivity(WKF_CASE wcase, WorkFlowActivityTypes type)
        {
            WKF_CASE_ACTIVITY previousActivity = wcase.WKF_CASE_ACTIVITies[0];
            var newActivity = new WKF_CASE_ACTIVITY
            {
                WKF_CASE_ID = wcase.WKF_CASE_ID,
                STD_WKFACTIVITYTYPE_ID = Convert.ToInt16(type),
                STD_WKFACTIVITYSTS_ID = Convert.ToInt16(WorkflowCaseActivityStatus.PENDING),
                REPRESENTATIVE_NAME = previousActivity.REPRESENTATIVE_NAME,
                CONTACT_NAME = previousActivity.CONTACT_NAME
            };

            wcase.WKF_CASE_ACTIVITies.Add(newActivity);
            newActivity.SetAsChangeTrackingRoot(EntityState.Added, true);
            newActivity.SetAsInsertOnSubmit();
        }

        /// <summary>
        /// Eager-load plan for the new-order and completed-order queries: each WKF_CASE comes with
        /// its case type and referral, each referral with its patient and institution, and each
        /// activity with its case.
        /// </summary>
        private void SetLoadWith(RegistriesDataAccess db)
        {
            var dlo = new DataLoadOptions();
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            db.LoadOptions = dlo;
            // With deferred loading off, an association not listed above is not fetched when read,
            // so code that needs another one must add it here first.
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Eager-load plan for the kit activity queues; addShipping also brings each activity's
        /// shipping details with their shipment status, which the returned and canceled queries ask
        /// for and the ordered queries do not.
        /// </summary>
        private void SetLoadWithActivities(RegistriesDataAccess db, bool addShipping)
        {
            var dlo = new DataLoadOptions();

            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.WKF_CASE);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            if (addShipping)
            {
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.SHIPPING_DETAILs);
                dlo.LoadWith<SHIPPING_DETAIL>(e => e.STD_SHIPMENTST);
            }
            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }


        /// <summary>
        /// Returns one page of open cases without a kit order for one institution and one case type
        /// id, each shaped as an order form with today's date as order date, UserName as
        /// representative and an address taken from the referral or the facility. Unlike
        /// GetPatientsForNewKitOrders there is no name filter, and the type comes from kitTypeId
        /// instead of LAB or LAB_MF.
        /// </summary>
        public List<LabKitOrderPatientsBO> GetNewLabKitOrders(int instId, int kitTypeId, int startRow, string sort,
            int maxRows)
        {
            if (string.IsNullOrEmpty(sort)) sort = "WkfCaseId desc";

            // Turns the facility's state and country ids into the values put on the form.
            var cityStateManager = new CityStateManager();

            using (_db = GetDataContext())
            {
                SetLoadWith(_db);

                Table<WKF_CASE> dbContext = _db.WKF_CASEs;
                // As in GetPatientsForNewKitOrders, any case that already has a KIT_ORDERED
                // activity is left out, whatever that activity's status.
                List<WKF_CASE> resultSet = (from wf in dbContext
                                            let ordersPlaced = _db.WKF_CASE_ACTIVITies.Where(r => r.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(WorkFlowActivityTypes.KIT_ORDERED)).Select(r => r.WKF_CASE_ID).Distinct().ToArray()
                                            where !ordersPlaced.Contains(wf.WKF_CASE_ID)
                                                  && wf.STD_WKFCASESTS_ID == Convert.ToInt16(WorkFlowCaseStatus.OPEN)
                                                  && wf.REFERRAL.STD_INSTITUTION_ID == instId
                                                  && wf.REFERRAL.STD_REFERRALSTS_ID == Convert.ToInt16(ReferralStatus.CLOSED)
                                                  && wf.STD_WKFCASETYPE_ID == kitTypeId
                                            select wf).ToList();

                var retList = new List<LabKitOrderPatientsBO>();

                foreach (WKF_CASE wCase in resultSet)
                {
                    var kitOrders = new LabKitOrderPatientsBO();
                    kitOrders.WkfCaseId = wCase.WKF_CASE_ID;
                    kitOrders.County = wCase.REFERRAL.COUNTY;
                    kitOrders.CALTEFENContactNm = wCase.REFERRAL.CALTEFEN_CONTACT_NAME;
                    kitOrders.CALTEFENContactPh = wCase.REFERRAL.CALTEFEN_CONTACT_PHONE;
                    kitOrders.KitOrderedDate = DateTime.Today;
                    kitOrders.PatientName = wCase.REFERRAL.PATIENT.FullName;
                    kitOrders.ZipPlus4 = wCase.REFERRAL.ZIP_PLUS_4;
                    kitOrders.TEFSCRep = UserName;
                    kitOrders.KitType = wCase.STD_WKFCASETYPE.CODE;
                    kitOrders.InstName = wCase.REFERRAL.STD_INSTITUTION.NAME;

                    // The referral's own address is used when its first line is filled; otherwise
                    // the facility's mailing address when its first mailing line is filled, else
                    // its street address. Facility state and country are looked up by id and stay
                    // unset when the id is null, and with no institution loaded the address stays
                    // unset. County always comes from the referral.
                    if (!string.IsNullOrEmpty(wCase.REFERRAL.ADDRESS_LINE1))
                    {
                        kitOrders.AddressLine1 = wCase.REFERRAL.ADDRESS_LINE1;
                        kitOrders.AddressLine2 = wCase.REFERRAL.ADDRESS_LINE2;
                        kitOrders.AddressLine3 = wCase.REFERRAL.ADDRESS_LINE3;
                        kitOrders.City = wCase.REFERRAL.CITY;
                        kitOrders.State = wCase.REFERRAL.STATE;
                        kitOrders.PostalCode = wCase.REFERRAL.POSTAL_CODE;
                        kitOrders.Country = wCase.REFERRAL.COUNTRY;
                    }
                    else if (wCase.REFERRAL.STD_INSTITUTION != null)
                    {
                        if (string.IsNullOrEmpty(wCase.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE1))
                        {
                            kitOrders.AddressLine1 = wCase.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE1;
                            kitOrders.AddressLine2 = wCase.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE2;
                            kitOrders.AddressLine3 = wCase.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE3;
                            kitOrders.City = wCase.REFERRAL.STD_INSTITUTION.STREETCITY;
                            kitOrders.PostalCode = wCase.REFERRAL.STD_INSTITUTION.STREETPOSTALCODE;
                            if (wCase.REFERRAL.STD_INSTITUTION.STREETSTATE_ID.HasValue)
                                kitOrders.State =
                                    cityStateManager.GetStateByID(wCase.REFERRAL.STD_INSTITUTION.STREETSTATE_ID.Value);

                            if (wCase.REFERRAL.STD_INSTITUTION.STREETCOUNTRY_ID.HasValue)
                                kitOrders.Country =
                                    cityStateManager.GetCountryByID(wCase.REFERRAL.STD_INSTITUTION.STREETCOUNTRY_ID.Value);
                        }
                        else
                        {
                            kitOrders.AddressLine1 = wCase.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE1;
                            kitOrders.AddressLine2 = wCase.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE2;
                            kitOrders.AddressLine3 = wCase.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE3;
                            kitOrders.City = wCase.REFERRAL.STD_INSTITUTION.MAILINGCITY;
                            kitOrders.PostalCode = wCase.REFERRAL.STD_INSTITUTION.MAILINGPOSTALCODE;
                            if (wCase.REFERRAL.STD_INSTITUTION.MAILINGSTATE_ID.HasValue)
                                kitOrders.State =
                                    cityStateManager.GetStateByID(wCase.REFERRAL.STD_INSTITUTION.MAILINGSTATE_ID.Value);

                            if (wCase.REFERRAL.STD_INSTITUTION.MAILINGCOUNTRY_ID.HasValue)
                                kitOrders.Country =
                                    cityStateManager.GetCountryByID(wCase.REFERRAL.STD_INSTITUTION.MAILINGCOUNTRY_ID.Value);
                        }
                    }

                    retList.Add(kitOrders);
                }

                NewKitOrdersCount = retList.Count();

                // The whole result is built in memory before sorting and paging, and
                // NewKitOrdersCount keeps the count before paging.
                return retList.OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }

        /// <summary>
        /// Returns NewKitOrdersCount from the last GetNewLabKitOrders call; no query runs here, so
        /// that call must already have run with the same institution and type.
        /// </summary>
        public int GetNewLabKitOrdersCount(int instId, int kitTypeId)
        {
            return NewKitOrdersCount;
        }

        /// <summary>
        /// This can be called just to retrieve the data without paging
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WKF_CASE_ACTIVITY> GetCompletedLabKitOrdersGraph()
        {
            return CompletedKitOrders;
        }

        /// <summary>
        /// Loads every activity, of any type and status, for cases of the given institution and
        /// case type id, stores them in CompletedKitOrders and returns them all unpaged as order
        /// records.
        /// </summary>
        public List<LabKitOrderPatientsBO> GetCompletedLabKitOrders(int instId, int kitTypeId)
        {
            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                IQueryable<WKF_CASE_ACTIVITY> resultSet =
                    _db.WKF_CASE_ACTIVITies.Where(
                        a => a.WKF_CASE.REFERRAL.STD_INSTITUTION_ID == instId
                             && a.WKF_CASE.STD_WKFCASETYPE_ID == kitTypeId);

                // The loop fills in the facility's address where an order has none, on the loaded
                // activities that both the graph and the returned list are made from.
                CompletedKitOrders = resultSet.ToList();

                var cityStateManager = new CityStateManager();
                // A facility's mailing address is used when its first mailing line is filled,
                // otherwise its street address; state, country and county are looked up by id and
                // stay unchanged when the id is null. The changes stay on the loaded objects, and
                // this method submits nothing.
                foreach (WKF_CASE_ACTIVITY wCase in CompletedKitOrders)
                    if (string.IsNullOrEmpty(wCase.ADDRESS_LINE1))
                        if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION != null)
                        {
                            if (string.IsNullOrEmpty(wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE1))
                            {
                                wCase.ADDRESS_LINE1 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE1;
                                wCase.ADDRESS_LINE2 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE2;
                                wCase.ADDRESS_LINE3 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETADDRESSLINE3;
                                wCase.CITY = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETCITY;
                                // The facility postal code goes into ZIP_PLUS_4, which the result
                                // maps to ZipPlus4, while PostalCode in the result comes from the
                                // activity's own POSTAL_CODE.
                                wCase.ZIP_PLUS_4 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETPOSTALCODE;
                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETSTATE_ID.HasValue)
                                    wCase.STATE =
                                        cityStateManager.GetStateByID(
                                            wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETSTATE_ID.Value);

                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETCOUNTRY_ID.HasValue)
                                    wCase.COUNTRY =
                                        cityStateManager.GetCountryByID(wCase.WKF_CASE.REFERRAL.STD_INSTITUTION
                                            .STREETCOUNTRY_ID.Value);

                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETCOUNTY_ID.HasValue)
                                    wCase.COUNTY =
                                        cityStateManager.GetCountyByID(
                                            wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETCOUNTY_ID.Value);
                            }
                            else
                            {
                                wCase.ADDRESS_LINE1 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE1;
                                wCase.ADDRESS_LINE2 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE2;
                                wCase.ADDRESS_LINE3 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGADDRESSLINE3;
                                wCase.CITY = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCITY;
                                wCase.ZIP_PLUS_4 = wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGPOSTALCODE;
                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGSTATE_ID.HasValue)
                                    wCase.STATE =
                                        cityStateManager.GetStateByID(
                                            wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGSTATE_ID.Value);

                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCOUNTRY_ID.HasValue)
                                    wCase.COUNTRY =
                                        cityStateManager.GetCountryByID(wCase.WKF_CASE.REFERRAL.STD_INSTITUTION
                                            .MAILINGCOUNTRY_ID.Value);

                                if (wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCOUNTY_ID.HasValue)
                                    wCase.COUNTY =
                                        cityStateManager.GetCountyByID(
                                            wCase.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCOUNTY_ID.Value);
                            }
                        }


                // Patient name, kit type and facility name are read through the eager-loaded case,
                // referral, patient and institution, which is why SetLoadWith ran before the
                // query.
                return CompletedKitOrders.Select(a => new LabKitOrderPatientsBO
                {
                    WkfCaseId = a.WKF_CASE_ID,
                    AddressLine1 = a.ADDRESS_LINE1,
                    AddressLine2 = a.ADDRESS_LINE2,
                    AddressLine3 = a.ADDRESS_LINE3,
                    City = a.CITY,
                    Country = a.COUNTRY,
                    County = a.COUNTY,
                    CALTEFENContactNm = a.CONTACT_NAME,
                    KitOrderedDate = a.KIT_ORDER_DATE,
                    PatientName = a.WKF_CASE.REFERRAL.PATIENT.FullName,
                    PostalCode = a.POSTAL_CODE,
                    State = a.STATE,
                    ZipPlus4 = a.ZIP_PLUS_4,
                    TEFSCRep = a.REPRESENTATIVE_NAME,
                    CALTEFENContactPh = a.CONTACT_PHONE,
                    KitType = a.WKF_CASE.STD_WKFCASETYPE.CODE,
                    InstName = a.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME
                }).ToList();
            }
        }


        /// <summary>
        /// Builds, without running it, the query for KIT_ORDERED activities on LAB or LAB_MF cases
        /// in the registry of UserMgr.RegistryId, optionally narrowed by patient last name and
        /// facility. Callers add a status filter, then run, count or page it. Load options go on db
        /// while the query reads _db; every caller here passes _db, so both are the same context.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> GetLinqInProcessKitOrders(string lastName, string facilityId, RegistriesDataAccess db, bool includeShipDetails)
        {
            SetLoadWithActivities(db, includeShipDetails);

            string lastNameField = "LAST_NAME";
            // Same last-name predicate as in GetPatientsForNewKitOrders, reached through the
            // activity's case: x.WKF_CASE.PATIENT.LAST_NAME.Contains(lastName).
            ParameterExpression patientParameter = Expression.Parameter(typeof(WKF_CASE_ACTIVITY), "PATIENT");
            MemberExpression lastNameMember = Expression.PropertyOrField(Expression.PropertyOrField(Expression.PropertyOrField(patientParameter, "WKF_CASE"), "PATIENT"), lastNameField);
            ConstantExpression lastNameValue = Expression.Constant(lastName, typeof(string));
            MethodCallExpression containsCall = Expression.Call(lastNameMember, "Contains", null, lastNameValue);
            Expression<Func<WKF_CASE_ACTIVITY, bool>> nameExpression;
            if (string.IsNullOrEmpty(lastName))
                nameExpression = x => true;
            else
                nameExpression = Expression.Lambda<Func<WKF_CASE_ACTIVITY, bool>>(containsCall, patientParameter);

            IQueryable<WKF_CASE_ACTIVITY> results = from t in _db.WKF_CASE_ACTIVITies.Where(nameExpression)
                                                    where
                                                        (t.WKF_CASE.STD_WKFCASETYPE_ID ==
                                                         Convert.ToInt16(WorkFlowTypes.LAB) ||
                                                         t.WKF_CASE.STD_WKFCASETYPE_ID ==
                                                         Convert.ToInt16(WorkFlowTypes.LAB_MF)) &&
                                                        t.WKF_CASE.REFERRAL.STD_REGISTRY_ID == UserMgr.RegistryId
                                                        && t.STD_WKFACTIVITYTYPE_ID ==
                                                        Convert.ToInt16(WorkFlowActivityTypes.KIT_ORDERED)
                                                    select t;

            // Here the facility condition is added to the IQueryable, so it runs in the database;
            // a facilityId that is empty, not a number, or not above 0 leaves all facilities in.
            if (!string.IsNullOrEmpty(facilityId))
            {
                int institutionId = 0;
                if (int.TryParse(facilityId, out institutionId) && institutionId > 0)
                    results = results.Where(c => c.WKF_CASE.REFERRAL.STD_INSTITUTION_ID == institutionId);
            }

            return results;
        }

        /// <summary>
        /// Returns a page of activities with status id 4. Sorting, Skip and Take run in the
        /// database; Distinct with WorkflowCaseActivityComparer then runs in memory on that page,
        /// so a page can hold fewer than maxRows items. The argument order is maxRows, startRow,
        /// sort, unlike the returned and canceled queues.
        /// </summary>
        public IEnumerable<LabInProcessKitDetails> GetOrderedKitOrders(string lastName, string facilityId,
            int maxRows,
            int startRow, string sort)
        {
            if (string.IsNullOrEmpty(sort)) sort = QueueDefaultSort;

            using (_db = GetDataContext())
            {
                return (from t in GetLinqInProcessKitOrders(lastName, facilityId, _db, false)
                        where t.STD_WKFACTIVITYSTS_ID == 4
                        select
                            new LabInProcessKitDetails
                            {
                                // City falls back from the activity's city to the facility's
                                // mailing city and then its street city, and a null stock flag
                                // becomes false.
                                ActivityId = t.WKF_CASE_ACTIVITY_ID,
                                WkfCaseId = t.WKF_CASE_ID,
                                FromStock = t.KIT_USE_STOCK_FLAG != null ? (bool)t.KIT_USE_STOCK_FLAG : false,
                                PatientName = t.WKF_CASE.REFERRAL.PATIENT.FullName,
                                InstName = t.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME,
                                StationNumber = t.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER,
                                City = t.CITY != null ? t.CITY : t.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCITY != null ? t.WKF_CASE.REFERRAL.STD_INSTITUTION.MAILINGCITY : t.WKF_CASE.REFERRAL.STD_INSTITUTION.STREETCITY,
                                CALTEFENContactNm = t.CONTACT_NAME,
                                KitType = t.WKF_CASE.STD_WKFCASETYPE.CODE,
                                KitOrderedDate = t.KIT_ORDER_DATE,
                                ReceivedDate = t.RECEIVED_DATE,
                                Status = t.STD_WKFACTIVITYST.NAME
                            }).OrderBy(sort).Skip(startRow).Take(maxRows).ToList().Distinct(new WorkflowCaseActivityComparer());
            }
        }

        /// <summary>
        /// Counts the same status 4 rows in the database, before paging and before the in-memory
        /// de-duplication of the list method.
        /// </summary>
        public int GetOrderedKitOrdersCount(string lastName, string facilityId)
        {
            using (_db = GetDataContext())
            {
                return
                    (from t in GetLinqInProcessKitOrders(lastName, facilityId, _db, false)
                     where t.STD_WKFACTIVITYSTS_ID == 4
                     select t).Count();
            }
        }

        /// <summary>
        /// Returns, unpaged and sorted by case id, KIT_ORDERED activities of any status with no
        /// shipping detail that has a received date or a shipment status; the list is materialized
        /// before the context is disposed.
        /// </summary>
        public IEnumerable<WKF_CASE_ACTIVITY> GetOrderedKitOrders(string lastName, string facilityId)
        {
            using (_db = GetDataContext())
            {
                IQueryable<WKF_CASE_ACTIVITY> initialSet = GetLinqInProcessKitOrders(lastName, facilityId, _db, false);
                return (from t in initialSet
                        let ships =
                            _db.SHIPPING_DETAILs.Where(s => s.RECEIVED_DATE != null || s.STD_SHIPMENTSTS_ID != null)
                                .Select(s => s.WKF_CASE_ACTIVITY_ID)
                                .Distinct()
                                .ToArray()
                        where !ships.Contains(t.WKF_CASE_ACTIVITY_ID)
                        select t).OrderBy("WKF_CASE_ID").ToList();
            }
        }

        /// <summary>
        /// Activities with status id 5, with shipping details eager-loaded.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> GetLinqLabKitsReturned(string lastName, string facilityId, RegistriesDataAccess db)
        {
            return from a in GetLinqInProcessKitOrders(lastName, facilityId, db, true)
                   where a.STD_WKFACTIVITYSTS_ID == 5
                   select a;
        }

        /// <summary>
        /// Activities with status id 3, with shipping details eager-loaded.
        /// </summary>
        private IQueryable<WKF_CASE_ACTIVITY> GetLinqLabKitsCanceled(string lastName, string facilityId, RegistriesDataAccess db)
        {
            return from a in GetLinqInProcessKitOrders(lastName, facilityId, db, true)
                   where a.STD_WKFACTIVITYSTS_ID == 3
                   select a;
        }

        /// <summary>
        /// Sorted and paged in the database; City is the activity's own city with no facility
        /// fallback, unlike the ordered queue.
        /// </summary>
        public IEnumerable<LabInProcessKitDetails> GetLabKitsReturned(string lastName, string facilityId, string sort,
            int maxRows,
            int startRow)
        {
            if (string.IsNullOrEmpty(sort)) sort = QueueDefaultSort;

            using (_db = GetDataContext())
            {
                return (from t in GetLinqLabKitsReturned(lastName, facilityId, _db)
                        select new LabInProcessKitDetails
                        {
                            ActivityId = t.WKF_CASE_ACTIVITY_ID,
                            WkfCaseId = t.WKF_CASE_ID,
                            FromStock = t.KIT_USE_STOCK_FLAG != null ? (bool)t.KIT_USE_STOCK_FLAG : false,
                            PatientName = t.WKF_CASE.REFERRAL.PATIENT.FullName,
                            InstName = t.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME,
                            StationNumber = t.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER,
                            City = t.CITY,
                            CALTEFENContactNm = t.CONTACT_NAME,
                            KitType = t.WKF_CASE.STD_WKFCASETYPE.CODE,
                            KitOrderedDate = t.KIT_ORDER_DATE,
                            ReceivedDate = t.RECEIVED_DATE,
                            Status = t.STD_WKFACTIVITYST.NAME
                        }).OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }


        /// <summary>
        /// Counts all matching rows before paging, for the pager of GetLabKitsReturned.
        /// </summary>
        public int GetLabKitsReturnedCount(string lastName, string facilityId)
        {
            using (_db = GetDataContext())
            {
                return (from t in GetLinqLabKitsReturned(lastName, facilityId, _db) select t).Count();
            }
        }

        /// <summary>
        /// Same shape as GetLabKitsReturned, for activities with status id 3.
        /// </summary>
        public IEnumerable<LabInProcessKitDetails> GetLabKitsCanceled(string lastName, string facilityId, string sort,
            int maxRows,
            int startRow)
        {
            if (string.IsNullOrEmpty(sort)) sort = QueueDefaultSort;

            using (_db = GetDataContext())
            {
                return (from t in GetLinqLabKitsCanceled(lastName, facilityId, _db)
                        select new LabInProcessKitDetails
                        {
                            ActivityId = t.WKF_CASE_ACTIVITY_ID,
                            WkfCaseId = t.WKF_CASE_ID,
                            FromStock = t.KIT_USE_STOCK_FLAG != null ? (bool)t.KIT_USE_STOCK_FLAG : false,
                            PatientName = t.WKF_CASE.REFERRAL.PATIENT.FullName,
                            InstName = t.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME,
                            StationNumber = t.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER,
                            City = t.CITY,
                            CALTEFENContactNm = t.CONTACT_NAME,
                            KitType = t.WKF_CASE.STD_WKFCASETYPE.CODE,
                            KitOrderedDate = t.KIT_ORDER_DATE,
                            ReceivedDate = t.RECEIVED_DATE,
                            Status = t.STD_WKFACTIVITYST.NAME
                        }).OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }

        /// <summary>
        /// Counts all matching rows before paging, for the pager of GetLabKitsCanceled.
        /// </summary>
        public int GetLabKitsCanceledCount(string lastName, string facilityId)
        {
            using (_db = GetDataContext())
            {
                return (from t in GetLinqLabKitsCanceled(lastName, facilityId, _db) select t).Count();
            }
        }

        /// <summary>
        /// Eager-load plan for one activity: the case comes with referral, patient, institution and
        /// case type. AssociateWith narrows its activity list to the activity with activityId, and
        /// each activity's shipping details to those of that activity, so the loaded case holds
        /// only that activity.
        /// </summary>
        private void SetLoadWithForInitializeOtherActivities(RegistriesDataAccess db, int activityId)
        {
            var dlo = new DataLoadOptions();
            dlo.LoadWith<WKF_CASE>(e => e.REFERRAL);
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
            dlo.LoadWith<REFERRAL>(e => e.STD_INSTITUTION);
            dlo.LoadWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies);
            dlo.AssociateWith<WKF_CASE>(
                e =>
                    e.WKF_CASE_ACTIVITies.Where(
                        a => a.WKF_CASE_ACTIVITY_ID == activityId));

            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYTYPE);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
            dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.SHIPPING_DETAILs);
            dlo.AssociateWith<WKF_CASE_ACTIVITY>(
                e => e.SHIPPING_DETAILs.Where(s => s.WKF_CASE_ACTIVITY_ID == activityId));
            dlo.LoadWith<SHIPPING_DETAIL>(e => e.STD_SHIPMENTST);

            db.LoadOptions = dlo;
            db.DeferredLoadingEnabled = false;
        }

        /// <summary>
        /// Returns the case that owns the given activity, or null when no activity has that id.
        /// With the load options above, the case's activity list holds only that activity, which is
        /// then the element at index 0 that UpdateKitActivity and InitiateActivity read.
        /// </summary>
        public WKF_CASE KitOrderDetails(int activityId)
        {
            using (_db = GetDataContext())
            {
                SetLoadWithForInitializeOtherActivities(_db, activityId);
                Table<WKF_CASE> dbContext = _db.WKF_CASEs;
                Table<WKF_CASE_ACTIVITY> activityContext = _db.WKF_CASE_ACTIVITies;
                // The join only finds the owning case; the activity itself arrives through the
                // eager-loaded, filtered association.
                return dbContext.Join(activityContext, t => t.WKF_CASE_ID, activity => activity.WKF_CASE_ID,
                    (t, activity) => new { t, activity }).Where(h => h.activity.WKF_CASE_ACTIVITY_ID == activityId).Select(h => h.t).
                    FirstOrDefault();
            }
        }

        /// <summary>
        /// Looks up the activity whose WKF_CASE_ACTIVITY_ID equals workFlowId and returns its
        /// status entity, or null when no such activity exists.
        /// </summary>
        public STD_WKFACTIVITYST GetWorkflowStatus(int workFlowId)
        {
            using (_db = GetDataContext())
            {
                var dlo = new DataLoadOptions();
                dlo.LoadWith<WKF_CASE_ACTIVITY>(e => e.STD_WKFACTIVITYST);
                _db.LoadOptions = dlo;
                return (from t in _db.WKF_CASE_ACTIVITies where t.WKF_CASE_ACTIVITY_ID == workFlowId select t.STD_WKFACTIVITYST).FirstOrDefault();
            }
        }

        /// <summary>
        /// True when the case has at least one activity of the given type, in any status; runs on
        /// its own context, replacing _db.
        /// </summary>
        public bool ActivityExists(int wkfId, WorkFlowActivityTypes type)
        {
            using (_db = GetDataContext())
            {
                return
                    (from a in _db.WKF_CASE_ACTIVITies
                     where a.WKF_CASE_ID == wkfId && a.STD_WKFACTIVITYTYPE_ID == Convert.ToInt16(type)
                     select a).Count() > 0;
            }
        }

        /// <summary>
        /// This is a test function to simulate getting lab results from the performing lab.
        /// </summary>
        /// <param name="caseId"></param>
        public void SimulateLabResults(int caseId)
        {
            // Runs the sp_LoadBioLabResults stored procedure on a new context with the case id;
            // nothing is read back or submitted here.
            using (_db = GetDataContext())
            {
                _db.sp_LoadBioLabResults(caseId);
            }
        }
    }
}
