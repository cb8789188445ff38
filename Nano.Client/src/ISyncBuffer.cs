/*
 * Declares a buffer of T values with a count, a dirty flag and an Updated event that attaches to
 * incoming data agents.
 */
using System;
using PridaNix.Transport.Agents;
using Rug.Osc;

namespace Nano.Client
{
    public delegate void SyncBufferEvent<T>(ISyncBuffer<T> buffer);

    public interface ISyncBuffer<T>
    {               
        Int32 Count { get; }

        T[] Data { get; }

        Boolean IsDirty { get; }

        event SyncBufferEvent<T> Updated;

        void Attach(IncomingDataAgent agent);
        void Detach(IncomingDataAgent agent);
    }
}
