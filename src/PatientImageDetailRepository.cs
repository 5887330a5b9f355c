using BitFactory.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VeteransAffairs.Registries.Business.Utilities;

namespace EFR_Lib
{
    /// <summary>
    /// Imaging data repository.
    /// </summary>
    public class PatientImageDetailRepository
    {
        private const string CONNECT_STRING_NAME = "RegistryConnectionString";

        private const string SELECT_VALUE_MESSAGE = "(Select a Value)";

        private const string SP_GET_PATIENT_IMAGE_DETAIL = "EFR.usp_GetPatientImageDetail";

        private const string SP_GET_PATIENT_IMAGE_BODY_PARTS = "EFR.usp_GetPatientImageBodyParts";

        private const string SP_GET_PATIENT_IMAGING_REASONS = "EFR.usp_GetPatientImagingReasons";

        private const string SP_GET_STD_IMAGE_BODY_PARTS = "EFR.usp_GetStandardImageBodyParts";

        private const string SP_GET_STD_IMAGE_FRAGMENT_COUNT = "EFR.usp_GetStandardFragmentCount";

        private const string SP_GET_STD_IMAGE_REASONS = "EFR.usp_GetStandardImageReasons";

        private const string SP_GET_STD_IMAGE_TYPES = "EFR.usp_GetStandardImageTypes";

        private const string SP_INSERT_UPDATE_PATIENT_IMAGE_REVIEW = "EFR.usp_InsertUpdatePatientImageReview";

        #region Reference collections

        /// <summary>
        /// Gets a list of the standard image body parts.
        /// </summary>
        /// <returns>An IEnumerable listing standard body parts.</returns>
        internal static IEnumerable<string> LoadReferenceImageBodyParts()
        {
            return ImagingDataRepository.LoadReferenceValuesDescription(SP_GET_STD_IMAGE_BODY_PARTS, null);
        }

        /// <summary>
        /// Gets a list of the standard image fragment count.
        /// </summary>
        /// <returns>An IEnumerable listing standard image fragment count.</returns>
        internal static IEnumerable<string> LoadReferenceImageFragmentCounts()
        {
            // Fragment counts and image types get the "(Select a Value)" placeholder passed in,
            // while body parts and reasons pass null instead.
            return ImagingDataRepository.LoadReferenceValuesDescription(SP_GET_STD_IMAGE_FRAGMENT_COUNT,
                SELECT_VALUE_MESSAGE);
        }

        /// <summary>
        /// Gets a list of the standard image reasons.
        /// </summary>
        /// <returns>An IEnumerable listing standard image reasons.</returns>
        internal static IEnumerable<string> LoadReferenceImageReasons()
        {
            return ImagingDataRepository.LoadReferenceValuesDescription(SP_GET_STD_IMAGE_REASONS, null);
        }

        /// <summary>
        /// Gets a list of the standard image imaging types.
        /// </summary>
        /// <returns>An IEnumerable listing standard imaging types.</returns>
        internal static IEnumerable<string> LoadReferenceImageTypes()
        {
            return ImagingDataRepository.LoadReferenceValuesDescription(SP_GET_STD_IMAGE_TYPES,
                SELECT_VALUE_MESSAGE);
        }

        #endregion Reference collections

        #region PatientImageDetail

