// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Collections.Generic;
using System.Net;

using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using Rug.Osc;
using SlimMath;

namespace SimboxServer
{
    /// <summary>
    /// Receives the streams of one client session: types the client's stream 1 "Input Fields" as
    /// Vector3 and keeps the points it receives until the simulation takes them.
    /// </summary>
    public sealed class SessionDataAgent : IncomingDataAgent
    {
        private const ushort InputFieldsStream = 1;

        private readonly List<Vector3> inputs = new List<Vector3>();

        public SessionDataAgent(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter, IPEndPoint origin)
            : base(oscManager, transmitter, statistics, reporter, origin)
        {
        }

        /// <summary>
        /// Moves the points received since the last call into points.
        /// </summary>
        public void TakeInputs(List<Vector3> points)
        {
            lock (this.inputs)
            {
                points.AddRange(this.inputs);
                this.inputs.Clear();
            }
        }

        protected override void CreateDataStream(TransportDataStreamReceiver receiver, ref TransportStreamFormatDescriptor descriptor)
        {
            if (descriptor.ID != InputFieldsStream || descriptor.Type != VariableType.Float || descriptor.ChannelCount != 3)
            {
                return;
            }

            receiver.CreateStream<Vector3>(ref descriptor);

            // A repeated format reply creates the stream again; subscribe only once.
            receiver.Updated -= this.Receiver_Updated;
            receiver.Updated += this.Receiver_Updated;
        }

        private void Receiver_Updated(object sender, EventArgs e)
        {
            var stream = (DataStream<Vector3>)((TransportDataStreamReceiver)sender).Stream;
            lock (this.inputs)
            {
                for (int i = 0; i < stream.Count; i++)
                {
                    this.inputs.Add(stream.Data[i]);
                }
            }
        }
    }
}
