/*
 * Forwards each incoming packet to an optional inner receiver, then appends it to a stream under a
 * lock. Data packets are written as their raw bytes. OSC bundles get a zero UInt16 marker and an
 * Int32 length before their bytes. Dispose closes the writer and the stream under the same lock.
 * After that, packets are still forwarded but are no longer recorded.
 */
using PridaNix.Transport.Comms;
using Rug.Osc;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Nano.Client
{
    /// <summary>
    /// Receives a data packet from the transport layer and forwards to both an inner receiver and a trajectory recorder
    /// </summary>
    public class TrajectoryRecorder : ITransportPacketReceiver, IDisposable
    {
        /// <summary>
        /// Both write paths and Dispose share this lock, so a write never overlaps the writer being
        /// closed.
        /// </summary>
        private readonly Object syncLock = new Object();
        private Stream stream;
        private ITransportPacketReceiver transportPacketReceiver;
        private BinaryWriter writer;

        public TrajectoryRecorder(ITransportPacketReceiver transportPacketReceiver, Stream stream)
        {
            this.transportPacketReceiver = transportPacketReceiver;
            this.stream = stream;
            this.writer = new BinaryWriter(stream);
        }

        public void Dispose()
        {
            lock (this.syncLock)
            {
                if (this.writer != null)
                {
                    // By default BinaryWriter.Close also closes the stream it wraps.
                    this.writer.Close();
                    this.writer = null;
                }

                if (this.stream != null)
                {
                    this.stream.Dispose();
                    this.stream = null;
                }
            }
        }

        public void OnDataPacket(IPEndPoint origin, UInt16 id, byte[] data, int index, int length)
        {
            if (this.transportPacketReceiver != null)
            {
                // The inner receiver sees the packet before it is recorded, outside the lock.
                this.transportPacketReceiver.OnDataPacket(origin, id, data, index, length);
            }

            lock (this.syncLock)
            {
                if (this.writer != null)
                {
                    this.writer.Write(data, index, length);
                }
            }
        }

        public void OnOscPacket(IPEndPoint origin, OscBundle bundle)
        {
            if (this.transportPacketReceiver != null)
            {
                this.transportPacketReceiver.OnOscPacket(origin, bundle);
            }

            //Write the osc packet to the stream as needed for the playback code
            lock (this.syncLock)
            {
                if (this.writer != null)
                {
                    // For a 20-byte bundle this writes 2 marker bytes, then 4 length bytes, then
                    // the 20 data bytes, 26 bytes in all.
                    this.writer.Write((UInt16)0x0000);
                    byte[] bundleData = bundle.ToByteArray();
                    this.writer.Write(bundleData.Length);
                    this.writer.Write(bundleData);
                }
            }
        }
    }
}
