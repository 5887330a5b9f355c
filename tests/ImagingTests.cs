// J13, J14 and J4's image indicators: patient imaging against the database and the imaging
// stand-in (studies in tests/data/imaging/studies.csv, rows in tests/data/7N_*.csv, patients
// 3000-3999). The check-for-images cache is process-wide, so each test has its own patients.
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VeteransAffairs.Registries.Business.Utilities;
using Xunit;

namespace EFR_Lib.Tests
{
    public class ImagingTests : RegistryTest
    {
        private const string User = @"VA\tester";
        private const string NoPatientIcn = "3000009999V399999";

        private static string Icn(int patientId) => $"300000{patientId}V300{patientId % 1000:000}";

        private static string Value(DataRow row, string column) =>
            row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : null;

        // J13: an image analysis is saved, read back, kept in the history once replaced, and deleted.
        [Fact]
        public void ImageAnalysisIsSavedReplacedAndDeleted()
        {
            var manager = new PatientImagingManager();
            var icn = Icn(3001);

            manager.InsertUpdateImageAnalysis(new object[] { icn, true, false, null, true, 2, "knee", "first look", User });
            var analysis = manager.GetPatientImageAnalysis(icn);
            Assert.Equal(true, analysis.ImagesInCprsFlag);
            Assert.Null(analysis.BoneFractureDocumentedFlag);
            Assert.Equal(2, analysis.StandardImageFragmentSizeId);
            Assert.Equal("knee", analysis.JointSpace);
            Assert.NotNull(analysis.DateReviewed);
            Assert.False(manager.ImageAnalysisHistoryExists(icn));

            manager.InsertUpdateImageAnalysis(new object[] { icn, true, true, true, false, 3, null, "second look", User });
            Assert.Equal("second look", manager.GetPatientImageAnalysis(icn).OtherObservations);
            Assert.True(manager.ImageAnalysisHistoryExists(icn));

            manager.DeleteImageAnalysis(icn);
            Assert.Null(manager.GetPatientImageAnalysis(icn));
        }

        // J13: the fragment sizes read "NAME (DESCRIPTION_TEXT)", in list order.
        [Fact]
        public void ReferenceFragmentSizesNameTheirDescription()
        {
            Assert.Equal(new[] { "Small (less than 2 mm)", "Medium (2 to 10 mm)", "Large (more than 10 mm)" },
                PatientImagingManager.LoadReferenceImageFragmentSizes());
        }

        // J13: the body parts a review records, joined; an image without a review has none.
        [Theory]
        [InlineData(3002, "Chest, Left Arm")]
        [InlineData(3003, null)]
        public void BodyPartsImagedComeFromTheReview(int patientImageId, string expected)
        {
            Assert.Equal(expected, new PatientImagingManager().GetBodyPartsImaged(patientImageId));
        }

        // J13: the images are refreshed from the imaging service (IMAGE studies only) when no refresh
        // is on record or the last was on an earlier day; not when studies were stored just now.
        [Theory]
        [InlineData(3010, null, "ST-3010-A")]
        [InlineData(3011, null, "ST-3011-NEW,ST-3011-OLD")]
        [InlineData(3012, "ST-3012-LOCAL", "ST-3012-LOCAL")]
        public void PatientImagesAreRefreshedWhenDue(int patientId, string storedNow, string expected)
        {
            var icn = Icn(patientId);
            if (storedNow != null)
            {
                new StudyService().InsertUpdateStudies(new[] { new Study { studyId = storedNow, patientICN = icn,
                    studyType = "IMAGE", imageCount = 1, studyDate = "2021-01-01T08:00:00" } });
            }

            var images = new PatientImagingManager().GetPatientImagesDataTable(icn, patientId, User);

            Assert.Equal(expected, string.Join(",", images.Rows.Cast<DataRow>().Select(r => r["STUDY_ID"] as string)));
        }

