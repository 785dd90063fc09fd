/*
 * Asynchronously fetches and activates remote configuration, and reads values of a chosen type by
 * key.
 */
using System.Threading.Tasks;

namespace DranoZo.DependencyServices
{
    public interface IRemoteConfigurationService
    {
        Task FetchAndActivateAsync();
        Task<TInput> GetAsync<TInput>(string key);
    }
}
