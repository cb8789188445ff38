/*
 * Listening states of a simulation server: not listening, listening, or closing.
 */
namespace PridaNix.Transport.Comms
{
    public enum SimulationServerState
    {
        NotListening,
        Listening,
        Closing
    }
}
