using System.Collections.Generic;

using Rug.Osc;

using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;

namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// Explicit zero anchors the numbering; new commands belong at the end so existing values stay
    /// unchanged.
    /// </summary>
    public enum Command
    {
        ApiVersion = 0,
        ListStreams,
        StreamFormat,
        JoinStream,
        LeaveStream,
        DestroyStream,
        ListVariables
    }

    /// <summary>
    /// Stored as a byte, so at most 256 states fit.
    /// </summary>
    public enum CommandState : byte
    {
        Request = 0,
        Success,
        Failed,
        ListHeader,
        ListItem
    }

    /// <summary>
    /// Builds and parses the command messages. Each Command has one address; every message
    /// carries (int)CommandState and the stream or item id first, then the command's own values.
    /// A list reply is one bundle: a header (ListHeader for streams, Success for variables) with
    /// the count, then one ListItem message per entry.
    /// </summary>
    public static class Commands
    {
        public static readonly StreamListCommand StreamList = new StreamListCommand();
        public static readonly StreamFormatCommand StreamFormat = new StreamFormatCommand();
        public static readonly CommandDefinition JoinStream = new CommandDefinition(Command.JoinStream);
        public static readonly CommandDefinition LeaveStream = new CommandDefinition(Command.LeaveStream);
        public static readonly VariableListCommand VariableList = new VariableListCommand();

        public static string GetAddress(Command command)
        {
            return "/" + command;
        }

        /// <summary>
        /// The messages that every command shares: a request, a success and a failure with its
        /// error text.
        /// </summary>
        public class CommandDefinition
        {
            public readonly string Address;

            public CommandDefinition(Command command)
            {
                Address = GetAddress(command);
            }

            public OscMessage Request(ushort id = 0)
            {
                return Message(CommandState.Request, id);
            }

            public OscMessage Success(ushort id)
            {
                return Message(CommandState.Success, id);
            }

            public OscMessage Failed(ushort id, string error)
            {
                return Message(CommandState.Failed, id, error);
            }

            /// <summary>
            /// Reads the state and id of any message of this command; text is its first string
            /// value (the error of a failure, the name of a list item), or null.
            /// </summary>
            public void Parse(OscMessage message, out ushort id, out CommandState state, out string text)
            {
                state = (CommandState)(int)message[0];
                id = (ushort)(int)message[1];
                text = message.Count > 2 ? message[2] as string : null;
            }

            /// <summary>
            /// Reads a list header: its state and the number of items that follow.
            /// </summary>
            public void ParseHeader(OscMessage message, out ushort id, out CommandState state, out int count)
            {
                string text;
                Parse(message, out id, out state, out text);
                count = (int)message[2];
            }

            protected OscMessage Message(CommandState state, ushort id, params object[] values)
            {
                var args = new object[values.Length + 2];
                args[0] = (int)state;
                args[1] = (int)id;
                values.CopyTo(args, 2);
                return new OscMessage(Address, args);
            }
        }

        public sealed class StreamListCommand : CommandDefinition
        {
            public StreamListCommand()
                : base(Command.ListStreams)
            {
            }

            public OscBundle Success(ListItem[] items)
            {
                var packets = new OscPacket[items.Length + 1];
                packets[0] = Message(CommandState.ListHeader, 0, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    packets[i + 1] = Message(CommandState.ListItem, items[i].ID, items[i].Name);
                }

                return new OscBundle(packets);
            }

            public void ParseListItem(OscMessage message, out ushort id, out string name)
            {
                CommandState state;
                Parse(message, out id, out state, out name);
            }
        }

        public sealed class StreamFormatCommand : CommandDefinition
        {
            public StreamFormatCommand()
                : base(Command.StreamFormat)
            {
            }

            public OscMessage Get(ushort id)
            {
                return Request(id);
            }

            /// <summary>
            /// The format reply: the descriptor's type, channel count and max count after its id.
            /// </summary>
            public OscMessage Set(ref TransportStreamFormatDescriptor descriptor)
            {
                return Message(CommandState.Success, descriptor.ID, (int)descriptor.Type, descriptor.ChannelCount, descriptor.MaxCount);
            }

            /// <summary>
            /// A request that carries no descriptor asks for the format.
            /// </summary>
            public bool IsGet(OscMessage message)
            {
                return (CommandState)(int)message[0] == CommandState.Request && message.Count == 2;
            }

            public void ParseDescriptor(OscMessage message, out TransportStreamFormatDescriptor descriptor, out CommandState state, out string error)
            {
                ushort id;
                Parse(message, out id, out state, out error);
                descriptor = state == CommandState.Failed
                    ? new TransportStreamFormatDescriptor(id, VariableType.Unknown, 0, 0)
                    : new TransportStreamFormatDescriptor(id, (VariableType)(int)message[2], (int)message[3], (int)message[4]);
            }
        }

        public sealed class VariableListCommand : CommandDefinition
        {
            public VariableListCommand()
                : base(Command.ListVariables)
            {
            }

            public OscBundle Success(VariableCollection variables)
            {
                var items = new List<IVariable>(variables.Values);
                var packets = new OscPacket[items.Count + 1];
                packets[0] = Message(CommandState.Success, 0, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    packets[i + 1] = Message(CommandState.ListItem, (ushort)i, items[i].Name.Address, items[i].Name.Name, (int)items[i].VariableType);
                }

                return new OscBundle(packets);
            }

            public void ParseListItem(OscMessage message, out ushort id, out string address, out string name, out VariableType type)
            {
                CommandState state;
                Parse(message, out id, out state, out address);
                name = (string)message[3];
                type = (VariableType)(int)message[4];
            }
        }
    }
}
