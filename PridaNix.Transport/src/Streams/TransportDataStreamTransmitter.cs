using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using PridaNix.Collections;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Variables;
using PridaNix.Transport.Comms;

namespace PridaNix.Transport.Streams
{
    /// <summary>
    /// A transport data stream transmitter.
    /// </summary>
    /// <remarks>
    /// The data is encoded by filling a tx buffer which is referenced by the data stream. The buffer is
    /// then used in the parent stream to send out the data. The transmit mode determines when the data
    /// stream fires to send the data.
    /// </remarks>
    public sealed class TransportDataStreamTransmitter : IDisposable
    {
        #region --- Variables ---

        private readonly PacketStatistics statistics;
        private readonly ITransportPacketTransmitter transmitter;

        /// <summary>
        /// Holds the last encoded frame, and Send transmits only its first length bytes. It is
        /// reallocated on each CreateStream.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Stays 0 until the first Flush, so a Send before then transmits an empty range.
        /// </summary>
        private int length;

        private readonly object syncLock = new object();

        #endregion

        #region --- Properties ---

        /// <summary>
        /// The collection of endpoints to send update events to.
        /// </summary>
        public readonly CachedCollection<IPEndPoint> EndPoints = new CachedCollection<IPEndPoint>();

        /// <summary>
        /// The unique data stream id.
        /// </summary>
        public readonly UInt16 ID;

        /// <summary>
        /// The stream xfer mode.
        /// </summary>
        public readonly TransportDataStreamTransmitMode Mode;

        /// <summary>
        /// The data stream name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The stream xfer priority (data is the priority).
        /// </summary>
        public readonly TransportPacketPriority Priority;
        
        /// <summary>
        /// The data stream being used.
        /// </summary>
        public ITransportDataStream Stream { get; private set; }

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportDataStreamTransmitter"/> class.
        /// </summary>
        /// <param name="id">The data stream id.</param>
        /// <param name="name">The data stream name.</param>
        /// <param name="mode">The data stream mode.</param>
        /// <param name="transmitter">The packet transmitter to send through.</param>
        public TransportDataStreamTransmitter(UInt16 id, string name, ITransportPacketTransmitter transmitter, PacketStatistics statistics, TransportDataStreamTransmitMode mode = TransportDataStreamTransmitMode.Continuous)
        {
            // Uses the same id rule as the receiver, allowing only 1 to 65534.
            if ((id < 1) || (id >= UInt16.MaxValue))
                throw new ArgumentOutOfRangeException("id");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (transmitter == null)
                throw new ArgumentNullException("transmitter");
            if (statistics == null)
                throw new ArgumentNullException("statistics");
            
            this.ID = id;
            this.Name = name;
            this.transmitter = transmitter;
            this.statistics = statistics;
            this.Mode = mode;

            // Determine the priority of the data.
            switch (this.Mode)
            {
                // OnRequest and OnUpdate both map to Critical, and Continuous maps to Normal.
                case TransportDataStreamTransmitMode.OnRequest:
                    Priority = TransportPacketPriority.Critical;
                    break;
                case TransportDataStreamTransmitMode.OnUpdate:
                    Priority = TransportPacketPriority.Critical;
                    break;
                case TransportDataStreamTransmitMode.Continuous:
                    Priority = TransportPacketPriority.Normal;
                    break;
                default:
                    // Reached only by enum values outside the three modes, which are rejected
                    // here.
                    throw new ArgumentException(string.Format("Invalid stream transmit mode \"{0}\".", Mode.ToString()), "mode");
            }
                                    
            // Register for new endpoints.
            EndPoints.Added += EndPoints_Added;
            // Subscribed here so that an endpoint added at any time after construction triggers
            // the per-mode send in EndPoints_Added.
            EndPoints.Removed += EndPoints_Removed;
        }

        #endregion

        /// <summary>
        /// Creates the data stream.
        /// </summary>
        /// <typeparam name="T"> The stream type. </typeparam>
        public void CreateStream<T>(ref TransportStreamFormatDescriptor format) where T : struct
        {
            lock (syncLock)
            {
                // Dispose of the data stream if already allocated.
                DisposeOfStream();

                // Create the new data stream and buffer.
                Stream = new DataStream<T>(ID, Name, format);                
                // The length is reset so that a frame encoded for the previous stream is never
                // sent from the new buffer.
                length = 0;
                // The buffer is sized 6 bytes above the stream's largest encoding. For example, a
                // MaxSizeInBytes of 100 gives 106.
                buffer = new byte[6 + Stream.MaxSizeInBytes];
            }
         }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            lock (syncLock)
                DisposeOfStream();
        }

