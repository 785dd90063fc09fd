// Stand-in for Xamarin.Essentials' Preferences: values are kept in preferences.dat in the app's data folder
// (FileSystem.AppDataDirectory), so they survive a restart.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly KeyValueFile Store = new KeyValueFile("preferences.dat");

        public static string Get(string key, string defaultValue) =>
            Store.TryGet(key, out string value) ? value : defaultValue;

        /// <summary>Stores the value; a null value removes the key, as the package does.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                Store.Remove(key);
            else
                Store.Set(key, value);
        }
    }
}
