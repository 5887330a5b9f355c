// J5-J7: related diagnoses, lookups and DoD fragment data, against tests/data/3N_* (ids 1000-1999).
using System;
using System.Linq;
using VeteransAffairs.Registries.Business;
using Xunit;

namespace EFR_Lib.Tests
{
    public class LookupAndFragmentTests : RegistryTest
    {
        // J5: a patient's diagnoses with their facility, sorted by the given view property (ICD code
        // by default); nulls sort first ascending, as on SQL Server.
        [Theory]
        [InlineData(null, new[] { 1103, 1102, 1101 })]
        [InlineData("SiteCode", new[] { 1103, 1101, 1102 })]
        [InlineData("FacilityName desc, ICDCode", new[] { 1101, 1102, 1103 })]
        public void RelatedDiagnoses_SortedByView(string sort, int[] expected)
        {
            // A null sort gives the ICD code order 1103, 1102, 1101; a compound string with desc
            // is accepted as a sort.
            var rows = new RelatedDiagnosticsManager().SelectByPatientID(1001, sort).ToList();
            Assert.Equal(expected, rows.Select(r => r.ID));
            // Row 1102 checks that each view field is mapped from the diagnosis and its facility.
            var v = rows.Single(r => r.ID == 1102);
            Assert.Equal(new object[] { "E99.0", 10, "Metal exposure", new DateTime(2021, 7, 1, 8, 0, 0), "H42", "H4 Clinic" },
                new object[] { v.ICDCode, v.ICDCodeSet, v.ICDCodeName, v.EncounterDate, v.SiteCode, v.FacilityName });
        }

        // J6: state, country and county names; a missing country is empty, a missing state or county throws.
        [Fact]
        public void CityState_Lookups()
        {
            var mgr = new CityStateManager();
            // State, country and county ids resolve to names, and country id 0 gives an empty
            // string.
            Assert.Equal(new[] { "MD", "DEU", "Travis", "" },
                new[] { mgr.GetStateByID(2), mgr.GetCountryByID(2), mgr.GetCountyByID(3), mgr.GetCountryByID(0) });
            // Unknown state and county ids end in NullReferenceException instead of a default, so
            // callers must pass ids that exist.
            Assert.Throws<NullReferenceException>(() => mgr.GetStateByID(0));
            Assert.Throws<NullReferenceException>(() => mgr.GetCountyByID(0));
        }

        // J6: a reminder class by id (null when unknown); a referral's health factor codes (none when unknown).
        [Fact]
        public void Reminder_And_ReferralIndicators()
        {
            Assert.Equal("Lab Follow-up", new ReminderManager().getReminderByReminderID(2).NAME);
            // An unknown reminder id returns null rather than throwing.
            Assert.Null(new ReminderManager().getReminderByReminderID(0));
            var mgr = new BiomonitoringManager();
            // The codes are sorted before comparing, so the manager's order is not part of the
            // check.
            Assert.Equal(new[] { "FRAG", "OEF" }, mgr.GetReferralIndicators(1001).OrderBy(c => c));
            // Referral 1002 and id 0 both return an empty sequence, not null.
            Assert.Empty(mgr.GetReferralIndicators(1002));
            Assert.Empty(mgr.GetReferralIndicators(0));
        }

        // J7: receive-log rows match the SSN with or without spaces and dashes.
        [Theory]
        [InlineData("301-00-1010", true)]
        [InlineData("301 00 1010", true)]
        [InlineData("301001010", true)]
        [InlineData("301-00-1011", false)]
        public void Fragment_SsnNormalised(string ssn, bool found)
        {
            var mgr = new DoDFragmentManager();
            // SelectBySSN returns the matching receive-log row, or null.
            DoD_FRAGMENT_DATA_RECEIVELOG log = mgr.SelectBySSN(ssn);
            // The stored number is stripped of spaces and dashes before comparing, so the check
            // holds whichever separators the row keeps.
            Assert.Equal(found ? "301001010" : null, log?.PATIENTSNUM.Replace(" ", "").Replace("-", ""));
            // The same SSN forms give the last extract date, and a number that matches nothing
            // gives null.
            Assert.Equal(found ? new DateTime(2021, 6, 2) : (DateTime?)null, mgr.GetLastExtractDate(ssn));
        }