        /// <summary>
        /// Flushes the transmitter.
        /// </summary>
        public void Flush()
        {
            // Stream the data to the buffer which in turn fires the packets out.
            lock (syncLock)
            {
                // CreateStream must have run first, because Stream and buffer are used directly
                // here.
                length = 0;
                // CopyTo starts at 0 and leaves length at the number of bytes encoded.
                Stream.CopyTo(buffer, ref length);                
            }

            // Check the mode of the buffer.
            switch (Mode)
            {
                // OnRequest only refreshes the buffer here. Its data leaves through Send,
                // including the send made when an endpoint is added.
                case TransportDataStreamTransmitMode.OnRequest:
                    return;
                case TransportDataStreamTransmitMode.OnUpdate:
                case TransportDataStreamTransmitMode.Continuous:
                    // Runs after the lock is released, and SendToAll takes the lock again. Another
                    // Flush may therefore replace the buffer contents first.
                    SendToAll();
                    return;
            }
        }

        /// <summary>
        /// Sends the data to a specific end point.
        /// </summary>
        /// <param name="endpoints">The specific endpoints to receive the data.</param>
        public void Send(params IPEndPoint[] endpoints)
        {
            lock (syncLock)
            {
                // Check to ensure the buffer is copied and available.
                if (Stream == null) return;
                // Data is dropped rather than queued while the transmitter is disconnected.
                if (!transmitter.IsConnected) return;

                // An empty endpoints array still reaches Transmit.
                transmitter.Transmit(Priority, statistics, buffer, 0, length, endpoints);
            }
        }

        /// <summary>
        /// Sends the data to a specific end point.
        /// </summary>
        /// <param name="endpoints">The specific endpoints to receive the data.</param>
        public void Send(IEnumerable<IPEndPoint> endpoints)
        {
            if (endpoints == null) throw new ArgumentNullException("endpoints");
            
            lock (syncLock)
            {
                // Check to ensure the buffer is copied and available.
                if (Stream == null) return;
                if (!transmitter.IsConnected) return;

                transmitter.Transmit(Priority, statistics, buffer, 0, length, endpoints);
            }
        }

        /// <summary>
        /// Sends to all.
        /// </summary>
        public void SendToAll()
        {
            lock (syncLock)
            {
                // Check to ensure the buffer is copied and available.
                if (Stream == null) return;
                if (!transmitter.IsConnected) return;
                // Nothing is sent when no endpoints are registered.
                if (EndPoints.Count == 0) return;
                
                // The collection itself is passed, not a snapshot.
                transmitter.Transmit(Priority, statistics, buffer, 0, length, EndPoints);
            }
        }

        /// <summary>
        /// Disposes of the stream.
        /// </summary>
        private void DisposeOfStream()
        {
            if (Stream != null)
            {
                Stream.Dispose();
                // Cleared after Dispose, so Send and SendToAll return early until CreateStream
                // runs again.
                Stream = null;
            }
        }

        /// <summary>
        /// Event fired when a new endpoint is added to an outgoing data stream.
        /// </summary>
        /// <param name="collection">The endpoint collection.</param>
        /// <param name="endpoint">The added endpoint.</param>
        private void EndPoints_Added(CachedCollection<IPEndPoint> collection, IPEndPoint endpoint)
        {
            // Check the mode of the buffer.
            switch (this.Mode)
            {
                // A new endpoint gets the current buffer at once. Before the first Flush, that
                // buffer is an empty range.
                case TransportDataStreamTransmitMode.OnRequest:
                case TransportDataStreamTransmitMode.OnUpdate:
                    Send(endpoint);
                    return;
                // In Continuous mode a new endpoint is first reached by the next Flush.
                case TransportDataStreamTransmitMode.Continuous:
                    return;
            }
        }

        /// <summary>
        /// Event fired when a new endpoint is removed from an outgoing data stream.
        /// </summary>
        /// <param name="collection">The endpoint collection.</param>
        /// <param name="endpoint">The removed endpoint.</param>
        private void EndPoints_Removed(CachedCollection<IPEndPoint> collection, IPEndPoint endpoint)
        {
        }
    }
}
