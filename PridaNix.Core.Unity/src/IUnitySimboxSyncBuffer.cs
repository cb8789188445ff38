using System.Linq;

namespace PridaNix.Core.Unity
{
    /// <summary>
    /// A typed, lock-guarded copy of one incoming stream, shared by the plain and the
    /// half-decompressing buffers.
    /// </summary>
    public interface IUnitySimboxSyncBuffer<T>
    {
        /// <summary>
        /// The number of defined data elements in this buffer. Only valid when readlocked.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The array of up to (Count) objects of type (T). Only valid when readlocked.
        /// </summary>
        T[] Data { get; }

        /// <summary>
        /// Whether this buffer has been updated since the until this property has been manually
        /// reset to false. Trigger a readlock after setting this property to false for the recommended
        /// reset behavior. Only valid when readlocked.
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// Notifies that this buffer was updated before being readlocked.
        /// </summary>
        event UnitySimboxSyncBufferEvent<T> Updated;

        /// <summary>
        /// Attach this buffer to nano.client.
        /// </summary>
        /// <param name="client"></param>
        void Attach(Client client);

        /// <summary>
        /// Detach this buffer from nano.client.
        /// </summary>
        /// <param name="client"></param>
        void Detach(Client client);
    }

    /// <summary>
    /// Gets the buffer itself so one handler can serve many buffers.
    /// </summary>
    public delegate void UnitySimboxSyncBufferEvent<T>(IUnitySimboxSyncBuffer<T> buffer);
}
