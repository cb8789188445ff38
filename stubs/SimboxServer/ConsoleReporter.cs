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
            Console.Out.WriteLine(Line(direction, ident, message, args));
        }

        public void PrintError(Direction direction, object ident, string message, params object[] args)
        {
            Console.Error.WriteLine(Line(direction, ident, message, args));
        }

        public void PrintError(string message, params object[] args)
        {
            Console.Error.WriteLine(Line(Direction.None, null, message, args));
        }

        public void PrintEmphasized(string message, params object[] args)
        {
            Console.Out.WriteLine(Line(Direction.None, null, message, args));
        }

        public void PrintException(Exception exception, string message, params object[] args)
        {
            Console.Error.WriteLine(Line(Direction.None, null, message, args) + " (" + exception.GetType().Name + ": " + exception.Message + ")");
        }

        public void PrintOscPackets(Direction direction, params OscPacket[] packets)
        {
        }

        /// <summary>
        /// Formats with Helper.Format, since some log strings name more placeholders than their
        /// callers pass.
        /// </summary>
        private static string Line(Direction direction, object ident, string message, object[] args)
        {
            string text = Helper.Format(message ?? string.Empty, args ?? new object[0]);
            string arrow = direction == Direction.Incoming ? "<- " : direction == Direction.Outgoing ? "-> " : string.Empty;
            string who = ident == null || ident.ToString().Length == 0 ? string.Empty : "[" + ident + "] ";
            return arrow + who + text;
        }
    }
}
