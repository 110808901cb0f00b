// Stand-in for Xamarin.Essentials.VersionTracking: the version/build pairs the app has run as are kept
// in versiontracking.json in the data folder. The first use in a process (per data folder) reads the
// history, decides whether this build is new, and records it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        class Launch
        {
            public string Version { get; set; }

            public string Build { get; set; }
        }

        static readonly object _lock = new object();
        static readonly Dictionary<string, bool> _firstLaunchByFolder = new Dictionary<string, bool>();

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static bool IsFirstLaunchForCurrentBuild => Initialize();

        /// <summary>
        /// Records the running version and build; called once when the app starts.
        /// </summary>
        public static void Track()
        {
            Initialize();
        }

        static bool Initialize()
        {
            lock (_lock)
            {
                var folder = FileSystem.AppDataDirectory;
                if (_firstLaunchByFolder.TryGetValue(folder, out var firstLaunch))
                {
                    return firstLaunch;
                }

                var path = Path.Combine(folder, "versiontracking.json");
                var history = File.Exists(path)
                    ? JsonConvert.DeserializeObject<List<Launch>>(File.ReadAllText(path)) ?? new List<Launch>()
                    : new List<Launch>();

                firstLaunch = !history.Any(l => l.Version == CurrentVersion && l.Build == CurrentBuild);
                if (firstLaunch)
                {
                    history.Add(new Launch { Version = CurrentVersion, Build = CurrentBuild });
                    File.WriteAllText(path, JsonConvert.SerializeObject(history, Formatting.Indented));
                }
                _firstLaunchByFolder[folder] = firstLaunch;
                return firstLaunch;
            }
        }
    }
}
