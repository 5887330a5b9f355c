// J1-J4: referrals, auto-triage, contact log and EFR patients, against tests/data/3N_* (ids 1000-1999).
using System;
using System.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using Xunit;

namespace EFR_Lib.Tests
{
    public class ReferralTests : RegistryTest
    {
        // J1: the worklist pages a sorted list of EFR referrals; the count ignores paging.
        [Fact]
        public void Worklist_PagesBySortString()
        {
            var mgr = new ReferralManager();
            int count = mgr.SelectCount(null, 0, 0);
            var all = mgr.Select(null, 0, count + 10).ToList();
            Assert.Equal(count, all.Count);
            Assert.Equal(all.Select(r => r.REFERRAL_ID).OrderByDescending(id => id), all.Select(r => r.REFERRAL_ID));
            Assert.DoesNotContain(all, r => r.REFERRAL_ID == 1010); // other registry
            Assert.Equal(all.Skip(2).Take(3).Select(r => r.REFERRAL_ID), mgr.Select("", 2, 3).Select(r => r.REFERRAL_ID));

            var mine = mgr.Select("PATIENT.LAST_NAME, REFERRAL_DATE desc", 0, count).Where(r => r.PATIENT_ID == 1001 || r.PATIENT_ID == 1002).ToList();
            Assert.Equal(new[] { 1009, 1008, 1007, 1006, 1005, 1004, 1003, 1002, 1001 }, mine.Select(r => r.REFERRAL_ID));
            EFR_REFERRAL first = mine.Last();
            Assert.Equal("Ulvina", first.PATIENT.FIRST_NAME);
            Assert.Equal("H4 Network", first.STD_INSTITUTION.STD_INSTITUTION_PARENT.NAME);
            Assert.Equal("Accepted", first.STD_REFERRALST.NAME);
            Assert.Equal("Fragment Follow-up", first.STD_REMINDERCLASS.NAME);
        }

        // J1: status 6 (pending export) also lists 10 (exported); the last name matches in part.
        [Theory]
        [InlineData("Zyxwarden", 6, new[] { 1004, 1002 })]
        [InlineData("yxward", 10, new[] { 1002 })]
        [InlineData("Nobodyhere", 6, new int[0])]
        public void SelectByStatus_Status6AlsoListsExported(string lastName, int status, int[] expected)
        {
            var mgr = new ReferralManager();
            var rows = mgr.SelectByStatus(lastName, status, null, 10, 0).ToList();
            Assert.Equal(expected, rows.Select(r => r.ReferralId));
            Assert.Equal(expected.Length, mgr.SelectByStatusCount(lastName, status));
            Assert.All(rows, r => Assert.Equal("Zyxwarden, Ulvina Q", r.PatientName));
        }

        // J1: without a name every referral of the status (and of 10 for 6) is counted.
        [Fact]
        public void SelectByStatus_NoSearchValue()
        {
            var mgr = new ReferralManager();
            int count = mgr.SelectByStatusCount(null, 6);
            var rows = mgr.SelectByStatus("", 6, "REFERRAL_ID", count + 1, 0).ToList();
            Assert.Equal(count, rows.Count);
            Assert.Subset(rows.Select(r => r.ReferralId).ToHashSet(), new[] { 1002, 1004, 1007, 1008 }.ToHashSet());
            var row = rows.Single(r => r.ReferralId == 1007);
            Assert.Equal(new[] { "Qorvath, Cyd ", "Pending Export", "H42", "H4 Clinic" },
                new[] { row.PatientName, row.ReferralStatus, row.StationNumber, row.InstitutionName });
            Assert.Equal(string.Format("{0:d}", new DateTime(2021, 1, 1)), row.ReferralDate);
        }

        // J1: a patient's referrals: not eligible, duplicate, pending export, exported, then the rest,
        // newest first in each group; with the counts of cases, contacts and follow-ups.
        [Fact]
        public void SelectByPatientId_RankedWithCounts()
        {
            var rows = new ReferralManager().SelectByPatientId(1001).ToList();
            Assert.Equal(new[] { 1003, 1005, 1004, 1002, 1006, 1001 }, rows.Select(r => r.ReferralId));
            var r1 = rows.Last();
            Assert.Equal(new[] { 1, 2, 1 }, new[] { r1.ReferralWorkflowCount, r1.ContactLogsCount, r1.ContactLogsFollowupCount });
            Assert.Equal(1001, r1.BioFollowUps.Single().WKF_CASE_ACTIVITY_ID);
            Assert.Equal(new[] { "Accepted", "H41", "301-00-1001" }, new[] { r1.ReferralStatus, r1.StationNumber, r1.PatientSSN });
            Assert.Equal(0, rows[0].ContactLogsCount);
        }

