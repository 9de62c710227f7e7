/*
 * Picks, refreshes and runs versions of the program's own assembly, which are stored beside the
 * entry executable as files named PelnoVik followed by a version number. runLatestUpdater loads
 * the newest local copy and calls that copy's updateDLL by reflection, so the update logic that
 * runs comes from the newest file on disk. updateDLL may download a build, ask it for its version
 * and save it under that name, where later local scans find it. getLatestProcessor chooses between
 * a freshly downloaded assembly and the newest local file, and runLatestProcessor calls
 * processSingle on whichever assembly it is given.
 */
using System;
using System.Reflection;
using System.Net;
using PelnoVik.Tools;
using System.IO;
using System.Linq;
using System.Globalization;

namespace PelnoVik
{
    public class BrilaVelUpgradeLoader
    {
        /// <summary>
        /// Searches the entry assembly's folder and all subfolders, strips "PelnoVik" and ".dll"
        /// from each file name and parses the rest as a float. Names that don't parse are skipped,
        /// so "PelnoVik.Tools.dll" leaves ".Tools" and is skipped. The comparison is numeric, so
        /// "1.10" (1.1) ranks below "1.5". Versions of 0 or less never win because the maximum
        /// starts at 0. If nothing qualifies, maxDll stays empty and the path ends in
        /// "PelnoVik.dll".
        /// </summary>
        protected string getLatestLocalDLLPath()
        {
            Debug.writeLine("Finding Latest DLL", ErrorLevel.Information, ErrorType.Debugging);
            String loc = Assembly.GetEntryAssembly().Location;
            String path = new FileInfo(loc).Directory.FullName;
            Debug.writeLine("Finding Path " + path, ErrorLevel.Information, ErrorType.Debugging);

            String[] dlls = System.IO.Directory.GetFiles(path, "PelnoVik*.dll", SearchOption.AllDirectories);
            Debug.writeLine("Found " + dlls.Count() + " Dlls", ErrorLevel.Information, ErrorType.Debugging);

            float maxVersion = 0;
            string maxDll = "";

            foreach (string dll in dlls)
            {
                String name = (new FileInfo(dll)).Name;
                String version = name.Replace("PelnoVik","").Replace(".dll","");
                float floatVersion;
                // Invariant culture makes "1.5" parse the same way on systems whose decimal
                // separator is a comma.
                if (!float.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out floatVersion)) continue;
                if (floatVersion > maxVersion)
                {
                    maxVersion = floatVersion;
                    maxDll = version;
                }
            }

            // Reuses the version text as it was found, not the parsed float, so "PelnoVik01.5.dll"
            // maps back to its own file. The path is built from the top folder, even though the
            // search also covered subfolders.
            string pathToMaxDll = path + "\\PelnoVik" + maxDll + ".dll";
            Debug.writeLine("Found max DLL" + pathToMaxDll, ErrorLevel.Information, ErrorType.Debugging);
            return pathToMaxDll;
            
        }

        /// <summary>
        /// Exceptions from loading, type lookup or the invoked updateDLL are not caught here, so
        /// they reach the caller.
        /// </summary>
        public void runLatestUpdater()
        {
            String pathToMaxDll = getLatestLocalDLLPath();

            Assembly dll = Assembly.LoadFile(pathToMaxDll);
            Type loaderType = dll.GetType("PelnoVik.BrilaVelUpgradeLoader");
            object loader = Activator.CreateInstance(loaderType);

            loaderType.InvokeMember("updateDLL", BindingFlags.InvokeMethod, null, loader, null);
        }

