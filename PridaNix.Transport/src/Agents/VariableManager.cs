/*
 * Serves a set of variables over OSC. Each variable added to Variables gets a handler on its own
 * address, so incoming messages there overwrite its value. Its Changed event queues it for
 * broadcast. Queued variables go out together only when Flush is called. A ListVariables request
 * from a peer is answered to that peer alone, first with the list bundle and then with each
 * variable's current value.
 */
using System;
using System.Collections.Generic;
using System.Net;

using PridaNix.Collections;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Variables;
using Rug.Osc;

namespace PridaNix.Transport.Agents
{
    public sealed class VariableManager 
    {
        readonly OscAddressManager osc;
        /// <summary>
        /// Holds the variables changed locally since the last Flush, each held once however often
        /// it changed.
        /// </summary>
        readonly List<IVariable> changedVariable = new List<IVariable>(128);
        readonly IReporter reporter;
        readonly PacketStatistics statistics;
        readonly ITransportPacketTransmitter transmitter;
        /// <summary>
        /// Flush reuses this buffer instead of allocating one each call, and clears it before
        /// filling it.
        /// </summary>
        readonly List<OscPacket> variablePackets = new List<OscPacket>(128);

        public readonly VariableCollection Variables = new VariableCollection();
        
        public VariableManager(OscAddressManager oscManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter)
        {
            osc = oscManager;
            this.transmitter = transmitter;
            this.reporter = reporter;
            this.statistics = statistics;

            // Only ListVariables is attached here; per-variable addresses are attached as
            // variables are added to the collection.
            oscManager.Attach(Commands.GetAddress(Command.ListVariables), OnListVariables);

            Variables.Added += Variables_Added;
            Variables.Removed += Variables_Removed;
        }

        public void Dispose()
        {
            osc.Detach(Commands.GetAddress(Command.ListVariables), OnListVariables);
            Variables.Clear();
        }
        
        public void Flush()
        {
            variablePackets.Clear();

            // Values are read at flush time, so a variable changed from 1 to 2 to 3 between
            // flushes is sent once, as 3.
            foreach (IVariable v in changedVariable) variablePackets.Add(v.ToMessage());
            changedVariable.Clear();

            transmitter.Broadcast(TransportPacketPriority.Important, statistics, variablePackets.ToArray());
        }

        void OnListVariables(OscMessage message)
        {
            ushort id;
            CommandState state;
            string name;

            Commands.VariableList.Parse(message, out id, out state, out name);

            // Only a Request gets a reply, sent to the message's origin; every other state of the
            // command is ignored.
            if (state == CommandState.Request) SendVariableList(message.Origin);
        }

        void OnVariableChanging(OscMessage message)
        {
            IVariable variable;
            // A message for an address with no registered variable is dropped without being
            // logged.
            if (Variables.TryGetValue(VariableName.GetName(message.Address), out variable) == false) return;

            reporter.PrintOscPackets(Direction.Incoming, message);
            variable.FromMessage(message);
        }

        void SendVariableList(IPEndPoint destination)
        {
            reporter.PrintNormal(Direction.Outgoing, destination, Strings.Command_VariableList_Request);
            reporter.PrintNormal(Direction.Outgoing, destination, Strings.Command_VariableList_Send_ListHeader, Variables.Count);

            List<OscMessage> list = new List<OscMessage>();
            foreach (IVariable v in Variables.Values)
            {
                reporter.PrintNormal(Direction.Outgoing, destination, Strings.Command_VariableList_ListItem, v.Name.Address, v.Name.Name, v.VariableType);
                list.Add(v.ToMessage());
            }

            // The list bundle goes first, with a Success header carrying the count and then one
            // item per variable. The value messages follow in a separate transmit.
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, destination, Commands.VariableList.Success(Variables));
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, destination, list.ToArray());
        }

        void Variable_Changed(IVariable variable, VariableChangeSource changeType)
        {
            // Remote changes are not queued, so only changes marked Local are broadcast at the
            // next Flush.
            if (changeType == VariableChangeSource.Remote) return;
            if (!changedVariable.Contains(variable)) changedVariable.Add(variable);
        }

        void Variables_Added(LockingDictionary<VariableName, IVariable> collection, VariableName key, IVariable value)
        {
            // The address handler is attached here and detached in Variables_Removed. It therefore
            // lives exactly as long as the variable stays in the collection.
            osc.Attach(key.Address, OnVariableChanging);
            value.Changed += Variable_Changed;
        }

        void Variables_Removed(LockingDictionary<VariableName, IVariable> collection, VariableName key, IVariable value)
        {
            value.Changed -= Variable_Changed;
            osc.Detach(key.Address, OnVariableChanging);
        }
    }
}
