// Stand-in for Plugin.Connectivity (package not served by the registry): reports a connection unless a test turns it off.
using System;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new HeadlessConnectivity();
    }

    public class HeadlessConnectivity : IConnectivity
    {
        /// <summary>True (connected) unless a test sets it false.</summary>
        public bool IsConnected { get; set; } = true;
    }
}
