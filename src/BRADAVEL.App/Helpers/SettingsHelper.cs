using System;
using Xamarin.Essentials;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// The app's settings, kept in the device preferences. A bool is stored as its text and comes
    /// back as a boxed bool; a key never set gives null.
    /// </summary>
    public static class SettingsHelper
    {
        public static string DefaultCultureName =>
            Preferences.Get(nameof(DefaultCultureName), AppSettingsManager.Settings[nameof(DefaultCultureName)]);

        /// <summary>
        /// The BRADAVEL_WEBAPI_URL environment variable, when set, names another server.
        /// </summary>
        public static string WebApiUrl =>
            Environment.GetEnvironmentVariable("BRADAVEL_WEBAPI_URL") ?? Preferences.Get(nameof(WebApiUrl), AppSettingsManager.Settings[nameof(WebApiUrl)]);

        public static object Get(string key)
        {
            var value = Preferences.Get(key, null);
            return bool.TryParse(value, out var flag) ? flag : (object)value;
        }

        public static void Set(string key, object value)
        {
            Preferences.Set(key, value?.ToString());
        }
    }
}
