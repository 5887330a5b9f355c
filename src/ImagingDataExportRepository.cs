/*
 * Builds a flat export table with one row per patient from a stored procedure that returns
 * summary, detail, body-part and reason tables. The static constructor loads the reference lists
 * of body parts and reasons once per process. GetImagingDataExport fills the dataset and writes
 * each patient's matching detail rows into that patient's summary row. Each image gets columns
 * prefixed IMG_1, IMG_2 and so on, plus one "0"/"1" column per body part and reason. The summary
 * table, altered in place, is returned.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EFR_Lib
{
    public class ImagingDataExportRepository
    {
        // these columns are ignored because they are not needed in image level details
        private static IReadOnlyList<string> _ignoreColumns = new List<string> { "PATIENT_ID", "PATIENT_ICN", "PATIENT_IMAGE_ID" };

        // body parts imaged, image reasons
        private static readonly IList<string> _stdImageBodyParts = new List<string>();
        /// <summary>
        /// Both lists are static and shared by all instances. They are filled once by the static
        /// constructor, and each entry becomes a column-name suffix for every image.
        /// </summary>
        private static readonly IList<string> _stdImageReasons = new List<string>();

        private const string CONNECT_STRING_NAME = "RegistryConnectionString";
        private const string SP_IMAGE_DATA_EXPORT = "EFR.usp_ImageDataExport";
        private const string SP_IMAGE_DATA_EXPORT_REFERENCE_DATA = "EFR.usp_ImageDataExportReferenceData";

        // resultset returned by the stored procedure is a table collection. these enums name the table indexes
        // so that the data for each table can be customized. changes to stored procedure resultsets may require
        // change to these enums
        private enum ImageReportDataSetTable
        {
            /// <summary>
            /// These values are positions in DataSet.Tables, so they must follow the order of the
            /// procedure's result sets.
            /// </summary>
            Summary = 0,
            Details,
            BodyPartsImaged,
            ImagingReasons
        }

        private enum ImageReportReferenceDataSetTable
        {
            BodyPartsImaged = 0,
            ImagingReasons
        }

        /// <summary>
        /// This runs once, before the type is first used. If the database call fails, it surfaces
        /// as a TypeInitializationException, and every later use of the type throws the same
        /// exception.
        /// </summary>
        static ImagingDataExportRepository()
        {
            GetReferenceData();
        }

        private static void GetReferenceData()
        {
            using (var dataSet = GetReferenceImageDataSet())
            {
                // Table 0 holds body parts and table 1 holds reasons. Only the DESCRIPTION_TEXT
                // column is read from each.
                foreach (DataRow r in dataSet.Tables[(int) ImageReportReferenceDataSetTable.BodyPartsImaged].Rows)
                {
                    _stdImageBodyParts.Add(r.Field<string>("DESCRIPTION_TEXT"));
                }

                foreach (DataRow r in dataSet.Tables[(int) ImageReportReferenceDataSetTable.ImagingReasons].Rows)
                {
                    _stdImageReasons.Add(r.Field<string>("DESCRIPTION_TEXT"));
                }
            }
        }

        private static DataSet GetReferenceImageDataSet()
        {
            return GetDataSet(SP_IMAGE_DATA_EXPORT_REFERENCE_DATA);
        }

        internal DataTable GetImagingDataExport()
        {
            var imageDataSet = GetImageDataSet();
            return ConvertDataSetToResultTable(imageDataSet);
        }

        private DataSet GetImageDataSet()
        {
            return GetDataSet(SP_IMAGE_DATA_EXPORT);
        }

        private static DataSet GetDataSet(string storedProcedureName)
        {
            var ds = new DataSet();
            // The connection string is looked up by name in the application configuration on every
            // call. The entry must exist, or the indexer returns null and reading ConnectionString
            // throws.
            var connStr = ConfigurationManager.ConnectionStrings[CONNECT_STRING_NAME].ConnectionString;
            
            using (var conn = new SqlConnection(connStr))
            {
                using (var cmd = new SqlCommand(storedProcedureName, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    conn.Open();
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        // Fill adds one DataTable per result set, in the order returned, which is
                        // what the enum indexes rely on.
                        da.Fill(ds);
                    }

                    conn.Close();
                }
            }

            return ds;
        }

        // the resultset from stored proc is translated to a different format to allow grouping of images according to
        // patient. this is also done to support grid binding
        private DataTable ConvertDataSetToResultTable(DataSet imageDataSet)
        {
            // Columns and values are added straight into the summary table, which becomes the
            // returned result.
            GetImageDetails(imageDataSet.Tables[(int)ImageReportDataSetTable.Summary], imageDataSet);

            // PATIENT_ID is removed only after the pivot because GetImageDetails needs it to match
            // detail rows.
            imageDataSet.Tables[(int)ImageReportDataSetTable.Summary].Columns.Remove("PATIENT_ID");
            return imageDataSet.Tables[(int) ImageReportDataSetTable.Summary];
        }

        private void GetImageDetails(DataTable resultTable, DataSet imageDataSet)
        {
            var imageDetails = imageDataSet.Tables[(int) ImageReportDataSetTable.Details];

            foreach (var summaryRow in resultTable.Rows)
            {
                var patientId = ((DataRow)summaryRow).Field<int>("PATIENT_ID");

                // to name the grouped image records
                var imageKeyCnt = 1;

                foreach (var detailsRow in imageDetails.Rows)
                {
                    if (((DataRow)detailsRow).Field<int>("PATIENT_ID") != patientId) continue;

                    var patientImageId = ((DataRow)detailsRow).Field<int>("PATIENT_IMAGE_ID");

                    // grouping of image records is marked by an increasing int
                    string iKey = "IMG_" + imageKeyCnt++.ToString();

                    foreach (DataColumn column in imageDetails.Columns)
                    {
                        // The ID columns are left out of the output. PATIENT_IMAGE_ID is still
                        // read above to match body parts and reasons.
                        if (_ignoreColumns.Contains(column.ColumnName)) continue;

                        var imgColName = iKey + "_" + column.ColumnName;

                        if (!resultTable.Columns.Contains(imgColName))
                        {
                            // A new column takes the data type of its source detail column. It is
                            // created the first time any patient reaches that image number.
                            resultTable.Columns.Add(imgColName, column.DataType);
                        }

                        var imgRow = (DataRow)summaryRow;
                        var detRow = (DataRow)detailsRow;

                        imgRow[imgColName] = detRow[column.ColumnName];
                    }

                    // Body parts and reasons are matched to this image by PATIENT_IMAGE_ID, not by
                    // patient.
                    GetBodyPartsImaged(resultTable, imageDataSet.Tables[(int) ImageReportDataSetTable.BodyPartsImaged], (DataRow)summaryRow, iKey, patientImageId);
                    GetImagingReasons(resultTable, imageDataSet.Tables[(int) ImageReportDataSetTable.ImagingReasons], (DataRow) summaryRow, iKey, patientImageId);
                }
            }
        }

        private void GetBodyPartsImaged(DataTable resultTable, DataTable bodyPartsImagedTable, DataRow resultRow, string image, int patientImageId)
        {
            // Every reference body part first gets "0" for this image, so the layout holds even
            // with no matches. For example, with reference list Arm, Leg and an image showing Leg,
            // IMG_1_Arm is "0" and IMG_1_Leg becomes "1".
            foreach (var bodyPart in _stdImageBodyParts)
            {
                var columnName = image + "_" + bodyPart;

                if (!resultTable.Columns.Contains(columnName))
                {
                    resultTable.Columns.Add(columnName, typeof(string));
                }

                resultRow[columnName] = "0";
            }

            foreach (var row in bodyPartsImagedTable.Rows)
            {
                var r = (DataRow) row;

                if (r.Field<int>("PATIENT_IMAGE_ID") == patientImageId)
                {
                    // A body part not in the reference list (added since the list was loaded) gets
                    // its column here.
                    var columnName = image + "_" + r.Field<string>("BODY_PART_IMAGED");

                    // A column added here exists only from this point on. Rows that never match it
                    // keep DBNull rather than "0".
                    if (!resultTable.Columns.Contains(columnName))
                    {
                        resultTable.Columns.Add(columnName, typeof(string));
                    }

                    resultRow[columnName] = "1";
                }
            }
        }

        private void GetImagingReasons(DataTable resultTable, DataTable imagingReasonsTable, DataRow resultRow, string image, int patientImageId)
        {
            // Reasons follow the same pattern: "0" for each reference reason, then "1" for every
            // reason row whose PATIENT_IMAGE_ID matches the image.
            foreach (var reason in _stdImageReasons)
            {
                var columnName = image + "_" + reason;

                if (!resultTable.Columns.Contains(columnName))
                {
                    resultTable.Columns.Add(columnName, typeof(string));
                }

                resultRow[columnName] = "0";
            }

            foreach (var row in imagingReasonsTable.Rows)
            {
                var r = (DataRow)row;

                if (r.Field<int>("PATIENT_IMAGE_ID") == patientImageId)
                {
                    // A reason not in the reference list (added since the list was loaded) gets
                    // its column here.
                    var columnName = image + "_" + r.Field<string>("IMAGE_REASON");

                    if (!resultTable.Columns.Contains(columnName))
                    {
                        resultTable.Columns.Add(columnName, typeof(string));
                    }

                    resultRow[columnName] = "1";
                }
            }
        }
    }
}
