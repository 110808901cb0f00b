using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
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

        /// <summary>
        /// As Run, and "quit" when the steps run out. A string step is an input line in which
        /// "{text}" is the number of the first numbered item of the last screen whose line holds
        /// text, "{a=>b}" the first holding b after the first holding a (and so on for more); an
        /// Action step runs when the app reads that far.
        /// </summary>
        public string Play(params object[] steps)
        {
            Environment.SetEnvironmentVariable("BRADAVEL_DATA_DIR", DataDir);
            var output = new StringWriter();
            ExitCode = Host.Run(new Script(steps.Append("quit"), output), output);
            return output.ToString();
        }

        /// <summary>
        /// The screen shown last in the output of Run or Play.
        /// </summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("=== ", StringComparison.Ordinal));

        sealed class Script : TextReader
        {
            readonly Queue<object> _steps;
            readonly StringWriter _output;

            public Script(IEnumerable<object> steps, StringWriter output)
            {
                _steps = new Queue<object>(steps);
                _output = output;
            }

            public override string ReadLine()
            {
                while (_steps.Count > 0 && _steps.Peek() is Action action)
                {
                    _steps.Dequeue();
                    action();
                }
                return _steps.Count == 0 ? null : Regex.Replace((string)_steps.Dequeue(), @"\{([^{}]+)\}", m => Find(m.Groups[1].Value));
            }

            string Find(string name)
            {
                var text = _output.ToString();
                var screen = Last(text);
                var items = screen.Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+)\. (.*)$")).Where(m => m.Success).ToList();
                var at = -1;
                foreach (var part in name.Split("=>"))
                {
                    at = items.FindIndex(at + 1, m => m.Groups[2].Value.Contains(part));
                    if (at < 0)
                    {
                        throw new InvalidOperationException("No item \"" + name + "\" in:\n" + screen);
                    }
                }
                return items[at].Groups[1].Value;
            }
        }
    }

    /// <summary>
    /// The Web API stand-in (stubs/Server) started in this process on a free loopback port, with the
    /// app pointed at it; or, with running false, an address that refuses every connection.
    /// WebApiClient reads its address once per process, so the app always talks to one relay port,
    /// which passes each connection on to the server of the test running now (or drops it).
    /// </summary>
    public sealed class Server
    {
        static int _target;
        static readonly List<TcpClient> Relayed = new List<TcpClient>();
        static readonly string RelayUrl = StartRelay();

        public string Url { get; }

        /// <summary>
        /// Points the app at the relay as the test assembly loads, before any WebApiClient reads it.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void PointTheAppAtTheRelay() => Environment.SetEnvironmentVariable("BRADAVEL_WEBAPI_URL", RelayUrl);

        public Server(bool running = true)
        {
            Volatile.Write(ref _target, 0);
            // Connections the app keeps open would stay with the previous server: close them.
            lock (Relayed)
            {
                Relayed.ForEach(c => c.Close());
                Relayed.Clear();
            }
            Environment.SetEnvironmentVariable("BRADAVEL_WEBAPI_URL", RelayUrl);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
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
                        Volatile.Write(ref _target, new Uri(Url).Port);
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

        static string StartRelay()
        {
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = relay.AcceptTcpClient();
                    var port = Volatile.Read(ref _target);
                    var server = new TcpClient();
                    try
                    {
                        if (port == 0)
                        {
                            throw new SocketException();
                        }
                        server.Connect(IPAddress.Loopback, port);
                    }
                    catch (SocketException)
                    {
                        // No server: reset the connection, as a closed port does.
                        client.Client.LingerState = new LingerOption(true, 0);
                        client.Close();
                        server.Close();
                        continue;
                    }
                    lock (Relayed)
                    {
                        Relayed.Add(client);
                        Relayed.Add(server);
                    }
                    Pass(client, server);
                    Pass(server, client);
                }
            }) { IsBackground = true }.Start();
            return $"http://127.0.0.1:{((IPEndPoint)relay.LocalEndpoint).Port}/";
        }

        static async void Pass(TcpClient from, TcpClient to)
        {
            try
            {
                await from.GetStream().CopyToAsync(to.GetStream());
            }
            catch (Exception)
            {
            }
            from.Close();
            to.Close();
        }
    }
}
