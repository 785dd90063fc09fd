/*
 * Platform service that returns the device's IP address as a string.
 */
namespace DranoZo.DependencyServices
{
    public interface IIpAddressManager
    {
        string GetIpAddress();
    }
}
