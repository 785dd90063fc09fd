using Xamarin.Essentials;

namespace DranoZo.Helper
{
    public class EssentialHelper
    {
        private const string _strModuleName = "EssentialHelper";

        /// <summary>
        /// Lock object for creating the single shared instance.
        /// </summary>
        private static readonly object syncRoot = new object();
        private static volatile EssentialHelper instance;


        /// <summary>
        /// return current instance of EssentialHelper(Singleton Design Pattern)
        /// </summary>
        public static EssentialHelper Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the first check skip the lock
                // once the instance exists, and the second check under the lock stops two threads
                // from each creating one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) instance = new EssentialHelper();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Check Network Availability
        /// </summary>
        public bool IsNetworkAvailable()
        {
            try
            {
                // Only full internet access counts. Local, constrained and unknown access all
                // return false, as does any exception from the platform call.
                var current = Connectivity.NetworkAccess;

                if (current == NetworkAccess.Internet)
                {
                    // Connection to internet is available
                    return true;
                }
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Network checking 
        /// </summary>
        public void CheckNetwork()
        {
            // Every case only breaks, so this method has no effect whatever the access state.
            switch (Xamarin.Essentials.Connectivity.NetworkAccess)
            {
                case NetworkAccess.Unknown:
                    // No connectivity

                    break;

                case NetworkAccess.None:
                    // No connectivity
                    break;

                case NetworkAccess.Local:
                    // Local network access only
                    break;

                case NetworkAccess.ConstrainedInternet:
                    // Access to internet limited to a 'constrained' manner
                    break;

                case NetworkAccess.Internet:
                    // Connection to internet is available
                    break;
            }

        }
    }
}
