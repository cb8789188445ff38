using System;
using System.Linq;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Streams;
using SlimMath;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace PridaNix.Core.Unity
{
    /// <summary>
    /// Buffers data from a simbox stream and handles streaming join/leave events on behalf
    /// of Nano.Client. This buffer cannot stream-compress its data.
    /// </summary>
    /// <typeparam name="T">The element type of the stream.</typeparam>
    public class UnitySimboxSyncBuffer<T> : IUnitySimboxSyncBuffer<T>
    {
        /// <summary>
        /// Raised on the receiver's update thread after Data has been copied in.
        /// </summary>
        public event UnitySimboxSyncBufferEvent<T> Updated;
        /// <summary>
        /// Held while the stream and the Data array are swapped in OnStreamCreated.
        /// </summary>
        public readonly object Lock = new object();
        public readonly ushort ID;

        /// <summary>
        /// The id has to match the stream ID the server uses, or no stream is ever picked up.
        /// </summary>
        public UnitySimboxSyncBuffer(ushort id)
        {
            ID = id;
        }

        /// <summary>
        /// Attaches this buffer to the nano client.
        /// </summary>
        /// <param name="client"></param>
        public void Attach(Client client)
        {
            client.IncomingStreams.Added += new IncomingDataAgentEvent(Inputs_Added);
            client.IncomingStreams.Removed += new IncomingDataAgentEvent(Inputs_Removed);
        }

        /// <summary>
        /// Detaches this buffer from the nano client.
        /// </summary>
        /// <param name="client"></param>
        public void Detach(Client client)
        {
            client.IncomingStreams.Added -= new IncomingDataAgentEvent(Inputs_Added);
            client.IncomingStreams.Removed -= new IncomingDataAgentEvent(Inputs_Removed);
            // A live stream's receiver lets go of this buffer too, so no update overwrites the
            // count below.
            TransportDataStreamReceiver receiver;
            if (client.IncomingStreams.TryGetValue(ID, out receiver))
            {
                Inputs_Removed(client.IncomingStreams, ID, receiver);
                receiver.Updated -= new EventHandler(OnUpdated);
            }
            // Marked dirty with a count of zero so readers drop the last data they were showing.
            Count = 0;
            IsDirty = true;
        }

        /// <summary>
        /// Called when a stream of any type is added.
        /// </summary>
        /// <param name="agent">unused</param>
        /// <param name="streamID">The stream ID of the added stream.</param>
        /// <param name="dataStreamReceiver">The receiver-object for the added stream.</param>
        private void Inputs_Added(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver dataStreamReceiver)
        {
            // Events arrive for every stream, so only the one matching ID is followed.
            if (streamID == ID)
            {
                dataStreamReceiver.StreamCreated += new TransportDataStreamReceiverEvent(OnStreamCreated);
                dataStreamReceiver.StreamDisposed += new TransportDataStreamReceiverEvent(OnStreamDisposed);
            }
        }

        /// <summary>
        /// Called when a stream is removed or leaved.
        /// </summary>
        /// <param name="agent">unused</param>
        /// <param name="streamID">The stream ID of the removed stream.</param>
        /// <param name="dataStreamReceiver">The receiver-object for the removed stream.</param>
        private void Inputs_Removed(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver dataStreamReceiver)
        {
            if (streamID == ID)
            {
                dataStreamReceiver.StreamCreated -= new TransportDataStreamReceiverEvent(OnStreamCreated);
                dataStreamReceiver.StreamDisposed -= new TransportDataStreamReceiverEvent(OnStreamDisposed);
            }
        }

        /// <summary>
        /// Called when a stream of the selected stream ID has been created.
        /// </summary>
        /// <param name="receiver">The receiver-object for the created stream.</param>
        /// <param name="stream">The newly created stream.</param>
        private void OnStreamCreated(TransportDataStreamReceiver receiver, ITransportDataStream stream)
        {
            lock (Lock)
            {
                // If the stream's element type is not T, Stream ends up null and OnUpdated then
                // skips every update.
                this.Stream = stream as IDataStream<T>;
                // Data is sized to MaxCount once here, so later updates copy into it without
                // reallocating.
                this.Data = new T[stream.MaxCount];
            }
            // The update handler is hooked up only after Stream and Data are set, so the first
            // update finds both in place.
            receiver.Updated += new EventHandler(OnUpdated);
        }

        /// <summary>
        /// Called when a stream of the selected stream ID has been destroyed.
        /// </summary>
        /// <param name="receiver">The receiver-object for the destroyed stream.</param>
        /// <param name="stream">The destroyed stream.</param>
        private void OnStreamDisposed(TransportDataStreamReceiver receiver, ITransportDataStream stream)
        {
            receiver.Updated -= new EventHandler(OnUpdated);
            // Data and Count keep their last values; only later updates stop.
            this.Stream = null;
        }

        private void OnUpdated(object sender, EventArgs e)
        {
            if (this.Stream == null) return;
            this.Count = this.Stream.Count;
            // Copies only the live elements; any slots from Count up to MaxCount keep older
            // values.
            Array.ConstrainedCopy(this.Stream.Data, 0, this.Data, 0, this.Stream.Count);
            this.IsDirty = true;
            // The event fires after IsDirty is set, so handlers already see the buffer as dirty.
            if (Updated != null) Updated(this);
        }

        public IDataStream<T> Stream { get; private set; }
        public T[] Data { get; private set; }
        public int Count { get; private set; }
        public bool IsDirty { get; set; }
    }

    /// <summary>
    /// A simbox stream buffer for vector3's that were compressed down to half3's. This buffer
    /// will uncompress them upon receipt, so Unity code will never see a half3. This buffer is
    /// dumb enough to accept either a vector3 or half3 encoding of the stream and uncompresses
    /// it as necessary. This is not the type of a buffer you want to actually treat as half3.
    /// </summary>
    public class UnitySimboxSyncBuffer_UncompressHalf3ToVector3 : IUnitySimboxSyncBuffer<Vector3>
    {
        public event UnitySimboxSyncBufferEvent<Vector3> Updated;
        public readonly object Lock = new object();
        public readonly ushort ID;

        /// <summary>
        /// Set each time a stream is created, and chooses which branch OnUpdated decodes from.
        /// </summary>
        bool isStreamCompressed = false;
        IDataStream<Vector3> uncompressedDataStream = null;
        IDataStream<Half3> compressedDataStream = null;

        public UnitySimboxSyncBuffer_UncompressHalf3ToVector3(ushort id)
        {
            ID = id;
        }

        /// <summary>
        /// Attaches this buffer to the nano client.
        /// </summary>
        /// <param name="client"></param>
        public void Attach(Client client)
        {
            client.IncomingStreams.Added += new IncomingDataAgentEvent(Inputs_Added);
            client.IncomingStreams.Removed += new IncomingDataAgentEvent(Inputs_Removed);
        }

        /// <summary>
        /// Detaches this buffer from the nano client.
        /// </summary>
        /// <param name="client"></param>
        public void Detach(Client client)
        {
            client.IncomingStreams.Added -= new IncomingDataAgentEvent(Inputs_Added);
            client.IncomingStreams.Removed -= new IncomingDataAgentEvent(Inputs_Removed);
            // A live stream's receiver lets go of this buffer too, so no update overwrites the
            // count below.
            TransportDataStreamReceiver receiver;
            if (client.IncomingStreams.TryGetValue(ID, out receiver))
            {
                Inputs_Removed(client.IncomingStreams, ID, receiver);
                receiver.Updated -= new EventHandler(OnUpdated);
            }
            Count = 0;
            IsDirty = true;
        }

        /// <summary>
        /// Called when a stream of any type is added.
        /// </summary>
        /// <param name="agent">unused</param>
        /// <param name="streamID">The stream ID of the added stream.</param>
        /// <param name="dataStreamReceiver">The receiver-object for the added stream.</param>
        private void Inputs_Added(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver dataStreamReceiver)
        {
            if (streamID == ID)
            {
                dataStreamReceiver.StreamCreated += new TransportDataStreamReceiverEvent(OnStreamCreated);
                dataStreamReceiver.StreamDisposed += new TransportDataStreamReceiverEvent(OnStreamDisposed);
            }
        }

        /// <summary>
        /// Called when a stream is removed or leaved.
        /// </summary>
        /// <param name="agent">unused</param>
        /// <param name="streamID">The stream ID of the removed stream.</param>
        /// <param name="dataStreamReceiver">The receiver-object for the removed stream.</param>
        private void Inputs_Removed(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver dataStreamReceiver)
        {
            if (streamID == ID)
            {
                dataStreamReceiver.StreamCreated -= new TransportDataStreamReceiverEvent(OnStreamCreated);
                dataStreamReceiver.StreamDisposed -= new TransportDataStreamReceiverEvent(OnStreamDisposed);
            }
        }

        /// <summary>
        /// Called when a stream of the selected stream ID has been created.
        /// </summary>
        /// <param name="receiver">The receiver-object for the created stream.</param>
        /// <param name="stream">The newly created stream.</param>
        private void OnStreamCreated(TransportDataStreamReceiver receiver, ITransportDataStream stream)
        {
            lock (Lock)
            {
                // Both encodings are accepted for the same ID; any other element type throws, and
                // in that case Data and the update handler stay unchanged.
                if (stream is IDataStream<Vector3>)
                {
                    this.uncompressedDataStream = stream as IDataStream<Vector3>;
                    this.isStreamCompressed = false;
                }
                else if (stream is IDataStream<Half3>)
                {
                    this.compressedDataStream = stream as IDataStream<Half3>;
                    this.isStreamCompressed = true;
                }
                else
                {
                    throw new SimboxException(SimboxExceptionType.InvalidOperation, "Stream " + stream.Format.ToString() + " is not a Vector3 or Half3 stream.");
                }
                // Output is always Vector3, whatever the wire encoding, sized to the stream's
                // maximum count.
                this.Data = new Vector3[stream.MaxCount];
            }
            receiver.Updated += new EventHandler(OnUpdated);
        }

        /// <summary>
        /// Called when a stream of the selected stream ID has been destroyed.
        /// </summary>
        /// <param name="receiver">The receiver-object for the destroyed stream.</param>
        /// <param name="stream">The destroyed stream.</param>
        private void OnStreamDisposed(TransportDataStreamReceiver receiver, ITransportDataStream stream)
        {
            receiver.Updated -= new EventHandler(OnUpdated);
            this.uncompressedDataStream = null;
            this.compressedDataStream = null;
        }

        private void OnUpdated(object sender, EventArgs e)
        {
            if (!isStreamCompressed)
            {
                if (this.uncompressedDataStream == null) return;
                this.Count = this.uncompressedDataStream.Count;
                Array.ConstrainedCopy(this.uncompressedDataStream.Data, 0, this.Data, 0, this.uncompressedDataStream.Count);
            }
            else
            {
                if (this.compressedDataStream == null) return;
                this.Count = this.compressedDataStream.Count;
                Half3[] inData = this.compressedDataStream.Data;
                Vector3[] outData = this.Data;
                // The loop is bounded by the source array length as well as Count, so a Count that
                // runs past it cannot read out of range.
                for (int i = 0, iend = Math.Min(Count, inData.Length); i < iend; i++)
                {
                    // Goes through the SlimMath conversion from Half3 and then rebuilds the vector
                    // as a UnityEngine Vector3.
                    SlimMath.Vector3 v = (SlimMath.Vector3)inData[i];
                    outData[i] = new Vector3(v.X, v.Y, v.Z);
                }
            }
            this.IsDirty = true;
            if (Updated != null) Updated(this);
        }

        public Vector3[] Data { get; private set; }
        public int Count { get; private set; }
        public bool IsDirty { get; set; }

    }
}
