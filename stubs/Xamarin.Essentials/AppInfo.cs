// Stand-in for Xamarin.Essentials.AppInfo. The running program's version stands for the app package's
// version name and number.
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        /// <summary>
        /// The host shows no system theme, so it is light.
        /// </summary>
        public static AppTheme RequestedTheme => AppTheme.Light;

        static System.Version AssemblyVersion =>
            (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version ?? new System.Version(1, 0, 0, 0);

        internal static string VersionString => AssemblyVersion.ToString(3);

        internal static string BuildString => AssemblyVersion.Revision.ToString();
    }
}
