namespace DranoZo.DependencyServices
{
    /// <summary>
    /// This interface will have the contact with Android/IOS native code
    /// </summary>
   public interface ILocationBeaconService
    {
        /// <summary>
        /// Reports whether the native location update service is currently running.
        /// </summary>
        bool ServiceActiveStatus();

        void StartLocationUpdateService();
        void StopLocationUpdateService();
    }
}
