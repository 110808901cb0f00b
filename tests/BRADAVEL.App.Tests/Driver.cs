using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using BRADAVEL.Droid;
using Xunit;

// The app and Xamarin.Forms keep static state (Application.Current, the platform services), so one
// test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// Starts the app as stubs/Droid does, on a data folder of the test's own, feeds it the given
    /// input lines and returns what its screen showed.
    /// </summary>
    public sealed class Phone
    {
        public string DataDir { get; } = Directory.CreateTempSubdirectory("bradavel-test").FullName;

        public int ExitCode { get; private set; }

        public string Run(params string[] lines)
        {
            Environment.SetEnvironmentVariable("BRADAVEL_DATA_DIR", DataDir);
            var output = new StringWriter();
            ExitCode = Host.Run(new StringReader(string.Join("\n", lines) + "\n"), output);
            return output.ToString();
        }
    }

    /// <summary>
    /// The Web API stand-in (stubs/Server) started in this process on a free loopback port, with the
    /// app pointed at it; or, with running false, a loopback address where nothing listens.
    /// </summary>
    public sealed class Server
    {
        public string Url { get; }

        public Server(bool running = true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Environment.SetEnvironmentVariable("BRADAVEL_WEBAPI_URL", Url);
            if (!running)
            {
                return;
            }

            Environment.SetEnvironmentVariable("BRADAVEL_SERVER_DATA", Directory.CreateTempSubdirectory("bradavel-server").FullName);
            var entry = typeof(BRADAVEL.Server.Catalog).Assembly.EntryPoint;
            new Thread(() => entry.Invoke(null, new object[] { new[] { "--urls", Url.TrimEnd('/') } })) { IsBackground = true }.Start();
            using (var http = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        http.GetStringAsync(Url + "api/languages").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            throw new InvalidOperationException("The Web API stand-in did not start at " + Url);
        }
    }
}
