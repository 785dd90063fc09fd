/*
 * Starts or stops a platform service, identified by its name string.
 */
namespace DranoZo.DependencyServices
{
   public interface IServiceUtility
    {
        void StartService(string serviceName);
        void StopService(string serviceName);
    }
}
