/*
 * Exposes one lazily built, process-wide ConfigInstance through static members, so callers read
 * and write settings without holding an instance. The instance is named after the entry assembly,
 * which ties the config file, its directory and the log location to the running program. Every
 * static member forwards to that instance, so read() must run before lookups return stored values;
 * until then has() is false and get() returns its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;


namespace PelnoVik.Tools
{
    public class Config
    {
        // static area referencing the instance
        public static string extension = ".cnf";
        protected static ConfigInstance configInstance = null;

        /// <summary>
        /// Scans the *.ver files in the config directory and returns the untrimmed text of the
        /// first non-blank one as enumerated, or "0" when there is none. Because it uses path(), an
        /// earlier read() that fell back to the parent directory changes where it looks.
        /// </summary>
        public static string getVersion()
        {
            DirectoryInfo d = new DirectoryInfo(Config.use.path());
            foreach (FileInfo file in d.GetFiles("*.ver"))
            {
                StreamReader r = new StreamReader(file.Open(FileMode.Open, FileAccess.Read));
                string str = r.ReadToEnd();
                r.Close();

                if (str.Trim() != "")
                    return str;
            }
            return "0";
        }

        public static bool showGUIErrors { set { use.showGUIErrors = value; } get { return use.showGUIErrors; } }

        /// <summary>
        /// Built on first access: an entry assembly at C:\app\Runner.exe gives the name "Runner",
        /// so the instance later resolves Runner.cnf beside it.
        /// </summary>
        protected static ConfigInstance use
        {
            get
            {
                if (configInstance == null)
                {
                    string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                    configInstance = new ConfigInstance(name);
                }

                return configInstance;
            }
        }

        // NO static Methods for getting stuff from the class need the instanct to be created rather than the following proxy methods
        // which run off the instance rather than the static class. So you can create one instance for config manipulation while another
        // can be used as a normal.
        public static Dictionary<string, Dictionary<string, string>> getConfig() { return use.getConfig(); }
        public static string getFileNameWithoutExtension() { return use.getFileNameWithoutExtension(); }
        public static string path() { return use.path(); }

        public static bool read() { return use.read(); }
        public static bool read(string configFilename) { return use.read(configFilename); }

        public static void clear() { use.clear(); }

        /// <summary>
        /// Returns a newly built dictionary, so the caller can change it without touching stored
        /// settings.
        /// </summary>
        public static Dictionary<string, string> getDomainKeysStartingWith(string domain, string startOfKeys) { return use.getDomainKeysStartingWith(domain, startOfKeys); }

        public static bool has(string domainKey) { return use.has(domainKey); }
        public static bool has(string domain, string key) { return use.has(domain, key); }
        public static bool hasDomain(string domain) { return use.hasDomain(domain); }
        public static string get(string domainKey, string defaultValue) { return use.get(domainKey, defaultValue); }
        public static string get(string domain, string key, string defaultValue) { return use.get(domain, key, defaultValue); }
        public static int get(string domain, string key, int defaultValue) { return use.get(domain, key, defaultValue); }
        public static ushort get(string domain, string key, ushort defaultValue) { return use.get(domain, key, defaultValue); }
        public static bool get(string domain, string key, bool defaultValue) { return use.get(domain, key, defaultValue); }
        /// <summary>
        /// Unlike getDomainKeysStartingWith, this hands back the stored inner dictionary when the
        /// domain exists, so a caller's edits change lookups but not the lines written to disk.
        /// </summary>
        public static Dictionary<string, string> getDomain(string domain) { return use.getDomain(domain); }

        public static void set(string domain, string key, string value) { use.set(domain, key, value); }
        public static void set(string domainKey, string value) { use.set(domainKey, value); }
        public static void set(string domain, string key, int value) { use.set(domain, key, value); }
        public static void set(string domain, string key, bool value) { use.set(domain, key, value); }
        public static bool write(string configFilename) { return use.write(configFilename); }
        public static void remove(string domain, string key) { use.remove(domain, key); }

        public static bool write() { return use.write(); }
    }
}
