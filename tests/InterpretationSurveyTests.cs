using System;
using System.Linq;
using EFR_Lib;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using Xunit;

namespace EFR_Lib.Tests
{
    /// <summary>Result interpretation and letters (J11) and questionnaires (J12) on the rows of tests/data/5N_*.csv.</summary>
    public class InterpretationSurveyTests : RegistryTest
    {
        // J11: the interpretation grid lists accepted results waiting for review whose case has an
        // approved interpretation, sorted (by default newest case first) and paged.
        [Fact]
        public void InterpretationActivities_WaitingForReview()
        {
            var manager = new LabResultsIntrprtnManager();
            var rows = manager.GetInterpretationActivities("Hqint", WorkflowCaseActivityStatus.WAITING_FOR_REVIEW, null, 10, 0).ToList();
            Assert.Equal(new[] { 2060, 2050 }, rows.Select(r => r.ActivityId));
            var bio = rows.Single(r => r.ActivityId == 2050);
            Assert.Equal(new object[] { 2050, "Hqintbio, Ned", 3, "Biochemical Pathology", "H53", new DateTime(2024, 2, 1) },
                new object[] { bio.CaseId, bio.PatientName, bio.CaseTypeId, bio.CaseType, bio.StationNumber, bio.AcceptedDate });
            Assert.Equal(2060, manager.GetInterpretationActivities("Hqint", WorkflowCaseActivityStatus.WAITING_FOR_REVIEW, "WKF_CASE_ID", 1, 1).Single().CaseId);
            Assert.Equal(2, manager.GetInterpretationActivitiesCount("Hqint", WorkflowCaseActivityStatus.WAITING_FOR_REVIEW));
        }

        // J11: the details of each lab case type hold the approved interpretation, the acceptances (and for
        // the fragment lab the quality assurance) with their results and letters.
        [Fact]
        public void InterpretationDetails_BothCaseTypes()
        {
            var manager = new LabResultsIntrprtnManager();
            var bio = manager.GetLabInterpretationDetails(2050);
            Assert.Equal(new[] { 2050, 2051 }, bio.WKF_CASE_ACTIVITies.Select(a => a.WKF_CASE_ACTIVITY_ID).OrderBy(i => i));
            var accepted = bio.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2050);
            Assert.Equal(new[] { "mg/dL", "ug/g creatinine" }, accepted.SPECIMEN_ANALYSIs.Single().ANALYSIS_DETAILs.Select(d => d.STD_UNIT.NAME).OrderBy(n => n));
            Assert.Equal("Ned Hqintbio", accepted.INTERPRETATION_LETTERs.Single().PATIENT_NAME);
            Assert.Equal("TX", bio.REFERRAL.STD_INSTITUTION.STD_STATE.POSTALNAME);

