/*
 * Resolves the device's own host name through DNS and returns the text of the first address, or
 * null when the lookup gives back no array.
 */
using System.Net;
using DranoZo.Droid.DependencyServices;
using DranoZo.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(IpAddressManager))] 
namespace DranoZo.Droid.DependencyServices
{
    public class IpAddressManager : IIpAddressManager
    {
        public string GetIpAddress()
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());

            if (addresses == null)
                return null;

            return addresses[0]?.ToString();
        }
    }
}
