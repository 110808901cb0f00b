// Stand-in for Microsoft.AppCenter.Distribute (App Center in-app updates), which NuGet does not serve here.
// Written from the app's calls (App.xaml.cs). There is no release server, so ReleaseAvailable is kept
// but never called.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Distribute
{
    public enum UpdateAction
    {
        Update,
        Postpone
    }

    public class ReleaseDetails
    {
        public string ShortVersion { get; set; }

        public string Version { get; set; }

        public string ReleaseNotes { get; set; }

        public Uri ReleaseNotesUrl { get; set; }

        public bool MandatoryUpdate { get; set; }
    }

    public static class Distribute
    {
        static volatile bool _enabled = true;

        public static Func<ReleaseDetails, bool> ReleaseAvailable { get; set; }

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts the user's choice; no release is offered, so there is nothing to download or postpone.
        /// </summary>
        public static void NotifyUpdateAction(UpdateAction updateAction)
        {
        }
    }
}
