/*
 * Wraps Firebase Remote Config for shared code. The constructor turns on developer mode and loads
 * defaults from an XML resource. FetchAndActivateAsync pulls and applies remote values. GetAsync
 * reads a value as a string and deserializes it from JSON into the requested type. Exceptions
 * during setup and fetching are swallowed.
 */
using System.Threading.Tasks;
using Firebase.RemoteConfig;
using Newtonsoft.Json;
using DranoZo.DependencyServices;

namespace DranoZo.Droid.Services
{
    public class RemoteConfigurationService : BaseServices, IRemoteConfigurationService
    {       
        public RemoteConfigurationService()
        {
            try
            {
                var configSettings = new FirebaseRemoteConfigSettings.Builder()
                .SetDeveloperModeEnabled(true)
                .Build();

                FirebaseRemoteConfig.Instance.SetConfigSettings(configSettings);
                FirebaseRemoteConfig.Instance.SetDefaults(Resource.Xml.RemoteConfigDefaults);
            }
            catch (System.Exception)
            {
            }
        }

        public async Task FetchAndActivateAsync()
        {
            try
            {
                // An expiration of zero seconds makes every fetch request fresh values instead of
                // reusing cached ones.
                await FirebaseRemoteConfig.Instance.FetchAsync(0);
                FirebaseRemoteConfig.Instance.ActivateFetched();
            }
            catch (System.Exception)
            {
            }
        }

        public async Task<TInput> GetAsync<TInput>(string key)
        {
            var stringResponse = FirebaseRemoteConfig.Instance.GetString(key);
            // The read and deserialization run synchronously; Task.FromResult only wraps the
            // finished value.
            var output = await Task.FromResult(JsonConvert.DeserializeObject<TInput>(stringResponse));
            return output;
        }
    }
}
