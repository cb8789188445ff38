using System.Collections.Generic;
using System.Net;

using PridaNix.Transport.Agents;
using Rug.Osc;

namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// A transmitter with no peer, for clients that only listen (a replayed trajectory): it is
    /// never connected and drops everything it is given.
    /// </summary>
    public sealed class NullPacketTransmitter : ITransportPacketTransmitter
    {
        public bool IsConnected { get { return false; } }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, params OscPacket[] packet)
        {
        }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count)
        {
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IEnumerable<IPEndPoint> endpoints, params OscPacket[] packet)
        {
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IPEndPoint endpoint, params OscPacket[] packet)
        {
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count, IEnumerable<IPEndPoint> endpoints)
        {
        }

        public void Flush()
        {
        }
    }
}
