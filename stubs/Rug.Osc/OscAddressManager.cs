// Stand-in for the Rug.Osc library (not served by NuGet): dispatches messages to the handlers
// attached at their address.
using System.Collections.Generic;

namespace Rug.Osc
{
    /// <summary>
    /// Handles one message received at an address.
    /// </summary>
    public delegate void OscMessageEvent(OscMessage message);

    /// <summary>
    /// Holds the handlers attached per address, several on one address, and invokes them for each
    /// message of a packet.
    /// </summary>
    public sealed class OscAddressManager
    {
        private readonly Dictionary<string, List<OscMessageEvent>> handlers = new Dictionary<string, List<OscMessageEvent>>();
        private readonly object syncLock = new object();

        public void Attach(string address, OscMessageEvent handler)
        {
            lock (syncLock)
            {
                List<OscMessageEvent> list;
                if (!handlers.TryGetValue(address, out list))
                {
                    handlers[address] = list = new List<OscMessageEvent>();
                }

                list.Add(handler);
            }
        }

        public void Detach(string address, OscMessageEvent handler)
        {
            lock (syncLock)
            {
                List<OscMessageEvent> list;
                if (handlers.TryGetValue(address, out list))
                {
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Invokes the handlers of a message, or of every message of a bundle in order. Messages
        /// at an address with no handler are dropped.
        /// </summary>
        public void Invoke(OscPacket packet)
        {
            var bundle = packet as OscBundle;
            if (bundle != null)
            {
                foreach (OscPacket inner in bundle)
                {
                    Invoke(inner);
                }

                return;
            }

            var message = (OscMessage)packet;
            OscMessageEvent[] targets;
            lock (syncLock)
            {
                List<OscMessageEvent> list;
                if (!handlers.TryGetValue(message.Address, out list))
                {
                    return;
                }

                targets = list.ToArray();
            }

            foreach (OscMessageEvent target in targets)
            {
                target(message);
            }
        }
    }
}
