// Stand-in for Microsoft.AppCenter.Analytics (App Center event tracking), which NuGet does not serve here.
// Written from the app's calls. Events are not sent anywhere.
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static volatile bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts the event; there is no service to send it to.
        /// </summary>
        public static void TrackEvent(string name)
        {
        }
    }
}
