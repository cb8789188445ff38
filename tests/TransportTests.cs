/*
 * Exercises the transport layer in memory. Most tests pair two MemoryLinks, put a server-side
 * agent on one end and a client-side agent or raw requests on the other, and check replies in
 * Received and Data right after each call, since delivery completes within the send. The rest
 * check single pieces directly: variable encoding for each type, OSC byte layout, the packet
 * parser, DataStream size rules and log formatting. Data packets here begin with a two-byte stream
 * id and four more header bytes before the values, low byte first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using Rug.Osc;
using SlimMath;
using Xunit;
using Half = SlimMath.Half;

namespace Tests
{
    public class TransportTests
    {
        private readonly TestReporter reporter = new TestReporter();

        private static OscMessage Last(MemoryLink link, CommandState state)
        {
            // Replies carry their CommandState as the first argument, boxed as an int; taking the
            // last match ignores earlier replies in the same state.
            return link.Received.Last(m => (CommandState)(int)m[0] == state);
        }

        [Fact]
        public void OutgoingAgentServesListFormatJoinAndData()
        {
            var server = MemoryLink.Pair(out var client);
            var agent = new OutgoingDataAgent(server.Osc, server, new PacketStatistics(), reporter);
            // Stream 2 holds up to 16 single-channel ushorts and is sent continuously once joined.
            var types = agent.DefineStream<ushort>(2, "Atom Types", VariableType.UInt16, 1, 16, TransportDataStreamTransmitMode.Continuous);

            // Requests go out from the client end, so the agent's replies land in client.Received.
            client.Broadcast(TransportPacketPriority.Critical, null, Commands.StreamList.Request());
            // Argument 2 holds the stream count in the list header (1 here) and the stream name in
            // a list item.
            Assert.Equal(1, (int)Last(client, CommandState.ListHeader)[2]);
            Assert.Equal("Atom Types", Last(client, CommandState.ListItem)[2]);

            client.Broadcast(TransportPacketPriority.Critical, null, Commands.StreamFormat.Get(2));
            Commands.StreamFormat.ParseDescriptor(Last(client, CommandState.Success), out var descriptor, out _, out _);
            // The descriptor read back must match the definition field for field.
            Assert.Equal((2, VariableType.UInt16, 1, 16), (descriptor.ID, descriptor.Type, descriptor.ChannelCount, descriptor.MaxCount));

            client.Broadcast(TransportPacketPriority.Critical, null, Commands.JoinStream.Request(2));
            types.Data[0] = 6;
            types.Data[1] = 8;
            types.Count = 2;
            agent.Flush(2);
            // One flush after joining sends one packet: id 2, four header bytes, then the values 6
            // and 8, all low byte first.
            Assert.Equal(new byte[] { 2, 0, 4, 0, 0, 0, 6, 0, 8, 0 }, client.Data.Single());

            client.Broadcast(TransportPacketPriority.Critical, null, Commands.LeaveStream.Request(2));
            agent.Flush(2);
            // After leaving, the flush must send nothing, so Data still holds only the earlier
            // packet.
            Assert.Single(client.Data);

            client.Broadcast(TransportPacketPriority.Critical, null, Commands.JoinStream.Request(9));
            // Joining an unknown id fails with a message naming it, and flushing that id throws
            // InvalidOperation.
            Assert.Contains("9", (string)Last(client, CommandState.Failed)[2]);
            Assert.Equal(SimboxExceptionType.InvalidOperation, Assert.Throws<SimboxException>(() => agent.Flush(9)).Type);
        }

        [Fact]
        public void IncomingAgentJoinsListedStreamsAndReceivesTheirData()
        {
            var server = MemoryLink.Pair(out var client);
            var outgoing = new OutgoingDataAgent(server.Osc, server, new PacketStatistics(), reporter);
            var positions = outgoing.DefineStream<Half3>(1, "Atom Positions", VariableType.Half, 3, 8, TransportDataStreamTransmitMode.Continuous);
            var incoming = new TestIncomingAgent(client, reporter, new IPEndPoint(server.Endpoint.Address, server.Endpoint.Port));

            // Listing, format queries and joining all finish inside this call, so the flush below
            // reaches a stream already joined.
            incoming.RequestStreamList();
            positions.Data[0] = new Half3((Half)1.5f, (Half)(-2f), (Half)0.25f);
            positions.Count = 1;
            outgoing.Flush(1);

            incoming.TryGetValue(1, out var reader);
            // TestIncomingAgent made stream 1 a Half3 stream because its type is Half.
            var data = (IDataStream<Half3>)reader.Stream;
            Assert.Equal(1, data.Count);
            // -2 is exactly representable as a half, so plain equality holds.
            Assert.Equal(-2f, (float)data.Data[0].Y);
            Assert.Empty(reporter.Errors);
        }

        [Fact]
        public void DataForAStreamWithoutItsFormatIsDroppedAndReported()
        {
            var server = MemoryLink.Pair(out var client);
            var incoming = new TestIncomingAgent(client, reporter);
            // A packet for stream 5 with one two-byte value; no format was ever requested for that
            // stream.
            byte[] packet = { 5, 0, 2, 0, 0, 0, 1, 0 };

            // The packet goes straight to the agent rather than through the link.
            incoming.OnDataPacket(server.Endpoint, 5, packet, 0, packet.Length);

            Assert.Contains(reporter.Errors, line => line.Contains("unknown stream"));
        }

        [Fact]
        public void NewStreamListReplacesTheKnownReaders()
        {
            var server = MemoryLink.Pair(out var client);
            var outgoing = new OutgoingDataAgent(server.Osc, server, new PacketStatistics(), reporter);
            outgoing.DefineStream<ushort>(2, "Atom Types", VariableType.UInt16, 1, 4, TransportDataStreamTransmitMode.OnRequest);
            var incoming = new TestIncomingAgent(client, reporter);
            int removed = 0;
            incoming.Removed += (agent, id, receiver) => removed++;

            // The second request replaces the readers built by the first: Removed fires once for
            // the old reader of stream 2, and the keys stay just that id.
            incoming.RequestStreamList();
            incoming.RequestStreamList();

            Assert.Equal(1, removed);
            Assert.Equal(new ushort[] { 2 }, incoming.Keys);
        }

        [Fact]
        public void VariableManagerListsAndFlushesLocalChangesToThePortal()
        {
            var server = MemoryLink.Pair(out var client);
            var manager = new VariableManager(server.Osc, server, new PacketStatistics(), reporter);
            var box = (IVariable<BoundingBox>)manager.Variables.Add(VariableName.GetName("Simulation Box"), VariableType.BoundingBox);
            box.Value = new BoundingBox(-1, -1, -1, 1, 1, 1);
            var portal = new VariablePortal(client.Osc, client, new PacketStatistics(), reporter);

            // One list request gives the portal mirrors of the manager's variables, values
            // included.
            portal.RequestVariableList();
            var mirror = (IVariable<BoundingBox>)portal.Variables[VariableName.GetName("Simulation Box")];
            Assert.Equal(1f, mirror.Value.Maximum.X);

            box.Value = new BoundingBox(-2, -2, -2, 2, 2, 2);
            // A local change is not pushed by itself; the mirror keeps 1 until Flush sends the new
            // value.
            Assert.Equal(1f, mirror.Value.Maximum.X);
            manager.Flush();
            Assert.Equal(2f, mirror.Value.Maximum.X);

            // DesiredValue travels the other way and reaches the manager's variable without a
            // flush.
            mirror.DesiredValue = new BoundingBox(-3, -3, -3, 3, 3, 3);
            Assert.Equal(3f, box.DesiredValue.Maximum.X);
        }

        [Fact]
        public void VariableManagerDoesNotEchoRemoteChanges()
        {
            var server = MemoryLink.Pair(out var client);
            var manager = new VariableManager(server.Osc, server, new PacketStatistics(), reporter);
            manager.Variables.Add(VariableName.GetName("Temperature"), VariableType.Float);
            var portal = new VariablePortal(client.Osc, client, new PacketStatistics(), reporter);
            portal.RequestVariableList();

            ((IVariable<float>)portal.Variables[VariableName.GetName("Temperature")]).DesiredValue = 300f;
            // The count is taken after the remote desired value has arrived, so only traffic from
            // Flush could change it.
            int before = client.Received.Count;
            manager.Flush();

            // Flush must not send the remote change back to the client.
            Assert.Equal(before, client.Received.Count);
        }

        /// <summary>
        /// Each type is paired with a signed value or one at the edge of its range, e.g. ushort
        /// 65535, long minimum, ulong maximum, so a truncated or sign-losing encoding fails.
        /// </summary>
        public static TheoryData<VariableType, object> Values = new TheoryData<VariableType, object>
        {
            { VariableType.Half, (Half)2.5f },
            { VariableType.Float, 1.25f },
            { VariableType.Double, -3.5 },
            { VariableType.Bool, true },
            { VariableType.Int8, (sbyte)-5 },
            { VariableType.UInt8, (byte)200 },
            { VariableType.Int16, (short)-300 },
            { VariableType.UInt16, (ushort)65535 },
            { VariableType.Int32, -70000 },
            { VariableType.UInt32, 4294967295u },
            { VariableType.Int64, long.MinValue },
            { VariableType.UInt64, ulong.MaxValue },
            { VariableType.String, "water" },
            { VariableType.Vector2, new SlimMath.Vector2(1, 2) },
            { VariableType.Vector3, new SlimMath.Vector3(1, 2, 3) },
            { VariableType.BoundingBox, new BoundingBox(-1, -2, -3, 4, 5, 6) },
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void EveryVariableTypeCrossesTheWire(VariableType type, object value)
        {
            var name = VariableName.GetName("v");
            // Both variables share name and type, so a property found on sent also reads received.
            var sent = VariableFactory.Create(name, type, false);
            var received = VariableFactory.Create(name, type, false);
            // Reflection reaches Value and DesiredValue without a separate cast for each type.
            var property = sent.GetType().GetProperty("Value");
            property.SetValue(sent, value);
            sent.GetType().GetProperty("DesiredValue").SetValue(sent, value);

            // The round trip goes through raw bytes and OscPacket.Read, so the OSC encoding is
            // tested and not just the message object.
            byte[] bytes = sent.ToMessage().ToByteArray();
            received.FromMessage((OscMessage)OscPacket.Read(bytes, 0, bytes.Length, null));

            Assert.Equal(value, property.GetValue(received));
            Assert.Equal(value, received.GetType().GetProperty("DesiredValue").GetValue(received));
        }

        [Fact]
        public void VariableRefusesAMessageOfTheWrongType()
        {
            var variable = VariableFactory.Create(VariableName.GetName("v"), VariableType.Int64, false);

            // An Int64 variable given two int arguments must throw a Cast error rather than read
            // them.
            var error = Assert.Throws<SimboxException>(() => variable.FromMessage(new OscMessage("/variable/v", 1, 2)));
            Assert.Equal(SimboxExceptionType.Cast, error.Type);
        }

        [Fact]
        public void OscMessagesAreBigEndianAndFourByteAligned()
        {
            byte[] bytes = new OscMessage("/abcd", 1, "x").ToByteArray();

            // Twenty bytes: the address and the type tag string are each zero-padded to a multiple
            // of four, and the int 1 is written most significant byte first.
            Assert.Equal(new byte[] { 47, 97, 98, 99, 100, 0, 0, 0, 44, 105, 115, 0, 0, 0, 0, 1, 120, 0, 0, 0 }, bytes);
        }

        [Fact]
        public void ParserStopsAtTheEndOfTheStreamAlsoInsideAPacket()
        {
            var server = MemoryLink.Pair(out var client);
            var parser = new TransportPacketParser(client);
            byte[] packet = { 2, 0, 4, 0, 0, 0, 6, 0, 8, 0 };

            // One whole ten-byte packet followed by only the first seven bytes of a second.
            var stream = new MemoryStream(packet.Concat(packet.Take(7)).ToArray());
            Assert.True(parser.ProcessSinglePacket(server.Endpoint, stream));
            // The cut-off second packet returns false and delivers nothing, leaving one entry in
            // Data.
            Assert.False(parser.ProcessSinglePacket(server.Endpoint, stream));
            Assert.Single(client.Data);
        }

        [Fact]
        public void StreamRefusesMoreValuesThanItsMaxCount()
        {
            // The descriptor arguments are id, type, channel count and max count: room for one
            // value, while the packet carries two.
            var stream = new DataStream<ushort>(2, "Atom Types", new TransportStreamFormatDescriptor(2, VariableType.UInt16, 1, 1));
            int index = 0;

            var error = Assert.Throws<SimboxException>(() => stream.CopyFrom(new byte[] { 2, 0, 4, 0, 0, 0, 6, 0, 8, 0 }, ref index));
            Assert.Equal(SimboxExceptionType.SourceTargetSizeMismatch, error.Type);
        }

        [Fact]
        public void StreamOfSingleChannelElementsCarriesEveryChannel()
        {
            var format = new TransportStreamFormatDescriptor(3, VariableType.UInt16, 2, 2);
            var sent = new DataStream<ushort>(3, "Bonds", format);
            // Data holds channels × max count = 4 ushorts, while Count = 2 counts elements.
            new ushort[] { 1, 2, 3, 4 }.CopyTo(sent.Data, 0);
            sent.Count = 2;
            // 14 bytes = six header bytes + 2 elements × 2 channels × 2 bytes; an index ending at
            // 14 shows all of it was read back.
            byte[] bytes = new byte[14];
            int index = 0;

            sent.CopyTo(bytes, ref index);
            var received = new DataStream<ushort>(3, "Bonds", format);
            index = 0;
            received.CopyFrom(bytes, ref index);

            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, received.Data);
            Assert.Equal(14, index);
        }

        [Fact]
        public void LogLinesWithMorePlaceholdersThanValuesStillPrint()
        {
            // Placeholder {1} has no value and prints as nothing; Incoming adds the "<-" prefix
            // and the ident is bracketed.
            Assert.Equal("<- [server] [3 Streams]", Helper.FormatLine(Direction.Incoming, "server", "[{0} Streams]{1}", 3));
        }
    }
}