        /// <summary>
        /// Gets a <see cref="PatientImageDetail" /> for a selected image.
        /// </summary>
        /// <param name="patientImageId">The image record ID.</param>
        /// <returns>
        /// A <see cref="PatientImageDetail" /> containing detail image data.
        /// </returns>
        internal PatientImageDetail GetPatientImageDetails(int patientImageId)
        {
            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, SP_GET_PATIENT_IMAGE_DETAIL,
                $"{patientImageId}"))
            {
                // Only the first row is used; any extra rows the procedure returns are ignored,
                // and no row at all yields null.
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    return BuildPatientImageDetailFromDataRow(dt.Rows[0]);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the patient image detail from data row.
        /// </summary>
        /// <param name="dr">The data row from the image detail SqlConnection query.</param>
        /// <returns>
        /// A PatientImageDetail object based on content in the data row.
        /// </returns>
        private PatientImageDetail BuildPatientImageDetailFromDataRow(DataRow dr)
        {
            // The image and patient IDs are read as non-nullable int, so a NULL in either column
            // throws on cast; every other column may be NULL.
            var patientImageId = dr.Field<int>("PATIENT_IMAGE_ID");
            var patientId = dr.Field<int>("PATIENT_ID");
            var standardImageFragmentCountId = dr.Field<int?>("STD_IMAGE_FRAGMENT_COUNT_ID");
            var standardImageTypeId = dr.Field<int?>("STD_IMAGE_TYPE_ID");
            var largestFragmentLength = dr.Field<decimal?>("LARGEST_FRAGMENT_LENGTH");
            var largestFragmentWidth = dr.Field<decimal?>("LARGEST_FRAGMENT_WIDTH");
            var smallestFragmentLength = dr.Field<decimal?>("SMALLEST_FRAGMENT_LENGTH");
            var smallestFragmentWidth = dr.Field<decimal?>("SMALLEST_FRAGMENT_WIDTH");
            var hasFragmentVerifiedFlag = dr.Field<bool?>("FRAGMENT_VERIFIED_FLAG");
            var systemFragmentFlag = dr.Field<bool?>("SYSTEM_IDENTIFIED_FRAGMENT_FLAG");
            var hasBeenReviewedFlag = dr.Field<bool?>("REVIEWED_FLAG");
            var includeInReportFlag = dr.Field<bool?>("INCLUDE_IN_REPORT_FLAG");
            var studyId = dr.Field<string>("STUDY_ID");
            var studyDescription = dr.Field<string>("STUDY_DESCRIPTION");
            var comments = dr.Field<string>("COMMENTS");
            var imageReasonOtherText = dr.Field<string>("IMAGE_REASON_OTHER_TEXT");
            var imageTypeOtherText = dr.Field<string>("IMAGE_TYPE_OTHER_TEXT");

            return new PatientImageDetail(
                patientImageId,
                patientId,
                standardImageFragmentCountId,
                standardImageTypeId,
                largestFragmentLength,
                largestFragmentWidth,
                smallestFragmentLength,
                smallestFragmentWidth,
                hasFragmentVerifiedFlag,
                systemFragmentFlag,
                hasBeenReviewedFlag,
                includeInReportFlag,
                studyId,
                studyDescription,
                comments,
                imageReasonOtherText,
                imageTypeOtherText);
        }

        /// <summary>
        /// Inserts or update the image review.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="imageBodyParts">The image body parts.</param>
        /// <param name="imagingReasons">The imaging reasons.</param>
        /// <param name="userId">The user identifier.</param>
        internal void InsertUpdatePatientImageReview(
            object[] parameters,
            IReadOnlyList<int> imageBodyParts,
            IReadOnlyList<int> imagingReasons,
            string userId)
        {
            // Returning here means an unauthorized caller's save is dropped silently: no
            // exception, no log, and nothing tells the caller that no row was written.
            if (!AuthorizedUser(userId))
            {
                return;
            }

            using (var conn = new SqlConnection(
                ConfigurationManager.ConnectionStrings[CONNECT_STRING_NAME].ConnectionString))
            {
                using (var sqlCommand = new SqlCommand(SP_INSERT_UPDATE_PATIENT_IMAGE_REVIEW, conn))
                {
                    conn.Open();

                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    // The parameters array is positional: indexes 0 to 14 must arrive in exactly
                    // this order, and an array shorter than 15 throws IndexOutOfRangeException
                    // before the procedure runs.
                    sqlCommand.Parameters.AddWithValue("@PatientId", parameters[0]);
                    sqlCommand.Parameters.AddWithValue("@PatientImageId", parameters[1]);

                    sqlCommand.Parameters.AddWithValue("@StdImageFragmentCountId", parameters[2]);
                    sqlCommand.Parameters.AddWithValue("@StdImageTypeId", parameters[3]);
                    sqlCommand.Parameters.AddWithValue("@FragmentVerifiedFlag", parameters[4]);
                    sqlCommand.Parameters.AddWithValue("@ReviewedFlag", parameters[5]);
                    sqlCommand.Parameters.AddWithValue("@IncludeInReportFlag", parameters[6]);
                    sqlCommand.Parameters.AddWithValue("@LargestFragmentLength", parameters[7]);
                    sqlCommand.Parameters.AddWithValue("@LargestFragmentWidth", parameters[8]);
                    sqlCommand.Parameters.AddWithValue("@SmallestFragmentLength", parameters[9]);
                    sqlCommand.Parameters.AddWithValue("@SmallestFragmentWidth", parameters[10]);
                    sqlCommand.Parameters.AddWithValue("@Comments", parameters[11]);
                    sqlCommand.Parameters.AddWithValue("@ImageReasonOtherText", parameters[12]);
                    sqlCommand.Parameters.AddWithValue("@ImageTypeOtherText", parameters[13]);
                    sqlCommand.Parameters.AddWithValue("@User", parameters[14]);
                    // The body parts table parameter is only added when the list has items, so a
                    // null or empty list sends no @ImageBodyParts at all and the procedure's own
                    // default decides what happens.
                    if (imageBodyParts != null && imageBodyParts.Any())
                    {
                        var imageBodyPartsParameter = GetParameterTable(imageBodyParts);
                        sqlCommand.Parameters.AddWithValue("@ImageBodyParts", imageBodyPartsParameter)
                            .SqlDbType = SqlDbType.Structured;
                    }

                    // The reasons table follows the same rule as body parts: a null or empty list
                    // leaves @ImageReasons off the command entirely.
                    if (imagingReasons != null && imagingReasons.Any())
                    {
                        var imagingReasonsParameter = GetParameterTable(imagingReasons);
                        sqlCommand.Parameters.AddWithValue("@ImageReasons", imagingReasonsParameter)
                            .SqlDbType = SqlDbType.Structured;
                    }
                    
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds a one-column "id" table for a structured parameter, shifting every value up by
        /// one, so the input 0, 2 is sent as 1, 3.
        /// </summary>
        private DataTable GetParameterTable(IReadOnlyList<int> collection)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("id", typeof(int));

            foreach (var item in collection)
            {
                var row = dataTable.Rows.Add();

                // Add 1 to the index because the UI is 0-based and the database is 1-based.
                //  The index isn't significant beyond a standard database ordinal position
                row.SetField("id", item + 1);
            }

            return dataTable;
        }

        #endregion PatientImageDetail

        #region PatientImageReviewMap

        /// <summary>
        /// Gets a listing of selected image body parts.
        /// </summary>
        /// <param name="patientImageId">The image record ID.</param>
        /// <returns>
        /// A <see cref="PatientImageReviewMap" /> array containing image body parts.
        /// </returns>
        internal PatientImageReviewMap[] GetImageBodyParts(int patientImageId)
        {
            return GetImageMap(patientImageId, SP_GET_PATIENT_IMAGE_BODY_PARTS);
        }

        /// <summary>
        /// Gets a listing of selected image imaging reasons.
        /// </summary>
        /// <param name="patientImageId">The image record ID.</param>
        /// <returns>
        /// A <see cref="PatientImageReviewMap" /> array containing image reasons.
        /// </returns>
        internal PatientImageReviewMap[] GetImageReasons(int patientImageId)
        {
            return GetImageMap(patientImageId, SP_GET_PATIENT_IMAGING_REASONS);
        }

        /// <summary>
        /// Gets a listing of Patient-specific imaging data.
        /// </summary>
        /// <param name="patientImageId">The image record ID.</param>
        /// <param name="sproc">The stored procedure name to execute.</param>
        /// <returns>
        /// A <see cref="PatientImageReviewMap" /> array containing selected image data.
        /// </returns>
        internal PatientImageReviewMap[] GetImageMap(int patientImageId, string sproc)
        {
            // An empty or missing result gives an empty array, never null.
            var maps = new List<PatientImageReviewMap>();

            using (DataTable dt = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, sproc,
                $"{patientImageId}"))
            {
                if ((dt != null) &&
                    (dt.Rows != null) &&
                    (dt.Rows.Count > 0))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        maps.Add(
                            GetPatientImageMap(row));
                    }
                }
            }

            return maps.ToArray();
        }

