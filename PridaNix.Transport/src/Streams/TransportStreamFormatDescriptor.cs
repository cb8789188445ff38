using PridaNix.Transport.Variables;

namespace PridaNix.Transport.Streams
{
    /// <summary>
    /// The format of a stream: its id, the type of each channel, the channels per element and the
    /// most elements it holds.
    /// </summary>
    public struct TransportStreamFormatDescriptor
    {
        public ushort ID { get; private set; }
        public VariableType Type { get; private set; }
        public int ChannelCount { get; private set; }
        public int MaxCount { get; private set; }

        /// <summary>
        /// The marshalled size of one channel value.
        /// </summary>
        public int TypeSize
        {
            get { return VariableTypes.SizeOf(Type); }
        }

        public int MaxSizeInBytes
        {
            get { return TypeSize * ChannelCount * MaxCount; }
        }

        public TransportStreamFormatDescriptor(ushort id, VariableType type, int channelCount, int maxCount)
            : this()
        {
            ID = id;
            Type = type;
            ChannelCount = channelCount;
            MaxCount = maxCount;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} x {2}, max {3}", ID, Type, ChannelCount, MaxCount);
        }
    }
}
