/*
 * Keeps a local copy of the one incoming stream whose id equals ID. Attach hooks the agent's Added
 * and Removed events; when a receiver for that id is added, its StreamCreated and Updated events
 * are hooked. StreamCreated sizes Data to the stream's MaxCount, and each Updated copies the
 * stream's first Count items into Data, sets IsDirty and raises Updated. Removing the receiver
 * unhooks both events, and Detach stops the buffer from seeing later additions and removals.
 */
using PridaNix.Transport.Agents;
using PridaNix.Transport.Streams;
using System;

namespace Nano.Client
{
    /// <summary>
    /// A copy of one incoming stream, picked by its id from whatever the agent joins. Updated is
    /// raised on the receiving thread after each packet has been copied in.
    /// </summary>
    public class SyncBuffer<T> : ISyncBuffer<T>
    {
        public readonly ushort ID;
        private IDataStream<T> stream;

        public int Count { get; private set; }
        /// <summary>
        /// Holds no items until a stream is created; each StreamCreated replaces the array rather
        /// than resizing it.
        /// </summary>
        public T[] Data { get; private set; }
        public bool IsDirty { get; private set; }

        public event SyncBufferEvent<T> Updated;

        public SyncBuffer(ushort id)
        {
            this.ID = id;
            this.Data = new T[0];
        }

        /// <summary>
        /// Only the Added event leads to hooking, so a stream the agent joined before Attach is not
        /// picked up.
        /// </summary>
        public void Attach(IncomingDataAgent agent)
        {
            agent.Added += Agent_Added;
            agent.Removed += Agent_Removed;
        }

        public void Detach(IncomingDataAgent agent)
        {
            agent.Added -= Agent_Added;
            agent.Removed -= Agent_Removed;
        }

        /// <summary>
        /// Added fires for every stream of the agent, so several buffers can share one agent, each
        /// on its own id.
        /// </summary>
        private void Agent_Added(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver receiver)
        {
            if (streamID != this.ID)
            {
                return;
            }

            receiver.StreamCreated += Receiver_StreamCreated;
            receiver.Updated += Receiver_Updated;
        }

        private void Agent_Removed(IncomingDataAgent agent, ushort streamID, TransportDataStreamReceiver receiver)
        {
            if (streamID != this.ID)
            {
                return;
            }

            receiver.StreamCreated -= Receiver_StreamCreated;
            receiver.Updated -= Receiver_Updated;
        }

        private void Receiver_StreamCreated(TransportDataStreamReceiver receiver, ITransportDataStream stream)
        {
            // If the stream's element type is not T, the cast yields null and Receiver_Updated
            // ignores every packet, though Data is still sized to MaxCount.
            this.stream = stream as IDataStream<T>;
            this.Data = new T[stream.MaxCount];
        }

        private void Receiver_Updated(object sender, EventArgs e)
        {
            if (this.stream == null)
            {
                return;
            }

            this.Count = this.stream.Count;
            // Only the first Count items are copied; if one packet brings 10 items and the next
            // brings 4, items 4 to 9 of Data keep the earlier values.
            Array.Copy(this.stream.Data, this.Data, this.Count);
            this.IsDirty = true;

            this.Updated?.Invoke(this);
        }
    }
}
