/*
 * Platform contract that starts and stops the driver location update service.
 */
namespace DranoZo.DependencyServices
{
    public interface IUpdateDriverLocationService
    {
        void startService();

        void stopService();
    }
}
