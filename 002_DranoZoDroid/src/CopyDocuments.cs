/*
 * Writes a file into a subfolder of either the app's personal folder or the public Downloads
 * folder, from bytes or by copying an existing file, and returns that base folder on success. The
 * other two interface members do no file work.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using Environment = Android.OS.Environment;
using DranoZo.DependencyServices;
using DranoZo.Helper;

namespace DranoZo.Droid
{
    public class CopyDocuments : ICopyDocuments
    {
        #region Public Methods

        /// <summary>
        /// This and DeleteFile both resolve to false at once, without touching the file system.
        /// </summary>
        public Task<bool> CopyDocument(string path, string filename)
        {
            return Task.FromResult(false);
        }

        public Task<bool> DeleteFile(string filename)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns the base folder (not the full file path), or null when byteArray is null, even
        /// when a sourcePath copy was requested, or when the write or copy fails.
        /// </summary>
        public async Task<string> SaveFile(byte[] byteArray, string destinationPath, string filename, string sourcePath = "", bool isPrivateLocation = false)
        {
            string destinationLocation = string.Empty;
            try
            {

                // A private save goes to the app's personal folder; otherwise the file goes to the
                // public Downloads directory.
                if (isPrivateLocation)
                {
                    destinationLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                else
                {
                    destinationLocation = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;
                }
                // Parts are joined with '/': destinationPath "Invoices" and filename "a.pdf" give
                // <base>/Invoices/a.pdf. CreateDirectory makes any missing levels and does nothing
                // if the folder already exists.
                string path = destinationLocation + "/" + destinationPath;
                Directory.CreateDirectory(path);
                string destinationPath2 = path + "/" + filename;

                string imgName = sourcePath.Split('/').LastOrDefault();
                // The folder has already been created at this point, so a null byteArray still
                // leaves it on disk.
                if (byteArray == null) { return null; }

                if (!string.IsNullOrEmpty(sourcePath))
                {
                    // File.Copy without overwrite throws if the target exists, so a file of the
                    // same name is deleted first. In this branch byteArray is not written.
                    if (File.Exists(destinationPath2))
                    {
                        File.Delete(destinationPath2);
                    }
                    File.Copy(sourcePath, destinationPath2);
                }
                else
                {
                    File.WriteAllBytes(destinationPath2, byteArray);
                }

                return destinationLocation;
            }
            catch (System.Exception ex)
            {

            }

            // A failed write or copy returns null, as a missing byteArray does.
            return null;
        }

        #endregion

        #region Private Members

        private static readonly string _strModuleName = "CopyDocuments";

        #endregion
    }
}
