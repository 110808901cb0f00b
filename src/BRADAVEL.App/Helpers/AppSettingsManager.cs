/*
 * Reads the embedded JSON once and turns it into a flat dictionary of strings, keyed by setting
 * name.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// The settings shipped with the app: appsettings.json, embedded in the assembly.
    /// </summary>
    public static class AppSettingsManager
    {
        /// <summary>
        /// Loaded once, when the class is first used. A missing resource makes that first access
        /// throw a type initialisation error.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Settings { get; } = Load();

        static Dictionary<string, string> Load()
        {
            using (var stream = typeof(AppSettingsManager).Assembly.GetManifestResourceStream("BRADAVEL.App.appsettings.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }
    }
}
