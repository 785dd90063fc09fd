// Stand-in for Xamarin.Essentials' Launcher, Clipboard and Vibration: nothing leaves the process; what the app
// opened, copied or how often it vibrated is kept for tests and the host to read.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        static readonly object Gate = new object();
        static readonly List<Uri> OpenedUris = new List<Uri>();

        /// <summary>Every URI the app opened (browser, dialer, SMS, mail, maps...), oldest first.</summary>
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (Gate) return OpenedUris.ToArray(); }
        }

        /// <summary>Raised for each URI the app opens.</summary>
        public static event EventHandler<Uri> UriOpened;

        public static void ClearOpened()
        {
            lock (Gate) OpenedUris.Clear();
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (Gate) OpenedUris.Add(uri);
            UriOpened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static volatile string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public static class Vibration
    {
        static int _count;

        /// <summary>How many times the device has vibrated.</summary>
        public static int Count => _count;

        public static void Vibrate()
        {
            System.Threading.Interlocked.Increment(ref _count);
        }
    }
}
