/*
 * Interface for sending OSC packets or raw byte ranges, either to all peers or to given endpoints,
 * with a priority and a statistics object on every send.
 */
using System.Collections.Generic;
using System.Net;

using PridaNix.Transport.Agents;
using Rug.Osc;

namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// In the agents, list requests and replies use Critical and variable value updates use
    /// Important.
    /// </summary>
    public enum TransportPacketPriority
    {
        Critical,
        Important,
        Normal
    }

    public interface ITransportPacketTransmitter
    {
        bool IsConnected { get; }

        /// <summary>
        /// The params array lets one call pass a single message, several messages, or a bundle.
        /// </summary>
        void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, params OscPacket[] packet);
        void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count);
        void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IEnumerable<IPEndPoint> endpoints, params OscPacket[] packet);
        void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IPEndPoint endpoint, params OscPacket[] packet);
        void Transmit(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count, IEnumerable<IPEndPoint> endpoints);
        void Flush();
    }
}