        // J1: the lookups by referral id, and null for an id of zero.
        [Fact]
        public void ReferralLookups()
        {
            var mgr = new ReferralManager();
            EFR_REFERRAL r = mgr.getReferralByReferralID(1001);
            Assert.Equal(1001, r.PATIENT.VTA_PATIENTs.Single().VTA_PATIENT_ID);
            Assert.Equal("Not Eligible", mgr.getReferralStatusByReferralID(1003).NAME);
            Assert.Equal("Zyxwarden", mgr.GetPatientByReferralId(1001).LAST_NAME);
            Assert.Equal("Exported", mgr.GetNameByStatusId(10).NAME);
            Assert.Equal(new[] { "Operation Enduring Freedom", "Retained Fragment" }, mgr.GetHealthfactorsByReferralId(1001).OrderBy(n => n));
            Assert.Equal(new[] { 1001, 1002 }, mgr.GetCommentsByReferralId(1001).Select(a => a.WKF_CASE_ACTIVITY_ID).OrderBy(i => i));
            Assert.True(mgr.IraqAfghanServiceHealthFactorExists(1001));
            Assert.False(mgr.IraqAfghanServiceHealthFactorExists(1002));
            Assert.Null(mgr.getReferralByReferralID(0));
            Assert.Null(mgr.getReferralStatusByReferralID(0));
            Assert.Null(mgr.GetPatientByReferralId(0));
            Assert.Null(mgr.getReferralByReferralID(1010)); // other registry
        }

        // J1: the referral id wins over the patient id; neither positive gives null.
        [Theory]
        [InlineData(1001, 1002, 1001)]
        [InlineData(0, 1002, 1002)]
        [InlineData(0, 0, null)]
        public void GetPatient_ReferralIdFirst(int referralId, int patientId, int? expected)
        {
            Assert.Equal(expected, new ReferralManager().GetPatient(referralId, patientId)?.PATIENT_ID);
        }

        // J1: a referral loaded earlier is saved through a new context and the save is announced;
        // a copy loaded before that save is saved over it.
        [Fact]
        public void Update_SavesDetachedReferral()
        {
            var mgr = new ReferralManager();
            EFR_REFERRAL stale = mgr.getReferralByReferralID(1017);
            EFR_REFERRAL r = mgr.getReferralByReferralID(1017);
            r.CITY = "Norfolk";
            r.CALTEFEN_CONTACT_NAME = "Dr. Vale";
            r.STD_REFERRALSTS_ID = 2;
            int saved = 0;
            mgr.Save += (s, e) => saved = e.SavedItemId;
            mgr.Update(r);
            Assert.Equal(1017, saved);
            EFR_REFERRAL back = new ReferralManager().getReferralByReferralID(1017);
            Assert.Equal(new[] { "Norfolk", "Dr. Vale" }, new[] { back.CITY, back.CALTEFEN_CONTACT_NAME });
            Assert.Equal("Closed", back.STD_REFERRALST.NAME);
            stale.CALTEFEN_CONTACT_PHONE = "555-0142";
            mgr.Update(stale);
            back = new ReferralManager().getReferralByReferralID(1017);
            Assert.Equal(new[] { "Norfolk", "555-0142" }, new[] { back.CITY, back.CALTEFEN_CONTACT_PHONE });
        }

        // J2: new referrals (status 4) are triaged: a later one of a patient with an older
        // non-duplicate referral is a duplicate, else OEF/OIF service accepts it, else not eligible.
        [Fact]
        public void AutoTriage_MovesNewReferralsByRule()
        {
            var mgr = new ReferralManager();
            int before = mgr.AutoTriageReferralCount();
            Assert.True(before >= 4);
            int accepted = mgr.AutoTriageAcceptedReferrals();
            Assert.Equal(before - accepted, mgr.AutoTriageReferralCount());
            int duplicates = mgr.AutoTriageDuplicates();
            int ineligibles = mgr.AutoTriageIneligibles();
            Assert.True(accepted >= 1 && duplicates >= 1 && ineligibles >= 2);
            Assert.Equal(before - accepted - duplicates - ineligibles, mgr.AutoTriageReferralCount());
            Assert.Equal(0, mgr.AutoTriageReferralCount());
            var status = new[] { 1011, 1012, 1013, 1014, 1015, 1016 }.Select(id => mgr.getReferralByReferralID(id).STD_REFERRALSTS_ID);
            Assert.Equal(new[] { 1, 3, 1, 5, 5, 3 }, status);
            Assert.Equal(0, mgr.AutoTriageAcceptedReferrals());
        }

