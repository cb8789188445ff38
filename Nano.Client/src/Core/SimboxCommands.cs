namespace Nano.Core
{
    /// <summary>
    /// Commands that drive the simulation loop; each is an OSC message with no arguments.
    /// </summary>
    public enum SimboxCommand
    {
        Restart,
        Pause,
        Play,
        Step
    }

    public static class SimboxCommands
    {
        public static string GetAddress(SimboxCommand command)
        {
            return "/simbox/" + command;
        }
    }
}
