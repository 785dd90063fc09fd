/*
 * Platform device actions: launching URIs or the app store, hiding the keyboard, checking
 * background state, and showing messages.
 */
using System;
using System.Threading.Tasks;

namespace DranoZo.DependencyServices.Devices
{
    public interface IDevices
    {
        Task<bool> LaunchUriAsync(Uri uri);
        void LaunchAppStore(string strDownloadURL);
        void HideSoftKeyBoard();
        bool appIsInBackground();
        void Show(string message, double LONG_DELAY);
    }
}
