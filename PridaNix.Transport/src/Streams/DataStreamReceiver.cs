using System;
using System.Net;
using PridaNix.Transport.Agents;

namespace PridaNix.Transport.Streams
{
    /// <summary>
    /// Handler signature for StreamCreated and StreamDisposed. The stream argument is the one
    /// created or disposed, which may already differ from Stream when the handler runs.
    /// </summary>
    public delegate void TransportDataStreamReceiverEvent(TransportDataStreamReceiver sender, ITransportDataStream stream);

    /// <summary>
    /// A transport data stream receiver.
    /// </summary>
    /// <remarks>
    /// The data is received and decoded by a pull routine. The effect of this is that the
    /// datastream must be polled for new data which is quite like a request type of event.
    /// </remarks>
    public sealed class TransportDataStreamReceiver : IDisposable
    {
        #region --- Events ---

        /// <summary>
        /// Event fired when a data stream is created.
        /// </summary>
        public event TransportDataStreamReceiverEvent StreamCreated;

        /// <summary>
        /// Event fired when a data stream is disposed.
        /// </summary>
        public event TransportDataStreamReceiverEvent StreamDisposed;

        /// <summary>
        /// Event fired when a data stream is updated (i.e. a new packet is recieved).
        /// </summary>
        public event EventHandler Updated;

        #endregion

        #region --- Variables ---

        private readonly PacketStatistics statistics;
        /// <summary>
        /// Guards Stream so that CreateStream, Dispose and Read never see a half-replaced stream.
        /// </summary>
        private readonly object syncLock = new object();

        #endregion

        #region --- Properties ---

        /// <summary>
        /// The data stream id.
        /// </summary>
        public readonly UInt16 ID;
                        
        /// <summary>
        /// The data stream name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The endpoint that the stream originates from.
        /// </summary>
        public readonly IPEndPoint Origin;

        /// <summary>
        /// The data stream being used.
        /// </summary>
        public ITransportDataStream Stream { get; private set; }

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportDataStreamReceiver"/> class.
        /// </summary>
        /// <param name="id">The data stream id.</param>
        /// <param name="name">The data stream name.</param>
        /// <param name="origin">The origin end point.</param>
        /// <param name="statistics">The statistics.</param>
        public TransportDataStreamReceiver(UInt16 id, string name, IPEndPoint origin, PacketStatistics statistics)
        {
            // Valid ids run from 1 to 65534. Zero and UInt16.MaxValue are both rejected.
            if ((id < 1) || (id >= UInt16.MaxValue))
                throw new ArgumentOutOfRangeException("id");
            // An empty name is rejected with the same exception as a null one.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            
            this.ID = id;
            this.Name = name;
            this.Origin = origin;
            this.statistics = statistics;
        }

        #endregion

        /// <summary>
        /// Creates the data stream.
        /// </summary>
        /// <typeparam name="T">The pointer stream type.</typeparam>
        public void CreateStream<T>(ref TransportStreamFormatDescriptor format) where T : struct
        {
            // Captured inside the lock so the handler gets the stream made here, even if another
            // thread replaces Stream before the event fires.
            ITransportDataStream created;
            lock (syncLock)
            {
                // Dispose of the data stream if already allocated.
                DisposeOfStream();             

                // Create the new data stream.
                created = Stream = new DataStream<T>(ID, Name, format);                
            }

            // Fire the event.
            var handler = StreamCreated;
            // StreamCreated is raised after the lock is released, while StreamDisposed is raised
            // while it is still held.
            if (handler != null) handler(this, created);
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
        /// Reads the next data packet.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="index">The index.</param>
        public void Read(byte[] bytes, ref int index)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            // The index must fall inside the array, so an empty array always throws.
            if ((index < 0) || (index >= bytes.Length)) throw new ArgumentOutOfRangeException("index");

            lock (syncLock)
            {
                // If we have a buffer to recieve the data.
                if (Stream == null) return;

                // Read the next data packet.
                int start = index;
                // CopyFrom moves index past the bytes it consumed. For example, start 6 and index
                // 38 afterwards counts 32 received bytes.
                Stream.CopyFrom(bytes, ref index);

                // Update the statistics.
                statistics.IncrementReceivePackets(index - start);
            }

            // Fired when the value is updated.
            var updated = Updated;
            // Reached only when a stream exists, so Updated never fires for data dropped because
            // no stream is allocated.
            if (updated != null) updated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes of the stream.
        /// </summary>
        private void DisposeOfStream()
        {
            if (Stream != null)
            {
                Stream.Dispose();
                
                // Fire the event.
                var handler = StreamDisposed;
                // Raised after Dispose with the already disposed stream, inside the caller's lock,
                // and before Stream is cleared.
                if (handler != null) handler(this, Stream);

                // Dereference the stream.
                Stream = null;
            }
        }
    }
}
