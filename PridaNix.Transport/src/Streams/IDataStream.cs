/*
 * Two interfaces describe a data stream with an id, a name, a format and an element count up to
 * MaxCount. Only the generic one also exposes its element array.
 */
using System;

using PridaNix.Transport.Comms;

namespace PridaNix.Transport.Streams
{
    public interface IDataStream<Element>
    {
        int Count { get; set; }
        Element[] Data { get; }
        TransportStreamFormatDescriptor Format { get; }
        ushort ID { get; }
        int MaxCount { get; }
        int MaxSizeInBytes { get; }
        string Name { get; }

        /// <summary>
        /// The index is passed by ref, so the stream can move it past the bytes it reads or writes.
        /// </summary>
        void CopyFrom(byte[] bytes, ref int index);
        void CopyTo(byte[] bytes, ref int index);
        void Dispose();
    }

    public interface ITransportDataStream : IDisposable
    {
        ushort ID { get; }
        string Name { get; }
        TransportStreamFormatDescriptor Format { get; }
        int MaxSizeInBytes { get; }
        int MaxCount { get; }
        int Count { get; set; }

        void CopyTo(byte[] bytes, ref int index);
        void CopyFrom(byte[] bytes, ref int index);
    }

    public enum TransportDataStreamTransmitMode
    {
        OnRequest,
        OnUpdate,
        Continuous
    }
}
