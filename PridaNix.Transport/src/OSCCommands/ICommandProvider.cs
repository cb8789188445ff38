/*
 * Interface for something with an address that can be attached to and detached from a
 * TransportContext.
 */
using PridaNix.Transport.Comms;

namespace PridaNix.Transport.OSCCommands
{
    public interface ICommandProvider
    {
        string Address { get; }

        void AttachTransportContext(TransportContext transportContext);
        void DetachTransportContext(TransportContext transportContext);
    }
}