        // J13: a stored flag wins over the service; unchecked patients are asked of the service
        // (a DOCUMENT study or none means no images) and their flags are stored.
        [Fact]
        public void CheckForImagesUsesStoredFlagsThenTheService()
        {
            var manager = new PatientImagingManager();
            int[] patients = { 3020, 3021, 3022, 3023, 3024 };
            bool[] expected = { true, false, true, false, false };

            manager.CheckForImages(patients.Select(Icn).Concat(new[] { NoPatientIcn }), User);

            Assert.Equal(expected, patients.Select(p => manager.CheckForImages(Icn(p))));
            var stored = new DataTable();
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["RegistryConnectionString"].ConnectionString))
            using (var command = new SqlCommand("EFR.usp_GetPatientsImageStudiesFlags", conn) { CommandType = CommandType.StoredProcedure })
            {
                new SqlDataAdapter(command).Fill(stored);
            }
            Assert.Equal(expected.Skip(2), patients.Skip(2).Select(p =>
                (bool)stored.Rows.Cast<DataRow>().Single(r => r[0] as string == Icn(p))[1]));
        }

        // J13: once every ICN of a batch is cached the database is not read; one unseen ICN sends the
        // whole batch to the database, where the deleted analysis left the patient unchecked.
        [Fact]
        public void CheckForImagesReadsTheCacheUntilAnIcnIsUnseen()
        {
            var manager = new PatientImagingManager();
            var icn = Icn(3025);

            manager.CheckForImages(new[] { icn, NoPatientIcn }, User);
            Assert.False(manager.CheckForImages(icn));

            manager.DeleteImageAnalysis(icn);
            manager.CheckForImages(new[] { icn }, User);
            Assert.False(manager.CheckForImages(icn));

            manager.CheckForImages(new[] { icn, NoPatientIcn }, User);
            Assert.True(manager.CheckForImages(icn));
        }

        // J13: the tooltip tells images, no images, a patient not checked, and no cache at all.
        [Theory]
        [InlineData(3020, false, "Patient has image studies.")]
        [InlineData(3021, false, "No image studies were found for patient.")]
        [InlineData(0, false, "Patient was not found in VistA Imaging.")]
        [InlineData(3020, true, "VistA imaging services are not available.")]
        public void CheckForImagesToolTipTellsTheCachedResult(int patientId, bool cacheCleared, string expected)
        {
            var manager = new PatientImagingManager();
            manager.CheckForImages(new[] { Icn(3020), Icn(3021), NoPatientIcn }, User);
            if (cacheCleared)
            {
                CacheHelper.Clear(new CacheKey("VeteransAffairs.Registries.BusinessManager", "PatientImagingManager", "CheckForImages").Build());
            }

            Assert.Equal(expected, manager.CheckForImagesToolTip(patientId == 0 ? NoPatientIcn : Icn(patientId)));
        }

        // J4: a patient search sets the image indicators of the patients it returns.
        [Fact]
        public void PatientSearchSetsImageIndicators()
        {
            var patients = new EFRPatientManager().SelectBySearchCriteria(null, "IMGSEARCH", null, null, "PATIENT_ID", 0, 10, false, User).ToList();

            var imaging = new PatientImagingManager();
            Assert.Equal(new[] { 3030, 3031 }, patients.Select(p => p.PATIENT_ID));
            Assert.Equal(new[] { true, false }, patients.Select(p => imaging.CheckForImages(p.PATIENT_ICN)));
            Assert.Equal("No image studies were found for patient.", imaging.CheckForImagesToolTip(patients[1].PATIENT_ICN));
        }

        // J14: one row per patient with a saved analysis or a reported image, without PATIENT_ID.
        [Fact]
        public void ImagingExportHasOneRowPerPatient()
        {
            var export = new PatientImagingDataExportManager().GetImagingDataExport();

            var icns = export.Rows.Cast<DataRow>().Select(r => r["PATIENT_ICN"] as string).ToList();
            Assert.Equal(1, icns.Count(i => i == Icn(3040)));
            Assert.Equal(1, icns.Count(i => i == Icn(3041)));
            Assert.DoesNotContain(Icn(3042), icns);
            Assert.False(export.Columns.Contains("PATIENT_ID"));
        }

        // J14: reported images become IMG_n_ columns, oldest first, with "1"/"0" for each body part
        // and reason; a patient with fewer images, or no analysis, has those columns empty.
        [Theory]
        [InlineData(3040, "FRAGMENT_SIZE", "2 to 10 mm")]
        [InlineData(3040, "IMG_1_STUDY_ID", "ST-3040-1")]
        [InlineData(3040, "IMG_2_STUDY_ID", "ST-3040-2")]
        [InlineData(3040, "IMG_3_STUDY_ID", null)]
        [InlineData(3040, "IMG_1_Left Leg", "1")]
        [InlineData(3040, "IMG_1_Head", "0")]
        [InlineData(3040, "IMG_2_Other Reason", "1")]
        [InlineData(3040, "IMG_2_Retained Fragment", "0")]
        [InlineData(3041, "IMG_1_Pelvis", "1")]
        [InlineData(3041, "IMG_2_STUDY_ID", null)]
        [InlineData(3041, "DATE_REVIEWED", null)]
        public void ImagingExportFlattensReportedImages(int patientId, string column, string expected)
        {
            var export = new PatientImagingDataExportManager().GetImagingDataExport();

            var row = export.Rows.Cast<DataRow>().Single(r => r["PATIENT_ICN"] as string == Icn(patientId));
            Assert.Equal(expected, Value(row, column));
        }

        // J14: a body part and a reason added to the reference lists after the export loaded them get
        // their own columns.
        [Fact]
        public void ImagingExportTakesReferenceRowsAddedSinceLoading()
        {
            var manager = new PatientImagingDataExportManager();
            manager.GetImagingDataExport();
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["RegistryConnectionString"].ConnectionString))
            using (var command = new SqlCommand(
                "INSERT INTO EFR.STD_IMAGE_BODY_PART (ID, NAME, DESCRIPTION_TEXT) VALUES (900, @part, @part); " +
                "INSERT INTO EFR.STD_IMAGE_REASON (ID, NAME, DESCRIPTION_TEXT) VALUES (900, @reason, @reason); " +
                "INSERT INTO EFR.PATIENT_IMAGE_REVIEW_BODY_PART (PATIENT_IMAGE_REVIEW_ID, STD_IMAGE_BODY_PART_ID) VALUES (3044, 900); " +
                "INSERT INTO EFR.PATIENT_IMAGE_REVIEW_REASON (PATIENT_IMAGE_REVIEW_ID, STD_IMAGE_REASON_ID) VALUES (3044, 900)", conn))
            {
                command.Parameters.AddWithValue("@part", "Tail");
                command.Parameters.AddWithValue("@reason", "Late Reason");
                conn.Open();
                command.ExecuteNonQuery();
            }

            var row = manager.GetImagingDataExport().Rows.Cast<DataRow>().Single(r => r["PATIENT_ICN"] as string == Icn(3041));
            Assert.Equal(new[] { "1", "1", "1" }, new[] { Value(row, "IMG_1_Pelvis"), Value(row, "IMG_1_Tail"), Value(row, "IMG_1_Late Reason") });
        }
    }
}
