/*
 * Static logging: write and writeLine drop a message whose level bit is not set in a mask, then
 * format it and send it to each output enabled in the debugStream flags. The outputs are a log
 * file, the console, an in-memory string, the Windows event log, an HTTP logging server, and a
 * local logging.mdb database opened through the Jet OLE DB provider. setup reloads the switches
 * from the Debug config section; until it runs, the field initialisers apply. The database helpers
 * open a new connection on each call. In the database, a communication row points at a logging row
 * and a status column marks whether it has been sent to the server. The file, event log, server
 * post and database outputs each catch failures of their own write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Reflection;
using System.IO;
using System.Threading;

using System.Data;
using System.Data.OleDb;

namespace PelnoVik.Tools
{

    public class Debug
    {
        /// <summary>
        /// Output flags for the "stream" setting, with the values BaseConfigOptions documents.
        /// </summary>
        public enum Stream
        {
            /// <summary>
            /// The values are distinct powers of two, so outputs combine by OR; for example, 1 | 8
            /// = 9 writes to both the log file and the console.
            /// </summary>
            LogFile = 1,
            InMemory = 2,
            EventLog = 4,
            ConsoleWrite = 8,
            ConsoleWriteAndPause = 16,
            LoggingServer = 32,
            Database = 64
        }

        /// <summary>
        /// A 14-digit stamp running from year to second, with no separators, in local time.
        /// </summary>
        public static string timestampFormat = "yyyyMMddHHmmss";

        public static bool showLogTimestamp = true;
        public static bool showErrorLevel = true;
        public static bool showErrorType = true;
        /// <summary>
        /// Bitmask tested against each ErrorLevel value in write; 14 is binary 1110, so only the
        /// bits worth 2, 4 and 8 pass.
        /// </summary>
        public static int errorLevel = 14;
 
        /// <summary>
        /// Until setup reads the "stream" key, only the event log is enabled.
        /// </summary>
        public static int debugStream = (int)Stream.EventLog;

        /// <summary>
        /// Every InMemory write appends here, and the text keeps growing until clearMemoryLog is
        /// called.
        /// </summary>
        protected static string memoryLog = "";

        /// <summary>
        /// Threshold for hasReachedMaxDuplicates, which needs strictly more than this many matching
        /// rows.
        /// </summary>
        protected static int maxErrorCount = 5;

        /// <summary>
        /// The config keys do not all match the field names: showErrorLevel is read from
        /// "showErrorLevels" and showErrorType from "errorType".
        /// </summary>
        public static void setup()
        {
            showErrorLevel = Config.get("Debug","showErrorLevels", showErrorLevel);
            showLogTimestamp = Config.get("Debug", "showLogTimestamp", showLogTimestamp);
            errorLevel = Config.get("Debug", "errorLevel", errorLevel);
            debugStream = Config.get("Debug", "stream", debugStream);
            timestampFormat = Config.get("Debug", "timestampFormat", timestampFormat);
            showErrorType = Config.get("Debug", "errorType", showErrorType);
        }
        public static void clearMemoryLog()
        {
            memoryLog = "";
        }
        public static string getMemoryLog()
        {
            return memoryLog;
        }
        /// <summary>
        /// FileMode.Append creates the file if it is missing and writes at its end. The using block
        /// closes the file after each message. If opening or writing fails, the message goes to the
        /// event log as fatal and nothing is thrown.
        /// </summary>
        protected static void appendToFile(string filename, string message)
        {
            try
            {
                using (StreamWriter stream = new StreamWriter(
                    new FileStream(filename
                                    , FileMode.Append)
                ))
                {
                    stream.Write(message);
                }
            }
            catch (Exception e)
            {
                writeEventLog("Cannot write to debug log file '" + filename + "' '" + message + "'", ErrorLevel.FatalError);
            }
        }
        /// <summary>
        /// The source name is the entry executable's file name without its extension, and it is
        /// registered under the Application log on first use. Error and FatalError become Error
        /// entries; every other level becomes a Warning. Any exception, including one from
        /// registering the source, is discarded.
        /// </summary>
        protected static void writeEventLog(string message, ErrorLevel level)
        {
            try
            {
                string eventLogName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                if (!EventLog.SourceExists(eventLogName)) EventLog.CreateEventSource(eventLogName, "Application");

                EventLogEntryType type;
                switch (level)
                {
                    case ErrorLevel.Error:
                    case ErrorLevel.FatalError:
                        type = EventLogEntryType.Error;
                        break;

                    default:
                        type = EventLogEntryType.Warning;
                        break;
                }

                EventLog.WriteEntry(eventLogName, message, type);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// A type without a case here is written as "Unknown".
        /// </summary>
        protected static string getErrorTypeString(ErrorType type)
        {
            switch (type)
            {
                case ErrorType.Network: return "Network";
                case ErrorType.Database: return "Database";
                case ErrorType.AccessRights: return "AccessRights";
                case ErrorType.PCSoap: return "PCSoap";
                case ErrorType.ImageCompression: return "Image Compression";
                case ErrorType.Debugging: return "Debugging";

                default: return "Unknown";
            }
        }
        /// <summary>
        /// Prefixes are added innermost first, so the finished order is timestamp, level, type,
        /// then message, as in "&lt;stamp&gt; Error : Database : text". Exception text is appended
        /// after the message; because writeLine messages already end in a newline, it starts on its
        /// own line.
        /// </summary>
        protected static string generateMessageLine(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            if (showErrorType)
                message = getErrorTypeString(type) + " : " + message;

            if (showErrorLevel)
                message = getErrorLevelString(level) + " : " + message;

            if (showLogTimestamp)
                message = getTimeStamp() + " " + message;

            if (ex != null)
                message = message + ex.ToString() + "\n";

            return message;
        }

        /// <summary>
        /// Starts a new thread and returns at once, so the caller does not wait for the network.
        /// </summary>
        public static void sendCommunicationToServer()
        {
            (new Thread(sendCommunicationToServerAction)).Start();
        }

        /// <summary>
        /// Runs on its own thread when started through sendCommunicationToServer, so a failure is
        /// reported to the event log instead of being thrown.
        /// </summary>
        public static void sendCommunicationToServerAction()
        {
            // Each status-0 communication row is sent by loading its logging row, posting that
            // row's stored fields and then setting the status to 1. Any exception ends the whole
            // pass and is written to the event log.
            try
            {
                List<Dictionary<string, string>> rows = selectFromLogging("select communicationID_PK, logID_FK, status from communication where status = 0;");
                foreach (Dictionary<string, string> r in rows)
                {
                    List<Dictionary<string, string>> logRows = selectFromLogging("select * from logging where logID_PK = "+r["logID_FK"]+";");
                    // When the key does not match exactly one logging row, nothing is posted and
                    // the status stays 0.
                    if (logRows.Count == 1)
                    {
                        Dictionary<string, string> logRow = logRows[0];
                        sendToLoggingServer(logRow["message"],
                                            logRow["errorLevel"],
                                            logRow["errorType"],
                                            logRow["fileName"],
                                            logRow["lineNumber"],
                                            logRow["methodName"],
                                            logRow["exceptionString"]);
                        // The id is bound to the single ? placeholder as an int.
                        insertToLogging("update communication set status = 1 where communicationID_PK = ?;", int.Parse(r["communicationID_PK"]));
                    }

                }
            }
            catch (Exception e)
            {
                writeEventLog("Cannot send communication to logging server '" + e.Message + "'", ErrorLevel.Error);
            }

        }
        /// <summary>
        /// Each flag bit is tested on its own, so any mix of outputs is possible. The file,
        /// console, memory and event log get the formatted line, while the server and database get
        /// the raw message plus level, type and exception and format them themselves.
        /// </summary>
        protected static void writeMessage(string rawMessage, ErrorLevel level, ErrorType type, Exception ex)
        {
            string message = generateMessageLine(rawMessage, level, type, ex);

            // The file is named after the entry executable with a .log extension, placed after the
            // string that Config.path() returns.
            if ((debugStream & (int)Stream.LogFile) > 0)
                appendToFile(Config.path() + System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".log", message);

            if ((debugStream & (int)Stream.ConsoleWrite) > 0)
                Console.Write(message);

            // This only waits for a key press; nothing is printed unless the ConsoleWrite bit is
            // also set.
            if ((debugStream & (int)Stream.ConsoleWriteAndPause) > 0)
                Console.ReadKey();

            if ((debugStream & (int)Stream.InMemory) > 0)
                memoryLog += message;

            if ((debugStream & (int)Stream.EventLog) > 0)
                writeEventLog(message, level);

            // The post runs on the calling thread, so write waits for it.
            if ((debugStream & (int)Stream.LoggingServer) > 0)
                sendToLoggingServer(rawMessage,level, type, ex);

            // Exceptions from the database write are discarded here.
            if ((debugStream & (int)Stream.Database) > 0)
            {
                try
                {
                    writeToLogDatabase(rawMessage, level, type, ex);
                }
                catch (Exception dbEx)
                {
                }
            }
        }

        /// <summary>
        /// Counts today's logging rows for this executable and the exception's file and line. The
        /// count runs from today's date to tomorrow's date, with # date literals and [] table names
        /// in Jet SQL. The left join counts how many of those rows already have a communication
        /// row.
        /// </summary>
        protected static bool hasReachedMaxDuplicates(string message, ErrorLevel level, ErrorType type, Exception ex)
        {

            string timestampFrom = DateTime.Now.ToString("yyyy-MM-dd");
            string timestampTo = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            string filename = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string exceptionFilename = getExceptionFileName(ex);
            string exceptionLineNumber = getExceptionLineNumber(ex);
            List<Dictionary<string, string>> rows = selectFromLogging(
                                    "select\r\n"+
                                    "    count(logID_PK) as `logCount`,\r\n" +
                                    "    count(logID_FK) as `communicationCount`,\r\n" +
                                    "    binaryName,\r\n" +
                                    "    fileName,\r\n" +
                                    "    lineNumber\r\n" +
                                    "from [logging]\r\n" +
                                    "left join [communication] on ([logging].logID_PK = [communication].logID_FK)\r\n" +
                                    "where ([logging].created between #"+timestampFrom+"# and #" +timestampTo+ "# and binaryName = ? and fileName = ? and lineNumber = ?) \r\n"+
                                    "group by binaryName, fileName, lineNumber",
                                    filename, exceptionFilename, exceptionLineNumber
            );

            if (rows.Count == 0) return false;


            int logCount = int.Parse(rows[0]["logCount"]);
            int communicationCount = int.Parse(rows[0]["communicationCount"]);


            // For example, 6 log rows with 0 communications returns true, 6 with 1 returns false,
            // and a group with no rows at all returns false.
            return logCount > maxErrorCount && communicationCount == 0;
        }

        /// <summary>
        /// The value passed as logID_FK is what writeToLogDatabase returns, the new log row's key.
        /// </summary>
        protected static string writeCommunicationToDatabase(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
           // The inner call inserts the logging row first and its returned key is spliced into
           // this statement, so a log id of 42 gives "values (null, 42,0);". A background send is
           // then started. The method returns this insert's own generated id.
           string communicationId = insertToLogging("insert into communication (messageID_PK, logID_FK, status) values (null, " +
                                                    writeToLogDatabase(message, level, type, ex) +
                                                    ",0);");
            sendCommunicationToServer();
            return communicationId;
        }

        /// <summary>
        /// With a null exception, the file, line, method and exception-text fields are sent as
        /// empty strings.
        /// </summary>
        protected static void sendToLoggingServer(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            sendToLoggingServer(message, getErrorLevelString(level), getErrorTypeString(type), getExceptionFileName(ex), getExceptionLineNumber(ex), getExceptionMethodName(ex), ex != null ? escapeString(ex.ToString()) : "");
        }

        /// <summary>
        /// The target address is read from Debug/loggingServer, with a built-in default. The fields
        /// are posted with action=log, and every exception is discarded.
        /// </summary>
        protected static void sendToLoggingServer(string message, string level, string type, string fileName, string lineNumber, string exceptionMethod,string escapedExceptionString)
        {
            // dont let this affect anything above just throw all madness away...
            try
            {
                string server = Config.get("Debug", "loggingServer", "http://logging.example/index.php");
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("action", "log");
                data.Add("message", message);
                data.Add("level", level);
                data.Add("type", type);
                data.Add("fileName", fileName);
                data.Add("lineNumber", lineNumber);
                data.Add("exceptionMethod", exceptionMethod);
                data.Add("escapedExceptionString", escapedExceptionString);
                Network.post(server, data);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Looks first for logging.mdb next to the entry executable, then in the subdirectory named
        /// by Application/versionDirectory, which defaults to "programs". It throws if neither file
        /// exists.
        /// </summary>
        protected static string getDatabasePath()
        {
            string filenameToLookFor = "logging.mdb";
            string path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) +System.IO.Path.DirectorySeparatorChar;
            string filename1 = path + filenameToLookFor;
            if (System.IO.File.Exists(filename1)) return filename1;

            string filename2 = path + Config.get("Application","versionDirectory","programs") + System.IO.Path.DirectorySeparatorChar + filenameToLookFor ;
            if (System.IO.File.Exists(filename2)) return filename2;

            throw new Exception("Failed to located database");

        }
        /// <summary>
        /// CR and LF become the two-character texts \r and \n, and single and double quotes get a
        /// backslash in front, so it's becomes it\'s.
        /// </summary>
        protected static string escapeString(string message)
        {
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");
            message = message.Replace("'", "\\'");
            message = message.Replace("\"", "\\\"");

            return message;
        }
        /// <summary>
        /// Frame 0 of an exception's trace is the method that threw it. Passing true loads file and
        /// line information when symbols are available.
        /// </summary>
        protected static StackFrame getStackFrame(Exception ex)
        {
            StackTrace stackTrace = new StackTrace(ex, true);
            return stackTrace.GetFrame(0);
        }
        protected static string getExceptionFileName(Exception ex)
        {
            if (ex == null) return "";

            // "Offset" stands in for a missing file name; getExceptionLineNumber then falls back
            // to an IL offset to match.
            return getStackFrame(ex).GetFileName() ?? "Offset";
        }
        protected static string getExceptionLineNumber(Exception ex)
        {
            if (ex == null) return "";

            StackFrame stackFrame = getStackFrame(ex);
            int lineNumber = stackFrame.GetFileLineNumber();
            // GetFileLineNumber returns 0 when no line information is available, so the IL offset
            // is used instead.
            if (lineNumber != 0) return lineNumber.ToString();

            return stackFrame.GetILOffset().ToString();
        }
        protected static string getExceptionMethodName(Exception ex)
        {
            if (ex == null) return "";

            return new StackTrace(ex).GetFrame(0).GetMethod().Name;

        }
        /// <summary>
        /// Inserts one logging row and returns its new key as a string. The created time is written
        /// into the SQL text, and the other eight values are bound to the ? placeholders in listed
        /// order. The message and exception text pass through escapeString before storage.
        /// </summary>
        protected static string writeToLogDatabase(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            string binaryName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string errorLevelName = getErrorLevelString(level);
            string created = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string errorType = getErrorTypeString(type);
            string escapedMessage = escapeString(message);
            string fileName = getExceptionFileName(ex);
            string lineNumber = getExceptionLineNumber(ex);
            string methodName = getExceptionMethodName(ex);

            string exceptionMessage = "";
            if (ex != null)
                exceptionMessage = escapeString(ex.ToString());

            return insertToLogging("INSERT INTO logging (binaryName, errorLevel, created, message, errorType, fileName, lineNumber, methodName, exceptionString) \r\n" +
                                    "                                    VALUES \r\n" +
                                    "                                (?, ?,'" + created + "', ?, ?, ?, ?, ?, ?)",
                                    binaryName, errorLevelName, escapedMessage, errorType, fileName, lineNumber, methodName, exceptionMessage
                                    );

        }
        /// <summary>
        /// Overload for statements that bind no parameters.
        /// </summary>
        protected static string insertToLogging(string query)
        {
            return insertToLogging(query, new object[0]);
        }
        /// <summary>
        /// Returns the identity the statement generated on this connection, as a string.
        /// </summary>
        protected static string insertToLogging(string query, params object[] parameters)
        {
            // Each call opens its own connection. "select @@identity" must run on this same
            // connection straight after the insert to get that insert's key.
            using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + getDatabasePath()+ ";"))
            {
                con.Open();
                IDbCommand cmd = con.CreateCommand();
                cmd.CommandText = query;
                addParameters(cmd, parameters);
                cmd.ExecuteNonQuery();
                // Clears the insert's parameters so the identity query does not carry them.
                cmd.Parameters.Clear();
                cmd.CommandText = "select @@identity";
                string insertId = cmd.ExecuteScalar().ToString();

                con.Close();
                return insertId;
            }
        }

        /// <summary>
        /// OLE DB binds parameters by position, so the array order must match the ? placeholders. A
        /// null value is stored as DBNull. A null array adds nothing.
        /// </summary>
        protected static void addParameters(IDbCommand cmd, object[] parameters)
        {
            if (parameters == null) return;

            foreach (object parameter in parameters)
            {
                IDbDataParameter dataParameter = cmd.CreateParameter();
                dataParameter.Value = parameter ?? DBNull.Value;
                cmd.Parameters.Add(dataParameter);
            }
        }

        /// <summary>
        /// SQL NULL becomes "". Dates use the same yyyy-MM-dd HH:mm:ss form that writeToLogDatabase
        /// writes, and any other type uses its ToString text.
        /// </summary>
        protected static string readValue(IDataReader dataReader, int i)
        {
            if (dataReader.IsDBNull(i)) return "";

            Type type = dataReader.GetFieldType(i);
            if (type == typeof(int)) return dataReader.GetInt32(i).ToString();
            else if (type == typeof(string)) return dataReader.GetString(i);
            else if (type == typeof(DateTime))
            {
                return dataReader.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
                return dataReader.GetValue(i).ToString();
            
        }
        protected static List<Dictionary<string,string>> selectFromLogging(string query)
        {
            return selectFromLogging(query, new object[0]);
        }
        /// <summary>
        /// Each row becomes a dictionary keyed by column name. A result with two columns of the
        /// same name makes Dictionary.Add throw.
        /// </summary>
        protected static List<Dictionary<string,string>> selectFromLogging(string query, params object[] parameters)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();

            using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +getDatabasePath() + ";"))
            {
                con.Open();
                IDbCommand cmd = con.CreateCommand();
                cmd.CommandText = query;
                addParameters(cmd, parameters);
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        Dictionary<string, string> row = new Dictionary<string,string>();
                        for(int i=0; i<r.FieldCount; i++)
                        {
                            row.Add(r.GetName(i), readValue(r, i));
                        }
                        rows.Add(row);
                    }
                }

                con.Close();
                return rows;
            }
        }
        /// <summary>
        /// A level with no case here gives an empty prefix.
        /// </summary>
        protected static string getErrorLevelString(ErrorLevel level)
        {
            switch (level)
            {
                case ErrorLevel.Information: return "Info";
                case ErrorLevel.SelectQuery: return "SelectQuery";
                case ErrorLevel.ModifyQuery: return "ModifyQuery";
                case ErrorLevel.Notice: return "Notice";
                case ErrorLevel.Warning: return "Warning";
                case ErrorLevel.Error: return "Error";
                case ErrorLevel.FatalError: return "Fatal";

            }
            return "";
        }
        protected static string getTimeStamp()
        {
            return DateTime.Now.ToString(timestampFormat);
        }

        /// <summary>
        /// When alwaysLogModifyQueries is on (true by default), ModifyQuery messages bypass the
        /// mask. Every other message is dropped when its level bit is absent from errorLevel; with
        /// the mask 14, a level whose value is 1 is dropped because 1 &amp; 14 = 0.
        /// </summary>
        public static void write(string rawMessage, ErrorLevel level, ErrorType type, Exception ex)
        {
            if (Config.get("Debug", "alwaysLogModifyQueries", true) && level == ErrorLevel.ModifyQuery)
            {
                writeMessage(rawMessage, level, type, ex);
            }
            else
            {
                if ((errorLevel & (int)level) == 0) return;

                writeMessage(rawMessage, level, type, ex);
            }
        }
        public static void write(string rawMessage, ErrorLevel level, ErrorType type)
        {
            write(rawMessage, level, type, null);
        }

        /// <summary>
        /// Short forms: a missing level defaults to Notice and a missing type to Unknown.
        /// </summary>
        public static void write(string message, ErrorType type) { write(message, ErrorLevel.Notice, type); }
        public static void write(string message, ErrorLevel level) { write(message, level, ErrorType.Unknown); }
        public static void write(string message) { write(message, ErrorLevel.Notice, ErrorType.Unknown); }
        public static void write(string message, ErrorType type, Exception ex) { write(message, ErrorLevel.Notice, type, ex); }
        public static void write(string message, ErrorLevel level, Exception ex) { write(message, level, ErrorType.Unknown, ex); }
        public static void write(string message, Exception ex) { write(message, ErrorLevel.Notice, ErrorType.Unknown, ex); }

        /// <summary>
        /// Each writeLine adds Environment.NewLine and then follows the matching write path,
        /// defaults included.
        /// </summary>
        public static void writeLine(string message, ErrorLevel level, ErrorType type)
        {
            write(message + Environment.NewLine, level, type);
        }

        public static void writeLine(string message, ErrorLevel level)
        {
            write(message + Environment.NewLine, level, ErrorType.Unknown);
        }

        public static void writeLine(string message, ErrorType type)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, type);
        }

        public static void writeLine(string message)
        {

            write(message + Environment.NewLine, ErrorLevel.Notice, ErrorType.Unknown);
        }
        public static void writeLine(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            write(message + Environment.NewLine, level, type, ex);
        }
        public static void writeLine(string message, ErrorLevel level, Exception ex)
        {
            write(message + Environment.NewLine, level, ErrorType.Unknown, ex);
        }
       
        public static void writeLine(string message, ErrorType type, Exception ex)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, type, ex);
        }
        public static void writeLine(string message, Exception ex)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, ErrorType.Unknown, ex);
        }
    }
}
