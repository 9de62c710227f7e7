/*
 * Keeps a process-wide registry of named IDatabase connections and routes select, insert, update
 * and delete through it. Each operation first fills the query's format placeholders with the
 * arguments after they pass through the target database's clean method. It then runs the query on
 * the registered database, or, when redirectToNetwork is set, posts it with that database's
 * connection details to an HTTP server at server and port and decodes the JSON reply. Select
 * results are logged as a padded text table built by getMaxColumnWidth and dumpSelectResults. An
 * unknown name is logged as an error and yields an empty list or 0 instead of an exception.
 */
using PelnoVik.Tools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PelnoVik.Database
{
    /// <summary>
    /// All members are static, so the registered databases and the network settings are shared by
    /// every caller in the process.
    /// </summary>
    public class DB
    {

        /// <summary>
        /// When true, the four query methods skip the local database objects and send queries over
        /// HTTP. The name must still be registered, because its connection details are sent along.
        /// </summary>
        public static bool redirectToNetwork = false;

        public static string server = null;
        public static string port = null;

        /*
		 * List of databases added, so we can refer to them by a string name
		 */
        private static Dictionary<string, IDatabase> databaseList = new Dictionary<string, IDatabase>();


		/*
		 * Add a database to our list
		 */
		public static void add(string name, IDatabase database)
        {
            // Adding under an existing name replaces the old connection, where Dictionary.Add
            // alone would throw.
            if (databaseList.ContainsKey(name))
            {
                Debug.writeLine("Replacing Database Connection '" + name + "'", ErrorLevel.Notice, ErrorType.Database);
                databaseList[name] = database;
            }
            else
            {
                Debug.writeLine("Adding Database Connection '" + name + "'", ErrorLevel.Notice, ErrorType.Database);
                databaseList.Add(name, database);
            }
        }

		/*
		 * Return if we have a database
		 */
		public static bool has(string name)
        {
            return databaseList.ContainsKey(name);
        }


        /*
		 * Return the database
		 */
        public static IDatabase get(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unregistered name, so call
            // has first when the name may be missing.
            return databaseList[name];
        }


        /*
		* Accept to run in a connection to a remote database. Feed it the connection information, and it will return the results.
		*/
        protected static string makeNetworkDatabaseCall(string name, string queryType, string query)
        {
            // Indexes directly, so an unregistered name would throw here; the public query methods
            // reach this only after has succeeded.
            IDatabase database = databaseList[name];
            Dictionary<string, string> details = database.getJSONConnectionDetails();
            // The action and query entries are added to the dictionary the database returned, and
            // the whole dictionary goes through Network.post to the root path of server:port; the
            // reply text comes back undecoded.
            details["action"] = queryType;
            details["query"] = query;

            return Network.post("http://" + server + ":" + port + "/", details);
        }


        /*
         * Return the max width of each field, for formatting the results
         */
        protected static List<int> getMaxColumnWidth(List<Dictionary<string, string>> results)
        {
            // Work out the max column widths
            List<int> columnWidths = new List<int>();
            // At index 0 the outer loop adds one width per key name of every row, and each later
            // pass widens the first entries by column position to each row's value lengths.
            // Example: rows {id:"7", name:"Alexandra"} and {id:"12", name:"Bo"} give [2,4,2,4] at
            // index 0 and [2,9,2,4] after index 1. With a single row only the index-0 pass runs,
            // so widths come from key names alone.
            for (int i = 0; i < results.Count; i++)
            {
                foreach (Dictionary<string, string> result in results)
                {
                    if (i == 0)
                    {
                        foreach (string key in result.Keys)
                            columnWidths.Add(key.Length);
                    }
                    else
                    {
                        List<string> keys = result.Keys.ToList();
                        for (int j = 0; j < keys.Count; j++)
                        {
                            string value = result[keys[j]];
                            if (columnWidths[j] < value.Length)
                                columnWidths[j] = value.Length;
                        }
                    }
                }
            }
            return columnWidths;
        }

        /*
         * Format and dump our results
         */
        protected static void dumpSelectResults(List<Dictionary<string, string>> results)
        {
            // An empty result is logged but does not return early: the "Found '0' rows." line is
            // still written, and the row loop does nothing.
            if (results.Count == 0)
            {
                Debug.writeLine("No Results Found", ErrorLevel.Audit, ErrorType.Database);
            }

            List<int> columnWidths = getMaxColumnWidth(results);

            Debug.writeLine("Found '" + results.Count + "' rows.", ErrorLevel.Audit, ErrorType.Database);

            for (int i = 0; i < results.Count; i++)
            {
                Dictionary<string, string> result = results[i];
                List<string> keys = result.Keys.ToList();

                // The header line uses the first row's key names, and widths are matched by key
                // position, not by key name.
                if (i == 0)
                {
                    string headerLine = "|";
                    for (int j = 0; j < keys.Count; j++)
                    {
                        string key = keys[j];
                        string value = key.PadRight(columnWidths[j], ' ');
                        headerLine += value + "|";

                    }
                    Debug.writeLine(headerLine, ErrorLevel.Audit, ErrorType.Database);
                }

                string rowLine = "|";
                for (int j = 0; j < keys.Count; j++)
                {
                    string key = keys[j];
                    // PadRight only pads and never truncates, so a longer value pushes the rest of
                    // its line to the right.
                    string value = result[key].PadRight(columnWidths[j], ' ');
                    rowLine += value + "|";
                }

                Debug.writeLine(rowLine, ErrorLevel.Audit, ErrorType.Database);
            }
        }




        /// <summary>
        /// Formatting runs before the name check. With an unknown name and at least one argument,
        /// formatString logs its own error and returns the raw query, and then the unknown-database
        /// error is logged as well.
        /// </summary>
        public static List<Dictionary<string, string>> select(string name, string query, params Object[] arguments)
        {
            query = formatString(name, query, arguments);

            if (has(name))
            {
                // The reply is decoded into the same list-of-rows shape the local select returns
                // and is logged the same way.
                if(redirectToNetwork)
                {
                    string result = makeNetworkDatabaseCall(name, "select", query);
                    List<Dictionary<string, string>> realResult = JSON.decode<List<Dictionary<string, string>>>(result);
                    dumpSelectResults(realResult);
                    return realResult;
                }

                List<Dictionary<string, string>> results = databaseList[name].select(query);

                dumpSelectResults(results);

                return results;
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error, ErrorType.Database);
                return new List<Dictionary<string, string>>();
            }
        }


        /// <summary>
        /// Returns the database's insert result, or the JSON-decoded integer in network mode. An
        /// unknown name returns 0, the same value a zero result would give. update and delete
        /// follow this same flow.
        /// </summary>
        public static int insert(string name, string query, params Object[] arguments)
        {
            query = formatString(name, query, arguments);
             
            if (has(name))
            {
                if(redirectToNetwork)
                {
                    string result = makeNetworkDatabaseCall(name, "insert", query);
                    return JSON.decode<int>(result);
                }

                return databaseList[name].insert(query);
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error, ErrorType.Database);
                return 0;
            }
        }


        public static int update(string name, string query, params Object[] arguments)
        {
            query = formatString(name, query, arguments);

            if (has(name))
            {
                if (redirectToNetwork)
                {
                    string result = makeNetworkDatabaseCall(name, "update", query);
                    return JSON.decode<int>(result);
                }

                return databaseList[name].update(query);
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error, ErrorType.Database);
                return 0;
            }
        }


        public static int delete(string name, string query, params Object[] arguments)
        {
            query = formatString(name, query, arguments);

            if (has(name))
            {
                if (redirectToNetwork)
                {
                    string result = makeNetworkDatabaseCall(name, "delete", query);
                    return JSON.decode<int>(result);
                }

                return databaseList[name].delete(query);
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error, ErrorType.Database);
                return 0;
            }
        }


        /// <summary>
        /// With no arguments the query is returned untouched and string.Format is never called, so
        /// literal braces need no escaping in that case.
        /// </summary>
        protected static string formatString(string name, string query, Object[] arguments)
        {
            try
            {         
                    for (var i = 0; i < arguments.Length; i++)
                    {
                        // Nulls are replaced inside the arguments array itself, before clean sees
                        // them, so an array the caller passes explicitly is changed too.
                        if (arguments[i] == null)
                            arguments[i] = "";
                    }

                    if (arguments.Length > 0)
                        return string.Format(query, databaseList[name].clean(arguments));

                    else

                        return query;
            }
            catch (Exception e)
            {
                // Any failure lands here: an unregistered name, an exception from clean, or a
                // placeholder index beyond the argument count. The query and every argument are
                // logged, and the unformatted query is returned, which the public methods still
                // run if the name is registered.
                Debug.writeLine("Error in query string format", ErrorLevel.Error, ErrorType.Database, e);
                Debug.writeLine("Query: " + query, ErrorLevel.Error, ErrorType.Database);
                Debug.writeLine("Arguments Count: " + arguments.Length, ErrorLevel.Error, ErrorType.Database);

                for (var i = 0; i < arguments.Length; i++)
                {
                    Debug.writeLine("Argument " + i.ToString() + ": " + arguments[i].ToString(), ErrorLevel.Error, ErrorType.Database);
                }
            }
            return query;
        }
    }


}
