/*
 * Runs a named stored procedure through SqlProvider with the registry connection string and turns
 * each returned row into one string. One loader returns the DESCRIPTION_TEXT values, optionally
 * led by a caller-given prompt entry. The other returns "NAME (DESCRIPTION_TEXT)" pairs. A null or
 * empty table yields an empty list, or just the prompt entry.
 */
using System.Collections.Generic;
using System.Data;

namespace EFR_Lib
{
    public class ImagingDataRepository
    {
        private const string CONNECT_STRING_NAME = "RegistryConnectionString";

        internal static IEnumerable<string> LoadReferenceValuesDescription(string storedProcedure, string selectValueMessage = null)
        {
            IList<string> results = new List<string>();

            if (!string.IsNullOrEmpty(selectValueMessage))
            {
                // The prompt is added first so it comes before all database values. A null or
                // empty prompt is skipped.
                results.Add(selectValueMessage);
            }

            using (var dataTable = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, storedProcedure))
            {
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        results.Add(row.Field<string>("DESCRIPTION_TEXT"));
                    }
                }
            }

            return results;
        }

        internal static IEnumerable<string> LoadReferenceValuesNameWithDescription(string storedProcedure)
        {
            IList<string> results = new List<string>();

            using (var dataTable = SqlProvider.ExecuteSPDataTable(CONNECT_STRING_NAME, storedProcedure))
            {
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // For example, NAME "X" and DESCRIPTION_TEXT "Y" give "X (Y)". A null
                        // field interpolates as an empty string.
                        results.Add($"{row.Field<string>("NAME")} ({row.Field<string>("DESCRIPTION_TEXT")})");
                    }
                }
            }

            return results;
        }

    }
}
