/*
 * Callbacks for received packets: either an OSC bundle, or a data packet given as an id and a byte
 * range.
 */
using System.Net;

using Rug.Osc;

namespace PridaNix.Transport.Comms
{
    public interface ITransportPacketReceiver
    {
        void OnOscPacket(IPEndPoint origin, OscBundle bundle);
        void OnDataPacket(IPEndPoint origin, ushort id, byte[] data, int index, int length);
    }
}
