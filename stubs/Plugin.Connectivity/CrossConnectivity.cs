// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity). Not the real library: the device's network is a settable flag.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        // handle: tests set false for "no network"
        bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Network();

        class Network : IConnectivity
        {
            public bool IsConnected { get; set; } = true;
        }
    }
}
