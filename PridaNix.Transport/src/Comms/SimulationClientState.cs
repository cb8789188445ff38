/*
 * Connection states of a simulation client, running from not connected to a forced disconnection.
 */
namespace PridaNix.Transport.Comms
{
    public enum SimulationClientState
    {
        NotConnected,
        Connecting,
        Connected,
        Disconnecting,
        ForcedDisconnection
    }
}
