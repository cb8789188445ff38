/*
 * Extends ClientBase with Unity-facing behaviour. The constructor defines one outgoing Vector3
 * stream. The data-reader factory is overridden so ContextIncomingDataAgent decides the element
 * type of each incoming stream, including Unity Vector3/Vector4 and SlimMath Half3/Half4. Editor
 * helpers ask for the stream list or join or leave every known incoming stream. The Send methods
 * each broadcast a single argument-free OSC command at Critical priority.
 */
using System;
using System.Collections.Generic;
using Rug.Osc;
using PridaNix.Transport;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using UnityEngine;
using Nano.Core;
using SlimMath;
using Nano.Client;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Half = SlimMath.Half;

namespace PridaNix.Core.Unity
{
    /// <summary> Defines a Nano client that can translate all incoming data to Unity formats. </summary>
    public class Client : ClientBase
    {
        /// <summary>
        /// Created once in the constructor and readonly, so callers always write to the same
        /// outgoing stream object for the client's lifetime.
        /// </summary>
        public readonly IDataStream<Vector3> InputFields;
        public Client(ITransportPacketTransmitter transmitter, IReporter reporter)
            : base(transmitter, reporter)
        {
            // Stream ID 1 is declared as Float with three channels. That is the same pairing that
            // ContextIncomingDataAgent.CreateDataStream maps to Vector3 on the receiving side.
            InputFields = OutgoingStreams.DefineStream<Vector3>(1, "Input Fields", VariableType.Float, 3, 32, TransportDataStreamTransmitMode.OnUpdate);
        }

        /// <summary>
        /// Swaps in ContextIncomingDataAgent, so incoming stream descriptors are turned into typed
        /// streams by its CreateDataStream override below.
        /// </summary>
        protected override IncomingDataAgent CreateDataReader(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter) { return new ContextIncomingDataAgent(oscManager, transmitter, statistics, reporter); }
        public override void Start()
        {
            base.Start();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>Used by the editor gui to request the stream list.</summary>
        internal void RequestStreamList()
        {
            // The reply is not returned here; it arrives later through the incoming data agent.
            IncomingStreams.RequestStreamList();
        }

        /// <summary>Used by the editor gui to leave all streams.</summary>
        internal void RequestLeaveAllStreams()
        {
            // The keys are copied first, so the enumeration stays valid even if leaving a stream
            // changes IncomingStreams.
            var keys = new List<ushort>(IncomingStreams.Keys);
            foreach (var key in keys)
                IncomingStreams.LeaveStream(key);
        }

        /// <summary>Used by the editor gui to join all streams.</summary>
        internal void RequestJoinAllStreams()
        {
            // Snapshots the keys for the same reason as RequestLeaveAllStreams, in case joining
            // alters the collection while it is enumerated.
            var keys = new List<ushort>(IncomingStreams.Keys);
            foreach (var key in keys)
                IncomingStreams.JoinStream(key);
        }

        /// <summary>
        /// Each Send method builds a packet array holding one OSC message whose address comes from
        /// SimboxCommands, and broadcasts it at Critical priority. The shared Statistics object is
        /// passed to the transmitter.
        /// </summary>
        public void SendRestart()
        {
            Transmitter.Broadcast(TransportPacketPriority.Critical, Statistics, new OscPacket[]
            {
                new OscMessage(SimboxCommands.GetAddress(SimboxCommand.Restart)),
            });
        }

        /// <summary>
        /// Same broadcast pattern as SendRestart, with the Pause command address.
        /// </summary>
        public void SendPause()
        {
            Transmitter.Broadcast(TransportPacketPriority.Critical, Statistics, new OscPacket[]
            {
                new OscMessage(SimboxCommands.GetAddress(SimboxCommand.Pause)),
            });
        }

        /// <summary>
        /// Same broadcast pattern as SendRestart, with the Play command address.
        /// </summary>
        public void SendPlay()
        {
            Transmitter.Broadcast(TransportPacketPriority.Critical, Statistics, new OscPacket[]
            {
                new OscMessage(SimboxCommands.GetAddress(SimboxCommand.Play)),
            });
        }

        /// <summary>
        /// Same broadcast pattern as SendRestart, with the Step command address.
        /// </summary>
        public void SendStep()
        {
            Transmitter.Broadcast(TransportPacketPriority.Critical, Statistics, new OscPacket[]
            {
                new OscMessage(SimboxCommands.GetAddress(SimboxCommand.Step)),
            });
        }
    }

