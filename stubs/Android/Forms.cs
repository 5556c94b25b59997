// Stand-in for Xamarin.Forms.Forms (the Android platform's Init) and the headless platform services
// it installs: Device.PlatformServices (RuntimePlatform "Android", the main thread loop, timers),
// Device.Info, the ISystemResourcesProvider that Application needs, and the phone's dialogs.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object _gate = new object();
        static HeadlessPlatformServices _services;

        /// <summary>Safe to call again: the services are installed once and kept.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            lock (_gate)
            {
                if (_services == null)
                {
                    _services = new HeadlessPlatformServices();
                    DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                    PhoneDialogs.Attach();
                    Device.Info = new PhoneDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                }
                // Device.PlatformServices throws while unset, so it is set every time.
                Device.PlatformServices = _services;
            }
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // A 1080 x 1920 px phone at 420 dpi.
        sealed class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
            public override double ScalingFactor => 2.625;
        }

        sealed class HeadlessPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => !MainThread.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light in this stub, whereas Xamarin.Forms on Android follows the phone's
            /// night mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => MainThread.StartTimer(interval, callback);
            public Ticker CreateTicker() => new LoopTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }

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
                    case NamedSize.Header: return 14;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            /// <summary>
            /// Always Color.Default here, whereas Xamarin.Forms on Android first looks the name up
            /// among the platform's system colours.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Every view measures as zero here, whereas on Android the size is measured from the
            /// view's native renderer.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

            /// <summary>
            /// Does nothing in this stub, whereas Xamarin.Forms on Android opens the URI with an
            /// Android view intent.
            /// </summary>
            public void OpenUriAction(Uri uri) { }

            public void QuitApplication() { }
        }

        // The animation ticker: a 16 ms timer whose signals run on the main thread.
        sealed class LoopTicker : Ticker
        {
            Timer _timer;
            readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

            protected override void EnableTimer()
            {
                _timer?.Dispose();
                _timer = new Timer(_ => MainThread.Post(() => SendSignals(_clock.ElapsedMilliseconds)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        // The application's private store (Forms' image cache): a folder under the temp folder.
        sealed class FolderStorage : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(Path.GetTempPath(), "VelneTiaIsolatedStorage");
            static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }

    /// <summary>Names the platform renderer for an element type, as on Android.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            ElementType = handler;
            RendererType = target;
        }

        internal Type ElementType { get; }
        internal Type RendererType { get; }
    }
}