        // J3: one row per EFR referral with contacts; the name leaves out a missing middle name.
        [Theory]
        [InlineData("Zyxwarden", 1001, "Zyxwarden, Ulvina Q", 2, "2020-03-04 14:00")]
        [InlineData("orvat", 1009, "Qorvath, Cyd", 1, "2021-03-05 10:00")]
        [InlineData("Nonefrian", 0, null, 0, null)] // contact on a referral of another registry
        public void ContactLog_OneRowPerReferral(string lastName, int referralId, string name, int contacts, string last)
        {
            var mgr = new ContactLogManager();
            var rows = mgr.SelectAll(lastName, null, 0, 10).ToList();
            Assert.Equal(rows.Count, mgr.SelectAllCount(lastName, null, 0, 10));
            Assert.Equal(referralId == 0 ? 0 : 1, rows.Count);
            if (referralId == 0)
                return;
            var row = rows.Single();
            Assert.Equal(new object[] { referralId, name, contacts, DateTime.Parse(last) },
                new object[] { row.ReferralId, row.PatientName, row.NumberOfContacts, row.LastContactDate });
        }

        // J3: the whole list is sorted by the given Contact property and paged.
        [Fact]
        public void ContactLog_SortAndPage()
        {
            var mgr = new ContactLogManager();
            int count = mgr.SelectAllCount(null, null, 0, 0);
            var all = mgr.SelectAll(null, null, 0, count + 1).ToList();
            Assert.Equal(count, all.Count);
            Assert.Equal(all.Select(c => c.ReferralId).OrderByDescending(i => i), all.Select(c => c.ReferralId));
            var byName = mgr.SelectAll(null, "PatientNameSort desc", 0, count).Select(c => c.PatientNameSort).ToList();
            Assert.True(byName.IndexOf("Zyxwarden Ulvina") < byName.IndexOf("Qorvath Cyd"));
        }

        // J3: a referral's contacts newest first, with their recommendations joined.
        [Fact]
        public void ContactLog_SelectByID()
        {
            var rows = new ContactLogManager().SelectByID(1001).ToList();
            Assert.Equal(new[] { 1002, 1001 }, rows.Select(c => c.ContactId));
            Assert.Equal(new[] { "Inpatient Evaluation Recommended", "Telemedicine consultation with patient recommended, Follow-up needed" },
                rows.Select(c => c.ContactComments));
            Assert.Equal(new[] { "Caller, Pat", "Results", "Second call", @"VA\tester" },
                new[] { rows[0].ContactName, rows[0].ContactReason, rows[0].ContactText, rows[0].ContactInitiator });
            Assert.Equal(string.Format("{0:g}", new DateTime(2020, 3, 4, 14, 0, 0)), rows[0].ContactDate);
            Assert.Empty(new ContactLogManager().SelectByID(1010));
        }

        // J3: a contact loaded earlier is saved through a new context, also over a save made since it
        // was loaded; other registries' contacts are not found.
        [Fact]
        public void ContactLog_UpdateContact()
        {
            var mgr = new ContactLogManager();
            Assert.Null(mgr.SelectByContactID(1004));
            CONTACT_LOG stale = mgr.SelectByContactID(1003);
            CONTACT_LOG c = mgr.SelectByContactID(1003);
            Assert.Equal("Qorvath", c.REFERRAL.PATIENT.LAST_NAME);
            c.CONTACT_MESSAGE_TEXT = "Edited";
            c.FOLLOWUP_REQUIRED_FLAG = true;
            SaveStatus status = SaveStatus.None;
            mgr.Save += (s, e) => status = e.SaveStatusArg;
            Assert.Equal(1003, mgr.Update(c));
            Assert.Equal(SaveStatus.Saved, status);
            CONTACT_LOG back = new ContactLogManager().SelectByContactID(1003);
            Assert.Equal("Edited", back.CONTACT_MESSAGE_TEXT);
            Assert.True(back.FOLLOWUP_REQUIRED_FLAG);
            stale.CONTACT_REASON_TEXT = "Stale";
            mgr.Update(stale);
            back = new ContactLogManager().SelectByContactID(1003);
            Assert.Equal(new[] { "Edited", "Stale" }, new[] { back.CONTACT_MESSAGE_TEXT, back.CONTACT_REASON_TEXT });
        }

