namespace DranoZo.DependencyServices
{
    /// <summary>
    /// Platform facts about the device. FreshChatPage asks whether iOS is 11 or later.
    /// </summary>
    public interface IDeviceInformation
    {
        bool GetIOSVersionIsHigher();
    }
}
