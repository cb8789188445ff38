// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;

using PridaNix;
using Rug.Osc;

namespace SimboxServer
{
    /// <summary>
    /// Writes the server's log to the console: errors to stderr, the rest to stdout. OSC packet
    /// dumps are left out to keep it quiet.
    /// </summary>
    public sealed class ConsoleReporter : IReporter
    {
        public void PrintNormal(Direction direction, object ident, string message, params object[] args)
        {
            Console.Out.WriteLine(Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(Direction direction, object ident, string message, params object[] args)
        {
            Console.Error.WriteLine(Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(string message, params object[] args)
        {
            Console.Error.WriteLine(Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintEmphasized(string message, params object[] args)
        {
            Console.Out.WriteLine(Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintException(Exception exception, string message, params object[] args)
        {
            Console.Error.WriteLine(Helper.FormatLine(Direction.None, null, message, args) + " (" + exception.GetType().Name + ": " + exception.Message + ")");
        }

        public void PrintOscPackets(Direction direction, params OscPacket[] packets)
        {
        }
    }
}
