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
            Debug.Log(Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(Direction direction, object ident, string message, params object[] args)
        {
            Debug.LogError(Helper.FormatLine(direction, ident, message, args));
        }

        public void PrintError(string message, params object[] args)
        {
            Debug.LogError(Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintEmphasized(string message, params object[] args)
        {
            Debug.Log(Helper.FormatLine(Direction.None, null, message, args));
        }

        public void PrintException(Exception exception, string message, params object[] args)
        {
            Debug.LogError(Helper.FormatLine(Direction.None, null, message, args) + " (" + exception.GetType().Name + ": " + exception.Message + ")");
        }

        public void PrintOscPackets(Direction direction, params OscPacket[] packets)
        {
        }
    }
}
