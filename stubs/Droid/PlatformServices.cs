// Stand-in for Xamarin.Forms.Platform.Android (the Android platform services Forms.Init sets up):
// Device.PlatformServices, Device.Info, the animation ticker and the DependencyService services Forms
// itself asks for, all on the host's main thread.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.Droid
{
    public sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly MainThread _main;
        readonly Action<string> _report;
        readonly Action _quit;

        public PlatformServices(MainThread main, Action<string> report, Action quit)
        {
            _main = main;
            _report = report;
            _quit = quit;
        }

        /// <summary>
        /// Sets Forms up as Forms.Init does on the device: platform services, screen info, idiom,
        /// ticker and the services Application asks DependencyService for.
        /// </summary>
        public static void Install(MainThread main, Action<string> report, Action quit)
        {
            Device.PlatformServices = new PlatformServices(main, report, quit);
            // Fixed screen of 1080 by 1920 pixels at three times scaling, where Forms.Init on
            // Android reads the device's display metrics.
            Device.Info = new PhoneInfo();
            // Always a phone, where Forms.Init on Android picks the tablet idiom for wider
            // screens.
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new MainThreadTicker(main));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        public bool IsInvokeRequired => !_main.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light, where Android's platform services report the system's dark or light
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _main.Post(action);

        public Ticker CreateTicker() => new MainThreadTicker(_main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's text sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, where Android resolves the system's named colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "IsolatedStorage"));

        /// <summary>
        /// Only reports the link as a line of text, where Android opens it in another app through
        /// an intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => _report("(opens " + uri + ")");

        /// <summary>
        /// Repeats on the main thread while the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _main.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => _quit();

        /// <summary>
        /// There is no native view to measure: a label is as wide as its text at about half its font
        /// size per letter, anything else takes a finger-sized square.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Android measures the native view; here the size is estimated instead. For example, a
            // label "Save" at font size 20 comes to 4 × 20 × 0.55 = 44 wide and 1 × 20 × 1.3 = 26
            // high.
            if (view is Label label)
            {
                var text = label.Text ?? label.FormattedText?.ToString() ?? string.Empty;
                var size = label.FontSize > 0 ? label.FontSize : 14;
                var lines = text.Split('\n');
                return new SizeRequest(new Size(lines.Max(l => l.Length) * size * 0.55, lines.Length * size * 1.3));
            }
            return new SizeRequest(new Size(48, 48));
        }

        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        /// <summary>
        /// Animation frames at about 60 a second, delivered on the main thread.
        /// </summary>
        sealed class MainThreadTicker : Ticker
        {
            readonly MainThread _main;
            Timer _timer;

            public MainThreadTicker(MainThread main)
            {
                _main = main;
            }

            protected override void EnableTimer()
            {
                // A plain 16 ms timer, where Android's ticker follows the display's frame
                // callbacks.
                _timer = new Timer(_ => _main.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                resources[Device.Styles.TitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 24.0 } } };
                resources[Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
                resources[Device.Styles.BodyStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
                resources[Device.Styles.CaptionStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 12.0 } } };
                resources[Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
                resources[Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 14.0 } } };
                return resources;
            }
        }

        /// <summary>
        /// The app's isolated storage: a folder under the data folder.
        /// </summary>
        sealed class FolderStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public FolderStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