        // J7: the newest receive-log row per raw-data record of a patient; the count is kept from the last select.
        [Fact]
        public void Fragment_RawDataByPatient()
        {
            var mgr = new DoDFragmentManager();
            // With no sort, log rows 1003 and 1002 come back in that order, and sorting by
            // LAB_REPORT_DATE reverses them.
            var rows = mgr.SelectDoDFragmentsRawDataByPatientId(1010, null, 10, 0).ToList();
            Assert.Equal(new[] { 1003, 1002 }, rows.Select(r => r.DoD_FRAGMENT_DATA_RECEIVELOG_ID));
            Assert.Equal(new[] { "H4LAB-A", "H4LAB-A" }, rows.Select(r => r.DOD_FRAGMENT_RAW_DATA.SOURCE_LAB));
            Assert.Equal(new[] { 1002, 1003 }, mgr.SelectDoDFragmentsRawDataByPatientId(1010, "LAB_REPORT_DATE", 10, 0).Select(r => r.DoD_FRAGMENT_DATA_RECEIVELOG_ID));
            // Patient id 0 returns null, while the count still returns 2, kept from the earlier
            // select.
            Assert.Null(mgr.SelectDoDFragmentsRawDataByPatientId(0, null, 10, 0));
            Assert.Equal(2, mgr.SelectDoDFragmentsRawDataByPatientIdCount(0));
            // Raw data id 1003 belongs to lab H4LAB-B, so it is not the raw data of log row 1003.
            Assert.Equal("H4LAB-B", mgr.SelectByRawDataId(1003).SOURCE_LAB);
            Assert.Null(mgr.SelectByRawDataId(0));
            // Gives one entry per source lab with its latest received extract date.
            var labs = mgr.GetLastExtractDateForAllLabs();
            Assert.Equal(new DateTime(2021, 6, 1), labs.Single(l => l.LabName == "H4LAB-A").LastExtractReceivedDate);
            Assert.Equal(new DateTime(2020, 5, 5), labs.Single(l => l.LabName == "H4LAB-B").LastExtractReceivedDate);
        }

        // J7: labs of a patient by name, their fragments and analytes; null for ids of zero.
        [Fact]
        public void Fragment_LabsFragmentsAnalytes()
        {
            var mgr = new DoDFragmentManager();
            // Patient 1010's labs come back with the higher id first; id 0 gives null, and the
            // count of 2 carries over.
            Assert.Equal(new[] { 1002, 1001 }, mgr.SelectFragmentsByPatientId(1010).Select(l => l.DOD_FRAGMENT_LAB_ID));
            Assert.Null(mgr.SelectFragmentsByPatientId(0));
            Assert.Equal(2, mgr.SelectFragmentsByPatientIdCount(0));
            Assert.Equal(new[] { 1001, 1002 }, mgr.SelectFragmentsByLabId(1001).Select(f => f.DOD_FRAGMENT_ID));
            Assert.Null(mgr.SelectFragmentsByLabId(0));
            Assert.Equal(new[] { "Metal", "Non-Metal" }, mgr.SelectFragmentAnalytesByFragmentId(1001).Select(d => d.STD_FRAGMENT_ANALYSIS_TYPE.NAME));
            Assert.Null(mgr.SelectFragmentAnalytesByFragmentId(0));

            // Paging arguments 0 and 0 still return both details, while 1 and 1 return only detail
            // 1002.
            Assert.Equal(new[] { 1002, 1001 }, mgr.SelectDoDFragmentDetails(1001, null, 0, 0).Select(d => d.DOD_FRAGMENT_DETAIL_ID));
            // The count is 2 for id 0 as well as for 1001.
            Assert.Equal(2, mgr.SelectDoDFragmentDetailsCount(0));
            Assert.Equal(new[] { 1002 }, mgr.SelectDoDFragmentDetails(1001, "DOD_FRAGMENT_DETAIL_ID", 1, 1).Select(d => d.DOD_FRAGMENT_DETAIL_ID));
            Assert.Equal(2, mgr.SelectDoDFragmentDetailsCount(1001));

            // The lab graph reaches fragments and their details in a single load.
            Assert.Equal(2, mgr.GetDoDFragmentLabById(1001).DOD_FRAGMENTs.Single(f => f.DOD_FRAGMENT_ID == 1001).DOD_FRAGMENT_DETAILs.Count);
            Assert.Equal(2, mgr.GetDoDFragmentById(1001).DOD_FRAGMENT_DETAILs.Count);
            Assert.Equal("Non-Metal", mgr.GetFragmentAnalyteById(1002).STD_FRAGMENT_ANALYSIS_TYPE.NAME);
            Assert.Null(mgr.GetDoDFragmentLabById(0));
            Assert.Null(mgr.GetDoDFragmentById(0));
            Assert.Null(mgr.GetFragmentAnalyteById(0));
        }

