/*
 * Holds settings parsed from a "domain.key=value" text file as a two-level dictionary, beside a
 * list of ConfigLine entries that keep the file's order, comments and bad lines for writing back.
 * read() hashes the file and re-parses only when the hash changed, passing each line to
 * parseConfigLine; set() and remove() keep the dictionary and the line list in step, and write()
 * dumps the lines and then reloads. Reads and writes take an unnamed mutex belonging to this
 * instance, so they exclude only other threads using the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;


namespace PelnoVik.Tools
{
    public class ConfigInstance
    {
        public bool showGUIErrors = false;

        protected System.Threading.Mutex mutex = null;
        protected string configFile = null;

        /// <summary>
        /// Holds the previous dictionary during a reload so parseConfigLine can log changed values;
        /// lookups never use it.
        /// </summary>
        protected Dictionary<string, Dictionary<string, string>> oldConfig = null;
        protected Dictionary<string, Dictionary<string, string>> config = null;
        /// <summary>
        /// Mirror of the file's lines in order; write() emits exactly these, so anything not added
        /// here is dropped from the file on save.
        /// </summary>
        protected List<ConfigLine> lines = null;

        /// <summary>
        /// Hash of the file as last parsed; read() skips parsing when a new hash equals it.
        /// </summary>
        protected string md5 = "";

        /// <summary>
        /// Set by read() when the config file is missing beside the executable; from then on path()
        /// and every file name built from it point one directory up.
        /// </summary>
        protected bool useParent = false;

        public ConfigInstance(string configFile)
        {
            this.configFile = configFile;
        }

        public bool exists()
        {
            return File.Exists(getFileNameWithoutExtension() + Config.extension);
        }

        public void clear()
        {
            oldConfig = new Dictionary<string, Dictionary<string, string>>();
            config = new Dictionary<string, Dictionary<string, string>>();
            lines = new List<ConfigLine>();
            md5 = "";
        }

        public string getFileNameWithoutExtension()
        {
            return path() + Path.GetFileNameWithoutExtension(configFile);
        }

        /// <summary>
        /// With the executable in C:\app this gives "C:\app\" normally and "C:\app\..\" after the
        /// parent fallback.
        /// </summary>
        public string path()
        {
            if (useParent)
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar;
            else
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
        }

        public Dictionary<string, Dictionary<string, string>> getConfig()
        {
            return config;
        }

        public bool has(string domainKey)
        {
            // Splits at the first '.', so "Pipe.sleepInterval" gives domain "Pipe" and key
            // "sleepInterval", and "A.b.c" gives "A" and "b.c"; with no '.' IndexOf returns -1 and
            // Substring throws.
            int index = domainKey.IndexOf('.');
            string domain = domainKey.Substring(0, index).Trim();
            string key = domainKey.Substring(index + 1).Trim();
            return has(domain, key);
        }

        public bool has(string domain, string key)
        {
            // False while config is null, as before any read or set.
            return (config != null && config.ContainsKey(domain) && config[domain].ContainsKey(key));
        }

        public bool hasDomain(string domain)
        {
            return (config != null && config.ContainsKey(domain));
        }
        
        public string get(string domainKey, string defaultValue)
        {
            int index = domainKey.IndexOf('.');
            string domain = domainKey.Substring(0, index).Trim();
            string key = domainKey.Substring(index + 1).Trim();
            return get(domain, key, defaultValue);
        }

        public string get(string domain, string key, string defaultValue)
        {
            // Returns the stored string as is; values parsed from the file were trimmed, values
            // given to set() were not.
            if (has(domain, key))
                return config[domain][key];
            else
                return defaultValue;
        }

        public int get(string domain, string key, int defaultValue)
        {
            // A present but non-numeric value makes Int32.Parse throw instead of falling back to
            // the default.
            if (has(domain, key))
                return Int32.Parse(config[domain][key]);
            else
                return defaultValue;
        }

        public ushort get(string domain, string key, ushort defaultValue)
        {
            // As with the int overload; values outside 0 to 65535 also throw.
            if (has(domain, key))
                return ushort.Parse(config[domain][key]);
            else
                return defaultValue;
        }

        public bool get(string domain, string key, bool defaultValue)
        {
            if (has(domain, key))
            {
                // Case-insensitive match on "true": "TRUE" gives true, while "yes" or "1" give
                // false rather than the default.
                if (String.Compare(config[domain][key], "true", true) == 0)
                    return true;
                else
                    return false;
            }
            else
                return defaultValue;
        }

        public void set(string domain, string key, string value)
        {
            // Allows setting before any read; the new collections then receive this entry as their
            // first line.
            if (config == null)
            {
                lines = new List<ConfigLine>();
                config = new Dictionary<string, Dictionary<string, string>>();
            }

            if (has(domain, key))
            {
                Debug.writeLine("Changing Config " + domain + "." + key + " from '" + get(domain, key, "") + "' to '" + value + "'", ErrorLevel.Notice);
                config[domain][key] = value;

                // Updates every line for this pair, so a key duplicated in the file gets the new
                // value on each of its lines when saved.
                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].isEqual(domain, key))
                        lines[i].update(value);
                }
            }
            else
            {
                if (!config.ContainsKey(domain))
                    config.Add(domain, new Dictionary<string, string>());

                config[domain].Add(key, value);
                // New entries go to the end of the line list, so they are written after all
                // existing content, not grouped with their domain.
                lines.Add(new ConfigLine(domain, key, value));
            }
        }

        public void set(string domainKey, string value)
        {
            int index = domainKey.IndexOf('.');
            string domain = domainKey.Substring(0, index).Trim();
            string key = domainKey.Substring(index + 1).Trim();
            set(domain, key, value);
        }

        public void set(string domain, string key, int value)
        {
            set(domain, key, value.ToString());
        }

        public void set(string domain, string key, bool value)
        {
            set(domain, key, value.ToString());
        }

        public void remove(string domain, string key)
        {
            if (!has(domain, key)) return;

            config[domain].Remove(key);
            // Drops an emptied domain so hasDomain reports false, and removes every line for the
            // pair so the next write omits it.
            if (config[domain].Keys.Count == 0) config.Remove(domain);
            lines.RemoveAll(line => line.isEqual(domain, key));
        }

        public Dictionary<string, string> getDomain(string domain)
        {
            if (config != null && config.ContainsKey(domain))
            {
                return config[domain];
            }
            else
            {
                return new Dictionary<string, string>();
            }
        }

        public Dictionary<string,string> getDomainKeysStartingWith(string domain, string startOfKeys)
        {
            Dictionary<string, string> configDomainKeys = new Dictionary<string, string>(); // Return Variable
            Dictionary<string,string> inDomain = getDomain(domain);
            foreach (string key in inDomain.Keys)
            {
                // Prefix test: with "clientHash", the keys "clientHash1" and "clientHash" match
                // but "myclientHash" does not.
                if (key.IndexOf(startOfKeys) == 0) // key may not start with the startOfKeys somewhere in the middle would not be
                {
                    configDomainKeys.Add(key, inDomain[key]);
                }
            }
            return configDomainKeys;
        }
        protected void parseConfigLine(string baseline)
        {            
            // "Brilavel.url = a=b" splits at the first '=' into name "Brilavel.url " and value
            // "a=b", then at the first '.' of the name into domain "Brilavel" and key "url". Blank
            // lines return before any ConfigLine is added, so they vanish when the file is written
            // back.
            string line = baseline.Trim();
            // Check if the line is empty
            if (line.Length == 0)
                return;

            // Handle Commented Out Lines
            if (line[0] == '#')
            {
                Debug.writeLine("Detecting Commented line '" + line + "' discarding line.", ErrorLevel.Notice);
                // Comments and malformed lines are still kept as raw ConfigLine entries so write()
                // reproduces them, though they add no setting.
                lines.Add(new ConfigLine(line));
                return;
            }
                        
            // Check for '=' inside the line
            int valueIndex = line.IndexOf('=');
            if (valueIndex == -1)
            {
                Debug.writeLine("Bad Config Line '" + line + "' (missing equals) discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(line));
                return;
            }

            string name = line.Substring(0, valueIndex);
            string value = line.Substring(valueIndex + 1).Trim();

            
            // Check if a value exists
            if (value.Length == 0)
            {
                // An empty value is still stored, so has() reports the key as present.
                Debug.writeLine("Zero length config line value '" + line + "'.", ErrorLevel.Notice);
            }

            // check for the '.' for the domain
            int domainIndex = name.IndexOf('.');

            if (domainIndex == -1)
            {
                Debug.writeLine("Bad Config Line '" + line + "' (missing domain '.') discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(line));
                return;
            }

            string domain = name.Substring(0, domainIndex).Trim();
            
            // Check if there is domain text
            if (domain.Length == 0)
            {
                Debug.writeLine("Zero length config line domain '" + line + "' discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(line));
                return;
            }

            string key = name.Substring(domainIndex + 1).Trim();

            // Check if there is key text
            if (key.Length == 0)
            {
                Debug.writeLine("Zero length config line key '" + line + "' discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(line));
                return;
            }

            // Check Domain Dictionary is NOT null
            if (config == null)
                config = new Dictionary<string, Dictionary<string, string>>();
            
            // Check Domain Dictionary has the key
            if (!config.ContainsKey(domain))
                config.Add(domain, new Dictionary<string, string>());


            // Comparing against the previous load only affects logging; the new value is stored
            // either way.
            if (oldConfig != null && oldConfig.ContainsKey(domain) && oldConfig[domain].ContainsKey(key))
            {
                if (oldConfig[domain][key] != value)
                {
                    Debug.writeLine("Replacing Config, " + domain + "." + key + ", Old Value: '" + oldConfig[domain][key] + "' with '" + value + "'", ErrorLevel.Notice);
                }
            }
            else
            {
                Debug.writeLine("Setting Config, " + domain + "." + key + ", '" + value + "'", ErrorLevel.Notice);
            }

            // The original text is kept so an unchanged line is written back with its own spacing.
            ConfigLine configLine = new ConfigLine(domain, key, value, line);
            lines.Add(configLine);

            // A key repeated in the file keeps its last value, while both lines stay in the line
            // list.
            if (config[domain].ContainsKey(key))
            {
                Debug.writeLine("Domain.Key has been duplicated, " + domain + "." + key + ", Old Value: '" + config[domain][key] + "' with '" + value + "'", ErrorLevel.Notice);
                config[domain][key] = value;
            }
            else
            {
                config[domain].Add(key, value);
            }
        }

        /// <summary>
        /// read() calls this before each load, passing the executable's directory to
        /// Storage.setEveryoneAccess.
        /// </summary>
        protected void addEveryoneToSecurity()
        {
            string programPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Storage.setEveryoneAccess(programPath);
        }

        public bool read(string configFilename)
        {
            addEveryoneToSecurity();

            try
            {

                try
                {
                    startMutex();
                    string md5 = Tools.MD5.getMD5HashOfFile(configFilename);
                    // An unchanged hash returns false without parsing, and the finally block still
                    // releases the mutex; for read(), this false also means Debug.setup is not
                    // rerun.
                    if (this.md5 == md5)
                        return false;

                    lines = new List<ConfigLine>();
                    // The current dictionary becomes oldConfig and config is nulled, so
                    // parseConfigLine builds a fresh one and keys absent from the new file
                    // disappear.
                    oldConfig = this.config;
                    this.config = null;

                    StreamReader text = new StreamReader(new FileStream(configFilename, FileMode.Open));
                    Debug.writeLine("Reading Config File " + configFilename);
                    while (!text.EndOfStream)
                    {
                        parseConfigLine(text.ReadLine());
                    }
                    text.Close();
                    // Stored only after the whole file has been parsed, so an exception midway
                    // leaves the old hash in place.
                    this.md5 = md5;
                }
                catch (FileNotFoundException)
                {
                    // Each failure returns false; the dialog appears only when showGUIErrors is
                    // set.
                    if (showGUIErrors) MessageBox.Show("Cannot Find Config file, file missing?");
                    Debug.writeLine("Cannot Open Config File '" + configFilename + "'", ErrorLevel.Error);
                    return false;
                }
                catch (System.Security.SecurityException)
                {
                    if (showGUIErrors) MessageBox.Show("Cannot open Config file, file access not allowed?");
                    Debug.writeLine("Cannot Open Config File due to Security '" + configFilename + "'", ErrorLevel.Error);
                    return false;
                }
                catch (Exception e)
                {
                    if (showGUIErrors) MessageBox.Show("Cannot open Config file, General Error check Logs");
                    Debug.writeLine("General Exception has occured ", ErrorLevel.Error, e);
                    return false;
                }
            }
            finally
            {
                stopMutex();
            }

            if (config == null)
                config = new Dictionary<string, Dictionary<string, string>>();

            return true;
        }

        public bool read()
        {
            // Looks beside the executable first; if that file is missing it switches to the parent
            // directory for good, and read(configFile) reports a file missing there as false.
            string configFile = getFileNameWithoutExtension() + Config.extension;
            if (!File.Exists(configFile))
            {
                useParent = true;
                configFile = getFileNameWithoutExtension() + Config.extension;
            }

            bool configRead = read(configFile);
            // Debug.setup runs only when a read actually parsed the file, not when it was
            // unchanged or failed.
            if (configRead)
                Debug.setup();
            return configRead;
        }

        /// <summary>
        /// Returns false when writing failed.
        /// </summary>
        public bool write(string configFilename)
        {
            bool owned = false;
            try
            {

                try
                {
                    // Waits at most 500 ms; if the wait times out the file is still written, and
                    // owned only prevents releasing a mutex that was never taken.
                    owned = startMutex(500);
                    // FileMode.Create truncates the existing file, so the line list fully replaces
                    // its content.
                    StreamWriter text = new StreamWriter(new FileStream(configFilename, FileMode.Create, FileAccess.Write));

                    foreach (ConfigLine line in lines)
                    {
                        text.WriteLine(line.ToString());
                    }
                    text.Close();
                }
                catch
                {
                    // Any error while opening or writing is swallowed and reported only as false.
                    return false;
                }
            }
            finally
            {
                if (owned) stopMutex();
            }
            return true;
        }

        public bool write()
        {
            string configFile = getFileNameWithoutExtension() + Config.extension;
            bool written = write(configFile);
            // Reloading after a successful write re-parses the file when its hash changed,
            // rebuilding config from what was written.
            if (written)
                read();
            return written;
        }

        /// <summary>
        /// Creates the unnamed mutex on first use and returns whether it was acquired within the
        /// timeout.
        /// </summary>
        protected bool startMutex(int millisecondsTimeout)
        {
            if (mutex == null)
                mutex = new System.Threading.Mutex();

            return mutex.WaitOne(millisecondsTimeout);
        }

        protected void startMutex()
        {
            if (mutex == null)
                mutex = new System.Threading.Mutex();

            mutex.WaitOne();
        }

        protected void stopMutex()
        {
            mutex.ReleaseMutex();
        }
    }
}
