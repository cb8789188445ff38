/*
 * Event signatures for agents that report a stream id: incoming agents pass a receiver, outgoing
 * agents pass a transmitter.
 */
using PridaNix.Transport.Streams;

namespace PridaNix.Transport.Agents
{
    public delegate void IncomingDataAgentEvent(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver dataStreamReceiver);
    public delegate void OutgoingDataAgentEvent(OutgoingDataAgent agent, ushort streamID, TransportDataStreamTransmitter dataStreamTransmitter);
}
