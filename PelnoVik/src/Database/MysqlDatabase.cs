/*
 * Turns MySQL connection settings into open connections and runs inserts and schema changes
 * through them. The settings come from one of several sources: defaults in the "Mysql" config
 * section, a numbered "connection" entry whose value names another config section, or explicit
 * constructor arguments. Every constructor ends by logging the chosen server, port, user and
 * database, but not the password. getConnection opens a fresh connection from the current fields
 * on each call, and insert uses it and closes it. createTable and dropTable build their statements
 * with backtick-quoted names and hand them to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVik.Tools;
using MySql.Data.MySqlClient;
using System.Data;

namespace PelnoVik.Database
{
    public class MysqlDatabase : BaseDatabase,IDatabase
    {
        /// <summary>
        /// Starting values for the fields. The constructors pass each field's current value as the
        /// third argument to Config.get, so these are what reach that call when nothing has
        /// overwritten them yet.
        /// </summary>
        protected string server = "localhost";
        protected ushort port = 3306;
        protected string username = "root";
        protected string password = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Stays empty unless a constructor argument or a config entry supplies a database name.
        /// </summary>
        protected string database = "";

        /// <summary>
        /// Server, port and credentials are read from the Mysql config section, but the database
        /// name comes only from the argument; no "database" key is read here.
        /// </summary>
        public MysqlDatabase(string database)
        {
            //defaults
            server = Config.get("Mysql", "server", server);
            port = Config.get("Mysql", "port", port);
            username = Config.get("Mysql", "username", username);
            password = Config.get("Mysql", "password", password);

            //setup database and log
            this.database = database;
            logConnectionSettings();
        }
        /// <summary>
        /// Reads all five settings from the Mysql config section, including the database name.
        /// </summary>
        public MysqlDatabase()
        {
            //defaults
            server = Config.get("Mysql", "server", server);
            port = Config.get("Mysql", "port", port);
            username = Config.get("Mysql", "username", username);
            password = Config.get("Mysql", "password", password);
            database = Config.get("Mysql", "database", database);
            logConnectionSettings();


        }
        /// <summary>
        /// All settings come from the section that the Mysql entry "connection&lt;id&gt;" names. If
        /// that entry is missing, the call throws.
        /// </summary>
        public MysqlDatabase(int connectionId)
        {
            setupUsingConnectionId(connectionId);
            logConnectionSettings();
        }
        public MysqlDatabase(int connectionId,string database)
        {
            // The section lookup runs first, so the database argument set next replaces whatever
            // name that section gave; in the reverse order the section's value would win.
            setupUsingConnectionId(connectionId);
            this.database = database;
            logConnectionSettings();
        }
        public MysqlDatabase(string username, string password, string database)
        {
            
            // Only server and port come from config; the credentials and database come from the
            // arguments.
            server = Config.get("Mysql", "server", server);
            port = Config.get("Mysql", "port", port);
            this.username = username;
            this.password = password;
            this.database = database;

            logConnectionSettings();


        }
        /// <summary>
        /// Takes every setting from the arguments and reads nothing from config.
        /// </summary>
        public MysqlDatabase(string server,ushort port,string username,string password,string database)
        {
            this.server = server;
            this.port = port;
            this.username = username;
            this.password = password;
            this.database = database;
            logConnectionSettings();


        }


        /// <summary>
        /// Two-step lookup. For example, connectionId 2 reads key "connection2" in section Mysql,
        /// and that value names a second section from which the five settings are read. The
        /// fallbacks are the field initialisers, because both callers run this before setting
        /// anything else.
        /// </summary>
        protected void setupUsingConnectionId(int connectionId)
        {
            string connectionSetting = "connection" + connectionId.ToString();

            //throw errror if connection setting doesnt exist
            if (!Config.has("Mysql", connectionSetting))
            {
                Debug.writeLine("Code attempting to configure based upon connection id '" + connectionId.ToString() + "' which doesnt exist in config.", ErrorLevel.FatalError, ErrorType.Database);
                throw new Exception("Fatal Error: Cannot configure database");
            }

            string databaseNickname = Config.get("Mysql", connectionSetting, "");

            server = Config.get(databaseNickname, "server", server);
            port = Config.get(databaseNickname, "port", port);
            username = Config.get(databaseNickname, "username", username);
            password = Config.get(databaseNickname, "password", password);
            database = Config.get(databaseNickname, "database", database);

        }
        /// <summary>
        /// Logs server:port, user name and database at Notice level; the password is left out.
        /// </summary>
        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MySql database connection", ErrorLevel.Notice, ErrorType.Database);
            Debug.writeLine("Server: " + server + ":" + port.ToString(), ErrorLevel.Notice, ErrorType.Database);
            Debug.writeLine("Credentials: " + username, ErrorLevel.Notice, ErrorType.Database);
            Debug.writeLine("Database: " + database, ErrorLevel.Notice, ErrorType.Database);

        }

        /// <summary>
        /// Returns a connection that is already open and belongs to the caller, who must close it.
        /// If building or opening fails, a partly made connection is disposed and the target
        /// (without the password) is logged as fatal. A new exception carrying the original
        /// exception's text is then thrown, so a null connection is never returned.
        /// </summary>
        protected override IDbConnection getConnection()
        {
            MySqlConnection c = null;
            try
            {
                var builder = new MySqlConnectionStringBuilder();
                builder.Server = server;
                builder.Port = port;
                builder.Database = database;
                builder.UserID = username;
                builder.Password = password;

                c = new MySqlConnection(builder.ToString());
                c.Open();

            }
            catch (Exception ex)
            {
                if (c != null) c.Dispose();
                string errorString = "Failed opening Mysql connection (" +
                    server + ":" + port.ToString() + " " +
                    username + " " +
                    database + ") ";
                Debug.writeLine(errorString, PelnoVik.Tools.ErrorLevel.FatalError, PelnoVik.Tools.ErrorType.Database, ex);

                throw new Exception("Failed opening Mysql Database" + ex.ToString());
            
            }
            return c;
        }


        /// <summary>
        /// Returns a new array in the same order. Each element whose exact type is string is passed
        /// through MySqlHelper.EscapeString; every other element is copied unchanged. A null
        /// element makes GetType throw a NullReferenceException.
        /// </summary>
        public override object[] clean(object[] arguments)
        {
            List<object> cleanedArguments = new List<object>();
            foreach (object o in arguments)
            {
                if (o.GetType() == typeof(string))
                {
                    string s = (string)o;

                    s = MySqlHelper.EscapeString(s);

                    cleanedArguments.Add(s);
                }
                else
                {
                    cleanedArguments.Add(o);
                }

            }
            return cleanedArguments.ToArray();
        }


        /// <summary>
        /// Runs one statement on its own connection and returns the id MySQL generated for it. The
        /// isInsert argument is not read here. The connection is closed in finally whether the
        /// statement succeeds or fails. Failures are logged as fatal and rethrown wrapped in a new
        /// exception.
        /// </summary>
        protected override int insert(string query,bool isInsert)
        {
            Debug.writeLine("Running Insert query '" + query + "' ", ErrorLevel.Information, ErrorType.Database);
            IDbConnection c = getConnection();

            int insertionId = 0;
            try
            {
                IDbCommand cmd = c.CreateCommand();
                // The cast holds because getConnection creates a MySqlConnection, and it is needed
                // to reach LastInsertedId.
                MySqlCommand mySqlCommand = (MySqlCommand)cmd;
                cmd.CommandText = query;

                cmd.ExecuteNonQuery();
                // LastInsertedId is a long; the explicit cast to int drops the high bits for ids
                // above int.MaxValue unless the project enables checked arithmetic.
                insertionId = (int)mySqlCommand.LastInsertedId;

            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query + "' ", PelnoVik.Tools.ErrorLevel.FatalError, PelnoVik.Tools.ErrorType.Database, ex);
                throw new Exception("Failed Executing query: " + ex.ToString());
            }
            finally
            {
                c.Close();
            }

            return insertionId;

        }

        /// <summary>
        /// Returns the connection settings as string pairs under fixed keys; "type" is always
        /// "mysql" and the port is its decimal text.
        /// </summary>
        public override Dictionary<string, string> getJSONConnectionDetails()
        {
            var dict = new Dictionary<string, string>();
            dict.Add("type", "mysql");
            dict.Add("username", username);
            dict.Add("password", password);
            dict.Add("database", database);
            dict.Add("server", server);
            dict.Add("port", port.ToString());
            return dict;
        }

        /// <summary>
        /// Each column type maps to one fixed MySQL type; for example, COLUMNTYPE_DECIMAL becomes
        /// DECIMAL(8,4), which is 8 digits in total with 4 after the point. Any other enum value
        /// throws before a query is built.
        /// </summary>
        private string getMysqlType(DatabaseColumn.ColumnType columnType)
        {
            switch (columnType)
            {
                case DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN:
                    return "TINYINT(1)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DATE:
                    return "DATE";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DATETIME:
                    return "DATETIME";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL:
                    return "DECIMAL(8,4)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER:
                    return "MEDIUMINT(9)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_STRING:
                    return "VARCHAR(255)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_TIME:
                    return "TIME";
                default:
                    throw new Exception("Unknown type");

            }

        }

        public override void dropTable(string tableName)
        {
            // IF EXISTS makes dropping a missing table succeed without an error.
            string query = "DROP TABLE IF EXISTS " + quoteIdentifier(tableName) + ";";
            update(query);
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so a`b becomes `a``b` and
        /// stays one identifier.
        /// </summary>
        private static string quoteIdentifier(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
        /// <summary>
        /// Every column is created nullable. For example, table t with columns id INTEGER and name
        /// STRING gives CREATE TABLE `t` (`id` MEDIUMINT(9) NULL\r\n,`name` VARCHAR(255) NULL\r\n).
        /// A column of unknown type throws before update is called.
        /// </summary>
        public override void createTable(string tableName, List<DatabaseColumn> columns)
        {
            List<string> columnSchema = new List<string>();
            foreach (var column in columns)
            {
                 string type = getMysqlType(column.type);
                columnSchema.Add(quoteIdentifier(column.name)+" "+type+" NULL\r\n");
            }

            string joinedColumns = string.Join(",", columnSchema.ToArray());
            string query = "CREATE TABLE " + quoteIdentifier(tableName) + " ("+joinedColumns+")";
            update(query);

        }


    }
}
