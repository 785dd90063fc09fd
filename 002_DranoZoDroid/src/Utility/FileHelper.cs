/*
 * Builds file paths under the app's personal folder. The protected constructor prevents plain
 * instantiation, so callers use the static method.
 */
using System;
using System.IO;

namespace DranoZo.Droid.Utility
{
    public class FileHelper
    {
        private readonly string _strModuleName = "FileHelper";

        protected FileHelper()
        {
        }

        /// <summary>
        /// Gets the local file path.
        /// </summary>
        /// <returns>The local file path.</returns>
        /// <param name="filename">Filename.</param>
        public static string GetLocalFilePath(string filename)
        {
            string path = "";
            try
            {
                // If the folder lookup throws, path stays empty after the error is logged.
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{e}");
            }
            // With an empty folder, Path.Combine returns filename unchanged, so the result is then
            // a relative path.
            return Path.Combine(path, filename);
        }

    }
}
