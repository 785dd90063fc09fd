// Stand-in for Xamarin.Essentials' FileSystem: the app's data folder, where SecureStorage and Preferences keep their files.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string _appDataDirectory;

        /// <summary>Default: DranoZo under the local application data folder. Tests (or the host) may set another folder.</summary>
        public static string AppDataDirectory
        {
            get => _appDataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DranoZo");
            set => _appDataDirectory = value;
        }
    }
}
