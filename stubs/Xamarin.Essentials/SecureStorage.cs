// Stand-in for Xamarin.Essentials' SecureStorage: values are kept in securestorage.dat in the app's data folder
// (FileSystem.AppDataDirectory), so they survive a restart. Not encrypted: keys and values are stored base64-encoded.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeyValueFile Store = new KeyValueFile("securestorage.dat");

        /// <summary>The value stored under <paramref name="key"/>, or null.</summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            return Task.FromResult(Store.TryGet(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
