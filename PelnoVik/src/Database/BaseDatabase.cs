/*
 * Turns SQL text into results that are lists of column-name to string dictionaries. Each public
 * method takes a fresh connection from getConnection, runs the raw query text and closes the
 * connection in finally. Nothing here calls Open, so the connection a subclass returns must
 * already be open. Every value passes through readValue, so callers only ever see strings.
 * Failures are logged and rethrown as a plain Exception whose message holds the original error
 * text. insert, update and delete share one helper.
 */
using System;
using System.Collections.Generic;
using PelnoVik.Tools;
using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace PelnoVik.Database
{
    public abstract class BaseDatabase : IDatabase
    {
        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} becomes "0AFF" and an empty
        /// array gives "".
        /// </summary>
        public static String convertBytes(byte[] bytes)
        {
            String hex = "";

            foreach (var b in bytes)
            {
                hex += b.ToString("X2");
            }

            return hex;
        }

        /// <summary>
        /// Reverses convertBytes two characters at a time, accepting either letter case. With an
        /// odd length such as "ABC", the array holds one byte and the final Substring(2, 2) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] convertStringBytes(string bytes)
        {
            byte[] bytesOut = new byte[(bytes.Length / 2)];

            for (int i = 0; i < bytes.Length; i += 2)
            {
                string hex = bytes.Substring(i, 2);
                bytesOut[i / 2] = Convert.ToByte(hex, 16);
            }

            return bytesOut;
        }

        /// <summary>
        /// Database NULL becomes "", dates use a fixed year-month-day 24-hour format, and byte
        /// arrays become hex through convertBytes. Any other type falls back to ToString under the
        /// current culture, so decimals and doubles may use a locale-specific separator.
        /// </summary>
        protected String readValue(IDataReader dataReader, int i)
        {
            if (dataReader.IsDBNull(i)) return "";
            Type type = dataReader.GetFieldType(i);

            if (type == typeof(int))
            {
                return dataReader.GetInt32(i) + "";
            }
            else if (type == typeof(String))
            {
                return dataReader.GetString(i);
            }
            else if (type == typeof(DateTime))
            {

                return dataReader.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (type == typeof(Byte[]))
            {
                return convertBytes((byte[])dataReader.GetValue(i));
            }

            return dataReader.GetValue(i) + "";

        }

        /// <summary>
        /// Holds the whole result set in memory. Two result columns with the same name make
        /// Dictionary.Add throw, and that is reported as a query failure.
        /// </summary>
        public System.Collections.Generic.List<Dictionary<string, String>> select(string query)
        {
            Debug.writeLine(query, ErrorLevel.SelectQuery, ErrorType.Database);
            List<Dictionary<String, String>> rows = new List<Dictionary<String, String>>();
            IDbConnection dbcon = getConnection();
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    Dictionary<String, String> row = new Dictionary<String, String>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), readValue(reader, i));
                    }
                    rows.Add(row);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                Debug.writeLine("Database failed executing query '" + query, ErrorLevel.FatalError, ErrorType.Database, e);
                throw new Exception("Failed Executing query: " + e);
            }
            finally
            {
                dbcon.Close();
            }
            return rows;
        }

        /// <summary>
        /// Invokes the callback synchronously once per row while the connection is still open. An
        /// exception thrown by the callback is caught and rethrown as a query failure.
        /// </summary>
        public void selectIncremental(string query, SelectIncrementalCallBack callback, Object arguments)
        {
            Debug.writeLine(query, ErrorLevel.SelectQuery, ErrorType.Database);
            IDbConnection dbcon = this.getConnection();
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    Dictionary<String, String> row = new Dictionary<String, String>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), readValue(reader, i));
                    }
                    callback(row, arguments);

                }
                reader.Close();
            }
            catch (Exception e)
            {
                Debug.writeLine("Database failed executing query '" + query, ErrorLevel.FatalError, ErrorType.Database, e);
                throw new Exception("Failed Executing query: " + e);
            }
            finally
            {
                dbcon.Close();
            }            
        }

        /// <summary>
        /// Hands rows over in lists of batchSize, then passes whatever remains. For example, 7 rows
        /// with batchSize 3 give calls with 3, 3 and 1 rows. A batchSize of 0 or less yields
        /// one-row batches, and an empty result makes no call.
        /// </summary>
        public void selectIncremental(string query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments)
        {
            Debug.writeLine(query, ErrorLevel.SelectQuery, ErrorType.Database);
            List<Dictionary<String, String>> rows = new List<Dictionary<String, String>>();
            IDbConnection dbcon = this.getConnection();
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    Dictionary<String, String> row = new Dictionary<String, String>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), readValue(reader, i));
                    }
                    rows.Add(row);
                    if (rows.Count >= batchSize)
                    {
                        callback(rows, arguments);
                        // A new list is started rather than cleared, so a callback may keep the
                        // list it was given.
                        rows = new List<Dictionary<String, String>>();
                    }

                }

                if (rows.Count > 0)
                {
                    callback(rows, arguments);
                    rows = new List<Dictionary<String, String>>();
                }

                reader.Close();
            }
            catch (Exception e)
            {
                Debug.writeLine("Database failed executing query '" + query, ErrorLevel.FatalError, ErrorType.Database, e);
                throw new Exception("Failed Executing query: " + e);
            }
            finally
            {
                dbcon.Close();
            } 
        }

        /// <summary>
        /// Returns the affected row count from ExecuteNonQuery. The base version ignores isInsert,
        /// and the three public wrappers differ only in that flag.
        /// </summary>
        protected virtual int insert(string query, bool isInsert)
        {
            Debug.writeLine(query, ErrorLevel.ModifyQuery, ErrorType.Database);
            IDbConnection dbcon = getConnection();
            int affectedRows = 0;
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                affectedRows = dbcmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Debug.writeLine("Database failed executing query '" + query, ErrorLevel.FatalError, ErrorType.Database, e);
                throw new Exception("Failed Executing query: " + e);
            }
            finally
            {
                dbcon.Close();
            }
            return affectedRows;
        }

        public int insert(string query) { return insert(query, true); }
        public int update(string query) { return insert(query, false); }

        public int delete(string query) { return insert(query, false); }
        /// <summary>
        /// Subclasses must override this, because the base null makes every query method fail.
        /// </summary>
        protected virtual IDbConnection getConnection() { return null; }

        /// <summary>
        /// Default returns the arguments unchanged.
        /// </summary>
        public virtual Object[] clean(Object[] arguments)
        { return arguments; }

        public virtual Dictionary<String, String> getJSONConnectionDetails()
        {
            return new Dictionary<String, String>();
        }

        /// <summary>
        /// These schema operations throw NotImplementedException unless a subclass overrides them.
        /// </summary>
        public virtual List<string> getTableNames()
        {
            throw new NotImplementedException();
        }

        public virtual List<DatabaseColumn> getColumns(string tableName)
        {
            throw new NotImplementedException();
        }

        public virtual void dropTable(string tableName)
        {
            throw new NotImplementedException();
        }

        public virtual void createTable(string tableName, List<DatabaseColumn> columns)
        {
            throw new NotImplementedException();
        }

    }
}
