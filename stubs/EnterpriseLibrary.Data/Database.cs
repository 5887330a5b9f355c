// Stand-in for the outside data-access block Microsoft.Practices.EnterpriseLibrary.Data:
// Database builds stored procedure commands and runs them over System.Data.SqlClient, one
// connection per call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        // Lists the input parameters of a procedure in declaration order. It reads the standard
        // INFORMATION_SCHEMA views (lower-case names and LOWER() so the same text runs on SQL
        // Server and, behind the SQL Server stand-in, on PostgreSQL). Names may come back with
        // or without the leading '@'.
        private const string ParameterQuery =
            "SELECT CAST(p.parameter_name AS varchar(128)) AS parameter_name, " +
            "CAST(p.data_type AS varchar(128)) AS data_type, " +
            "CAST(p.parameter_mode AS varchar(10)) AS parameter_mode " +
            "FROM information_schema.parameters p " +
            "JOIN information_schema.routines r " +
            "ON r.specific_schema = p.specific_schema AND r.specific_name = p.specific_name " +
            "WHERE lower(r.routine_schema) = lower(@schema) AND lower(r.routine_name) = lower(@name) " +
            "AND p.parameter_mode IN ('IN', 'INOUT') " +
            "ORDER BY p.ordinal_position";

        public Database(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        // Like the real block, the procedure's parameters are found on the server and the values
        // are given to them in order; the number of values must equal the number of parameters.
        // Each parameter gets the server's type, so a value such as "42" goes out as an int to an
        // int parameter; a null value is sent as DBNull.
        public virtual DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            var command = new SqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
            List<SqlParameter> parameters = DiscoverParameters(storedProcedureName);
            int count = parameterValues == null ? 0 : parameterValues.Length;
            if (parameters.Count != count)
            {
                throw new InvalidOperationException(string.Format(
                    "The number of parameters does not match number of values for stored procedure {0} ({1} parameters, {2} values).",
                    storedProcedureName, parameters.Count, count));
            }
            for (int i = 0; i < count; i++)
            {
                parameters[i].Value = parameterValues[i] ?? DBNull.Value;
                command.Parameters.Add(parameters[i]);
            }
            return command;
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (SqlConnection connection = Open())
            {
                command.Connection = connection;
                return command.ExecuteNonQuery();
            }
        }

        // One DataTable per result set, named Table, Table1, ...
        public DataSet ExecuteDataSet(DbCommand command)
        {
            using (SqlConnection connection = Open())
            {
                command.Connection = connection;
                var dataSet = new DataSet();
                using (var adapter = new SqlDataAdapter((SqlCommand)command))
                {
                    adapter.Fill(dataSet);
                }
                return dataSet;
            }
        }

        // Returns the SqlDataReader itself; closing it closes its connection.
        public IDataReader ExecuteReader(DbCommand command)
        {
            SqlConnection connection = Open();
            try
            {
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (SqlConnection connection = Open())
            {
                command.Connection = connection;
                return command.ExecuteScalar();
            }
        }

        private SqlConnection Open()
        {
            var connection = new SqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private List<SqlParameter> DiscoverParameters(string storedProcedureName)
        {
            // "EFR.usp_Name", "[EFR].[usp_Name]" or "usp_Name" (schema dbo).
            string[] parts = storedProcedureName.Split('.');
            string name = Unquote(parts[parts.Length - 1]);
            string schema = parts.Length > 1 ? Unquote(parts[parts.Length - 2]) : "dbo";

            var parameters = new List<SqlParameter>();
            using (SqlConnection connection = Open())
            using (var query = new SqlCommand(ParameterQuery, connection))
            {
                query.Parameters.Add("@schema", SqlDbType.NVarChar, 128).Value = schema;
                query.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = name;
                using (SqlDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string parameterName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        if (string.IsNullOrEmpty(parameterName))
                        {
                            throw new InvalidOperationException(string.Format(
                                "Stored procedure {0} has a parameter without a name.", storedProcedureName));
                        }
                        var parameter = new SqlParameter { ParameterName = "@" + parameterName.TrimStart('@') };
                        SqlDbType? type = MapType(reader.IsDBNull(1) ? null : reader.GetString(1));
                        if (type.HasValue)
                        {
                            parameter.SqlDbType = type.Value;
                        }
                        parameter.Direction = string.Equals(reader.GetString(2), "INOUT", StringComparison.OrdinalIgnoreCase)
                            ? ParameterDirection.InputOutput
                            : ParameterDirection.Input;
                        parameters.Add(parameter);
                    }
                }
            }
            return parameters;
        }

        private static string Unquote(string part)
        {
            return part.Trim().Trim('[', ']', '"');
        }

        // Type names of SQL Server and of PostgreSQL; any other type is left to be inferred from
        // the value.
        private static SqlDbType? MapType(string dataType)
        {
            switch ((dataType ?? string.Empty).ToLowerInvariant())
            {
                case "int":
                case "integer":
                    return SqlDbType.Int;
                case "bigint":
                    return SqlDbType.BigInt;
                case "smallint":
                    return SqlDbType.SmallInt;
                case "tinyint":
                    return SqlDbType.TinyInt;
                case "bit":
                case "boolean":
                    return SqlDbType.Bit;
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "character":
                case "character varying":
                    return SqlDbType.NVarChar;
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "timestamp without time zone":
                    return SqlDbType.DateTime;
                case "date":
                    return SqlDbType.Date;
                case "decimal":
                case "numeric":
                    return SqlDbType.Decimal;
                case "float":
                case "double precision":
                    return SqlDbType.Float;
                case "real":
                    return SqlDbType.Real;
                case "uniqueidentifier":
                case "uuid":
                    return SqlDbType.UniqueIdentifier;
                case "varbinary":
                case "bytea":
                    return SqlDbType.VarBinary;
                default:
                    return null;
            }
        }
    }
}
