// Stand-in for Microsoft.AppCenter (App Center SDK core), which NuGet does not serve here.
// Written from the app's calls (App.xaml.cs). It is a plain stand-in: nothing is sent anywhere;
// the settings the app makes are only kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    public static class AppCenter
    {
        static readonly List<Type> _startedServices = new List<Type>();

        public static LogLevel LogLevel { get; set; } = LogLevel.Warn;

        /// <summary>
        /// Keeps the secret and the services asked for. No connection is made and nothing is recorded remotely.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_startedServices)
            {
                AppSecret = appSecret;
                foreach (var service in services ?? new Type[0])
                {
                    if (!_startedServices.Contains(service))
                    {
                        _startedServices.Add(service);
                    }
                }
            }
        }

        internal static string AppSecret { get; private set; }
    }
}