        /// <summary>
        /// With useInMemoryDLL true (the default), nothing is downloaded here, because
        /// getLatestProcessor fetches the build on each run instead. Otherwise the build is
        /// downloaded and loaded only to read its version, then saved to disk. Any failure is
        /// logged and swallowed.
        /// </summary>
        public void updateDLL() 
        {
            // Runs in the copy loaded by runLatestUpdater, whose Config has not been read yet.
            Config.read();
            bool useLocal = Config.get("Updater", "useInMemoryDLL", true);

            if (useLocal)
            {
                Debug.writeLine("Preventing Update of local dll by config useInMemoryDLL", ErrorLevel.Information, ErrorType.Debugging);
            }
            else
            {

                Debug.writeLine("Updating URL, Writing to harddrive and using memory", ErrorLevel.Information, ErrorType.Debugging);

                try
                {
                    byte[] dllBytes = getlatestOnlineDLL();

                    // An empty response means the server returned no build, so nothing is loaded
                    // or written.
                    if (dllBytes.Count() == 0) return;

                    Debug.writeLine("Writing to harddrive and using memory", ErrorLevel.Information, ErrorType.Network);
                    Assembly dll = Assembly.Load(dllBytes);

                    Type processorType = dll.GetType("PelnoVik.BrilaVelProcessorMain");
                    object processor = Activator.CreateInstance(processorType);

                    // The version comes from the downloaded build itself, so the file name matches
                    // its contents and getLatestLocalDLLPath ranks it correctly.
                    String version = (String)processorType.InvokeMember("getVersion", BindingFlags.InvokeMethod, null, processor, null);

                    String path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "PelnoVik" + version + ".dll");
                    // An existing file for that version is never overwritten.
                    if (!System.IO.File.Exists(path))
                    {
                        Debug.writeLine("New dll being written to hard drive", ErrorLevel.Information, ErrorType.Unknown);
                        System.IO.File.WriteAllBytes(path, dllBytes);
                    }
                    else
                    {
                        Debug.writeLine("New dll already exists", ErrorLevel.Information, ErrorType.Unknown);
                    }
                    
                }
                catch (Exception e)
                {
                    Debug.writeLine("Failed Downloading/Loading DLL", ErrorLevel.Error, ErrorType.Network, e);
                }
            }
        }

        /// <summary>
        /// Sends the running build's version as the version query parameter. Download errors
        /// propagate, and both callers catch them. The logged size is whole kilobytes by integer
        /// division, so 1500 bytes logs as 1.
        /// </summary>
        protected byte[] getlatestOnlineDLL()
        {
            string url = Config.get("Updater", "url", "http://soap1.example/app/installer/getDLL.php");
            string fullURL = url + "?version=" + BrilaVelProcessorMain.getVersion();
            Debug.writeLine("Reading DLL url " + fullURL, ErrorLevel.Information, ErrorType.Network);
            using (WebClient webClient = new WebClient())
            {
                byte[] response = webClient.DownloadData(fullURL);
                Debug.writeLine("DLL Url response data size: "+ (response.Count()/1024), ErrorLevel.Information, ErrorType.Network);
                return response;
            }
        }

        /// <summary>
        /// Note the flag's sense: true loads the downloaded bytes straight into memory without
        /// writing a file, and false loads the newest local file. Either failure is logged and the
        /// method returns null.
        /// </summary>
        public Assembly getLatestProcessor()
        {
            bool useLocal = Config.get("Updater", "useInMemoryDLL", true);

            if (useLocal)
            {
                try
                {
                    byte[] dllBytes = getlatestOnlineDLL();

                    Debug.writeLine("Using in memory DLL loading", ErrorLevel.Information, ErrorType.Network);
                    return Assembly.Load(dllBytes);
                }
                catch (Exception e) 
                {
                    Debug.writeLine("Failed Loading Online DLL", ErrorLevel.Error, ErrorType.Unknown, e);
                }
                
            }
            else
            {
                try
                {
                    Debug.writeLine("Using local DLL loading", ErrorLevel.Information, ErrorType.Network);
                    String path = getLatestLocalDLLPath();
                    return Assembly.LoadFile(path);
                }
                catch (Exception e)
                {
                    Debug.writeLine("Failed Loading Local DLL", ErrorLevel.Error, ErrorType.Unknown, e);
                }
            }

            return null;
        }

        /// <summary>
        /// A null assembly from getLatestProcessor fails on GetType. That error, like any error
        /// thrown inside processSingle, is caught and logged rather than rethrown.
        /// </summary>
        public void runLatestProcessor(Assembly dll)
        {
            try
            {
                Debug.writeLine("Executing dll processSingle", ErrorLevel.Information, ErrorType.Unknown);
                Type processorType = dll.GetType("PelnoVik.BrilaVelProcessorMain");
                object processor = Activator.CreateInstance(processorType);

                processorType.InvokeMember("processSingle", BindingFlags.InvokeMethod, null, processor, null);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed execution latest dll", ErrorLevel.Error, ErrorType.Unknown, e);
            }
        }
    }
}
