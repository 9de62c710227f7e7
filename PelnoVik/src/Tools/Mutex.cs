/*
 * Wraps a named system mutex that separate processes can share, mainly to let only one copy of the
 * program run. The constructors choose a name, open or create the mutex, and optionally block
 * until it is owned; singleProgramOwnershipCheck then compares version files and tries to take the
 * mutex without waiting. A process that passes the check holds the mutex until release() or exit.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;

namespace PelnoVik.Tools
{
    public class Mutex
    {
        protected string name;
        protected System.Threading.Mutex mutex = null;

        public Mutex()
        {
            name = getMutexName();
            setupMutex();
        }

        public Mutex(bool own)
        {
            name = getMutexName();
            setupMutex();
            if (own)
                grab();
        }

        public Mutex(string name)
        {
            this.name = name;
            setupMutex();
        }

        public Mutex(string name, bool own)
        {
            this.name = name;
            setupMutex();
            if (own)
                grab();
        }

        protected string getMutexName()
        {
            // With the executable at C:\app\Runner.exe this gives "Global\{C:_app_Runner.exe}";
            // the doubled braces emit literal braces, and the Global prefix places the name in the
            // machine-wide namespace.
            string assemblyLocation = Assembly.GetEntryAssembly().Location.Replace('\\', '_');
            return String.Format(@"Global\{{{0}}}", assemblyLocation);
        }

        protected void setupMutex()
        {
            try
            {
                mutex = System.Threading.Mutex.OpenExisting(name);
            }
            catch (Exception)
            {
                // Created unowned, then given a rule granting Everyone (WorldSid) full control so
                // processes under other accounts can open it.
                mutex = new System.Threading.Mutex(false, name);

                var allowEveryoneRule =
                    new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                    MutexRights.FullControl, AccessControlType.Allow);
                var securitySettings = new MutexSecurity();
                securitySettings.AddAccessRule(allowEveryoneRule);
                mutex.SetAccessControl(securitySettings);
            }
        }

        public bool singleProgramOwnershipCheck()
        {
            return singleProgramOwnershipCheck(false);
        }

        protected string getCurrentVersion()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + "ServiceRunner.ver";
            return File.ReadAllText(path);
        }

        protected string getActiveVersion()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "Program.ver";
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Fails when ServiceRunner.ver beside the executable differs from Program.ver one level
        /// up; the comparison is exact, so a trailing newline in only one file counts as different.
        /// If either file can't be read, the check passes.
        /// </summary>
        protected bool versionCheck()
        {
            try
            {
                if (getCurrentVersion() != getActiveVersion())
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        public bool singleProgramOwnershipCheck(bool createProgramMutexFile)
        {
            if (!versionCheck())
            {
                Debug.writeLine("Different Program Version already running, stopping execution of secondary execution.", ErrorLevel.Error);
                return false;
            }

            if (isInUse())
            {
                Config.read();
                Debug.writeLine("Program already running, stopping execution of secondary execution.", ErrorLevel.Error);

                // FileMode.CreateNew throws if the .mutex file already exists, so a second refused
                // start with this flag ends in an IOException.
                if (createProgramMutexFile)
                {
                    string filename = Config.getFileNameWithoutExtension() + ".mutex";
                    StreamWriter text = new StreamWriter(new FileStream(filename, FileMode.CreateNew, FileAccess.Write));
                    text.WriteLine("");
                    text.Close();
                }

                return false;
            }

            // The probe in isInUse has already taken the mutex.
            return true;
        }

        public bool isInUse()
        {
            // WaitOne(0) acquires the mutex when it is free, so a false result means this call now
            // owns it.
            return !mutex.WaitOne(0, false);
        }

        public void grab()
        {
            mutex.WaitOne();
        }

        public void release()
        {
            mutex.ReleaseMutex();
        }
    }
}
