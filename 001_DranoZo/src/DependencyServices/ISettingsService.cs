/*
 * Platform hook that opens the device's location source settings.
 */
namespace DranoZo.DependencyServices
{
    public interface ISettingsService
    {
        void OpenLocationSourceSettings();

    }
}
