using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using Rug.Osc;
using System;
using System.Net;

namespace Nano.Client
{
    /// <summary>
    /// A client of one simulation: it receives the transport's packets, dispatches OSC commands
    /// through its address manager and data to its incoming streams, and serves its own outgoing
    /// streams and mirrors the server's variables over the same transmitter.
    /// </summary>
    public abstract class ClientBase : ITransportPacketReceiver, IDisposable
    {
        private readonly OscAddressManager oscManager = new OscAddressManager();

        public readonly IncomingDataAgent IncomingStreams;
        public readonly OutgoingDataAgent OutgoingStreams;
        public readonly VariablePortal Variables;
        public readonly PacketStatistics Statistics = new PacketStatistics();
        public readonly ITransportPacketTransmitter Transmitter;

        protected ClientBase(ITransportPacketTransmitter transmitter, IReporter reporter)
        {
            this.Transmitter = transmitter;
            this.IncomingStreams = CreateDataReader(this.oscManager, transmitter, this.Statistics, reporter);
            this.OutgoingStreams = new OutgoingDataAgent(this.oscManager, transmitter, this.Statistics, reporter);
            this.Variables = new VariablePortal(this.oscManager, transmitter, this.Statistics, reporter);
        }

        /// <summary>
        /// Creates the agent that types the incoming streams.
        /// </summary>
        protected abstract IncomingDataAgent CreateDataReader(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter);

        /// <summary>
        /// Asks the server for its streams and variables; the replies join the streams and fill
        /// Variables.
        /// </summary>
        public virtual void Start()
        {
            this.IncomingStreams.RequestStreamList();
            this.Variables.RequestVariableList();
        }

        public virtual void Dispose()
        {
            this.Variables.Dispose();
            this.OutgoingStreams.Dispose();
            this.IncomingStreams.Dispose();
        }

        public void OnOscPacket(IPEndPoint origin, OscBundle bundle)
        {
            this.oscManager.Invoke(bundle);
        }

        public void OnDataPacket(IPEndPoint origin, ushort id, byte[] data, int index, int length)
        {
            this.IncomingStreams.OnDataPacket(origin, id, data, index, length);
        }
    }
}
