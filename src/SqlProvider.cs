using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace EFR_Lib
{
    [Serializable]
    public static class SqlProvider
    {
        /// <summary>
        /// Performs the requested update.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public int PerformUpdate(string connName, string spName, params Object[] values)
        {
            // A null connName throws here instead of returning -1; only an empty name gives -1.
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);
                // Create the stored procedure command
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);

                // The result is the number of rows affected as the database reports it, and may be
                // -1 when the procedure turns off row counting.
                return db.ExecuteNonQuery(sc);
            }
            else
                return -1;
        }

        /// <summary>
        /// Performs the requested insert.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public int PerformInsert(string connName, string spName, params Object[] values)
        {
            // -1 stays the result for an empty connection name; otherwise this holds the
            // affected-row count, not a generated key.
            int id = -1;
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);

                // Create the stored procedure command
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);
                id = db.ExecuteNonQuery(sc);
            }
            return id;
        }

        /// <summary>
        /// Performs the requested delete.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public int PerformDelete(string connName, string spName, params Object[] values)
        {
            // As with inserts, -1 means no call was made for an empty name; otherwise this holds
            // the affected-row count.
            int id = -1;
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);            
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);
                id = db.ExecuteNonQuery(sc);
            }
            return id;
        }

        /// <summary>
        /// Executes the sp dataset.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public DataSet ExecuteSPDataset(string connName, string spName, params Object[] values)
        {
            // Callers must handle null: it is returned for an empty connection name instead of an
            // empty DataSet.
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);
                // Create the stored procedure command
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);
                //Return us the dataset
                return db.ExecuteDataSet(sc);
            }
            else
                return null;
        }
        
        /// <summary>
        /// Executes the sp data table.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public DataTable ExecuteSPDataTable(string connName, string spName, params Object[] values)
        {
            // Starts as an empty table so callers always get a non-null result, even with no
            // connection name or no result sets.
            DataTable dt = new DataTable();

            // Unlike the other methods, this check also lets a null connName through without
            // throwing.
            if (!string.IsNullOrEmpty(connName))
            {
                // Disposing the DataSet leaves the returned first table still usable; later result
                // sets are dropped.
                using (DataSet ds = ExecuteSPDataset(connName, spName, values))
                {
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        dt = ds.Tables[0];
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Executes the sp reader.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public SqlDataReader ExecuteSPReader(string connName, string spName, params Object[] values)
        {
            // Null is returned for an empty connection name, so callers must check before reading.
            SqlDataReader dr = null;
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);
                // Create the stored procedure command
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);
                //Return us the reader
                dr = (SqlDataReader)db.ExecuteReader(sc);
            }
            return dr;
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="connName">Name of the conn.</param>
        /// <param name="spName">Name of the sp.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        static public object ExecuteScalar(string connName, string spName, params Object[] values)
        {
            // Null means no call was made; a DBNull or null from the procedure can also come back,
            // so a null result does not by itself show which case happened.
            object result = null;
            if (connName.Length > 0)
            {
                // Create the database object
                Database db = DatabaseFactory.CreateDatabase(connName);
                // Create the stored procedure command
                System.Data.Common.DbCommand sc = db.GetStoredProcCommand(spName, values);
                //Return us the scalar value
                result = db.ExecuteScalar(sc);
            }
            return result;
        }
    }
}
