/*
 * Callbacks for the start and end of a session with an endpoint.
 */
using System.Net;

namespace PridaNix.Transport.Comms
{
    public interface IClientSessionHandler
    {
        void OnSessionStarted(IPEndPoint endpoint);
        void OnSessionEnded(IPEndPoint endpoint);
    }
}
