/*
 * Mirrors a remote variable set. A ListVariables reply rebuilds Variables: it clears the set on
 * the header and adds one variable per list item. Each added variable gets a handler on its
 * address, so incoming value messages update it. Its ValueChanged and DesiredValueChanged events
 * are also hooked. Local changes to either value are broadcast at once as single messages, with no
 * Flush batching, while changes marked Remote are not sent back. RequestVariableList starts the
 * exchange, aimed at one endpoint or at all peers.
 */
using System;
using System.Net;

using PridaNix.Collections;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Variables;
using Rug.Osc;

namespace PridaNix.Transport.Agents
{
    public sealed class VariablePortal : IDisposable
    {
        readonly OscAddressManager osc;
        readonly IReporter reporter;
        readonly PacketStatistics statistics;
        readonly ITransportPacketTransmitter transmitter;

        public readonly VariableCollection Variables = new VariableCollection();
        
        public VariablePortal(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter)
        {
            osc = oscManager;
            this.transmitter = transmitter;
            this.reporter = reporter;
            this.statistics = statistics;

            osc.Attach(Commands.GetAddress(Command.ListVariables), OnListVariables);

            Variables.Added += Variables_Added;
            Variables.Removed += Variables_Removed;
        }

        public void Dispose()
        {
            osc.Detach(Commands.GetAddress(Command.ListVariables), OnListVariables);
            Variables.Clear();
        }
        
        /// <summary>
        /// Asks one endpoint for its variables; the answer arrives later through OnListVariables.
        /// </summary>
        public void RequestVariableList(IPEndPoint endpoint)
        {
            reporter.PrintNormal(Direction.Outgoing, endpoint, Strings.Command_VariableList_Request);
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, endpoint, Commands.VariableList.Request());
        }

        /// <summary>
        /// Every peer that answers this broadcast sends its own list, and each header clears
        /// Variables. The last list handled is therefore the one kept.
        /// </summary>
        public void RequestVariableList()
        {
            reporter.PrintNormal(Direction.Outgoing, Strings.Literal_Broadcast, Strings.Command_VariableList_Request);
            transmitter.Broadcast(TransportPacketPriority.Critical, statistics, Commands.VariableList.Request());
        }

        void OnListVariables(OscMessage message)
        {
            ushort id;
            CommandState state;
            string name;
            Commands.VariableList.Parse(message, out id, out state, out name);

            // A variable list's header uses the Success state, not ListHeader, so Success is the
            // branch that reads the count. ListHeader and Request messages do nothing here.
            switch (state)
            {
                // For a failure, name holds the error text, which Parse takes from the message's
                // first string value.
                case CommandState.Failed:
                    reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_VariableList_Failed, name);
                    break;
                case CommandState.ListHeader:
                    break;
                case CommandState.ListItem:
                    ParseVariableListItem(message);
                    break;
                case CommandState.Request:
                    break;
                case CommandState.Success:
                    ParseVariableListHeader(message, out id, out state);
                    break;
            }
        }

        void OnVariableChanging(OscMessage message)
        {
            IVariable variable;
            if (Variables.TryGetValue(VariableName.GetName(message.Address), out variable) == false) return;

            reporter.PrintOscPackets(Direction.Incoming, message);
            variable.FromMessage(message);
        }

        void ParseVariableListHeader(OscMessage message, out ushort id, out CommandState state)
        {
            int variableCount;
            Commands.VariableList.ParseHeader(message, out id, out state, out variableCount);

            // Clearing here means the header must be handled before its items, which is the order
            // the reply bundle puts them in. Items handled earlier would be wiped.
            Variables.Clear();

            reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_VariableList_ListHeader, variableCount);
        }

        void ParseVariableListItem(OscMessage message)
        {
            ushort id;
            string variableAddress, variableName;
            VariableType type;

            // Address, name and type come from the item's third, fourth and fifth values, after
            // the state and id.
            Commands.VariableList.ParseListItem(message, out id, out variableAddress, out variableName, out type);
            // The variable is keyed by the address its values travel on.
            Variables.Add(VariableName.GetName(variableAddress), type, false);

            reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_VariableList_ListItem, variableName, variableAddress, type);
        }

        void Variable_DesiredValueChanged(IVariable variable, VariableChangeSource changeType)
        {
            // Only Local changes are broadcast, so a change marked as coming from the network is
            // not sent straight back out.
            if (changeType == VariableChangeSource.Remote) return;

            OscMessage message = variable.ToMessage();

            reporter.PrintOscPackets(Direction.Outgoing, message);
            transmitter.Broadcast(TransportPacketPriority.Important, statistics, message);
        }

        void Variable_ValueChanged(IVariable variable, VariableChangeSource changeType)
        {
            if (changeType == VariableChangeSource.Remote) return;

            // A change to either the value or the desired value sends the same whole-variable
            // ToMessage output.
            OscMessage message = variable.ToMessage();

            reporter.PrintOscPackets(Direction.Outgoing, message);
            transmitter.Broadcast(TransportPacketPriority.Important, statistics, message);
        }

        void Variables_Added(LockingDictionary<VariableName, IVariable> collection, VariableName key, IVariable value)
        {
            // Unlike VariableManager, the portal hooks ValueChanged and DesiredValueChanged
            // separately instead of Changed. Variables_Removed drops both subscriptions and the
            // address handler.
            osc.Attach(key.Address, OnVariableChanging);
            value.ValueChanged += Variable_ValueChanged;
            value.DesiredValueChanged += Variable_DesiredValueChanged;
        }

        void Variables_Removed(LockingDictionary<VariableName, IVariable> collection, VariableName key, IVariable value)
        {
            value.ValueChanged -= Variable_ValueChanged;
            value.DesiredValueChanged -= Variable_DesiredValueChanged;
            osc.Detach(key.Address, OnVariableChanging);
        }
    }
}
