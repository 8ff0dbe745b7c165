/*
 * Static helpers that bind SqlCe commands to the single shared connection held in GlobalCache.I
 * and then run them. AddConnectionToCache has to succeed before the execute helpers are used,
 * because each one takes command.Connection from the cache instead of opening a connection itself.
 * ReadValues copies rows into an ArrayList of object arrays, and InsertBatchValues runs lists of
 * SQL lines with optional progress display. The SqlCeEngine helpers shrink or upgrade the database
 * file named by the cached connection string.
 */
using System.Data.SqlServerCe;
using System.Collections;
using System.Collections.Generic;
using SollaVan;
using SollaVan.Business;

namespace SollaVan.Data
{
    public class Database
    {
        /// <summary>
        /// Each element of the result is an object[] holding one row in column order, with DBNull
        /// for nulls. The count is at least 1 when compared, so a rowLimit of 0 or any negative
        /// value reads every row, while a rowLimit of 1 returns at most one row.
        /// </summary>
        public static ArrayList ReadValues(SqlCeCommand command, int rowLimit)
        {
            // Command Text must be already entered in a command 

            SqlCeDataReader reader = null;

            try
            {
                ArrayList rowCollection = new ArrayList();
                int count = 0;
                command.Connection = GlobalCache.I.Connection;
                reader = command.ExecuteReader();

                if (reader != null)
                {
                    while (reader.Read())
                    {
                        count++;
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rowCollection.Add(values);
                        if (count == rowLimit)
                            break;
                    }
                }

                return rowCollection;
            }

            finally
            {
                // Runs on success and on exceptions alike, and an exception still reaches the
                // caller.
                if (reader != null)
                    reader.Close();
            }
        }
        
        /// <summary>
        /// Returns what ExecuteScalar gives: the first column of the first row, or null when there
        /// is no row.
        /// </summary>
        public static object ReadSingleValue(SqlCeCommand command)
        {
            command.Connection = GlobalCache.I.Connection;
            return command.ExecuteScalar();
        }
        
        /// <summary>
        /// Returns 0 when a connection is already cached or was just opened, and -1 when the file
        /// is not in a valid database format. Other open errors propagate. The connection is not
        /// closed here and stays in the cache for later calls.
        /// </summary>
        public static int AddConnectionToCache()
        {
            if (GlobalCache.I.Connection == null)
            {
                // create or open a database
                SqlCeConnection sqlconn = new SqlCeConnection(GlobalCache.I.ConnectionString);
                try
                {
                    sqlconn.Open();
                }
                catch (SqlCeInvalidDatabaseFormatException)
                {
                    sqlconn.Dispose();
                    return -1;
                }
                GlobalCache.I.Connection = sqlconn;
            }

            return 0;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. Exceptions are not caught here.
        /// </summary>
        public static int InsertUpdateDelete(SqlCeCommand command)
        {
            command.Connection = GlobalCache.I.Connection;

            // Execute the command
            return command.ExecuteNonQuery();

        }
        /// <summary>
        /// Runs each line as its own SQL statement. System batches skip failing lines. Other
        /// batches run in the given transaction, if any, and stop at the first failing line,
        /// report it and return false.
        /// </summary>
        internal static bool InsertBatchValues(List<string> lines, bool IsSystemSQL, System.Windows.Forms.ProgressBar progressBar, SqlCeTransaction transaction = null)
        {
            SqlCeCommand command = null;
            if (progressBar != null)
            {
                // Progress counts lines, and Value is updated every 200 lines. With 450 lines the
                // bar shows 200, then 400, and then the full bar after the loop.
                progressBar.Maximum = lines.Count;
                progressBar.Value = 0;
            }
            
            // Counts lines attempted, including lines that failed in a system batch.
            int recordCounter = 0;
            // The comment below says these tables are rebuilt on every exchange. That is why no
            // transaction is used and why one bad line is skipped without ending the load.
            if (IsSystemSQL)  //эти таблицы в БД пересоздаются при каждом обмене, поэтому для скорости обойдемся без транзакций
            {
                try
                {
                    command = new SqlCeCommand();
                    command.Connection = GlobalCache.I.Connection;
                    foreach (string line in lines)
                    {
                        command.CommandText = line;
                        recordCounter++;
                        // Only a SqlCeException is swallowed. Any other exception ends the loop
                        // and propagates after the command is disposed.
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlCeException){}
                        if (progressBar!=null && recordCounter % 200 == 0)
                            progressBar.Value = recordCounter;
                    }
                }
                finally
                {
                    command.Dispose();
                }
            }
            else
            {
                try
                {
                    command = new SqlCeCommand();
                    command.Connection = GlobalCache.I.Connection;
                    // A null transaction leaves each line outside any transaction.
                    command.Transaction = transaction;
                    foreach (string line in lines)
                    {
                        recordCounter++;
                        command.CommandText = line;
                        command.ExecuteNonQuery();
                        if (progressBar != null && recordCounter % 200 == 0)
                            progressBar.Value = recordCounter;
                    }
                }
                catch (SqlCeException ex)
                {
                    // recordCounter has already been incremented, so it is the 1-based number of
                    // the failing line.
                    System.Windows.Forms.MessageBox.Show("Ошибка в строке " + recordCounter.ToString() + "\n" + ex.ToString() + "\n" + command.CommandText);
                    command.Dispose();
                    return false;
                }
                finally
                {
                    command.Dispose();
                }
            }
            //индикатор стоял на 99 % ...
            if (progressBar != null) progressBar.Value = progressBar.Maximum;
            
            return true;
        }

        /// <summary>
        /// The caller owns the returned result set, and options decide how it can be navigated or
        /// updated.
        /// </summary>
        internal static SqlCeResultSet GetResultSet(SqlCeCommand command, ResultSetOptions options)
        {
            command.Connection = GlobalCache.I.Connection;
            return command.ExecuteResultSet(options);
        }
        /// <summary>
        /// Fills a result set that the caller created instead of returning a new one.
        /// </summary>
        internal static void GetResultSet(SqlCeCommand command, ResultSetOptions options, SqlCeResultSet resultSet)
        {
            command.Connection = GlobalCache.I.Connection;
            command.ExecuteResultSet(options, resultSet);
        }
        
        /// <summary>
        /// The caller must close the returned reader.
        /// </summary>
        internal static SqlCeDataReader GetDataReader(SqlCeCommand command)
        {
            command.Connection = GlobalCache.I.Connection;
            return command.ExecuteReader();
        }

        /// <summary>
        /// Works from the connection string rather than the cached connection. Shrink reclaims
        /// empty space in the file.
        /// </summary>
        internal static void ShrinkDatabase()
        {
            SqlCeEngine engine = new SqlCeEngine(GlobalCache.I.ConnectionString);
            engine.Shrink();
            engine.Dispose();
        }
        /// <summary>
        /// Upgrade converts the file named in the connection string to the format of the SqlCe
        /// engine in use.
        /// </summary>
        internal static void ConvertDatabase()
        {
            SqlCeEngine engine = new SqlCeEngine(GlobalCache.I.ConnectionString);
            engine.Upgrade();
            engine.Dispose();
        }
    }
}
