using System.Net;

namespace Nano.Client
{
    /// <summary>
    /// A simulation server reached over TCP at an address and port.
    /// </summary>
    public class NetworkConnectionInfo : SimboxConnectionInfo
    {
        public NetworkConnectionInfo(string descriptor, IPAddress address, int port)
            : base(SimboxConnectionType.Network, descriptor, address, port)
        {
        }
    }
}