        // J4: the EFR patient list pages by a sort string and the count covers all of it.
        [Fact]
        public void Patients_SelectEfrPatients()
        {
            var mgr = new EFRPatientManager();
            int count = mgr.SelectCount(null, 0, 0);
            var all = mgr.Select("PATIENT_ID desc", 0, count + 1).ToList();
            Assert.Equal(count, all.Count);
            Assert.Contains(all, p => p.PATIENT_ID == 1001);
            Assert.DoesNotContain(all, p => p.PATIENT_ID == 1003);
            Assert.Equal(all.Skip(1).Take(2).Select(p => p.PATIENT_ID), mgr.Select("PATIENT_ID desc", 1, 2).Select(p => p.PATIENT_ID));
            var p1 = mgr.Select(null, 0, count).Single(p => p.PATIENT_ID == 1001);
            Assert.Equal(3, p1.EFR_ICD9_DIAGs.Count);
            Assert.Equal("Army", p1.STD_SERVICEBRANCH.NAME);
        }

        // J4: search by name, SSN with or without dashes, or ICN, among EFR patients or the others.
        [Theory]
        [InlineData(null, "Zyxwarden", null, null, true, 1001)]
        [InlineData(" Ulvina ", "", null, null, true, 1001)]
        [InlineData(null, null, "301-00-1001", null, true, 1001)]
        [InlineData(null, null, "301001001", null, true, 1001)]
        [InlineData(null, null, "301-00-1003", null, false, 1003)]
        [InlineData(null, null, null, "1001000001V100001", true, 1001)]
        [InlineData("Ulvina", "Qorvath", null, null, true, 0)]
        [InlineData(null, "Nonefrian", null, null, true, 0)]
        [InlineData(null, "Nonefrian", null, null, false, 1003)]
        [InlineData(null, "Zyxwarden", null, null, false, 0)]
        public void Patients_SearchCriteria(string first, string last, string ssn, string icn, bool efr, int expected)
        {
            var mgr = new EFRPatientManager();
            var found = mgr.SelectBySearchCriteria(first, last, ssn, icn, null, 0, 10, efr, "tester").Select(p => p.PATIENT_ID).ToList();
            Assert.Equal(expected == 0 ? new int[0] : new[] { expected }, found);
            Assert.Equal(found.Count, mgr.SelectBySearchCriteriaCount(first, last, ssn, icn, null, 0, 10, efr, "tester"));
        }

        // J4: a patient with demographics of the EFR registry only; null unless an EFR patient.
        [Fact]
        public void Patients_SelectByID()
        {
            var mgr = new EFRPatientManager();
            PATIENT p = mgr.SelectByID(1001);
            REGISTRY_DEMOGRAPHIC d = p.REGISTRY_DEMOGRAPHICs.Single();
            Assert.Equal(new[] { "1 EFR Way", "Mailing" }, new[] { d.ADDRESS_LINE1, d.STD_ADDRESSTYPE.NAME });
            Assert.Equal(new[] { "H41", "H4 Network", "Female" },
                new[] { p.STD_INSTITUTION.STATIONNUMBER, p.STD_INSTITUTION.STD_INSTITUTION_PARENT.NAME, p.STD_GENDER.NAME });
            Assert.Equal("Zyxwarden, Ulvina Q", p.FullName);
            Assert.Null(mgr.SelectByID(1003));
            Assert.Null(mgr.SelectByID(0));
        }

        // J4: a patient loaded earlier is saved and read back, also over a save made since it was loaded.
        [Fact]
        public void Patients_Update()
        {
            var mgr = new EFRPatientManager();
            PATIENT stale = mgr.SelectByID(1008);
            PATIENT p = mgr.SelectByID(1008);
            p.HOME_PHONE = "555-0199";
            p.MIDDLE_NAME = "J";
            SaveStatus status = SaveStatus.None;
            mgr.Save += (s, e) => status = e.SaveStatusArg;
            Assert.Equal(1008, mgr.Update(p));
            Assert.Equal(SaveStatus.Success, status);
            PATIENT back = new EFRPatientManager().SelectByID(1008);
            Assert.Equal(new[] { "555-0199", "Updaterow, Eve J" }, new[] { back.HOME_PHONE, back.FullName });
            stale.WORK_PHONE = "555-0100";
            Assert.Equal(1008, mgr.Update(stale));
            back = new EFRPatientManager().SelectByID(1008);
            Assert.Equal(new[] { "555-0199", "555-0100" }, new[] { back.HOME_PHONE, back.WORK_PHONE });
        }
    }
}