            var frag = manager.GetLabInterpretationDetails(2060);
            Assert.Equal(new[] { 2060, 2061, 2062 }, frag.WKF_CASE_ACTIVITies.Select(a => a.WKF_CASE_ACTIVITY_ID).OrderBy(i => i));
            Assert.Equal("XRF", frag.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2060).FRAGMENT_ANALYSIs.Single().ANALYSIS_DETAILs.Single().STD_ANALYSISMETHOD.CODE);
            Assert.Equal("Female", frag.REFERRAL.PATIENT.STD_GENDER.NAME);
        }

        // J11: interpretations waiting for review of cases whose results were approved.
        [Fact]
        public void LinqGetIntrprtnActivity_WaitingInterpretations()
        {
            var activities = new LabResultsIntrprtnManager().LinqGetIntrprtnActivity(2070).ToList();
            Assert.Equal(new[] { 2071 }, activities.Where(a => a.WKF_CASE_ID >= 2000 && a.WKF_CASE_ID < 3000).Select(a => a.WKF_CASE_ACTIVITY_ID));
        }

        // J11: "0" gives the patient letter, "1" the provider letter, anything else nothing.
        [Theory]
        [InlineData("0", "Ned Hqintbio", "1 Letter St", "Ned Hqintbio")]
        [InlineData("1", "Dr. Provider", "2 Clinic Rd", "Ned Hqintbio-2050")]
        [InlineData("2", null, null, null)]
        public void LetterContent_ByLetterType(string type, string name, string address, string gender)
        {
            var letter = new LabResultsIntrprtnManager().GetLetterContent(2050, type)?.Single();
            Assert.Equal(new[] { name, address, gender }, new[] { letter?.Name, letter?.AddressPart1, letter?.Gender });
            if (letter != null)
                Assert.Equal(new[] { "Your results are normal.", "Hqintbio", "LAB" }, new[] { letter.InterpretationText, letter.PatientLastName, letter.WorkflowType });
            if (type == "0")
                Assert.Equal("2050", letter.Last4SSN);
        }

        // J11: letter analytes name the test for the biochemical lab and the method for the fragment lab.
        [Theory]
        [InlineData(2050, "Urine Metals Panel|Uranium|0.015|0.000-0.050,Blood Metals Panel|Lead|1.2|0-5")]
        [InlineData(2060, "XRF|Tungsten||trace")]
        [InlineData(0, null)]
        public void LetterAnalytes_ByCaseType(int activityId, string expected)
        {
            var analytes = new LabResultsIntrprtnManager().GetLetterAnalytes(activityId);
            Assert.Equal(expected, analytes == null ? null : string.Join(",", analytes.OrderByDescending(a => a.Analyte).Select(a => a.TestMethod + "|" + a.Analyte + "|" + a.Result + "|" + a.Range)));
        }

        // J11: a letter is queued for printing and listed by case type; a new letter is saved, edited (also
        // through a copy loaded before that edit) and deleted, and deleting it again does nothing.
        [Fact]
        public void Letters_PrintQueueUpdateAndDelete()
        {
            var manager = new LabResultsIntrprtnManager();
            var letter = manager.GetLabInterpretationDetails(2050).WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2050).INTERPRETATION_LETTERs.Single();
            Assert.Equal(0, manager.UpdateInterpretationLetterPrintQueue(letter, true));
            Assert.Contains(2050, manager.GetAllInterpretationLettersInPrintQueue(3).Select(l => l.INTERPRETATION_LETTER_ID));
            Assert.Equal(new[] { 2060 }, manager.GetAllInterpretationLettersInPrintQueue(4).Select(l => l.INTERPRETATION_LETTER_ID).Where(i => i >= 2000 && i < 3000));

            var added = new INTERPRETATION_LETTER { WKF_CASE_ACTIVITY_ID = 2072, PATIENT_NAME = "Pim Hqintwait", PATIENT_INTERPRETATION_TEXT = "Draft" };
            added.SetAsInsertOnSubmit();
            Assert.Equal(0, manager.UpdateInterpretationLetter(added));
            Func<INTERPRETATION_LETTER> load = () => manager.GetLabInterpretationDetails(2070).WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2072).INTERPRETATION_LETTERs.Single();
            var saved = load();
            var stale = load();
            saved.PATIENT_INTERPRETATION_TEXT = "Final";
            Assert.Equal(0, manager.UpdateInterpretationLetter(saved));
            stale.PATIENT_CITY = "Lettertown";
            Assert.Equal(0, manager.UpdateInterpretationLetter(stale));
            var content = manager.GetLetterContent(2072, "0").Single();
            Assert.Equal(new[] { "Final", "Lettertown" }, new[] { content.InterpretationText, content.City });
            Assert.Equal(0, manager.DeleteInterpretationLetter(2072));
            Assert.Empty(manager.GetLetterContent(2072, "0"));
            Assert.Equal(0, manager.DeleteInterpretationLetter(2072));

            var batch = manager.GetBatchPrintingStatus();
            Assert.NotNull(batch);
            Assert.Equal(0, manager.UpdateLetterBatchPrintingStatus(batch));
        }

        // J11: approving an accepted result, and correcting the patient's registry address (also through a copy
        // loaded before), on the interpretation page.
        [Fact]
        public void UpdateInterpretationActivity_ActivityAndPatient()
        {
            var manager = new LabResultsIntrprtnManager();
            var wCase = manager.GetLabInterpretationDetails(2080);
            wCase.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2080).STD_WKFACTIVITYSTS_ID = (int)WorkflowCaseActivityStatus.Approved;
            manager.UpdateInterpretationActivity(wCase.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2080));

            var patient = manager.GetLabInterpretationDetails(2080).REFERRAL.PATIENT;
            var stale = manager.GetLabInterpretationDetails(2080).REFERRAL.PATIENT;
            patient.REGISTRY_DEMOGRAPHICs.Single().ADDRESS_LINE1 = "80 New Rd";
            int saved = 0;
            manager.Save += (s, e) => saved = e.SavedItemId;
            manager.UpdateInterpretationActivity(patient);
            Assert.Equal(2080, saved);
            stale.REGISTRY_DEMOGRAPHICs.Single().CITY = "Newcity";
            manager.UpdateInterpretationActivity(stale);
            using (var db = LabTests.Db())
            {
                Assert.Equal(7, db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2080).STD_WKFACTIVITYSTS_ID);
                var demographic = db.GetTable<REGISTRY_DEMOGRAPHIC>().Single(d => d.REGISTRY_DEMOGRAPHIC_ID == 2080);
                Assert.Equal(new[] { "80 New Rd", "Newcity" }, new[] { demographic.ADDRESS_LINE1, demographic.CITY });
            }
        }

        // J12: the questionnaire grid count, and the patient on a questionnaire.
        [Fact]
        public void Surveys_CountAndPatient()
        {
            var manager = new SurveyManager();
            Assert.Equal(2, manager.SelectByStatusCount("Hqsurv", 1));
            var patient = manager.GetPatientByActivityId(2090);
            Assert.Equal(new[] { "Hqsurvone, Rae", "Female", "500002090", string.Format("{0:d}", new DateTime(1984, 9, 30)) },
                new[] { patient.PatientName, patient.PatientGender, patient.PatientSSN, patient.PatientDOB });
        }

        // J12: the registry's address (all of it, when any part is given) and phones win over the patient's.
        [Theory]
        [InlineData(2090, "9 Registry Rd||Regcity|VA|22032-2222|555-9001|555-0002|555-0003")]
        [InlineData(2091, "2 Home St|Apt 2|Hometown|TX|12345-6789|555-0011|555-0012|555-9013")]
        [InlineData(2092, "3 Home St||Hometown|TX|78705|555-0021||")]
        public void SurveyPatient_RegistryAddressAndPhonesWin(int activityId, string expected)
        {
            var p = new SurveyManager().GetPatientByActivityId(activityId);
            Assert.Equal(expected, string.Join("|", p.PatientAddress1, p.PatientAddress2, p.PatientCity, p.PatientState, p.PatientZip, p.PatientHomePhone, p.PatientWorkPhone, p.PatientCellPhone));
        }

        // J12: a questionnaire's status, then the questionnaire is opened, changed and saved.
        [Fact]
        public void Survey_StatusGetAndUpdate()
        {
            var manager = new SurveyManager();
            Assert.Equal(1, manager.SelectByStatusCount("Hqsurvthree", 2));
            Assert.Equal("Waiting for Review", manager.GetNameByStatusId(2).NAME);
            var status = (SurveyManager.QuestionnaireStatus)manager.getSurveyStatusByActivityID(2092);
            Assert.Equal(new object[] { 2092, "Waiting for Review" }, new object[] { status.CaseId, status.Name });

            var survey = manager.getSurveyBySurveyID(2093);
            Assert.Equal("H5 Lab Center", survey.WKF_CASE.REFERRAL.STD_INSTITUTION.NAME);
            survey.STD_WKFACTIVITYSTS_ID = 6;
            survey.FOLLOWUP_REQUIRED_FLAG = true;
            manager.Update(survey);
            using (var db = LabTests.Db())
            {
                var saved = db.WKF_CASE_ACTIVITies.Single(a => a.WKF_CASE_ACTIVITY_ID == 2093);
                Assert.Equal(new object[] { 6, true }, new object[] { saved.STD_WKFACTIVITYSTS_ID, saved.FOLLOWUP_REQUIRED_FLAG });
            }
        }
    }
}
