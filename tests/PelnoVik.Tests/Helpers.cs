/*
 * Shared helpers for the tests. TestFolder makes unique temporary folders, finds the checkout
 * root, picks free loopback ports, copies build output and runs programs under Mono. StandIn
 * starts the VendorStandIn program as a child process from a StandInData file and reads back what
 * it recorded. Vendor keeps one such process for all in-process tests, filled with the clients
 * that any test class returns from a public static vendorClients method. FakeDatabase answers
 * selects by substring match and records each query with its white space folded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PelnoVik.Database;
using PelnoVik.Tools;
using VendorStandIn;

namespace PelnoVik.Tests
{
    public static class TestFolder
    {
        public static string create()
        {
            // Each folder gets a 32-hex-digit GUID name under the temp path's pelnovik-tests
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "pelnovik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The checkout's root, found from the test assembly's folder.
        /// </summary>
        public static string root()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(typeof(TestFolder).Assembly.Location));
            // Walks up the parent folders until one holds PelnoVik.sln. If no ancestor has it,
            // Parent becomes null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "PelnoVik.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static int freePort()
        {
            // Port 0 lets the system pick an unused port. The listener is stopped so the caller
            // can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs a program under Mono with backslash paths mapped, and returns what it printed.
        /// </summary>
        public static string mono(string workingDirectory, string exe, string arguments, int timeoutMs = 120000)
        {
            // The exe path is quoted so spaces in it survive; arguments are appended as given.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(info);
            // Standard error is read in the background while standard output is read to the end.
            // Reading them one after the other could stall if the unread pipe fills.
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // ReadToEnd has already waited for standard output to close, so the timeout only
            // limits how long a process that closed its output may keep running. The result is all
            // of standard output followed by all of standard error, not interleaved.
            if (!process.WaitForExit(timeoutMs)) process.Kill();
            return output + error.Result;
        }

        public static void copyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Copies only the top-level files, not subfolders; File.Copy throws if a file of that
            // name already exists in the target.
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }

    /// <summary>
    /// The vendor stand-in run as its own process with a data file made by the test.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the folder and both ports exist
        /// when the process is started.
        /// </summary>
        public readonly string folder = TestFolder.create();
        public readonly string dllFolder;
        public readonly int soapPort = TestFolder.freePort();
        public readonly int httpPort = TestFolder.freePort();
        protected Process process;

        public StandIn(StandInData data)
        {
            dllFolder = Path.Combine(folder, "dlls");
            Directory.CreateDirectory(dllFolder);
            // data.json is written into the folder that becomes the child's working directory,
            // which is why the arguments can name it, and "dlls", relatively.
            File.WriteAllText(Path.Combine(folder, "data.json"), JSON.encode(data));

            string exe = Path.Combine(TestFolder.root(), "stubs", "VendorStandIn", "bin", "Debug", "net48", "VendorStandIn.exe");
            // Arguments in order: data file, library folder, SOAP port, HTTP port.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" data.json dlls " + soapPort + " " + httpPort);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            while (!process.StandardOutput.ReadLine().StartsWith("Vendor stand-in")) { }
            // A background thread keeps reading the child's output so the child never blocks on a
            // full pipe; being a background thread, it does not keep the test process alive.
            new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            // Kills the child when the test process exits, which also covers the shared Vendor
            // instance, which no test disposes.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
        }

        public string soapUrl { get { return "http://127.0.0.1:" + soapPort + "/soap"; } }
        public string httpUrl { get { return "http://127.0.0.1:" + httpPort + "/"; } }

        public StandInReceived received()
        {
            // Reads the file again on each call, so it shows whatever the child has written so
            // far, and it throws if the file is not there yet.
            return JSON.decode<StandInReceived>(File.ReadAllText(Path.Combine(folder, "data.received.json")));
        }

        public List<string> messages(string action)
        {
            // Matches the JSON text "action":"name" exactly, with no spaces around the colon.
            return received().messages.Where(m => m.Contains("\"action\":\"" + action + "\"")).ToList();
        }

        public void Dispose()
        {
            // Dispose can run twice, once from using and once at process exit. Errors such as the
            // child exiting between the check and Kill are ignored.
            try { if (!process.HasExited) process.Kill(); } catch (Exception) { }
        }

        /// <summary>
        /// The peak window and both intervals are fixed. Up to four settings fill ReserveSetting1
        /// to 4; a missing fourth becomes "10" and ReserveSetting5 is always empty. For example,
        /// client("9", path, "a") gives "a", "", "" and "10".
        /// </summary>
        public static StandInClient client(string configId, string path, params string[] settings)
        {
            StandInClient client = new StandInClient();
            client.config = new PelnoVik.BrilavelService.ConfigData();
            client.config.ConfigID = configId;
            client.config.ConfigPath = path;
            client.config.ConfigPeakStart = "08:00";
            client.config.ConfigPeakEnd = "17:00";
            client.config.ConfigIntervalPeak = "10";
            client.config.ConfigIntervalOff = "60";
            client.config.ReserveSetting1 = settings.Length > 0 ? settings[0] : "";
            client.config.ReserveSetting2 = settings.Length > 1 ? settings[1] : "";
            client.config.ReserveSetting3 = settings.Length > 2 ? settings[2] : "";
            client.config.ReserveSetting4 = settings.Length > 3 ? settings[3] : "10";
            client.config.ReserveSetting5 = "";
            return client;
        }
    }

    /// <summary>
    /// A database put behind DB.add in place of an Access database: answers the rows given for the
    /// first fragment a query contains, and records every query.
    /// </summary>
    public class FakeDatabase : IDatabase
    {
        public List<string> queries = new List<string>();
        /// <summary>
        /// Answers are kept in the order they were added, and select returns the first one whose
        /// fragment the query contains.
        /// </summary>
        public List<KeyValuePair<string, List<Dictionary<string, string>>>> answers = new List<KeyValuePair<string, List<Dictionary<string, string>>>>();
        public int nextInsertId = 1;

        public FakeDatabase answer(string fragment, params Dictionary<string, string>[] rows)
        {
            answers.Add(new KeyValuePair<string, List<Dictionary<string, string>>>(fragment, rows.ToList()));
            return this;
        }

        public static Dictionary<string, string> row(params string[] namesAndValues)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            // Arguments are read as name, value pairs; an odd count makes the last i + 1 index out
            // of range, which throws.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row[namesAndValues[i]] = namesAndValues[i + 1];
            return row;
        }

        /// <summary>
        /// Queries are compared with their white space folded to single spaces.
        /// </summary>
        public static string fold(string text)
        {
            // Runs of any white space, newlines included, become one space; the ends are not
            // trimmed.
            return System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ");
        }

        public List<string> queriesWith(string fragment)
        {
            return queries.Where(q => q.Contains(fragment)).ToList();
        }

        public List<Dictionary<string, string>> select(string query)
        {
            // Fragments are compared with the folded query, so a fragment must use single spaces
            // to match.
            query = fold(query);
            queries.Add(query);
            foreach (KeyValuePair<string, List<Dictionary<string, string>>> answer in answers)
                if (query.Contains(answer.Key))
                    return answer.Value.Select(r => new Dictionary<string, string>(r)).ToList();
            // A query that matches no fragment is still recorded and returns no rows.
            return new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// insert returns 1, 2, 3 and so on from nextInsertId; update and delete always return 1.
        /// </summary>
        public int insert(string query) { queries.Add(fold(query)); return nextInsertId++; }
        public int update(string query) { queries.Add(fold(query)); return 1; }
        public int delete(string query) { queries.Add(fold(query)); return 1; }
        /// <summary>
        /// Cleaning is delegated to an MSAccessDatabase, so arguments are cleaned as for the Access
        /// database this class takes the place of.
        /// </summary>
        public object[] clean(object[] arguments) { return new MSAccessDatabase("fake.mdb").clean(arguments); }
        public Dictionary<string, string> getJSONConnectionDetails() { return new Dictionary<string, string>(); }
        public void selectIncremental(string query, SelectIncrementalCallBack callback, object arguments) { throw new NotSupportedException(); }
        public void selectIncremental(string query, int batchSize, SelectIncrementalBatchCallBack callback, object arguments) { throw new NotSupportedException(); }
        public List<string> getTableNames() { throw new NotSupportedException(); }
        public List<DatabaseColumn> getColumns(string tableName) { throw new NotSupportedException(); }
        public void dropTable(string tableName) { throw new NotSupportedException(); }
        public void createTable(string tableName, List<DatabaseColumn> columns) { throw new NotSupportedException(); }
    }
}

namespace PelnoVik.Tests
{
    /// <summary>
    /// One stand-in for the tests that run the processors in this process; PCSoap keeps the first
    /// address it is given, so every such client lives in this one data file.
    /// </summary>
    public static class Vendor
    {
        static StandIn standIn = null;

        public static StandIn get()
        {
            // The lock makes test classes that run in parallel share one started process.
            lock (typeof(Vendor))
            {
                if (standIn == null)
                {
                    StandInData data = new StandInData();
                    // Every type in the test assembly with a public static vendorClients method
                    // adds its clients. Dictionary.Add throws if two classes use the same hash.
                    foreach (Type type in typeof(Vendor).Assembly.GetTypes())
                    {
                        System.Reflection.MethodInfo clients = type.GetMethod("vendorClients", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                        if (clients != null)
                            foreach (KeyValuePair<string, StandInClient> client in (Dictionary<string, StandInClient>)clients.Invoke(null, null))
                                data.clients.Add(client.Key, client.Value);
                    }
                    // Debug output is switched off before the child starts.
                    PelnoVik.Tools.Debug.debugStream = 0;
                    standIn = new StandIn(data);
                    // Set only after the child is ready, so in-process code that reads
                    // Brilavel.soapUrl reaches this instance.
                    Config.set("Brilavel", "soapUrl", standIn.soapUrl);
                }
                return standIn;
            }
        }

        /// <summary>
        /// draftID_fPK is always "10"; every other field is copied from the arguments, and
        /// partDescn carries the part JSON.
        /// </summary>
        public static PelnoVik.BrilavelService.PriceUpdate priceUpdate(string quote, string line, string draftItem, string qty, string list, string markup, string partNumber, string partJson)
        {
            PelnoVik.BrilavelService.PriceUpdate update = new PelnoVik.BrilavelService.PriceUpdate();
            update.draftID_fPK = "10";
            update.draftItemID_fPK = draftItem;
            update.quoteNr = quote;
            update.LineNo = line;
            update.QtyRequested = qty;
            update.insListPrice = list;
            update.insMarkup = markup;
            update.insPartNr = partNumber;
            update.partDescn = partJson;
            return update;
        }
    }
}
