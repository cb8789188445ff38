using System.Threading;

namespace PridaNix.Transport.Agents
{
    /// <summary>
    /// Counts the packets and bytes that the streams of an agent received.
    /// </summary>
    public sealed class PacketStatistics
    {
        private long receivedPackets;
        private long receivedBytes;

        public void IncrementReceivePackets(int bytes)
        {
            Interlocked.Increment(ref receivedPackets);
            Interlocked.Add(ref receivedBytes, bytes);
        }
    }
}
