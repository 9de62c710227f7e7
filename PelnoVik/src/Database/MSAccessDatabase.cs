using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using PelnoVik.Tools;

namespace PelnoVik.Database
{
    /// <summary>
    /// Access implementation of IDatabase. The column schema is read once per instance and cached,
    /// so tables changed after the first schema call are not seen by this object.
    /// </summary>
    public class MSAccessDatabase : BaseDatabase,IDatabase
    {
        protected string password = null;
        protected string database = "test.mdb";
        protected Dictionary<string, List<DatabaseColumn>> schema = null;
        #region Constructors
        /// <summary>
        /// Both values come from the "MSAccess" config section, falling back to no password and
        /// "test.mdb" when the keys are absent.
        /// </summary>
        public MSAccessDatabase()
        {
            password = Config.get("MSAccess", "password", password);
            database = Config.get("MSAccess", "database", database);
        }
        public MSAccessDatabase(string database)
        {
            password = Config.get("MSAccess", "password", password);
            this.database = database;
        }
        /// <summary>
        /// Only password and database are set here, each falling back to its field default when the
        /// named section lacks it.
        /// </summary>
        public MSAccessDatabase(int connectionId)
        {
            setupUsingConnectionId(connectionId);
        }
        public MSAccessDatabase(int connectionId, string database)
        {
            setupUsingConnectionId(connectionId);
            this.database = database;
        }
        public MSAccessDatabase(string password,string database)
        {
            this.password = password;
            this.database = database;
        }
        /// <summary>
        /// The connection id selects a config key "connectionN" in the MSAccess section; its value
        /// names another section holding the password and database keys.
        /// </summary>
        protected void setupUsingConnectionId(int connectionId)
        {
            //Find hostname based upon connection id
            string configString = "connection" + connectionId.ToString();
            // A missing key is logged as fatal and thrown rather than silently using the defaults.
            if (!Config.has("MSAccess", configString))
            {
                Debug.writeLine("Code attempting to configure based upon connection id '" + connectionId.ToString() + "' which doesnt exist in config.",
                    ErrorLevel.FatalError, ErrorType.Database);
                throw new Exception("Fatal Error: Cannot configure database");
            }
            string configSection = Config.get("MSAccess", configString, "");

            //Load the sections from the configuration file:
            password = Config.get(configSection, "password", password);
            database = Config.get(configSection, "database", database);


        }
        #endregion
        #region Core Functions

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MSAccess database connection", ErrorLevel.Notice);
            Debug.writeLine("Database: " + database, ErrorLevel.Notice);
            Debug.writeLine("Credentials: " + (password != null ? "(set)" : "(none)"), ErrorLevel.Notice);
        }
        protected override System.Data.IDbConnection getConnection()
        {
            OleDbConnection myConnection = null;
            try
            {
                //Saw these settings on: http://stackoverflow.com/questions/562261/c-sharp-connecting-to-a-ms-access-microsoft-jet-database-odbc
                FileInfo info = new FileInfo(database);
                string connString = "";
                // The provider is chosen by file extension, compared lower-case: Jet for .mdb, ACE
                // for .accdb. Any other extension leaves an empty connection string, so Open fails
                // and the catch below rethrows.
                if (info.Extension.ToLower() == ".mdb")
                    connString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.database + ";";
                else if(info.Extension.ToLower() == ".accdb")
                    connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + this.database + ";";
                else
                    connString = "";

                // A null password leaves the Password key out entirely; an empty string still
                // appends it.
                if (password != null)
                    connString += "Password=" + password + ";";
                // The returned connection is open; the caller owns it and must close it.
                myConnection = new OleDbConnection(connString);
                myConnection.Open();
            }
            catch (Exception e)
            {
                if (myConnection != null) myConnection.Dispose();
                Debug.writeLine("Failed opening MSAccess connection (" + this.database + ") ", 
                    ErrorLevel.FatalError, ErrorType.Database, e); 
                throw new Exception("Failed opening Mysql Database: " + e.ToString());
            }



            return myConnection;
        }
        /// <summary>
        /// Doubles single and double quotes in string arguments only, so "O'Neil" becomes
        /// "O''Neil". Non-string values, including null, pass through unchanged and in their
        /// original positions.
        /// </summary>
        public override object[] clean(object[] arguments)
        {
            List<object> output = new List<object>();
            foreach (object o in arguments)
            {
                if (o != null && o.GetType() == typeof(string))
                {
                    string escaped = ((string)o).Replace("'", "''");
                    escaped = escaped.Replace("\"", "\"\"");
                    output.Add(escaped);
                }
                else
                {
                    output.Add(o);
                }
            }
            return output.ToArray();
        }
        /// <summary>
        /// Returns a new dictionary each call; the password value is null when none was configured.
        /// </summary>
        public override Dictionary<string, string> getJSONConnectionDetails()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            output.Add("type", "access");
            output.Add("password", password);
            output.Add("database", database);
            return output;
        }
        /// <summary>
        /// Maps the numeric DATA_TYPE text from the OLE DB column schema to a library column type.
        /// Any code not listed here throws, so one column of an unlisted type makes buildSchema
        /// fail for the whole database.
        /// </summary>
        protected DatabaseColumn.ColumnType getColumnType(string accessType)
        {
            switch (accessType)
            {
                case "2": return DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER; //int
                case "3": return DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER; //int
                case "4": return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL; //decimal
                case "5": return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL; //decimal
                case "6": return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL; //decimal
                case "7": return DatabaseColumn.ColumnType.COLUMNTYPE_DATE; //date
                case "11": return DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN; //boolean
                case "130": return DatabaseColumn.ColumnType.COLUMNTYPE_STRING; //string
            }

            throw new Exception("Unknown access type '" + accessType + "'");
        }
        /// <summary>
        /// Builds the table-to-columns map at most once; later calls return at once while schema is
        /// non-null.
        /// </summary>
        private void buildSchema()
        {
            if (schema != null)
                return;
            //Good primer on this: http://www.codeproject.com/Articles/11203/Get-Data-Types-from-an-MS-Access-Database
            OleDbConnection conn = (OleDbConnection)getConnection();
            DataTable columnsSchema=conn.GetSchema("Columns");
            conn.Close();
            // Column positions in the schema table are looked up by name rather than assumed, and
            // the scan stops once all four are found. If one is missing its index stays -1 and row
            // indexing below throws.
            int tableNameIndex = -1;
            int columnNameIndex = -1;
            int columnTypeIndex = -1;
            int columnOrdinalIndex = -1;
            for (int i=0;i<columnsSchema.Columns.Count;i++)
            {
                DataColumn col = columnsSchema.Columns[i];
                if (col.ColumnName == "TABLE_NAME")
                    tableNameIndex = i;
                if (col.ColumnName == "COLUMN_NAME")
                    columnNameIndex = i;
                if (col.ColumnName == "DATA_TYPE")
                    columnTypeIndex = i;
                if (col.ColumnName == "ORDINAL_POSITION")
                    columnOrdinalIndex = i;

                if (tableNameIndex != -1 && columnNameIndex != -1 && columnTypeIndex!=-1 && columnOrdinalIndex!=-1)
                    break;
            }

            //Populate the underlying schema object for this database through a pretty massive hack
            //Would have preferred a better method, but saw no other way of doing this that was database portable:
            schema = new Dictionary<string, List<DatabaseColumn>>();        
            // Each row of the "Columns" schema is one column of one table; tables appear the first
            // time one of their columns is seen.
            foreach (DataRow row in columnsSchema.Rows)
            {
                string tableName = row[tableNameIndex].ToString();

                //System tables tend to start with syschema - MS access seems to start them with MSys
                //I dont know how 'true' this is for all MS Access databases - but it is true for the ones I have
                if (tableName.StartsWith("MSys"))
                    continue;

                string columnName = row[columnNameIndex].ToString();
                string columnDataTypeText = row[columnTypeIndex].ToString();
                DatabaseColumn.ColumnType columnType = getColumnType(columnDataTypeText);
                string columnOrdinal = row[columnOrdinalIndex].ToString();

                if (!schema.ContainsKey(tableName))
                    schema.Add(tableName, new List<DatabaseColumn>());
                // ORDINAL_POSITION is parsed as an int, so an empty or non-numeric value throws
                // here.
                schema[tableName].Add(new DatabaseColumn(columnName, columnType, int.Parse(columnOrdinal)));

            }
            foreach(string tableName in schema.Keys)
            {
                // A throwaway DatabaseColumn serves as the comparer, putting each table's columns
                // in ordinal order.
                schema[tableName].Sort(new DatabaseColumn("",DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN,0));
            }
        }
        public override List<string> getTableNames()
        {
            buildSchema();
            return schema.Keys.ToList();
        }
        /// <summary>
        /// An unknown table name yields a new empty list, not null. A known name returns the cached
        /// list itself, so changes to it alter the schema.
        /// </summary>
        public override List<DatabaseColumn> getColumns(string tableName)
        {
            buildSchema();
            if (schema.ContainsKey(tableName))
                return schema[tableName];
            else
                return new List<DatabaseColumn>();
        }
        #endregion
        #region Query Functions
        //All functions are pretty heavily reused in this file.  This is intentional and was done to allow
        //self-documentation and future extensions for items that may be database specific (though all would be reasonably common between
        //MS SQL, Mysql and SQLite).

        //The reason package, 'DataItem' is reused is for dual typing all data from the database as strings,
        //but allowing as and is functions.  ie: select convert(int,'1') + 1; return true;
        //This allows for SQL to handle typing of the data, but requires all input and out to be dual typed.


        //A general purpose insert, update or delete function.  Insert assumes SQL takes care of the primary key
        //update or delete are not limited to only single row changes, any sql statement can be passed
        protected override int insert(string query, bool isInsert)
        {
            // isInsert true returns the new identity value; false returns the affected-row count
            // from ExecuteNonQuery.
            Debug.writeLine(query, ErrorLevel.ModifyQuery, ErrorType.Database);
            System.Data.IDbConnection conn = getConnection();
            int rowId = 0;
            try
            {
                //Lifted while attempting to lock my Firebird databases:
                var myCommand = conn.CreateCommand();
                myCommand.CommandText = query;
                rowId = myCommand.ExecuteNonQuery();
                //Row ID lifted from: http://stackoverflow.com/questions/15180832/c-sharp-get-id-of-mysql-insert-auto-increment
                //It doesnt appear to handle multiple simutaneous inserts or different connections.
                //For these environments, it is recommended you pass a unique ID along with your data and have the database create a
                //unique ID that matches your unique ID, for your code.  Otherwise the rowId will not be 'robust'
                if (isInsert)
                {
                    // @@identity is read on the same connection right after the insert, since the
                    // value is per connection.
                    myCommand.CommandText = "select @@identity";
                    // The direct cast to int throws if the provider returns another numeric type
                    // or DBNull; the catch below then rethrows it as a generic exception.
                    rowId = (int)myCommand.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Database failed executing query '" + query,
                            ErrorLevel.FatalError, ErrorType.Database, e);
                throw new Exception("Failed Executing query: " + e.ToString());
            }
            finally
            {
                conn.Close();
            }
            return rowId;
        }
        #endregion
    }
}