        /// <summary>
        /// Builds the patient image body model from the data row.
        /// </summary>
        /// <param name="dr">The data row from the relevant SqlConnection query.</param>
        /// <returns>
        /// A <see cref="PatientImageReviewMap" /> object based on content in the data row.
        /// </returns>
        private PatientImageReviewMap GetPatientImageMap(DataRow dr)
        {
            // The ID column is read as non-nullable int, so a NULL there throws when the row is
            // mapped.
            var patientImageReviewId = dr.Field<int>("PATIENT_IMAGE_REVIEW_ID");
            var id = dr.Field<int>("ID");
            var descriptionText = dr.Field<string>("DESCRIPTION_TEXT");

            return new PatientImageReviewMap(
                patientImageReviewId,
                id,
                descriptionText);
        }

        /// <summary>
        /// Determines whether the user has the access required to perform a review.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        ///   <c>true</c> if they are an authorized user; otherwise, <c>false</c>.
        /// </returns>
        private bool AuthorizedUser(string userId)
        {
            var registry = Helpers.GetConfigEntry("Registry");
            var userManager = new VeteransAffairs.Registries.BusinessManager.UserAccountManager(userId, registry);
            var roles = userManager.GetRoles();
            // A user with a null or empty role list is refused before any role is checked.
            if (roles == null || !roles.Any())
            {
                return false;
            }

            // These role numbers must match the role IDs returned by GetRoles; a user holding any
            // one of the five may save reviews.
            const int FACILITY_ADMIN = 4;
            const int NATIONAL_CHAMPION = 5;
            const int ENT_SYS_ADMIN = 6;
            const int SERVICE_LINE_CHAMPION = 7;
            const int DATA_ENTRY_REVIEW_VIEW = 20;

            return roles.Contains(DATA_ENTRY_REVIEW_VIEW)
                || roles.Contains(NATIONAL_CHAMPION)
                || roles.Contains(FACILITY_ADMIN)
                || roles.Contains(SERVICE_LINE_CHAMPION)
                || roles.Contains(ENT_SYS_ADMIN);
        }

        #endregion PatientImageReviewMap
    }
}
