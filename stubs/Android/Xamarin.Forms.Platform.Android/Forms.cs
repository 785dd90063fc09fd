// Stand-in for Xamarin.Forms.Forms (the Android platform's Init) and its platform services.
// Init installs headless services so pages, bindings, navigation, timers and DependencyService
// really run: a main-thread queue (Android.OS.Looper), real timers posting to it, a ticker, the
// loaded assemblies, named sizes, hashes, and an empty system-resources dictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using ABundle = global::Android.OS.Bundle;
using ALooper = global::Android.OS.Looper;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static AContext context;

        public static bool IsInitialized { get; private set; }

        /// <summary>The activity (or context) Forms was initialised with.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static AContext Context => context ?? global::Android.App.AndroidHost.Application;

        /// <summary>The headless platform services installed by Init.</summary>
        public static HeadlessPlatformServices PlatformServices { get; private set; }

        /// <summary>
        /// Sets up Forms for the activity: the calling thread becomes the main thread, the headless
        /// platform services and device info are installed, renderers/effects/dependency services
        /// of the loaded assemblies are registered, and the system resources provider is registered.
        /// Calling it again (a new activity) only updates the context.
        /// </summary>
        public static void Init(AContext activity, ABundle bundle)
        {
            context = activity;
            Xamarin.Forms.Platform.Android.PageAlerts.Listen();
            if (IsInitialized) return;
            ALooper.PrepareMainLooper();
            PlatformServices = new HeadlessPlatformServices();
            Device.PlatformServices = PlatformServices;
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            IsInitialized = true;
        }

        public static void Init(AContext activity, ABundle bundle, Assembly resourceAssembly) => Init(activity, bundle);

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);
    }

    /// <summary>Headless IPlatformServices: main-thread work goes through Android.OS.Looper.</summary>
    public sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly List<Uri> openedUris = new List<Uri>();

        public bool IsInvokeRequired => !ALooper.IsMainThread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform { get; set; } = Device.Android;

        /// <summary>Links the app asked the OS to open (Device.OpenUri), in order.</summary>
        public IReadOnlyList<Uri> OpenedUris { get { lock (openedUris) return openedUris.ToList(); } }
        public bool QuitRequested { get; private set; }

        public void BeginInvokeOnMainThread(Action action) => ALooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>Android's default text sizes (sp) for the named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Default => targetElementType == typeof(Button) ? 14 : targetElementType == typeof(Label) ? 14 : 18,
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        /// <summary>
        /// No native controls to ask: text views are sized from their text (half an em per
        /// character, 1.2 em per line), other views take no room of their own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null; double fontSize = 14;
            switch (view)
            {
                case Label l: text = l.Text; fontSize = l.FontSize; break;
                case Button b: text = b.Text; fontSize = b.FontSize; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; fontSize = e.FontSize; break;
                case Editor ed: text = ed.Text; fontSize = ed.FontSize; break;
            }
            if (text == null) return new SizeRequest(new Size(0, 0));
            double w = text.Length * fontSize * 0.5, h = fontSize * 1.2;
            if (!double.IsInfinity(widthConstraint) && w > widthConstraint && widthConstraint > 0)
            {
                int lines = (int)Math.Ceiling(w / widthConstraint);
                w = widthConstraint; h *= lines;
            }
            return new SizeRequest(new Size(w, h));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessIsolatedStorage();

        public void OpenUriAction(Uri uri) { lock (openedUris) openedUris.Add(uri); }

        public void QuitApplication() => QuitRequested = true;

        /// <summary>Calls back on the main thread after each interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval < TimeSpan.Zero) interval = TimeSpan.Zero;
            void Schedule() => ALooper.PostDelayed(() => { if (callback()) Schedule(); }, interval);
            Schedule();
        }
    }

    /// <summary>Animation ticker: a 16 ms timer whose ticks run on the main thread.</summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer()
        {
            timer?.Dispose();
            timer = new Timer(_ => ALooper.Post(() => SendSignals(-1)), null, 16, 16);
        }
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(global::Android.Views.Display.WidthPixels, global::Android.Views.Display.HeightPixels);
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
        public override double ScalingFactor => global::Android.Views.Display.Density;
    }

    public sealed class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The application's isolated storage: files under the app's data folder.</summary>
    sealed class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var dir = Path.Combine(global::Android.App.AndroidHost.DataDirectory, ".isolated");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        static string Full(string path) => Path.Combine(Root, path ?? "");
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
    }
}