    /// <summary>Defines an incoming data agent with special support for Unity's Vector3 type.</summary>
    internal class ContextIncomingDataAgent : IncomingDataAgent
    {
        /// <summary>
        /// Adds no state of its own; CreateDataStream is the only behaviour it changes.
        /// </summary>
        public ContextIncomingDataAgent(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter)
            : base(oscManager, transmitter, statistics, reporter, null)
        { }

        /// <summary>
        /// Picks the stream element type from the pair (Type, ChannelCount), and the first matching
        /// branch wins. For example, Float with 3 channels gives Vector3, UInt16 with 2 channels
        /// gives BondPair while UInt16 with 1 gives ushort, and Half with 3 gives Half3, which
        /// UnitySimboxSyncBuffer_UncompressHalf3ToVector3 accepts. Any other pair, such as Float
        /// with 2 channels, throws NotImplementedException, so a new stream shape needs its own
        /// branch here.
        /// </summary>
        protected override void CreateDataStream(PridaNix.Transport.Streams.TransportDataStreamReceiver receiver, ref TransportStreamFormatDescriptor descriptor)
        {
            // VECTOR4
            if (descriptor.Type == VariableType.Half && descriptor.ChannelCount == 4)
                receiver.CreateStream<Half4>(ref descriptor);

            else if (descriptor.Type == VariableType.Half && descriptor.ChannelCount == 3)
                receiver.CreateStream<Half3>(ref descriptor);

            else if (descriptor.Type == VariableType.Float && descriptor.ChannelCount == 4)
                receiver.CreateStream<Vector4>(ref descriptor);

            else if (descriptor.Type == VariableType.Float && descriptor.ChannelCount == 3)
                receiver.CreateStream<Vector3>(ref descriptor);

            // Bond Pair
            else if (descriptor.Type == VariableType.UInt16 && descriptor.ChannelCount == 2)
                receiver.CreateStream<Nano.Client.BondPair>(ref descriptor);

            // Bool
            else if (descriptor.Type == VariableType.Bool && descriptor.ChannelCount == 1)
                receiver.CreateStream<bool>(ref descriptor);

            // Bytes
            else if (descriptor.Type == VariableType.Int8 && descriptor.ChannelCount == 1)
                receiver.CreateStream<sbyte>(ref descriptor);
            else if (descriptor.Type == VariableType.UInt8 && descriptor.ChannelCount == 1)
                receiver.CreateStream<byte>(ref descriptor);

            // Shorts
            else if (descriptor.Type == VariableType.Int16 && descriptor.ChannelCount == 1)
                receiver.CreateStream<short>(ref descriptor);
            else if (descriptor.Type == VariableType.UInt16 && descriptor.ChannelCount == 1)
                receiver.CreateStream<ushort>(ref descriptor);

            // Ints
            else if (descriptor.Type == VariableType.Int32 && descriptor.ChannelCount == 1)
                receiver.CreateStream<int>(ref descriptor);
            else if (descriptor.Type == VariableType.UInt32 && descriptor.ChannelCount == 1)
                receiver.CreateStream<uint>(ref descriptor);

            // Longs
            else if (descriptor.Type == VariableType.Int64 && descriptor.ChannelCount == 1)
                receiver.CreateStream<long>(ref descriptor);
            else if (descriptor.Type == VariableType.UInt64 && descriptor.ChannelCount == 1)
                receiver.CreateStream<ulong>(ref descriptor);

            // Floats
            else if (descriptor.Type == VariableType.Half && descriptor.ChannelCount == 1)
                receiver.CreateStream<Half>(ref descriptor);
            else if (descriptor.Type == VariableType.Float && descriptor.ChannelCount == 1)
                receiver.CreateStream<float>(ref descriptor);
            else if (descriptor.Type == VariableType.Double && descriptor.ChannelCount == 1)
                receiver.CreateStream<double>(ref descriptor);

            // some corner case we don't know about
            else
                throw new NotImplementedException();
        }
    }
}
