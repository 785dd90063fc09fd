/*
 * Keeps two plain-text logs, one for user actions and one for API execution, in a DranoZoData
 * folder at the root of Android external storage. CreateUserActionLogFiles has to run first,
 * because both write methods only append to files that already exist and return false otherwise.
 * ClearLogFiles deletes both files, so later writes do nothing until they are created again. Each
 * method catches its own exceptions, reports them through Common.Instance.SendExceptionMail and
 * signals failure with false.
 */
using System;
using System.IO;
using DranoZo.DependencyServices;
using DranoZo.Droid.DependencyServices;
using Android.OS;
using DranoZo.Helper;

[assembly: Xamarin.Forms.Dependency(typeof(UserActionLog))]
namespace DranoZo.Droid.DependencyServices
{
    public class UserActionLog : IUserActionLog
    {
        /// <summary>
        /// Module label sent with each exception report.
        /// </summary>
        private readonly string _strModuleName = "UserActionLog";

        public bool ClearLogFiles()
        {
            // Stays true when neither file exists, since a missing file is not treated as an
            // error.
            bool bResult = true;
            try
            {
                // The folder and file paths are rebuilt on every call and must match those used by
                // the create and write methods.
                string strRootPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                string strFolderPath = Path.Combine(strRootPath, "DranoZoData");
                string strUserActionLogPath = Path.Combine(strFolderPath, "DranoZoUserActionLog.txt");
                string strApiExcutionLogPath = Path.Combine(strFolderPath, "DranoZoApiExcutionLog.txt");

                if (System.IO.File.Exists(strUserActionLogPath))
                {
                    File.Delete(strUserActionLogPath);
                }
                if (System.IO.File.Exists(strApiExcutionLogPath))
                {
                    File.Delete(strApiExcutionLogPath);
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return bResult;
        }

        public bool CreateUserActionLogFiles()
        {
            bool bResult = true;
            try
            {
                string strRootPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                string strFolderPath = Path.Combine(strRootPath, "DranoZoData");

                // CreateDirectory also creates any missing parent folders; the check only skips
                // the call when the folder is already there.
                if (!Directory.Exists(strFolderPath))
                {
                    Directory.CreateDirectory(strFolderPath);
                }

                var docFile = Path.Combine(strFolderPath, "DranoZoUserActionLog.txt");
                if (!File.Exists(docFile))
                {
                    // File.Create returns an open stream; disposing it at once leaves an empty
                    // file and frees the handle so the write methods can open it.
                    using (File.Create(docFile)) { }
                }

                // The API execution log is created the same way, so both files exist after a
                // successful call.
                var docFile1 = Path.Combine(strFolderPath, "DranoZoApiExcutionLog.txt");
                if (!File.Exists(docFile1))
                {
                    using (File.Create(docFile1)) { }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return bResult;
        }

        public string GetiOSLogFileData(string strPath)
        {
            return "";
        }

        public bool WriteApiExcutionLog(string strAction)
        {
            try
            {
                // Each entry is prefixed with the local time in the current culture's default
                // format, so an action "Sync" becomes "<local time>::Sync" followed by CRLF.
                strAction = DateTime.Now.ToString() + "::" + strAction;

                string strRootPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                string strFolderPath = Path.Combine(strRootPath, "DranoZoData");
                string strApiExcutionLogPath = Path.Combine(strFolderPath, "DranoZoApiExcutionLog.txt");

                // Nothing is appended when the file is missing, and the method returns false
                // without creating it.
                if (File.Exists(strApiExcutionLogPath))
                {
                    strAction = strAction + "\r\n";
                    // The true argument opens the file for appending, so earlier entries are kept;
                    // the writer is disposed when the method returns.
                    using (StreamWriter outputFile = new StreamWriter(strApiExcutionLogPath, true))
                    {
                        outputFile.Write(strAction);
                        outputFile.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return false;
        }

        public bool WriteUserActionLog(string strAction)
        {
            try
            {
                // Same format and rules as WriteApiExcutionLog, applied to the user action file.
                strAction = DateTime.Now.ToString() + "::" + strAction;

                string strRootPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                string strFolderPath = Path.Combine(strRootPath, "DranoZoData");
                string strUserActionLogPath = Path.Combine(strFolderPath, "DranoZoUserActionLog.txt");

                // A missing user action file means false is returned and the entry is dropped.
                if (File.Exists(strUserActionLogPath))
                {
                    strAction = strAction + "\r\n";
                    using (StreamWriter outputFile = new StreamWriter(strUserActionLogPath, true))
                    {
                        outputFile.Write(strAction);
                        outputFile.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return false;
        }


    }
}
