using System.Net;

namespace Nano.Client
{
    /// <summary>
    /// Where a simulation is reached. Two infos are equal when they are of one kind and name the
    /// same descriptor, address and port.
    /// </summary>
    public abstract class SimboxConnectionInfo
    {
        public readonly SimboxConnectionType ConnectionType;
        public readonly string Descriptor;
        public readonly IPAddress Address;
        public readonly int Port;

        protected SimboxConnectionInfo(SimboxConnectionType connectionType, string descriptor, IPAddress address, int port)
        {
            this.ConnectionType = connectionType;
            this.Descriptor = descriptor;
            this.Address = address;
            this.Port = port;
        }

        public override bool Equals(object obj)
        {
            var other = obj as SimboxConnectionInfo;
            return other != null
                && other.ConnectionType == this.ConnectionType
                && other.Descriptor == this.Descriptor
                && Equals(other.Address, this.Address)
                && other.Port == this.Port;
        }

        public override int GetHashCode()
        {
            return (this.Descriptor ?? string.Empty).GetHashCode() ^ this.Port;
        }
    }
}
