using System;
using System.Collections.Generic;
using System.Linq;
using System.IO; //Used for FileAttributes
using System.Runtime.InteropServices; //Used for CharSet, DLLImports and StructLayout
using System.Runtime.InteropServices.ComTypes; //Used for FILETIME
using System.Security.AccessControl; //Used for FileSystemRights, InheritanceFlags, PropagationFlags, FileSystemAccessRule and AccessControlType

namespace PelnoVik.Tools
{
    //Provides some assistance with local and remote storage, such as files, directories, drive letters and network paths
    //Beware, namespace conflict between IO and Runtime.InteropServices for function DirectoryInfo
    public class Storage
    {
        //WINNT implementation taken from stack overflow (found w/ searching google for 'c# get all files recursively'):
        //http://stackoverflow.com/questions/3422397/fastest-way-to-get-list-of-files-recursively-c-sharp-winforms-mono
        //Advantage over .net searches:
        //-Access rights are ignored(we need to ignore directories that the executable doesnt have read access to - and .net was jumping on this,
        //and there was no way to disable this functionality)
        //-File attributes are made avaliable, so hidden/reserved files can also be ignored.

        //Core functions from that implementation (beware, only call the native WINNT function on supporting platforms):
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        /// <summary>
        /// Unlike FindFirstFileW, this declaration sets neither SetLastError nor an explicit W
        /// suffix; it is bound by CharSet.Unicode.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        protected static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll")]
        protected static extern bool FindClose(IntPtr hFindFile);

        //Structures lifted from above implementation, to support the WINNT functions
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct WIN32_FIND_DATAW
        {
            public FileAttributes dwFileAttributes;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwReserved0;
            public int dwReserved1;
            /// <summary>
            /// 260 and 14 match the fixed character buffers of the native WIN32_FIND_DATAW, so the
            /// layout must not change.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        #region Drive/Network Path Functions
        //!  Get Drive List
        /*!
        Scans the current file system and provides a list of local disk drives 
        \return List<string> list of local drives, as seen by .net
        */
        public static List<string> getDriveList()
        {
            List<string> output = new List<string>();

            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                switch (d.DriveType)
                {
                    // Only fixed drives are kept; removable, network, optical and RAM drives are
                    // skipped.
                    case DriveType.Fixed: //Only want locally attached drives
                        break;
                    default:
                        continue;

                }
                // Yields root paths such as "C:\".
                output.Add(d.RootDirectory.FullName);
            }
            return output;
        }
        #endregion
        #region Directory/File Structure Functions
        //'Hunts' for directories that match a 'name' in a directory structure, based upon an available portion of the name
        //Useful for ambiguity in case a configuration changes between two similarly named directories, or to support deployment
        //flexibility between computers that may not have identical path structures, but that are still 'close' enough
        //Case insensitive
        public static List<string> findExact(string directory, string name)
        {
            // Scans the whole tree below directory, so large roots can take a long time.
            List<string> paths = recursiveDirectoryScan(directory, true);
            List<string> output = new List<string>();
            if (name.EndsWith("\\"))
                name = name.Substring(0, name.Length - 1);
            foreach (string p in paths)
                if (p.EndsWith(name,StringComparison.InvariantCultureIgnoreCase))
                    output.Add(p);
            return output;
        }
        //Fast implementation of FindFirstFile/FindNextFile
        //Recursively goes through the directory listing of the 'directory' and returns a listing of either directories or paths (based upon 'directoriesOnly')
        protected static List<string> recursiveDirectoryScan(string directory,bool directoriesOnly)
        {

            //From:  http://stackoverflow.com/questions/3422397/fastest-way-to-get-list-of-files-recursively-c-sharp-winforms-mono
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            WIN32_FIND_DATAW findData;
            IntPtr findHandle = INVALID_HANDLE_VALUE;
            List<string> results = new List<string>();
            try
            {
                    
                // "\*" lists every entry; a directory ending in "\" gives a doubled separator
                // here.
                findHandle = FindFirstFileW(directory + "\\*", out findData);
                if (findHandle != INVALID_HANDLE_VALUE)
                {
                    do
                    {
                        // Skipping these two entries prevents endless recursion into the same or
                        // parent directory. The continue still runs the while condition, so the
                        // scan advances.
                        if (findData.cFileName == "." || findData.cFileName == "..") //Current and parent directory entries
                            continue;

                        string fullpath = directory + (directory.EndsWith("\\") ? "" : "\\") + findData.cFileName;

                        //This code taken from .net FileAttributes enum
                        //Attributes also avaliable information:
                        //https://msdn.microsoft.com/en-us/library/system.io.fileattributes.aspx
                        bool isDir = (0 != (findData.dwFileAttributes & FileAttributes.Directory));

                        if (directoriesOnly)
                        {
                            if (isDir)
                                results.Add(fullpath);
                        }
                        else
                        {
                            results.Add(fullpath);
                        }


                        // Recursion happens whether or not directories are being returned, so file
                        // scans reach every level.
                        if (isDir) 
                            results.AddRange(recursiveDirectoryScan(fullpath, directoriesOnly));

                    } while (FindNextFile(findHandle, out findData));
                }
            }
            finally
            {
                // The handle is released even if a nested scan throws.
                if (findHandle != INVALID_HANDLE_VALUE)
                    FindClose(findHandle);
            }
            return results;
        }
        #endregion
        #region Actual Storage Functions
        //Item specific functions
        //Get a temporary directory for a program to work with
        //From: http://stackoverflow.com/questions/175564/getting-an-absolute-temp-directory-path-in-c-sharp
        //Changed method, job just to return a new directory within the user, computer specific temp path
        public static string getTemporaryDirectory()
        {
            // GetRandomFileName gives a new name each call, so each call creates a separate
            // directory that the caller must remove.
            string TempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(TempDir);
            return TempDir;
        }

        //Sets access for all functions, for a specific path
        //From: http://stackoverflow.com/questions/20468172/create-directory-accessable-by-all-user-programmatically
        public static bool setEveryoneAccess(string path)
        {
            try
            {
                DirectorySecurity sec = System.IO.Directory.GetAccessControl(path);

                // Using this instead of the "Everyone" string means we work on non-English systems.
                var everyone = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                // Full control inherits to child folders and files created later. Any failure is
                // logged as a warning and reported as false, not thrown.
                sec.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl,
                                                           InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                           PropagationFlags.None, AccessControlType.Allow));
                System.IO.Directory.SetAccessControl(path, sec);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed setting everyone access on '" + path + "'",ErrorLevel.Warning,ErrorType.AccessRights,e);
                return false;
            }
            return true;
        }
        #endregion
        #region Convenience Overloads
        //Sets access for all functions, for a specific path
        //From: http://stackoverflow.com/questions/20468172/create-directory-accessable-by-all-user-programmatically
        public static bool setEveryoneAccess(DirectoryInfo directory)
        {
            return setEveryoneAccess(directory.FullName);
        }
        #endregion
    }
}
