using System;
using System.Runtime.InteropServices;
using PridaNix.Transport.Variables;

namespace PridaNix.Transport.Streams
{
    /// <summary>
    /// A class representing a simple stream of a single element that can be used to encapsulate numeric
    /// or image data. The element is a structure to optimise allocation.
    /// </summary>
    /// <typeparam name="Element"> The element type. </typeparam>
    public sealed class DataStream<Element> : IDataStream<Element>, ITransportDataStream, IDisposable
    {
        #region --- Variables ---

        private IntPtr tempPointer;

        #endregion

        #region --- Properties ---

        /// <summary>
        /// The data of the stream.
        /// </summary>
        public Element[] Data { get; private set; }

        /// <summary>
        /// The point count (given channel count and type size 8,16,32 or 64bit) of the data in the stream.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// The stream format descriptor.
        /// </summary>
        public TransportStreamFormatDescriptor Format { get; private set; }

        /// <summary>
        /// The stream format descriptor identificator.
        /// </summary>
        public UInt16 ID { get; private set; }

        /// <summary>
        /// The maximum count (given channel count and type size 8,16,32 or 64bit) allowed by the stream.
        /// </summary>
        public int MaxCount { get; private set; }

        /// <summary>
        /// The maximum length (given channel count and type size 8,16,32 or 64bit) allowed by the stream.
        /// </summary>
        public int MaxSizeInBytes { get; private set; }

        /// <summary>
        /// The name of the stream.
        /// </summary>
        public string Name { get; private set; }

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStream{Element}"/> class.
        /// </summary>
        /// <param name="name">The name of the stream.</param>
        /// <param name="format">The stream format descriptor.</param>
        public DataStream(UInt16 id, string name, TransportStreamFormatDescriptor format)
        {
            ID = id;
            Name = name;
            Format = format;
            MaxCount = format.MaxCount;

            // Calculate the buffer size.
            int typeSize = VariableTypes.SizeOf(format.Type);
            int elementSize = Marshal.SizeOf(typeof(Element));
            if ((elementSize != typeSize) && (elementSize != typeSize * format.ChannelCount))
                throw new SimboxException(SimboxExceptionType.IncompatibleType, string.Format("The type \"{0}\" is incompatible with the variable type \"{1}\".", typeof(Element).ToString(), format.Type));

            // Calculate the maximum size of the stream in bytes.
            MaxSizeInBytes = typeSize * format.ChannelCount * format.MaxCount;

            // Create the data buffer, no bounds check is required from here on out!
            Data = new Element[MaxSizeInBytes / elementSize];
            Count = 0;

            // Allocate the temp pointer.
            tempPointer = Marshal.AllocHGlobal(6 + MaxSizeInBytes);
        }

        #endregion
        

        #region --- Read/Write ---

        /// <summary>
        /// Populates the data stream with the given data.
        /// </summary>
        /// <param name="bytes"> The data to copy from. </param>
        /// <param name="index"> The index to use. </param>
        public void CopyFrom(byte[] bytes, ref int index)
        {
            // Read the variable id.
            System.BitConverter.ToUInt16(bytes, index);
            index += 2; // ushort.                                   

            // Read in the amount of data in the packet (measured in bytes).
            int count = BitConverter.ToInt32(bytes, index);
            index += 4;

            // Calculate the number of value using the packet length.
            count = count / (Format.TypeSize * Format.ChannelCount);
            if (count < 0) throw new IndexOutOfRangeException("Packet value count cannot be less than 0.");
            if (count > this.MaxCount) 
                throw new SimboxException(
                    SimboxExceptionType.SourceTargetSizeMismatch, 
                    string.Format("Packet value count {0} is greater than {1} which is the max count of the data stream \"{2}\".", count, MaxCount, Name));

            // We now know how many values we need to read to populate the variable element; an
            // element of one channel takes ChannelCount elements per value.
            MemoryHelper.ArrayFromBytes(bytes, ref index, Data, count * Format.TypeSize * Format.ChannelCount / Marshal.SizeOf(typeof(Element)), tempPointer);

            // Update the element count used through out.
            Count = count;
        }

        /// <summary>
        /// Serializes to the data stream.
        /// </summary>
        /// <param name="bytes"> The bytes array to write to. </param>
        /// <param name="index"> The index to start writing at. </param>
        public void CopyTo(byte[] bytes, ref int index)
        {
            if (Count < 0) throw new IndexOutOfRangeException("Count cannot be less than 0.");
            if (Count > this.MaxCount)
                throw new SimboxException(
                    SimboxExceptionType.SourceTargetSizeMismatch,
                    string.Format("Count {0} is greater than {1} which is the max count of the data stream \"{2}\".", Count, MaxCount, Name));

            // Write the variable id.
            MemoryHelper.GetBytes(Format.ID, bytes, ref index);

            // Write out the length required for this element in the packet (aligned to 2 bytes as being >= 16bit).
            MemoryHelper.GetBytes(Count * (Format.TypeSize * Format.ChannelCount), bytes, ref index);

            // Write out the variable element, as many elements as the length above covers.
            MemoryHelper.GetArrayBytes(Data, Count * Format.TypeSize * Format.ChannelCount / Marshal.SizeOf(typeof(Element)), bytes, ref index);
        }

        #endregion

        #region --- IDisposable ---

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            if (tempPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(tempPointer);
                tempPointer = IntPtr.Zero;
            }
        }

        #endregion
    }
}
