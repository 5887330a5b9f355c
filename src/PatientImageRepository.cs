using BitFactory.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EFR_Lib
{
    /// <summary>
    /// Patient imaging data repository.
    /// </summary>
    internal class PatientImageRepository
    {
        private const int TOKEN_REFRESH_TIME_HOURS = 4;

        private const string CONNECT_STRING_NAME = "RegistryConnectionString";

        /// <summary>
        /// Sproc used to get the Image Analysis information associated with a patient.
        /// </summary>
        private const string SP_GET_IMAGE_ANALYSIS = "EFR.usp_GetImageAnalysisForPatient";

        /// <summary>
        /// Sproc used to retrieve the images for a selected patient.
        /// </summary>
        private const string SP_GET_IMAGES_FOR_PATIENT = "EFR.usp_GetImagesForPatient";

        /// <summary>
        /// Sproc used to get body parts of the image for a patient image.
        /// </summary>
        private const string SP_GET_PATIENT_IMAGE_BODY_PARTS = "EFR.usp_GetPatientImageBodyParts";

        /// <summary>
        /// Sproc used to get the last date that a given patient identifier's images were refreshed from VIX.
        /// </summary>
        private const string SP_GET_PATIENT_IMAGE_SOURCE_REFRESH_DATE = "EFR.usp_GetPatientImageSourceRefreshDate";

        /// <summary>
        /// Sproc used to get the count of those patients with images and those without as found in the Image Analysis table.
        /// </summary>
        private const string SP_GET_PATIENTS_IMAGE_STUDIES_FLAGS = "EFR.usp_GetPatientsImageStudiesFlags";

        /// <summary>
        /// Sproc used to get the standard image size fragments.
        /// </summary>
        private const string SP_GET_STANDARD_IMAGE_FRAGMENT_SIZES = "EFR.usp_GetStandardImageFragmentSizes";

        /// <summary>
        /// Sproc used to insert or update a patient image.
        /// </summary>
        private const string SP_INSERT_PATIENT_IMAGES = "EFR.usp_InsertPatientImages";

        /// <summary>
        /// Sproc used to insert or update an image analysis.
        /// </summary>
        private const string SP_INSERT_UPDATE_IMAGE_ANALYSIS = "EFR.usp_InsertUpdateImageAnalysisForPatient";

        /// <summary>
        /// Sproc used to insert or update the image analysis patient studies flag.
        /// </summary>
        private const string SP_INSERT_UPDATE_IMAGE_ANALYSIS_PATIENT_STUDIES_FLAG = "EFR.usp_InsertUpdateImageAnalysisPatientStudiesFlags";

        /// <summary>
        /// Sproc used to determine an image analysis history exists for a given patient.
        /// </summary>
        private const string SP_IMAGE_ANALYSIS_HISTORY_EXISTS = "EFR.usp_ImageAnalysisHistoryExists";

        /// <summary>
        /// Sproc used to delete an image analysis for patient.
        /// </summary>
        private const string SP_DELETE_IMAGE_ANALYSIS_FOR_PATIENT = "EFR.usp_DeleteImageAnalysisForPatient";
        
        /// <summary>
        /// Gets a list of the standard image fragment sizes.
        /// </summary>
        /// <returns>An IEnumerable listing standard image fragment sizes.</returns>
        internal static IEnumerable<string> LoadReferenceImageFragmentSizes()
        {
            return ImagingDataRepository.LoadReferenceValuesNameWithDescription(SP_GET_STANDARD_IMAGE_FRAGMENT_SIZES);
        }

        /// <summary>
        /// Gets a <see cref="PatientImageAnalysis"/> for the specified patient.
        /// </summary>
        /// <param name="patientIcn">The ICN of the selected patient.</param>
        /// <returns>
        /// A <see cref="PatientImageAnalysis"/> containing the windowed critera for the patient.
        /// </returns>
        internal PatientImageAnalysis GetPatientImageAnalysis(
            string patientIcn)
        {
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_GET_IMAGE_ANALYSIS,
                patientIcn))
            {
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    DataRow dr = dt.Rows[0];

                    // Only the first row is mapped; no row returns null.
                    return new PatientImageAnalysis(
                        dr.Field<bool?>("IMAGES_IN_CPRS_FLAG"),
                        dr.Field<bool?>("FRAGMENT_VERIFIED_FLAG"),
                        dr.Field<bool?>("BONE_FRACTURE_DOCUMENTED_FLAG"),
                        dr.Field<bool?>("FRAGMENTS_IN_JOIN_SPACE_FLAG"),
                        dr.Field<int?>("STD_IMAGE_FRAGMENT_SIZE_ID"),
                        dr.Field<string>("JOINT_SPACE"),
                        dr.Field<string>("OTHER_OBSERVATIONS"),
                        dr.Field<DateTime?>("DATE_REVIEWED"));
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a comma-separated set of body parts imaged.
        /// </summary>
        /// <param name="patientImageId">The primary key for patient image.</param>
        /// <returns>
        /// A comma-separated set of body parts imaged.
        /// </returns>
        internal string GetBodyPartsImaged(int patientImageId)
        {
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_GET_PATIENT_IMAGE_BODY_PARTS,
                $"{patientImageId}"))
            {
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    // Descriptions are joined as "A, B, C"; no rows returns null rather than an
                    // empty string.
                    StringBuilder str = new StringBuilder();
                    foreach (DataRow row in dt.Rows)
                    {
                        if (str.Length > 0)
                        {
                            str.Append(", ");
                        }

                        str.Append(row.Field<string>("DESCRIPTION_TEXT"));
                    }

                    return str.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts the or update a collection of Studies (Patient Images) and their images.
        /// </summary>
        /// <param name="studies">The Collection of Studies with the associated Images.</param>
        internal void InsertUpdateStudies(IEnumerable<Study> studies)
        {
            // A null or empty collection skips the database call entirely.
            if (studies != null && studies.Any())
            {
                using (var conn = new SqlConnection(
                    ConfigurationManager.ConnectionStrings[CONNECT_STRING_NAME].ConnectionString))
                {
                    using (var sqlCommand = new SqlCommand(SP_INSERT_PATIENT_IMAGES, conn))
                    {
                        conn.Open();

                        sqlCommand.CommandType = CommandType.StoredProcedure;

                        var param = GetInsertUpdateStudiesParameterTable(studies);
                        sqlCommand.Parameters.AddWithValue("@Studies", param)
                            .SqlDbType = SqlDbType.Structured;

                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the insert update studies parameter table.
        /// </summary>
        /// <param name="collection">The collection for which the DataTable will be constructed.</param>
        /// <returns>A Populated DataTable.</returns>
        internal static DataTable GetInsertUpdateStudiesParameterTable(IEnumerable<Study> collection)
        {
            DataTable dataTable = new DataTable();
            // The column order here must match the table type behind @Studies, because structured
            // parameters are matched by position.
            dataTable.Columns.Add("STUDY_ID");
            dataTable.Columns.Add("PATIENT_ICN");
            dataTable.Columns.Add("IMAGE_COUNT");
            dataTable.Columns.Add("IS_SENSITIVE");
            dataTable.Columns.Add("STUDY_CLASS");
            dataTable.Columns.Add("STUDY_TYPE");
            dataTable.Columns.Add("STUDY_DESCRIPTION");
            dataTable.Columns.Add("PROCEDURE_DESCRIPTION");
            dataTable.Columns.Add("SPECIALTY_DESCRIPTION");
            dataTable.Columns.Add("DETAILS_URL");
            dataTable.Columns.Add("REPORT_URL");
            dataTable.Columns.Add("MANAGE_URL");
            dataTable.Columns.Add("VIEWER_URL");
            dataTable.Columns.Add("THUMBNAIL_URL");
            dataTable.Columns.Add("STUDY_DATE");
            dataTable.Columns.Add("ACQUISITION_DATE");

            foreach (var item in collection)
            {
                var row = dataTable.Rows.Add();

                row.SetField("STUDY_ID", item.studyId);
                row.SetField("PATIENT_ICN", item.patientICN);
                row.SetField("IMAGE_COUNT", item.imageCount);
                // The sensitivity flag is stored as 1 or 0 because every column in this table is
                // untyped.
                row.SetField("IS_SENSITIVE", item.isSensitive ? 1 : 0);
                row.SetField("STUDY_CLASS", item.studyClass);
                row.SetField("STUDY_TYPE", item.studyType);
                row.SetField("STUDY_DESCRIPTION", item.studyDescription);
                row.SetField("PROCEDURE_DESCRIPTION", item.procedureDescription);
                row.SetField("SPECIALTY_DESCRIPTION", item.specialtyDescription);
                row.SetField("DETAILS_URL", item.detailsUrl);
                row.SetField("REPORT_URL", item.reportUrl);
                row.SetField("MANAGE_URL", item.manageUrl);
                row.SetField("VIEWER_URL", item.viewerUrl);
                row.SetField("THUMBNAIL_URL", item.thumbnailUrl);
                // Date strings are parsed with DateTime.Parse under the current culture, so an
                // unparseable date throws and the whole batch fails before it is sent.
                row.SetField("STUDY_DATE", item.studyDate == null ? (DateTime?)null : DateTime.Parse(item.studyDate));
                row.SetField("ACQUISITION_DATE", item.acquisitionDate == null ? (DateTime?)null : DateTime.Parse(item.acquisitionDate));
            }

            return dataTable;
        }

        /// <summary>
        /// Deletes the image analysis for the specified patient ICN.
        /// </summary>
        /// <param name="patientIcn">The ICN of the selected patient.</param>
        /// <returns>1 if successful.  0 for failure.</returns>
        internal int DeleteImageAnalysis(string patientIcn)
        {
            return SqlProvider.PerformUpdate(
                CONNECT_STRING_NAME,
                SP_DELETE_IMAGE_ANALYSIS_FOR_PATIENT,
                $"{patientIcn}"
                );
        }

        /// <summary>
        /// Inserts the or update the image analysis.
        /// </summary>
        /// <param name="parameters">Parameters for the procedure.</param>
        /// <returns>
        /// 1 if successful.  0 for failure.
        /// </returns>
        internal int InsertUpdateImageAnalysis(object[] parameters)
        {
            return SqlProvider.PerformUpdate(
                CONNECT_STRING_NAME,
                SP_INSERT_UPDATE_IMAGE_ANALYSIS,
                parameters
                );
        }

        /// <summary>
        /// Checks to determine whether a patient's image analysis history exists.
        /// </summary>
        /// <param name="patientIcn">The ICN of the selected patient.</param>
        /// <returns>
        ///   <c>true</c> if patient's history exists; otherwise, <c>false</c>.
        /// </returns>
        internal bool ImageAnalysisHistoryExists(string patientIcn)
        {
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_IMAGE_ANALYSIS_HISTORY_EXISTS,
                $"{patientIcn}"))
            {
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    // The first row's ExistsFlag is read as non-nullable, so a NULL there throws;
                    // no row returns false.
                    return dt.Rows[0].Field<bool>("ExistsFlag");
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a <see cref="DataTable" />containing the images (in raw form) for the specified patient.
        /// </summary>
        /// <param name="patientIcn">The ICN of the selected patient.</param>
        /// <returns>
        /// A <see cref="DataTable"/> containing the images.
        /// </returns>
        internal DataTable GetPatientImagesDataTable(
            string patientIcn)
        {
            return SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_GET_IMAGES_FOR_PATIENT,
                $"{patientIcn}");
        }

        /// <summary>
        /// Should refresh Image Data if there has been no previous refresh, the last update was previous to the current day, or it has been over 
        /// TOKEN_REFRESH_TIME_HOURS hours since the last time the data was queried for a given patient.
        /// </summary>
        /// <param name="patientId">The unique patient identifier.</param>
        /// <returns>True if conditions met to attempt to auto-refresh.</returns>
        internal bool ShouldRefreshImageData(int patientId)
        {
            DateTime? sourceRefreshDate = null;
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_GET_PATIENT_IMAGE_SOURCE_REFRESH_DATE,
                $"{patientId}"))
            {
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    sourceRefreshDate = dt.Rows[0].Field<DateTime?>("SourceRefreshDate");
                }
            }

            if (sourceRefreshDate != null)
            {
                // A refresh is due when the last one was on an earlier calendar day, or four hours
                // or more ago. For example, a refresh at 09:00 is due again at 13:00 the same day.
                // DateTime.Now is local time, so the stored date must be local too.
                return sourceRefreshDate.Value.Date != DateTime.Now.Date || sourceRefreshDate.Value <= DateTime.Now.AddHours(-TOKEN_REFRESH_TIME_HOURS);
            }

            // With no refresh date on record, or no row at all, a refresh is always requested.
            return true;
        }

        /// <summary>
        /// Gets a dictionary containing those patients with Images and those patients without.
        /// </summary>
        /// <param name="patientIcns">The collection of patient ICNs.</param>
        /// <returns>
        /// A dictionary containing those patients with Images and those patients without.
        /// </returns>
        internal Dictionary<string, bool?> GetImagesValidatedPatientIcns(IEnumerable<string> patientIcns)
        {
            var patientStudyCount = new Dictionary<string, bool?>();

            using (var conn = new SqlConnection(
                ConfigurationManager.ConnectionStrings[CONNECT_STRING_NAME].ConnectionString))
            {
                using (var sqlCommand = new SqlCommand(SP_GET_PATIENTS_IMAGE_STUDIES_FLAGS, conn))
                {
                    conn.Open();
                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    // When no ICNs are given, @PatientIcns is left off and the procedure runs
                    // without it, using its own default.
                    if (patientIcns != null && patientIcns.Any())
                    {
                        var param = CreateStringTable(patientIcns);

                        var paramDatabase = sqlCommand.Parameters.AddWithValue("@PatientIcns", param);
                        paramDatabase.SqlDbType = SqlDbType.Structured;
                        // The TypeName must match the user-defined table type in the database, and
                        // the single "value" column built in CreateStringTable must match that
                        // type's shape.
                        paramDatabase.TypeName = "dbo.StringTable";
                    }

                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is the ICN and column 1 is the studies flag, with NULL kept
                            // as null. A duplicate ICN in the results makes Dictionary.Add throw.
                            bool? hasStudies = reader.IsDBNull(1) ? (bool?)null : reader.GetFieldValue<bool?>(1);
                            patientStudyCount.Add(reader.GetFieldValue<string>(0), hasStudies);
                        }
                    }
                }
            }

            return patientStudyCount;
        }

        /// <summary>
        /// Creates the string table.
        /// </summary>
        /// <param name="values">The list of strings to map to the StringTable type.</param>
        /// <returns>Populated DataTable.</returns>
        private static DataTable CreateStringTable(IEnumerable<string> values)
        {
            var res = new DataTable("Items");
            res.Columns.Add("value", typeof(string));
            foreach (var s in values)
            {
                // A null entry in the values throws NullReferenceException when ToString is called
                // on it.
                res.Rows.Add(new object[] { s.ToString() });
            }
            return res;
        }

        /// <summary>
        /// Inserts the or update an image analysis patient studies flags.
        /// </summary>
        /// <param name="patientStudyCounts">Collection of patient studies counts.</param>
        internal void InsertUpdateImageAnalysisPatientStudiesFlags(IEnumerable<PatientStudyCount> patientStudyCounts)
        {
            if (patientStudyCounts != null && patientStudyCounts.Any())
            {
                using (var conn = new SqlConnection(
                    ConfigurationManager.ConnectionStrings[CONNECT_STRING_NAME].ConnectionString))
                {
                    using (var sqlCommand = new SqlCommand(SP_INSERT_UPDATE_IMAGE_ANALYSIS_PATIENT_STUDIES_FLAG, conn))
                    {
                        conn.Open();

                        sqlCommand.CommandType = CommandType.StoredProcedure;

                        sqlCommand.Parameters.AddWithValue("@PatientStudiesFlags", GetInsertUpdateImageAnalysisPatientStudiesFlagsParameterTable(patientStudyCounts)).SqlDbType = SqlDbType.Structured;

                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the insert update image analysis patient studies flags parameter table.
        /// </summary>
        /// <param name="patientStudyCounts">The patient study counts.</param>
        /// <returns>The set of parameters to be used to insert and/or update the patient studies flags.</returns>
        internal static DataTable GetInsertUpdateImageAnalysisPatientStudiesFlagsParameterTable(IEnumerable<PatientStudyCount> patientStudyCounts)
        {
            DataTable dataTable = new DataTable("Items");
            dataTable.Columns.Add("key", typeof(string));
            dataTable.Columns.Add("value", typeof(bool));

            foreach (var item in patientStudyCounts)
            {
                var row = dataTable.Rows.Add();

                row.SetField("key", item.PatientIcn);
                // A null or zero StudyCount is stored as false; only a positive count is stored as
                // true.
                row.SetField("value", item.StudyCount.HasValue && item.StudyCount.Value > 0);
            }

            return dataTable;
        }
    }

    /// <summary>
    /// Generic repository for Imaging Services.
    /// </summary>
    public class VistaImagingConfigurationRepository
    {
        private const string CONNECT_STRING_NAME = "RegistryConnectionString";

        /// <summary>
        /// The sproc used to get the Vista Imaging connection configuration.
        /// </summary>
        private const string USP_GET_CONFIGURATION = "EFR.usp_GetVistaImagingServicesConfiguration";

        /// <summary>
        /// Gets the VistaImaging station configuration.
        /// </summary>
        /// <returns>A populated <see cref="VistaImagingConfiguration"/> if the configuration is found, otherwise <see langword="null"/>.</returns>
        internal VistaImagingConfiguration GetConfiguration()
        {
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, USP_GET_CONFIGURATION))
            {
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    DataRow dr = dt.Rows[0];

                    return GetStationConfiguration(dr);
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the column names from the data row to the name/value pairs in the model.
        /// </summary>
        /// <param name="dr">The data row.</param>
        /// <returns>A populated <see cref="VistaImagingConfiguration"/> built from the data row.</returns>
        private VistaImagingConfiguration GetStationConfiguration(DataRow dr)
        {
            var certificateThumbPrint = dr.Field<string>("CERTIFICATE_THUMBPRINT");
            var tokenEndPoint = dr.Field<string>("TOKEN_ENDPOINT");
            // Each of the three values may be NULL in the row and is passed on as null.
            var studyQueryDendpoint = dr.Field<string>("STUDY_QUERY_ENDPOINT");

            return new VistaImagingConfiguration(
                certificateThumbPrint,
                tokenEndPoint,
                studyQueryDendpoint);
        }
    }
}
