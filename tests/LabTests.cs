/*
 * Integration tests that run the lab kit order, lab order and lab result managers against the
 * registry database, then read the stored rows back to check what was saved. Each test makes its
 * own manager and calls its query or save methods with case, activity and facility ids from the
 * fixture data. It then compares the returned view objects, or freshly reloaded rows, with
 * expected values. Db opens a new data context from configuration, and History uses it to read a
 * case's change-tracking rows, so save tests can check both the data and its audit trail. Several
 * tests load one record twice and save the older copy last, to show that a save of an earlier load
 * still reaches the database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using EFR_Lib;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using Xunit;

namespace EFR_Lib.Tests
{
    /// <summary>Lab kit orders (J8), lab orders (J9) and lab results (J10) on the rows of tests/data/5N_*.csv.</summary>
    public class LabTests : RegistryTest
    {
        /// <summary>
        /// Builds a new data context from the RegistryConnectionString setting, so read-backs do
        /// not reuse entities a test has edited in memory; callers dispose it with using.
        /// </summary>
        internal static RegistriesDataAccess Db()
        {
            // If the configuration has no RegistryConnectionString entry, the indexer returns null
            // and reading ConnectionString throws NullReferenceException before any database work.
            return new RegistriesDataAccess(ConfigurationManager.ConnectionStrings["RegistryConnectionString"].ConnectionString);
        }

        /// <summary>
        /// Returns a case's change-tracking rows ordered by their id; an empty list means the save
        /// wrote no history for that case.
        /// </summary>
        internal static List<LABRESULT_CHANGE_TRACKING> History(int caseId)
        {
            // ToList runs the query inside the using block; returning the bare query would execute
            // it after the context has been disposed.
            using (var db = Db())
                return db.GetTable<LABRESULT_CHANGE_TRACKING>().Where(h => h.WKF_CASE_ID == caseId).OrderBy(h => h.LABRESULT_CHANGE_TRACKING_ID).ToList();
        }

        // J8: the groups of patients awaiting kits at a facility, then the new orders of one group, sorted.
        [Fact]
        public void KitOrders_GroupsThenNewOrdersOfAGroup()
        {
            var manager = new LabKitOrderManager();
            // Facility 2001 is passed as text, with no name filter, start row 0, no sort and a
            // page size of 10.
            var groups = manager.GetPatientsForNewKitOrders(null, "2001", 0, null, 10);
            // Each group is reduced to kit type and patient count and then sorted, so the check
            // does not depend on the order the groups come back in.
            Assert.Equal(new[] { "LAB:1", "LAB_MF:1" }, groups.Select(g => g.KitTypeCd + ":" + g.Count).OrderBy(s => s));
            Assert.All(groups, g => Assert.Equal("H5 Street Clinic", g.Facility));
            // The group of kit type id 3 lists patients as display strings of last name, first
            // name and workflow id.
            Assert.Equal("Hqkitone, Ann - Workflow ID: 2001", groups.Single(g => g.KitTypeID == 3).Patient.Single());
            // The count of 2 matches the two groups just listed, each holding one patient.
            Assert.Equal(2, manager.GetKitsCount(null, "2001"));

            // This overload takes the facility as a number plus the kit type id; Single asserts
            // that facility 2001 has exactly one new order of type 3.
            var order = manager.GetNewLabKitOrders(2001, 3, 0, null, 10).Single();
            Assert.Equal(2001, order.WkfCaseId);
            Assert.Equal(@"VA\tester", order.TEFSCRep);
            Assert.Equal(1, manager.GetNewLabKitOrdersCount(2001, 3));
            // With no sort, facility 2003 yields case 2095 before 2094; sorting by WkfCaseId with
            // a page size of 1 keeps only 2094, so the default order is not ascending case id.
            Assert.Equal(new[] { 2095, 2094 }, manager.GetNewLabKitOrders(2003, 3, 0, null, 10).Select(o => o.WkfCaseId));
            Assert.Equal(new[] { 2094 }, manager.GetNewLabKitOrders(2003, 3, 0, "WkfCaseId", 1).Select(o => o.WkfCaseId));
        }

        // J8: a bad or empty facility id lists every facility; the count is that of the last call, before paging.
        [Theory]
        [InlineData("2002", 1)]
        [InlineData("x", 3)]
        [InlineData(null, 3)]
        public void KitOrders_FacilityFilterAndCountBeforePaging(string facility, int groups)
        {
            var manager = new LabKitOrderManager();
            // For the bad or null facility three groups match, yet only one comes back, because
            // the last argument limits the page size to 1.
            Assert.Single(manager.GetPatientsForNewKitOrders("Hqkit", facility, 0, "Facility", 1));
            // The arguments are ignored, because the count comes from the preceding call before
            // paging: 1 for facility 2002 and 3 when every facility was listed.
            Assert.Equal(groups, manager.GetKitsCount("ignored", "ignored"));
            // The two-argument overload also returns that stored count, so its value depends on
            // whichever paged call ran before it.
            Assert.Equal(groups, manager.GetPatientsForNewKitOrders(null, null));
        }

        // J8: the kit goes to the referral's address, else the facility's mailing address, else its street
        // address; state and country are looked up by id.
        [Theory]
        [InlineData(2001, 4, "7 Own St", "Owntown", "TX", "USA", "78704")]
        [InlineData(2002, 3, "2 Mail Box", "Mailtown", "MD", "DEU", "21201")]
        [InlineData(2001, 3, "1 Street Rd", "Streetville", "VA", "USA", "22030")]
        public void NewKitOrders_AddressFallbacks(int facility, int kitType, string line1, string city, string state, string country, string postal)
        {
            // Each row picks a facility and kit type with a single new order: 2001/4 uses the
            // referral's own address, 2002/3 falls back to the facility's mailing address, and
            // 2001/3 falls back to its street address.
            var order = new LabKitOrderManager().GetNewLabKitOrders(facility, kitType, 0, null, 10).Single();
            // Comparing whole arrays reports all five address fields in a single failure message.
            Assert.Equal(new[] { line1, city, state, country, postal },
                new[] { order.AddressLine1, order.City, order.State, order.Country, order.PostalCode });
        }

        // J8: completed orders (and their graph) get the facility's mailing address and county where the
        // order has none.
        [Fact]
        public void CompletedKitOrders_FillFacilityAddress()
        {
            var manager = new LabKitOrderManager();
            // Facility 2002 with kit type 4 has two completed orders. The one without an address
            // gets the facility's mailing address and county, and the other keeps its own address
            // with blank state, country and county.
            var orders = manager.GetCompletedLabKitOrders(2002, 4);
            Assert.Equal(new[] { "2 Mail Box|Mailtown|MD|DEU|Baltimore", "5 Own Rd|Owncity|||" },
                orders.Select(o => string.Join("|", o.AddressLine1, o.City, o.State, o.Country, o.County)).OrderBy(a => a));
            Assert.All(orders, o => Assert.Equal("Hqkitten, Hal", o.PatientName));
            // The graph variant returns activity rows; activity 2010 carries the facility's postal
            // code, 21201, in ZIP_PLUS_4.
            Assert.Equal("21201", manager.GetCompletedLabKitOrdersGraph().Single(a => a.WKF_CASE_ACTIVITY_ID == 2010).ZIP_PLUS_4);
        }

        // J8: the ordered (4), returned (5) and cancelled (3) queues with their counts, and the ordered
        // activities that have no shipping yet.
        [Fact]
        public void KitQueues_ByStatus()
        {
            var manager = new LabKitOrderManager();
            // Ordered kits for name filter Hqkit at facility 2001 are activities 2007 and 2004 in
            // that order, each with its own resolved city.
            var ordered = manager.GetOrderedKitOrders("Hqkit", "2001", 10, 0, null).ToList();
            Assert.Equal(new[] { 2007, 2004 }, ordered.Select(k => k.WkfCaseId));
            Assert.Equal(new[] { "Seventown", "Streetville" }, ordered.Select(k => k.City));
            Assert.Equal(2, manager.GetOrderedKitOrdersCount("Hqkit", "2001"));

            var returned = manager.GetLabKitsReturned("Hqkit", "2001", null, 10, 0).Single();
            // A returned kit is reported with its activity id, status name and station number.
            Assert.Equal(new object[] { 2005, "Returned", "H51" }, new object[] { returned.ActivityId, returned.Status, returned.StationNumber });
            // A null facility still counts the one returned kit.
            Assert.Equal(1, manager.GetLabKitsReturnedCount("Hqkit", null));
            Assert.Equal(2006, manager.GetLabKitsCanceled("Hqkit", "2001", null, 10, 0).Single().ActivityId);
            Assert.Equal(1, manager.GetLabKitsCanceledCount("Hqkit", "2001"));
            // The status entity for 2006 is named Cancelled, which matches the cancelled queue
            // above.
            Assert.Equal("Cancelled", manager.GetWorkflowStatus(2006).NAME);

            // The two-argument overload returns ordered activities without shipping rows, so 2007
            // is absent: the details test below shows it has a shipping detail.
            Assert.Equal(new[] { 2004, 2006 }, manager.GetOrderedKitOrders("Hqkit", "2001").Select(a => a.WKF_CASE_ACTIVITY_ID));
        }

        // J8: a page orders the kit of a new order, then updates the ordered activity.
        [Fact]
        public void KitOrders_InsertThenUpdateActivities()
        {
            var manager = new LabKitOrderManager();
            // Facility 2002 with kit type 4 has one new order, for case 2009.
            var order = manager.GetNewLabKitOrders(2002, 4, 0, null, 10).Single();
            manager.InsertActivities(new List<WKF_CASE_ACTIVITY> { new WKF_CASE_ACTIVITY {
                // The inserted activity has type KIT_ORDERED and status 4 and copies the address,
                // order date, representative and contact from the view order.
                WKF_CASE_ID = order.WkfCaseId, STD_WKFACTIVITYTYPE_ID = (int)WorkFlowActivityTypes.KIT_ORDERED, STD_WKFACTIVITYSTS_ID = 4,
                ADDRESS_LINE1 = order.AddressLine1, CITY = order.City, STATE = order.State, KIT_ORDER_DATE = order.KitOrderedDate,
                REPRESENTATIVE_NAME = order.TEFSCRep, CONTACT_NAME = order.CALTEFENContactNm } });
            Assert.True(manager.ActivityExists(2009, WorkFlowActivityTypes.KIT_ORDERED));
            // Once case 2009 has a KIT_ORDERED activity, the patient no longer appears among those
            // awaiting kits.
            Assert.Empty(manager.GetPatientsForNewKitOrders("Hqorder", "2002", 0, null, 10));

            // The two-argument overload returns activity entities that are edited in place and
            // handed back to UpdateActivities.
            var activities = manager.GetOrderedKitOrders("Hqorder", "2002").ToList();
            activities.Single().KIT_USE_STOCK_FLAG = true;
            activities.Single().CONTACT_PHONE = "555-7777";
            manager.UpdateActivities(activities);
            using (var db = Db())
            {
                var saved = db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ID == 2009);
                // The read-back shows the inserted address survived and both edited fields of the
                // update were stored.
                Assert.Equal(new object[] { "2 Mail Box", "MD", true, "555-7777" }, new object[] { saved.ADDRESS_LINE1, saved.STATE, saved.KIT_USE_STOCK_FLAG, saved.CONTACT_PHONE });
            }
        }

        // J8: the kit's details hold only the asked activity and its shipping rows; a received kit with
        // its survey adds KIT_COMPLETE and KIT_RECEIVED once, and only when the duplicate check allows it;
        // a kit not shipped yet is saved as it is.
        [Fact]
        public void UpdateKitActivity_AddsCompleteAndReceived()
        {
            var manager = new LabKitOrderManager();
            // Reads case 2007's activity type ids from a fresh context and sorts them, so each
            // assertion sees stored rows in a fixed order.
            Func<int[]> types = () => { using (var db = Db()) return db.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ID == 2007).Select(a => a.STD_WKFACTIVITYTYPE_ID).OrderBy(t => t).ToArray(); };
            // KitOrderDetails returns the case with only the requested activity and that
            // activity's shipping details attached; an unknown id gives null.
            var kit = manager.KitOrderDetails(2007);
            Assert.Equal(2007, kit.WKF_CASE_ACTIVITies.Single().WKF_CASE_ACTIVITY_ID);
            Assert.Equal(2007, kit.WKF_CASE_ACTIVITies[0].SHIPPING_DETAILs.Single().SHIPPING_DETAIL_ID);
            Assert.Null(manager.KitOrderDetails(-1));

            // The callback answers the duplicate check; returning false leaves case 2007 with only
            // its existing types 2 and 4.
            manager.UpdateKitActivity(kit, () => false);
            Assert.Equal(new[] { 2, 4 }, types());

            kit = manager.KitOrderDetails(2007);
            int saved = 0;
            // The Save handler records the id that the manager reports for the saved item.
            manager.Save += (s, e) => saved = e.SavedItemId;
            // When the check allows it, types 5 and 6 are added and Save reports activity 2007.
            manager.UpdateKitActivity(kit, () => true);
            Assert.Equal(2007, saved);
            Assert.Equal(new[] { 2, 4, 5, 6 }, types());
            // A second run adds nothing, because the case already holds both types.
            manager.UpdateKitActivity(manager.KitOrderDetails(2007), () => true);
            Assert.Equal(new[] { 2, 4, 5, 6 }, types());
            // Activity 2004 has no shipping yet, so it is saved as it is and still raises Save
            // with its own id.
            manager.UpdateKitActivity(manager.KitOrderDetails(2004), () => true);
            Assert.Equal(2004, saved);
            // The added activities have status 1 and carry the representative and contact names of
            // the kit activity.
            using (var db = Db())
                Assert.All(db.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ID == 2007 && a.STD_WKFACTIVITYTYPE_ID > 4).ToList(),
                    a => Assert.Equal(new object[] { 1, "Rep Seven", "Nurse Seven" }, new object[] { a.STD_WKFACTIVITYSTS_ID, a.REPRESENTATIVE_NAME, a.CONTACT_NAME }));
        }

        // J8: the stored procedure loads one result line per reference range and completes the test.
        [Fact]
        public void SimulateLabResults_LoadsResults()
        {
            // Runs the stored procedure for activity 2036; the effects are checked through a
            // separate context.
            new LabKitOrderManager().SimulateLabResults(2036);
            using (var db = Db())
            {
                Assert.Equal(6, db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2036).STD_WKFACTIVITYSTS_ID);
                var details = db.ANALYSIS_DETAILs.Where(d => d.SPECIMEN_ANALYSI.WKF_CASE_ACTIVITY_ID == 2036).ToList();
                // The expected count is the size of the whole reference range table, so this check
                // follows any change to that lookup data.
                Assert.Equal(db.STD_ANALYTE_TEST_REFERENCE_RANGEs.Count(), details.Count);
                Assert.All(details, d => Assert.Equal("Not Detected", d.RESULT_TEXT));
            }
        }

        // J9: the lab orders of a status found by last name, with the formatted request id and accession number.
        [Fact]
        public void LabOrders_SelectByStatus()
        {
            var manager = new LabOrderManager();
            // Finds orders of status 4 whose last name matches Hqlab, with no sort and paging
            // arguments 10 and 0.
            var orders = manager.SelectByStatus("LAST_NAME", "Hqlab", 4, null, 10, 0).ToList();
            // The default order lists the cases in descending id order.
            Assert.Equal(new[] { 2022, 2021, 2020 }, orders.Select(o => o.CaseId));
            // Case 2021's request id takes its two-digit prefix from today's year, so that value
            // is built at run time; case 2020 keeps a fixed prefix, and case 2022 has an empty id.
            Assert.Equal(new[] { "", DateTime.Today.ToString("yy") + "-TEF02021", "23-TEF02020" }, orders.Select(o => o.LabRequestId));
            // The accession number is empty for case 2022, N/A for 2021, and the stored BSO number
            // for 2020.
            Assert.Equal(new[] { "", "N/A", "HQBSO2020" }, orders.Select(o => o.BSONumber));
            var order = orders[2];
            // The request date is formatted with the current culture's short date pattern, so the
            // expected string is formatted the same way.
            Assert.Equal(new[] { "Hqlabarch, Ida M", "In Process", "Biochemical Pathology", "H53", string.Format("{0:d}", new DateTime(2023, 3, 1)) },
                new[] { order.PatientName, order.LabOrderStatus, order.LabOrderType, order.StationNumber, order.RequestDate });
            // The count uses the same criteria, without paging.
            Assert.Equal(3, manager.SelectByStatusCount("LAST_NAME", "Hqlab", 4));
        }

        // J9: the three searches; a request number that is not a number finds nothing.
        [Theory]
        [InlineData("BSO_NUMBER", "HQBSO2020", 2020)]
        [InlineData("LAB_REQUEST_NUMBER", "2021", 2021)]
        [InlineData("LAB_REQUEST_NUMBER", "23-TEF02020", 0)]
        [InlineData("LAST_NAME", "Hqlabfrag", 2021)]
        public void LabOrders_Searches(string criteria, string value, int caseId)
        {
            var manager = new LabOrderManager();
            var cases = manager.SelectByStatus(criteria, value, 4, "Workflow.WKF_CASE_ID", 10, 0).Select(o => o.CaseId).ToList();
            // A formatted request id is not a number, so that LAB_REQUEST_NUMBER search returns
            // nothing and the count is zero as well.
            Assert.Equal(caseId == 0 ? new int[0] : new[] { caseId }, cases);
            Assert.Equal(cases.Count, manager.SelectByStatusCount(criteria, value, 4));
        }

        // J9: a lab order's status, patient, static info and activity, by activity and by case.
        [Fact]
        public void LabOrders_Lookups()
        {
            var manager = new LabOrderManager();
            // The result is cast to the nested LabOrderStatus type to read its case id and status
            // name.
            var status = (LabOrderManager.LabOrderStatus)manager.getOrderStatusByActivityID(2020);
            Assert.Equal(new object[] { 2020, "In Process" }, new object[] { status.CaseId, status.Name });
            // Status id 5 maps to Returned, the same name the returned kit queue uses.
            Assert.Equal("Returned", manager.GetNameByStatusId(5).NAME);
            Assert.NotNull(manager.GetLabOrderStaticInfo());
            // The patient view flattens the name, service branch, SSN, ICN, service status and ZIP
            // for activity 2020.
            var patient = manager.GetPatientByActivityId(2020);
            Assert.Equal(new object[] { 2020, "Hqlabarch, Ida M", "Navy", "500002020", "2020V2020", "Active Duty", "78702" },
                new object[] { patient.PatientId, patient.PatientName, patient.PatientServiceBranch, patient.PatientSSN, patient.PatientIcn, patient.PatientServiceStatus, patient.PatientZip });
            // The activity comes back with its lab order and with the referral's institution
            // reachable through the case.
            var activity = manager.getLabOrderByOrderID(2020);
            Assert.Equal("HQBSO2020", activity.LAB_ORDERs.Single().BSO_NUMBER);
            Assert.Equal("H53", activity.WKF_CASE.REFERRAL.STD_INSTITUTION.STATIONNUMBER);
            // For 2020 the case id and the activity id are the same.
            Assert.Equal(2020, manager.GetLabOrderByCaseId(2020).WKF_CASE_ACTIVITY_ID);
        }

        // J9: a saved lab order writes one history row per changed field only when the case has archived records;
        // a copy loaded before that save clears its accession number over it.
        [Theory]
        [InlineData(2020, true)]
        [InlineData(2021, false)]
        public void LabOrderUpdate_HistoryOnlyWithArchivedRecords(int activityId, bool history)
        {
            var manager = new LabOrderManager();
            // Two independent loads of the same activity; the first is edited and saved only after
            // the second has been saved.
            var stale = manager.getLabOrderByOrderID(activityId);
            var activity = manager.getLabOrderByOrderID(activityId);
            var order = activity.LAB_ORDERs.Single();
            order.LAB_ID_NUMBER = "NEW" + activityId;
            order.METALS_LAB_CODE = "NEWCODE";
            order.LAB_REPORT_DATE = new DateTime(2024, 5, 6);
            order.FRAGMENT_PROD_EVENT_DATE = new DateTime(2020, 1, 2);
            // Saves four changed fields of the lab order.
            manager.Update(activity);
            stale.LAB_ORDERs.Single().BSO_NUMBER = null;
            // The older copy changes only the BSO number, and the read-back below shows that
            // saving it keeps the four earlier edits.
            manager.Update(stale);

            using (var db = Db())
            {
                var saved = db.LAB_ORDERs.Single(o => o.LAB_ORDER_ID == activityId);
                Assert.Equal(new object[] { "NEW" + activityId, "NEWCODE", new DateTime(2024, 5, 6), new DateTime(2020, 1, 2), null },
                    new object[] { saved.LAB_ID_NUMBER, saved.METALS_LAB_CODE, saved.LAB_REPORT_DATE, saved.FRAGMENT_PROD_EVENT_DATE, saved.BSO_NUMBER });
            }
            // The activity id is passed as the case id, which works for the fixture activities
            // used here.
            var rows = History(activityId);
            if (!history)
            {
                Assert.Empty(rows);
                return;
            }
            // There is one row per changed field, including the accession number cleared by the
            // older copy, sorted by field name.
            Assert.Equal(new[] { "Accession #", "Lab Code", "Lab ID", "Metals Lab Report Date", "Producing Event Date" }, rows.Select(h => h.CHANGE_FIELD).OrderBy(f => f));
            Assert.Equal("'LID2020' was changed to 'NEW2020'", rows.Single(h => h.CHANGE_FIELD == "Lab ID").CHANGE_DESCRIPTION);
            // A null new value is written as an empty string between the quotes.
            Assert.Equal("'HQBSO2020' was changed to ''", rows.Single(h => h.CHANGE_FIELD == "Accession #").CHANGE_DESCRIPTION);
            // A date that was null shows as an empty string, and the new date uses the short date
            // pattern.
            Assert.Equal("'' was changed to '" + new DateTime(2020, 1, 2).ToShortDateString() + "'", rows.Single(h => h.CHANGE_FIELD == "Producing Event Date").CHANGE_DESCRIPTION);
        }

        // J9, J10: which activities exist and allow re-opening (archived ones never count), and whether
        // a completed lab result already exists.
        [Theory]
        [InlineData(2020, WorkFlowActivityTypes.LabResults, true, false, false)]
        [InlineData(2020, WorkFlowActivityTypes.Interpretation, false, false, false)]
        [InlineData(2030, WorkFlowActivityTypes.LabResults, true, true, true)]
        public void Activities_ExistReopenAndDuplicate(int caseId, WorkFlowActivityTypes type, bool exists, bool reopen, bool duplicate)
        {
            var manager = new LabOrderManager();
            Assert.Equal(exists, manager.ActivityExists(caseId, type));
            // Both managers give the same answer to ActivityExists for these cases.
            Assert.Equal(exists, new LabKitOrderManager().ActivityExists(caseId, type));
            // Only case 2030's lab results allow re-opening; case 2020 has lab results that do not
            // qualify.
            Assert.Equal(reopen, manager.CheckWkfCaseStatusForReOpen(caseId, type));
            // Only case 2030 already has a completed lab result.
            Assert.Equal(duplicate, new LabResultsManager().DuplicateLabResultExists(caseId));
        }

        // J10: a results page lists the fragments of an activity, sorted and paged, and opens one.
        [Fact]
        public void LabResults_Fragments()
        {
            var manager = new LabResultsManager();
            // With no sort, fragment F-2 comes before F-1.
            Assert.Equal(new[] { "F-2", "F-1" }, manager.SelectFragmentsByActivityId(2040, null, 10, 0).Select(f => f.FragmentEnteredId));
            // Sorting by FRAGMENT_ID_NUMBER with paging arguments 1 and 1 returns a single row.
            Assert.Equal("Right leg fragment", manager.SelectFragmentsByActivityId(2040, "FRAGMENT_ID_NUMBER", 1, 1).Single().FragmentDescription);
            Assert.Equal(2, manager.SelectFragmentsByActivityIdCount(2040));
            // Loading by fragment id brings the analysis detail together with its method, analyte
            // type and fragment analysis type lookups.
            var detail = manager.getFragByFragmentID(2040).ANALYSIS_DETAILs.Single();
            Assert.Equal(new[] { "ICP-MS", "Uranium", "Metal" }, new[] { detail.STD_ANALYSISMETHOD.CODE, detail.STD_ANALYTETYPE.NAME, detail.STD_FRAGMENT_ANALYSIS_TYPE.NAME });
        }

        // J10: the result details of both lab case types hold only the asked activity.
        [Fact]
        public void LabResultDetails_BothCaseTypes()
        {
            var manager = new LabResultsManager();
            // Case 2030 is a specimen lab case: its one activity has one specimen analysis whose
            // two details use different units.
            var bio = manager.GetLabResultDetails(2030);
            var specimen = bio.WKF_CASE_ACTIVITies.Single().SPECIMEN_ANALYSIs.Single();
            Assert.Equal(new[] { "ug/g creatinine", "ug/L" }, specimen.ANALYSIS_DETAILs.Select(d => d.STD_UNIT.NAME).OrderBy(n => n));
            Assert.Equal("Female", bio.REFERRAL.PATIENT.STD_GENDER.NAME);
            Assert.Equal("Test Complete", bio.WKF_CASE_ACTIVITies[0].STD_WKFACTIVITYST.NAME);

            // Case 2040 is a fragment lab case: its activity holds fragments F-1 and F-2 and a
            // single lab order.
            var frag = manager.GetLabResultDetails(2040).WKF_CASE_ACTIVITies.Single();
            Assert.Equal(new[] { "F-1", "F-2" }, frag.FRAGMENT_ANALYSIs.Select(f => f.FRAGMENT_ID_NUMBER).OrderBy(n => n));
            Assert.Equal("Tungsten", frag.FRAGMENT_ANALYSIs.Single(f => f.FRAGMENT_ID_NUMBER == "F-2").ANALYSIS_DETAILs.Single().STD_ANALYTETYPE.NAME);
            Assert.Equal(2040, frag.LAB_ORDERs.Single().LAB_ORDER_ID);
            // Returns the activity's lab order id, or 0 when it has none, as for kit activity
            // 2004.
            Assert.Equal(2040, manager.GetLabOrderId(2040));
            Assert.Equal(0, manager.GetLabOrderId(2004));
        }

        // J10: the copy is the whole result graph as new rows, starting pending; the source rows stay.
        [Fact]
        public void CreateNewCopyOfCurrentLabResults_InsertsNewRows()
        {
            // The call returns 0, so the copy's ids are read back from the database instead.
            Assert.Equal(0, new LabResultsManager().CreateNewCopyOfCurrentLabResults(2032));
            using (var db = Db())
            {
                // Ordering by activity id puts the source first and the copy second.
                var activities = db.WKF_CASE_ACTIVITies.Where(a => a.WKF_CASE_ID == 2032).OrderBy(a => a.WKF_CASE_ACTIVITY_ID).ToList();
                Assert.Equal(2, activities.Count);
                var copy = activities[1];
                // The copy starts with status 1 and keeps the source's type and contact name.
                Assert.Equal(new object[] { 1, 3, "Contact Copy" }, new object[] { copy.STD_WKFACTIVITYSTS_ID, copy.STD_WKFACTIVITYTYPE_ID, copy.CONTACT_NAME });
                // The copy gets its own specimen and fragment analyses, with the source's values
                // in new detail rows.
                var specimen = db.SPECIMEN_ANALYSIs.Single(s => s.WKF_CASE_ACTIVITY_ID == copy.WKF_CASE_ACTIVITY_ID);
                Assert.Equal("UID2032", specimen.LAB_UID_NUMBER);
                Assert.Equal(new[] { "0.012", "0.022" }, db.ANALYSIS_DETAILs.Where(d => d.SPECIMEN_ANALYSIS_ID == specimen.SPECIMEN_ANALYSIS_ID).Select(d => d.RESULT_TEXT).OrderBy(r => r));
                var fragment = db.FRAGMENT_ANALYSIs.Single(f => f.WKF_CASE_ACTIVITY_ID == copy.WKF_CASE_ACTIVITY_ID);
                Assert.Equal("F-9", fragment.FRAGMENT_ID_NUMBER);
                Assert.Equal("Uranium", db.ANALYSIS_DETAILs.Single(d => d.FRAGMENT_ANALYSIS_ID == fragment.FRAGMENT_ANALYSIS_ID).ANALYTE_NAME);
                // Source specimen 2032 still has both of its details, so copying duplicates rows
                // rather than moving them.
                Assert.Equal(2, db.ANALYSIS_DETAILs.Count(d => d.SPECIMEN_ANALYSIS_ID == 2032));
                // The source activity keeps its status of 6.
                Assert.Equal(6, activities[0].STD_WKFACTIVITYSTS_ID);
            }
        }

        // J10: an edited analyte is saved on its own, also through a copy loaded before that save.
        [Fact]
        public void UpdateAnalyte_SavesTheDetail()
        {
            var manager = new LabResultsManager();
            // Each call reloads the case, which gives two independent copies of detail 2038.
            Func<ANALYSIS_DETAIL> load = () => manager.GetLabResultDetails(2034).WKF_CASE_ACTIVITies[0].SPECIMEN_ANALYSIs[0].ANALYSIS_DETAILs.Single();
            var detail = load();
            var stale = load();
            detail.RESULT_TEXT = "0.099";
            int saved = 0;
            manager.Save += (s, e) => saved = e.SavedItemId;
            manager.UpdateAnalyte(detail);
            // The Save event reports the id of the analysis detail.
            Assert.Equal(2038, saved);
            stale.LAB_REFERENCE_RANGE = "0-1";
            // The older copy changes a different field; the read-back shows both edits are stored.
            manager.UpdateAnalyte(stale);
            using (var db = Db())
            {
                var back = db.ANALYSIS_DETAILs.Single(d => d.ANALYSIS_DETAIL_ID == 2038);
                Assert.Equal(new[] { "0.099", "0-1" }, new[] { back.RESULT_TEXT, back.LAB_REFERENCE_RANGE });
            }
        }

        // J10: edited fragment lab results are saved, also through a copy loaded before that save.
        [Fact]
        public void UpdateResultActivity_FragmentLabCase()
        {
            var manager = new LabResultsManager();
            // Selects the single detail of fragment F-2 from a loaded case.
            Func<WKF_CASE, ANALYSIS_DETAIL> detail = c => c.WKF_CASE_ACTIVITies.Single().FRAGMENT_ANALYSIs.Single(f => f.FRAGMENT_ID_NUMBER == "F-2").ANALYSIS_DETAILs.Single();
            var wCase = manager.GetLabResultDetails(2040);
            var stale = manager.GetLabResultDetails(2040);
            detail(wCase).RESULT_TEXT = "0.3";
            manager.UpdateResultActivity(wCase);
            detail(stale).LAB_REFERENCE_RANGE = "0-2";
            // The older copy edits another field of the same detail, and reloading shows both
            // values are kept.
            manager.UpdateResultActivity(stale);
            var back = detail(manager.GetLabResultDetails(2040));
            Assert.Equal(new[] { "0.3", "0-2" }, new[] { back.RESULT_TEXT, back.LAB_REFERENCE_RANGE });
        }

        // J10: saving edited results (changed, added and deleted analytes) writes history rows only when
        // the case has archived records.
        [Theory]
        [InlineData(2031, true)]
        [InlineData(2033, false)]
        public void UpdateResultActivity_HistoryOnlyWithArchivedRecords(int activityId, bool history)
        {
            var manager = new LabResultsManager();
            var wCase = manager.GetLabResultDetails(activityId);
            var activity = wCase.WKF_CASE_ACTIVITies.Single();
            var specimen = activity.SPECIMEN_ANALYSIs.Single();
            var details = specimen.ANALYSIS_DETAILs.OrderBy(d => d.ANALYSIS_DETAIL_ID).ToList();
            activity.CONTACT_NAME = "New Contact";
            specimen.LAB_UID_NUMBER = "UIDNEW";
            details[0].RESULT_TEXT = "0.5";
            // These marks tell UpdateResultActivity to delete one detail and insert the new one
            // when it saves the graph.
            details[1].SetAsDeleteOnSubmit();
            // The new detail is attached to the specimen before it is marked for insert.
            var added = new ANALYSIS_DETAIL { ANALYTE_NAME = "Nickel", STD_ANALYTETYPE_ID = 4, RESULT_TEXT = "0.7" };
            specimen.ANALYSIS_DETAILs.Add(added);
            added.SetAsInsertOnSubmit();
            manager.UpdateResultActivity(wCase);

            using (var db = Db())
            {
                Assert.Equal("New Contact", db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == activityId).CONTACT_NAME);
                Assert.Equal("UIDNEW", db.SPECIMEN_ANALYSIs.Single(s => s.SPECIMEN_ANALYSIS_ID == specimen.SPECIMEN_ANALYSIS_ID).LAB_UID_NUMBER);
                Assert.Equal(new[] { "0.5", "0.7" }, db.ANALYSIS_DETAILs.Where(d => d.SPECIMEN_ANALYSIS_ID == specimen.SPECIMEN_ANALYSIS_ID).Select(d => d.RESULT_TEXT).OrderBy(r => r));
            }
            // Each row is flattened to field and description and then sorted, so the expected list
            // is alphabetical.
            var rows = History(wCase.WKF_CASE_ID).Select(h => h.CHANGE_FIELD + ": " + h.CHANGE_DESCRIPTION).OrderBy(r => r);
            // Case 2031 logs five rows: three changed values, one added analyte and one deleted
            // analyte. Case 2033 logs none.
            Assert.Equal(history ? new[] {
                "Accession [UID]: 'UID2031' was changed to 'UIDNEW'",
                "Analyte: Analyte \"Nickel\" added.", "Analyte: Analyte \"Tungsten\" deleted.",
                "Lab Contact: 'Contact Hist' was changed to 'New Contact'", "Result: '0.011' was changed to '0.5'" } : new string[0], rows);
        }

        // J10: a new interpretation activity starts as the overall result, and is saved by the page.
        [Fact]
        public void CreateNewInterpretationActivity_IsSaved()
        {
            // The activity is not yet stored; marking it for insert lets the interpretation
            // manager save it.
            var activity = new LabResultsManager().CreateNewInterpretationActivity(2034);
            activity.SetAsInsertOnSubmit();
            new LabResultsIntrprtnManager().UpdateInterpretationActivity(activity);
            // The saved activity of type 8 is read back with status 8.
            using (var db = Db())
                Assert.Equal(8, db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ID == 2034 && a.STD_WKFACTIVITYTYPE_ID == 8).STD_WKFACTIVITYSTS_ID);
        }
    }
}
