using System;
using PridaNix;
using Rug.Osc;
using UnityEngine;

namespace Assets.Code
{
    /// <summary>
    /// Writes the transport's log through Debug: errors and exceptions with LogError, the rest with
    /// Log. OSC packet dumps are left out. May be called from network threads.
    /// </summary>
    internal class UnityReporter : IReporter
    {
        public void PrintNormal(Direction direction, object ident, string message, params object[] args)
        {
            Debug.Log(Line(direction, ident, message, args));
        }

        public void PrintError(Direction direction, object ident, string message, params object[] args)
        {
            Debug.LogError(Line(direction, ident, message, args));
        }

        public void PrintError(string message, params object[] args)
        {
            Debug.LogError(Line(Direction.None, null, message, args));
        }

        public void PrintEmphasized(string message, params object[] args)
        {
            Debug.Log(Line(Direction.None, null, message, args));
        }

        public void PrintException(Exception exception, string message, params object[] args)
        {
            Debug.LogError(Line(Direction.None, null, message, args) + " (" + exception.GetType().Name + ": " + exception.Message + ")");
        }

        public void PrintOscPackets(Direction direction, params OscPacket[] packets)
        {
        }

        /// <summary>
        /// Formats with Helper.Format, since some transport strings name more placeholders than
        /// their callers pass.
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
