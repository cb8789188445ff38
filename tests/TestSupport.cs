/*
 * Test doubles for the transport layer. TestReporter captures formatted log lines, and
 * TestIncomingAgent chooses element types for incoming streams. MemoryLink joins two endpoints in
 * memory: whatever one side transmits is framed into bytes and parsed on the other side within the
 * same call. Tests build a pair with MemoryLink.Pair, register agents on each end's Osc address
 * manager, send from one end and read the other end's Received or Data right after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using Rug.Osc;

namespace Tests
{
    /// <summary>
    /// Keeps every line the transport reports, formatted as a console reporter would.
    /// </summary>
    public sealed class TestReporter : IReporter
    {
        /// <summary>
        /// Normal and emphasized output go to Lines; both error overloads and exceptions go to
        /// Errors.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public readonly List<string> Errors = new List<string>();

        public void PrintNormal(Direction direction, object ident, string message, params object[] args)
        {
            Add(Lines, Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(Direction direction, object ident, string message, params object[] args)
        {
            Add(Errors, Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(string message, params object[] args)
        {
            Add(Errors, Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintEmphasized(string message, params object[] args)
        {
            Add(Lines, Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintException(Exception exception, string message, params object[] args)
        {
            // The exception's message follows the formatted line, so a search of Errors can match
            // either part.
            Add(Errors, Helper.FormatLine(Direction.None, null, message, args) + " " + exception.Message);
        }

        /// <summary>
        /// OSC packet dumps are dropped.
        /// </summary>
        public void PrintOscPackets(Direction direction, params OscPacket[] packets)
        {
        }

        /// <summary>
        /// Transport threads report while tests read, so both sides lock the list itself.
        /// </summary>
        private static void Add(List<string> list, string line)
        {
            lock (list)
            {
                list.Add(line);
            }
        }
    }

    /// <summary>
    /// One end of an in-memory connection: what it transmits is framed as on the wire and parsed
    /// on the peer, stamped with this end's one endpoint.
    /// </summary>
    public sealed class MemoryLink : ITransportPacketTransmitter, ITransportPacketReceiver
    {
        public readonly OscAddressManager Osc = new OscAddressManager();
        public readonly IPEndPoint Endpoint;
        public readonly List<OscMessage> Received = new List<OscMessage>();
        public readonly List<byte[]> Data = new List<byte[]>();
        public IncomingDataAgent Incoming;
        public MemoryLink Peer;

        private MemoryLink(int port)
        {
            Endpoint = new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Ports 1 and 2 only tell the two ends apart; each link is the other's Peer, so a send
        /// from one is delivered to the other.
        /// </summary>
        public static MemoryLink Pair(out MemoryLink other)
        {
            var a = new MemoryLink(1);
            other = new MemoryLink(2) { Peer = a };
            a.Peer = other;
            return a;
        }

        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Every Broadcast and Transmit overload ignores priority, statistics and target endpoints
        /// and hands the payload straight to the peer.
        /// </summary>
        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count)
        {
            Send(data, index, count);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IEnumerable<IPEndPoint> endpoints, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IPEndPoint endpoint, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count, IEnumerable<IPEndPoint> endpoints)
        {
            Send(data, index, count);
        }

        /// <summary>
        /// Nothing is queued, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Messages are first flattened into Received, then the bundle is dispatched to whatever
        /// handlers are registered on Osc.
        /// </summary>
        public void OnOscPacket(IPEndPoint origin, OscBundle bundle)
        {
            Collect(bundle);
            Osc.Invoke(bundle);
        }

        public void OnDataPacket(IPEndPoint origin, ushort id, byte[] data, int index, int length)
        {
            // Only the given slice is copied, so each entry holds just that packet's bytes.
            Data.Add(new ArraySegment<byte>(data, index, length).ToArray());
            // Data records packets even when no agent is attached.
            if (Incoming != null)
            {
                Incoming.OnDataPacket(origin, id, data, index, length);
            }
        }

        private void Collect(OscPacket packet)
        {
            if (packet is OscMessage)
            {
                Received.Add((OscMessage)packet);
            }
            else
            {
                // Anything that is not a message is treated as a bundle and walked recursively, so
                // nested bundles are flattened too.
                foreach (OscPacket inner in (OscBundle)packet)
                {
                    Collect(inner);
                }
            }
        }

        private void Send(OscPacket[] packets)
        {
            // An empty call frames nothing and never reaches the peer.
            if (packets.Length == 0)
            {
                return;
            }

            // Messages are framed as bytes so they pass through the same parser as any other
            // packet rather than being handed over as objects.
            byte[] bytes = TransportPacketParser.FrameBundle(packets);
            Send(bytes, 0, bytes.Length);
        }

        private void Send(byte[] data, int index, int count)
        {
            // A new parser per packet delivers it to the peer with this end's endpoint as origin.
            new TransportPacketParser(Peer).ProcessSinglePacket(Endpoint, new MemoryStream(data, index, count));
        }
    }

    /// <summary>
    /// Types incoming streams as a client does: halves, ushorts, bond pairs, longs, floats.
    /// </summary>
    public sealed class TestIncomingAgent : IncomingDataAgent
    {
        public TestIncomingAgent(MemoryLink link, IReporter reporter, IPEndPoint origin = null)
            : base(link.Osc, link, new PacketStatistics(), reporter, origin)
        {
            // The agent registers itself on the link so data packets reach it.
            link.Incoming = this;
        }

        protected override void CreateDataStream(TransportDataStreamReceiver receiver, ref TransportStreamFormatDescriptor descriptor)
        {
            // Order matters: two-channel UInt16 must be tested before plain UInt16, so a UInt16
            // stream with two channels becomes BondPair and one with a single channel becomes
            // ushort; Half always becomes Half3.
            if (descriptor.Type == VariableType.Half)
            {
                receiver.CreateStream<SlimMath.Half3>(ref descriptor);
            }
            else if (descriptor.Type == VariableType.UInt16 && descriptor.ChannelCount == 2)
            {
                receiver.CreateStream<Nano.Client.BondPair>(ref descriptor);
            }
            else if (descriptor.Type == VariableType.UInt16)
            {
                receiver.CreateStream<ushort>(ref descriptor);
            }
            else if (descriptor.Type == VariableType.Int64)
            {
                receiver.CreateStream<long>(ref descriptor);
            }
            else
            {
                // Any other type, Float included, is read as SlimMath.Vector3.
                receiver.CreateStream<SlimMath.Vector3>(ref descriptor);
            }
        }
    }
}
