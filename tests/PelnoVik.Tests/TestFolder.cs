using System;
using System.IO;

namespace PelnoVik.Tests
{
    public static class TestFolder
    {
        public static string create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelnovik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The checkout's root, found from the test assembly's folder.
        /// </summary>
        public static string root()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PelnoVik.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
