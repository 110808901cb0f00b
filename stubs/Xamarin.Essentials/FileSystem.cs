// Stand-in for Xamarin.Essentials.FileSystem (device APIs). The app's data folder is named by the
// BRADAVEL_DATA_DIR environment variable (default: "bradavel" under the system temp folder).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public const string DataDirectoryVariable = "BRADAVEL_DATA_DIR";

        /// <summary>
        /// The app's private data folder, created on first use. The variable is read on each call, so a
        /// test can point it at a temporary folder.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "bradavel");
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
