// Stand-in for the Rug.Osc library (not served by NuGet): reads OSC 1.0 binary packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Rug.Osc
{
    /// <summary>
    /// Reads packets in OSC 1.0 binary form from part of a byte array.
    /// </summary>
    internal sealed class OscReader
    {
        private readonly byte[] bytes;
        private readonly int start;
        private readonly int end;
        private int position;

        public OscReader(byte[] bytes, int index, int count)
        {
            this.bytes = bytes;
            this.start = index;
            this.position = index;
            this.end = index + count;
        }

        public OscPacket ReadPacket(IPEndPoint origin, int count)
        {
            int packetEnd = position + count;

            if (count >= 8 && ReadString() == OscBundle.BundleIdent)
            {
                // This stub discards the bundle's time tag, so the bundle it builds carries no
                // time, unlike Rug.Osc, whose bundles keep the time tag they were read with.
                Take(8); // time tag

                var packets = new List<OscPacket>();
                while (position < packetEnd)
                {
                    int size = BitConverter.ToInt32(BigEndian(Take(4)), 0);
                    packets.Add(ReadPacket(origin, size));
                }

                return new OscBundle(origin, packets.ToArray());
            }

            position = packetEnd - count;
            string address = ReadString();
            string tags = ReadString();
            if (tags.Length == 0 || tags[0] != ',')
            {
                throw new InvalidDataException("OSC type tag string missing for " + address);
            }

            var arguments = new List<object>();
            foreach (char tag in tags.Substring(1))
            {
                switch (tag)
                {
                    case 'i':
                        arguments.Add(BitConverter.ToInt32(BigEndian(Take(4)), 0));
                        break;
                    case 'h':
                        arguments.Add(BitConverter.ToInt64(BigEndian(Take(8)), 0));
                        break;
                    case 'f':
                        arguments.Add(BitConverter.ToSingle(BigEndian(Take(4)), 0));
                        break;
                    case 'd':
                        arguments.Add(BitConverter.ToDouble(BigEndian(Take(8)), 0));
                        break;
                    case 's':
                        arguments.Add(ReadString());
                        break;
                    case 'T':
                        arguments.Add(true);
                        break;
                    case 'F':
                        arguments.Add(false);
                        break;
                    case 'c':
                        arguments.Add((byte)BitConverter.ToInt32(BigEndian(Take(4)), 0));
                        break;
                    case 'b':
                        int length = BitConverter.ToInt32(BigEndian(Take(4)), 0);
                        arguments.Add(Take(length));
                        Take((4 - length % 4) % 4);
                        break;
                    // In this stub, any tag outside the eight above throws, unlike Rug.Osc, which
                    // also reads other argument types such as nil, impulse and time tags.
                    default:
                        throw new InvalidDataException("Unsupported OSC type tag '" + tag + "'");
                }
            }

            position = packetEnd;
            return new OscMessage(origin, address, arguments.ToArray());
        }

        private byte[] Take(int count)
        {
            if (count < 0 || position + count > end)
            {
                throw new InvalidDataException("OSC packet is shorter than its contents");
            }

            var result = new byte[count];
            Array.Copy(bytes, position, result, 0, count);
            position += count;
            return result;
        }

        private string ReadString()
        {
            int terminator = Array.IndexOf(bytes, (byte)0, position, end - position);
            if (terminator < 0)
            {
                throw new InvalidDataException("OSC string is not terminated");
            }

            string value = Encoding.UTF8.GetString(bytes, position, terminator - position);
            position = terminator + 1;
            position += (4 - (position - start) % 4) % 4;
            return value;
        }

        private static byte[] BigEndian(byte[] value)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(value);
            }

            return value;
        }
    }
}
