// Stands in for Xamarin.Essentials.FileSystem: the app's folders live in the data folder named by SEVENDAYS_DATA_DIR.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The environment variable SEVENDAYS_DATA_DIR, or ".data" under the current directory.
        /// </summary>
        internal static string DataDirectory
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SEVENDAYS_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Directory.GetCurrentDirectory(), ".data");
                }
                return Path.GetFullPath(folder);
            }
        }

        public static string AppDataDirectory
        {
            get { return Folder("files"); }
        }

        public static string CacheDirectory
        {
            get { return Folder("cache"); }
        }

        internal static string Folder(string name)
        {
            string path = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
