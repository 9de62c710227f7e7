// Stand-in for the vendor's plain HTTP servers on one listener: the update server (GET ?version=),
// the logging server (POST action=log) and the remote database service (POST action=select,
// insert, update or delete with the connection details DB sends).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using PelnoVik.Database;
using PelnoVik.Tools;

namespace VendorStandIn
{
    public class HttpStandIn
    {
        protected HttpListener listener = new HttpListener();
        protected string dllFolder;

        public HttpStandIn(int port, string dllFolder)
        {
            this.dllFolder = dllFolder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void start()
        {
            listener.Start();
            new System.Threading.Thread(run) { IsBackground = true }.Start();
        }

        protected void run()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body;
                try
                {
                    body = answer(context.Request);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Request failed: " + e.Message);
                    context.Response.StatusCode = 500;
                    body = Encoding.UTF8.GetBytes(e.Message);
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        protected byte[] answer(HttpListenerRequest request)
        {
            if (request.QueryString["version"] != null)
                return newestDll();

            string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection values = HttpUtility.ParseQueryString(form);
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string key in values.AllKeys)
                if (key != null) fields[key] = values[key];

            string action = fields.ContainsKey("action") ? fields["action"] : "";
            if (action == "log")
            {
                lock (StandInState.sync)
                {
                    StandInState.received.logLines.Add(fields);
                    StandInState.save();
                }
                return new byte[0];
            }
            if (action == "select" || action == "insert" || action == "update" || action == "delete")
                return Encoding.UTF8.GetBytes(runQuery(fields, action));

            return new byte[0];
        }

        /// <summary>
        /// The bytes of the PelnoVik&lt;version&gt;.dll with the highest version in the folder.
        /// </summary>
        protected byte[] newestDll()
        {
            float maxVersion = 0;
            string newest = null;
            foreach (string dll in Directory.GetFiles(dllFolder, "PelnoVik*.dll"))
            {
                string version = Path.GetFileNameWithoutExtension(dll).Replace("PelnoVik", "");
                float value;
                if (float.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > maxVersion)
                {
                    maxVersion = value;
                    newest = dll;
                }
            }
            Console.WriteLine("Serving DLL " + newest);
            return newest == null ? new byte[0] : File.ReadAllBytes(newest);
        }

        /// <summary>
        /// Runs the query on the database the details name and answers as DB decodes it: rows, or
        /// a number.
        /// </summary>
        protected string runQuery(Dictionary<string, string> details, string action)
        {
            IDatabase database;
            if (details["type"] == "mysql")
                database = new MysqlDatabase(details["server"], ushort.Parse(details["port"]), details["username"], details["password"], details["database"]);
            else if (details["type"] == "firebird")
                database = new FireBirdDatabase(details["database"], details["username"], details["password"]);
            else
                throw new NotSupportedException("Database type '" + details["type"] + "'");

            string query = details["query"];
            switch (action)
            {
                case "select": return JSON.encode(database.select(query));
                case "insert": return JSON.encode(database.insert(query));
                case "update": return JSON.encode(database.update(query));
                default: return JSON.encode(database.delete(query));
            }
        }
    }
}
