using System;

using Rug.Osc;

namespace PridaNix
{
    /// <summary>
    /// Which way the reported traffic went; None for local events.
    /// </summary>
    public enum Direction
    {
        None,
        Incoming,
        Outgoing
    }

    /// <summary>
    /// Where the transport writes its log. ident names the peer (an endpoint or a literal);
    /// message is a format string for args, and may name more placeholders than args holds.
    /// </summary>
    public interface IReporter
    {
        void PrintNormal(Direction direction, object ident, string message, params object[] args);
        void PrintError(Direction direction, object ident, string message, params object[] args);
        void PrintError(string message, params object[] args);
        void PrintEmphasized(string message, params object[] args);
        void PrintException(Exception exception, string message, params object[] args);
        void PrintOscPackets(Direction direction, params OscPacket[] packets);
    }
}
