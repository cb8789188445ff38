/*
 * Packet type 0 marks an OSC bundle; the values 1 to 65535 mark data packets.
 */
namespace PridaNix.Transport.Comms
{
    public enum TransportPacketType : ushort
    {
        OscBundle = 0,
        DataPacketMin = 1,
        DataPacketMax = ushort.MaxValue,
    }
}