        // J7: a lab, a fragment and analytes loaded earlier (one of no analysis type) are saved and read
        // back; copies loaded before those saves are saved over them.
        [Fact]
        public void Fragment_Updates()
        {
            var mgr = new DoDFragmentManager();
            // Copies of lab 1003 and analyte 1003 are taken before any save, to be saved last.
            DOD_FRAGMENT_LAB staleLab = mgr.GetDoDFragmentLabById(1003);
            DOD_FRAGMENT_DETAIL staleAnalyte = mgr.GetFragmentAnalyteById(1003);
            DOD_FRAGMENT_LAB lab = mgr.GetDoDFragmentLabById(1003);
            lab.LAB_NAME = "H4 Lab Gamma II";
            mgr.Update(lab);
            DOD_FRAGMENT fragment = mgr.GetDoDFragmentById(1003);
            // Moving fragment 1003 to lab 1004 makes it that lab's only fragment.
            fragment.DOD_FRAGMENT_LAB_ID = 1004;
            mgr.Update(fragment);
            DOD_FRAGMENT_DETAIL analyte = mgr.GetFragmentAnalyteById(1003);
            analyte.STD_FRAGMENT_ANALYSIS_TYPE_ID = 2;
            mgr.Update(analyte);
            analyte = mgr.GetFragmentAnalyteById(1004);
            // Both analytes get analysis type 2, which reads back as Non-Metal.
            analyte.STD_FRAGMENT_ANALYSIS_TYPE_ID = 2;
            mgr.Update(analyte);

            // A separate manager instance reads the saved values back.
            var back = new DoDFragmentManager();
            Assert.Equal("H4 Lab Gamma II", back.GetDoDFragmentLabById(1003).LAB_NAME);
            Assert.Equal(new[] { 1003 }, back.SelectFragmentsByLabId(1004).Select(f => f.DOD_FRAGMENT_ID));
            Assert.Equal("Non-Metal", back.GetFragmentAnalyteById(1003).STD_FRAGMENT_ANALYSIS_TYPE.NAME);
            Assert.Equal("Non-Metal", back.GetFragmentAnalyteById(1004).STD_FRAGMENT_ANALYSIS_TYPE.NAME);
            staleLab.LAB_NAME = "H4 Lab Gamma III";
            // Saving the older lab copy replaces the newer name.
            mgr.Update(staleLab);
            // A null analysis type is saved and reads back as null.
            staleAnalyte.STD_FRAGMENT_ANALYSIS_TYPE_ID = null;
            mgr.Update(staleAnalyte);
            Assert.Equal("H4 Lab Gamma III", back.GetDoDFragmentLabById(1003).LAB_NAME);
            Assert.Null(back.GetFragmentAnalyteById(1003).STD_FRAGMENT_ANALYSIS_TYPE_ID);
        }
    }
}
