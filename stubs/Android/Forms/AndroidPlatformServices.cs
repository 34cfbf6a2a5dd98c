// Stands in for the Forms Android platform services (Device.PlatformServices, Device.Info, system styles), without any drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();
        private readonly Context context;

        public AndroidPlatformServices(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Every URI the app asked the phone to open (Device.OpenUri).
        /// </summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public bool IsInvokeRequired
        {
            // This is always false here, while the Android platform reports true when the caller
            // is not on the main looper; together with BeginInvokeOnMainThread, every call is
            // treated as already on the UI thread.
            get { return false; }
        }

        public OSAppTheme RequestedTheme
        {
            // This is always Light here; the Android platform reads the night-mode bit of the
            // current UI mode.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        /// <summary>
        /// There is no UI thread to post to, so the action runs at once.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            StringBuilder builder = new StringBuilder();
            foreach (byte b in hash)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 14;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default here, while the Android platform looks the name up
            // among Android's system colors.
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (HttpClient client = new HttpClient())
            {
                byte[] bytes = await client.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false);
                return new MemoryStream(bytes);
            }
        }

        /// <summary>
        /// The app's own store (Forms keeps its web image cache there): the cache folder of the
        /// data folder.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new CacheStore();
        }

        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
            {
                // The URI is only recorded here; the Android platform starts an ACTION_VIEW
                // activity for it.
                OpenedUris.Add(uri);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on a thread-pool thread at each interval, whereas the Android
            // platform posts it to the main looper.
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    lock (timers)
                    {
                        timers.Remove(timer);
                    }
                    timer.Dispose();
                }
            });
            // Held until the callback stops it, so the timer is not collected.
            lock (timers)
            {
                timers.Add(timer);
            }
            timer.Change(interval, interval);
        }

        public void QuitApplication()
        {
            Activity activity = context as Activity;
            if (activity != null)
            {
                activity.Finish();
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // An empty SizeRequest is returned here, so every size is zero, where the Android
            // platform measures the native view.
            return new SizeRequest();
        }

        /// <summary>
        /// Paths are taken under the cache folder of the data folder (SEVENDAYS_DATA_DIR, else
        /// ".data"), looked up on each call, as the data folder changes between installs.
        /// </summary>
        private class CacheStore : IIsolatedStorageFile
        {
            private static string Full(string path)
            {
                string folder = Environment.GetEnvironmentVariable("SEVENDAYS_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Directory.GetCurrentDirectory(), ".data");
                }
                return Path.Combine(folder, "cache", path);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }

    /// <summary>
    /// Drives animations from a timer, about 60 frames a second.
    /// </summary>
    internal class AndroidTicker : Ticker
    {
        private readonly object locker = new object();
        private Timer timer;
        private System.Diagnostics.Stopwatch stopwatch;
        private long last;

        protected override void EnableTimer()
        {
            lock (locker)
            {
                stopwatch = System.Diagnostics.Stopwatch.StartNew();
                last = 0;
                timer = new Timer(_ => Tick(), null, 16, 16);
            }
        }

        protected override void DisableTimer()
        {
            lock (locker)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void Tick()
        {
            lock (locker)
            {
                if (timer == null)
                {
                    return;
                }
                long now = stopwatch.ElapsedMilliseconds;
                long step = now - last;
                last = now;
                SendSignals(step);
            }
        }
    }

    /// <summary>
    /// A phone screen of 1080 x 2340 pixels at density 2.75.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize
        {
            get { return new Size(1080, 2340); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(1080 / ScalingFactor, 2340 / ScalingFactor); }
        }

        public override double ScalingFactor
        {
            get { return 2.75; }
        }
    }

    /// <summary>
    /// The Device.Styles entries, as plain Label styles.
    /// </summary>
    internal class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(20);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        private static Style LabelStyle(double fontSize)
        {
            Style style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
