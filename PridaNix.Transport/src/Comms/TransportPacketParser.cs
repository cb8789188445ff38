using System;
using System.IO;
using System.Net;

using Rug.Osc;

namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// Reads the packets of a transport stream (a socket or a recorded trajectory file) and hands
    /// them to a receiver. Each packet is a ushort id and an int32 length, then the payload: id 0
    /// carries an OSC bundle, any other id is a data packet passed on whole, header included.
    /// </summary>
    public sealed class TransportPacketParser
    {
        private const int HeaderSize = 6;

        private readonly ITransportPacketReceiver receiver;

        public TransportPacketParser(ITransportPacketReceiver receiver)
        {
            this.receiver = receiver;
        }

        /// <summary>
        /// Reads one packet and delivers it as coming from origin. Returns false at the end of the
        /// stream, also when it ends inside a packet.
        /// </summary>
        public bool ProcessSinglePacket(IPEndPoint origin, Stream stream)
        {
            byte[] header = new byte[HeaderSize];
            if (!ReadFully(stream, header, 0, HeaderSize))
            {
                return false;
            }

            ushort id = BitConverter.ToUInt16(header, 0);
            int length = BitConverter.ToInt32(header, 2);

            if (id == (ushort)TransportPacketType.OscBundle)
            {
                byte[] payload = new byte[length];
                if (!ReadFully(stream, payload, 0, length))
                {
                    return false;
                }

                receiver.OnOscPacket(origin, (OscBundle)OscPacket.Read(payload, 0, length, origin));
                return true;
            }

            byte[] packet = new byte[HeaderSize + length];
            header.CopyTo(packet, 0);
            if (!ReadFully(stream, packet, HeaderSize, length))
            {
                return false;
            }

            receiver.OnDataPacket(origin, id, packet, 0, packet.Length);
            return true;
        }

        /// <summary>
        /// The packets as one OSC bundle in a transport packet (id 0, int32 length, the bundle),
        /// the form ProcessSinglePacket reads.
        /// </summary>
        public static byte[] FrameBundle(OscPacket[] packets)
        {
            byte[] bundle = new OscBundle(packets).ToByteArray();
            byte[] data = new byte[HeaderSize + bundle.Length];
            BitConverter.GetBytes((ushort)TransportPacketType.OscBundle).CopyTo(data, 0);
            BitConverter.GetBytes(bundle.Length).CopyTo(data, 2);
            bundle.CopyTo(data, HeaderSize);
            return data;
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int index, int count)
        {
            while (count > 0)
            {
                int read = stream.Read(buffer, index, count);
                if (read <= 0)
                {
                    return false;
                }

                index += read;
                count -= read;
            }

            return true;
        }
    }
}
