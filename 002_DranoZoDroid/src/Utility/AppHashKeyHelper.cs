using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Content.PM;

namespace DranoZo.Droid.Utility
{
    /// <summary>
    /// The app hash that the SMS Retriever API matches: the SMS that carries a verification code
    /// ends with it, so Google Play services hands that SMS to this app.
    /// </summary>
    public class AppHashKeyHelper
    {
        /// <summary>
        /// SHA-256 of "package-name signature" (the signing certificate as hex characters); the first
        /// 9 bytes in Base64 give the 11-character hash. Empty when the package has no signature.
        /// </summary>
        public string GetAppHashKey(Context context)
        {
            string packageName = context.PackageName;
            var info = context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Signatures);
            if (info.Signatures == null || info.Signatures.Count == 0)
                return string.Empty;

            string appInfo = packageName + " " + info.Signatures[0].ToCharsString();
            byte[] digest;
            using (var sha = SHA256.Create())
            {
                digest = sha.ComputeHash(Encoding.UTF8.GetBytes(appInfo));
            }
            return Convert.ToBase64String(digest, 0, 9).Substring(0, 11);
        }
    }
}
