// Stand-in for the Rug.Osc library (not served by NuGet): only the members the project calls.
// Packets are read and written in OSC 1.0 binary form (big-endian, 4-byte aligned).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Rug.Osc
{
    /// <summary>
    /// An OSC message or bundle, stamped with the endpoint it came from when it was read.
    /// </summary>
    public abstract class OscPacket
    {
        /// <summary>
        /// The endpoint the packet was read from; null for a packet built locally.
        /// </summary>
        public IPEndPoint Origin { get; protected set; }

        /// <summary>
        /// The packet in OSC 1.0 binary form.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                Write(new BinaryWriter(stream));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a message or a bundle from count bytes at index, stamping it and every packet
        /// inside it with origin.
        /// </summary>
        public static OscPacket Read(byte[] bytes, int index, int count, IPEndPoint origin)
        {
            var reader = new OscReader(bytes, index, count);
            return reader.ReadPacket(origin, count);
        }

        internal abstract void Write(BinaryWriter writer);

        #region Encoding helpers

        internal static void WriteBigEndian(BinaryWriter writer, byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            writer.Write(bytes);
        }

        internal static void WritePadded(BinaryWriter writer, byte[] bytes, bool terminate)
        {
            writer.Write(bytes);

            int length = bytes.Length + (terminate ? 1 : 0);
            int padding = (4 - length % 4) % 4 + (terminate ? 1 : 0);
            writer.Write(new byte[padding]);
        }

        internal static void WriteString(BinaryWriter writer, string value)
        {
            WritePadded(writer, Encoding.UTF8.GetBytes(value), true);
        }

        #endregion
    }

    /// <summary>
    /// A message: an address and its arguments (int, long, float, double, string, bool, byte,
    /// blob).
    /// </summary>
    public sealed class OscMessage : OscPacket
    {
        private readonly object[] arguments;

        public string Address { get; private set; }

        public int Count
        {
            get { return arguments.Length; }
        }

        public object this[int index]
        {
            get { return arguments[index]; }
        }

        public OscMessage(string address, params object[] args)
        {
            Address = address;
            arguments = args ?? new object[0];
        }

        internal OscMessage(IPEndPoint origin, string address, object[] args)
            : this(address, args)
        {
            Origin = origin;
        }

        internal override void Write(BinaryWriter writer)
        {
            var tags = new StringBuilder(",");
            var data = new BinaryWriter(new MemoryStream());

            foreach (object argument in arguments)
            {
                if (argument is int)
                {
                    tags.Append('i');
                    WriteBigEndian(data, BitConverter.GetBytes((int)argument));
                }
                else if (argument is long)
                {
                    tags.Append('h');
                    WriteBigEndian(data, BitConverter.GetBytes((long)argument));
                }
                else if (argument is float)
                {
                    tags.Append('f');
                    WriteBigEndian(data, BitConverter.GetBytes((float)argument));
                }
                else if (argument is double)
                {
                    tags.Append('d');
                    WriteBigEndian(data, BitConverter.GetBytes((double)argument));
                }
                else if (argument is string)
                {
                    tags.Append('s');
                    WriteString(data, (string)argument);
                }
                else if (argument is bool)
                {
                    tags.Append((bool)argument ? 'T' : 'F');
                }
                else if (argument is byte)
                {
                    // A byte travels as OSC's 32-bit character.
                    tags.Append('c');
                    WriteBigEndian(data, BitConverter.GetBytes((int)(byte)argument));
                }
                else if (argument is byte[])
                {
                    var blob = (byte[])argument;
                    tags.Append('b');
                    WriteBigEndian(data, BitConverter.GetBytes(blob.Length));
                    WritePadded(data, blob, false);
                }
                else
                {
                    throw new ArgumentException("Unsupported OSC argument type " + (argument == null ? "null" : argument.GetType().Name));
                }
            }

            WriteString(writer, Address);
            WriteString(writer, tags.ToString());
            writer.Write(((MemoryStream)data.BaseStream).ToArray());
        }
    }

    /// <summary>
    /// A bundle of packets, delivered in order.
    /// </summary>
    public sealed class OscBundle : OscPacket, IEnumerable<OscPacket>
    {
        internal const string BundleIdent = "#bundle";

        private readonly OscPacket[] packets;

        public OscBundle(params OscPacket[] packets)
        {
            this.packets = packets ?? new OscPacket[0];
        }

        internal OscBundle(IPEndPoint origin, OscPacket[] packets)
            : this(packets)
        {
            Origin = origin;
        }

        internal override void Write(BinaryWriter writer)
        {
            WriteString(writer, BundleIdent);
            // Time tag 1: "immediately".
            WriteBigEndian(writer, BitConverter.GetBytes(1UL));

            foreach (OscPacket packet in packets)
            {
                byte[] bytes = packet.ToByteArray();
                WriteBigEndian(writer, BitConverter.GetBytes(bytes.Length));
                writer.Write(bytes);
            }
        }

        public IEnumerator<OscPacket> GetEnumerator()
        {
            return ((IEnumerable<OscPacket>)packets).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
