/*
 * Declares the connection kinds, network or file, and the playback states.
 */
namespace Nano.Client
{
    public enum SimboxConnectionType
    {
        Network,
        File
    }

    public enum PlayState
    {
        Play,
        Pause,    
        Step,    
        Stop
    }
}
