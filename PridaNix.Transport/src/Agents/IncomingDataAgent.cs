using System.Net;
using Rug.Osc;
using PridaNix.Collections;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;

namespace PridaNix.Transport.Agents
{
    #region Incoming Data Agent
    /// <summary>
    /// This is a helper class used to process incoming data streams and move them into the local
    /// data stream managers
    /// </summary>
    public abstract class IncomingDataAgent : System.IDisposable
    {
        #region Events and Event Handlers
        /// <summary>
        /// This event occurs when an agent has added a stream
        /// </summary>
        public event IncomingDataAgentEvent Added;

        /// <summary>
        /// This event occurs when the agent has removed a stream
        /// </summary>
        public event IncomingDataAgentEvent Removed;

        private void ReaderLookup_Added(LockingDictionary<ushort, TransportDataStreamReceiver> collection, ushort id, TransportDataStreamReceiver reader)
        {
            // Added is raised on whatever thread adds to the lookup, which here is the OSC message
            // handler.
            if (Added == null) return;
            Added(this, id, reader);
        }

        private void ReaderLookup_Removed(LockingDictionary<ushort, TransportDataStreamReceiver> collection, ushort id, TransportDataStreamReceiver reader)
        {
            if (Removed == null) return;
            Removed(this, id, reader);
        } 
        #endregion

        #region Vars
        private readonly LockingDictionary<ushort, TransportDataStreamReceiver> lookup = new LockingDictionary<ushort, TransportDataStreamReceiver>();

        /// <summary>
        /// The remote endpoint this agent lives on, it can be null
        /// </summary>
        public readonly IPEndPoint Origin;

        
        private readonly OscAddressManager oscAddressManager;

        private readonly IReporter reporter;
        
        private readonly PacketStatistics statistics;

        private readonly ITransportPacketTransmitter transmitter;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct an instance of the IncomingDataAgent this is an abstract type, you will need to extend it to 
        /// create a type that will create the correct data stream implementation
        /// </summary>
        /// <param name="origin">The origin endpoint, if this is null it will live on any address</param>
        /// <param name="transmitter">The packet tranmitter used to trasmit packets as required</param>
        /// <param name="statistics">The statistics object used to gather network information</param>
        /// <param name="reporter">The reporter object used to output reads</param>
        /// <param name="oscAddressManager">An shared instance of the OSC address space manager, this will prevent multiple manager allocations and will speed everything up a bit</param>
        public IncomingDataAgent(OscAddressManager oscAddressManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter, IPEndPoint origin = null)
        {
            // The handlers are subscribed in the constructor, before any reader can be added, so
            // Added and Removed are raised for every reader.
            lookup.Added +=  ReaderLookup_Added;
            lookup.Removed += ReaderLookup_Removed;

            this.transmitter = transmitter;
            this.statistics = statistics;
            this.reporter = reporter;
            Origin = origin;

            this.oscAddressManager = oscAddressManager;

            // The address manager holds these handlers, which keeps the agent reachable and
            // answering until Dispose detaches them.
            this.oscAddressManager.Attach(Commands.GetAddress(Command.ListStreams), OnListStreams);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.StreamFormat), OnStreamFormat);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.JoinStream), OnJoinStream);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.LeaveStream), OnLeaveStream);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the number of valid readers on this incoming data agent
        /// </summary>
        public int Count { get { return lookup.Count; } }

        /// <summary>
        /// Get the ids of all of the readers
        /// </summary>
        public System.Collections.Generic.IEnumerable<ushort> Keys { get { return lookup.Keys; } }

        /// <summary>
        /// Returns all of the valid readers on this incoming data agent, use thiss carefully it exposes the internal lookup structure
        /// so you can edit the object returned
        /// </summary>
        public System.Collections.Generic.IEnumerable<TransportDataStreamReceiver> Readers { get { return lookup.Values; } }
        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Call this method to clear the incoming data agent of everything and dispose of all of the readers attached to 
        /// this agent
        /// </summary>
        public void Clear()
        {
            // Each reader is disposed while it is still in the lookup; the lookup is emptied only
            // after every reader has been disposed.
            foreach (var reader in lookup.Values)
            {
                reader.Dispose();
            }

            lookup.Clear();
        }

        /// <summary>
        /// Dispose of the data agent, this removes the OSC address space handlers and clear everything
        /// </summary>
        public void Dispose()
        {
            // The handlers are detached before Clear, so no further list or format message is
            // dispatched to this agent while its readers are being disposed.
            oscAddressManager.Detach(Commands.GetAddress(Command.ListStreams), OnListStreams);
            oscAddressManager.Detach(Commands.GetAddress(Command.StreamFormat), OnStreamFormat);
            oscAddressManager.Detach(Commands.GetAddress(Command.JoinStream), OnJoinStream);
            oscAddressManager.Detach(Commands.GetAddress(Command.LeaveStream), OnLeaveStream);

            Clear();
        }
        
        /// <summary>
        /// Attemps to create a stream using the local id, probably best to use the same ids as the remote host.
        /// The data stream created will be managed by this data agent
        /// </summary>
        /// <param name="id"></param>
        public void JoinStream(ushort id)
        {
            TransportDataStreamReceiver reader;
            // An unknown id is only logged; no exception is thrown and nothing is sent.
            if (!TryGetValue(id, out reader)) {
                reporter.PrintError(Strings.Command_JoinStream_Error_NoStream, id);
                return;
            }

            reporter.PrintNormal(Direction.Outgoing, reader.Origin, Strings.Command_JoinStream_Request, id);
            // The request goes to the endpoint that listed the stream (reader.Origin), which may
            // differ from this agent's Origin when Origin is null.
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, reader.Origin, Commands.JoinStream.Request(id));
        }

        /// <summary>
        /// Attempts to remove a stream from the agent with the associated id
        /// </summary>
        /// <param name="id"></param>
        public void LeaveStream(ushort id)
        {
            TransportDataStreamReceiver reader;
            // This follows the same rule as JoinStream: a missing reader is logged and nothing is
            // transmitted.
            if (!TryGetValue(id, out reader)) {
                reporter.PrintError(Direction.Outgoing, string.Empty, Strings.Command_LeaveStream_Error_NoStream, id);
                return;
            }

            reporter.PrintNormal(Direction.Outgoing, reader.Origin, Strings.Command_LeaveStream_Request, id);
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, reader.Origin, Commands.LeaveStream.Request(id));
        }

        /// <summary>
        /// Processes an incoming data packet containing the busy payload which is transported via an OSC blob. This method
        /// locates the correct read stream and reads the bytes which is then used to populate the stream.
        /// </summary>
        /// <param name="origin">The origin that hosts the stream</param>
        /// <param name="id">The id of the stream that the data is destined for</param>
        /// <param name="data">The byte array containing the packed data for this stream</param>
        /// <param name="index">The index into the byte array that points to the start of the stream data</param>
        /// <param name="length">The length en bytes of the stream data</param>
        public void OnDataPacket(IPEndPoint origin, ushort id, byte[] data, int index, int length)
        {
            var offset = index;
            
            TransportDataStreamReceiver reader;
            if (!lookup.TryGetValue(id, out reader)) {
                reporter.PrintError(Direction.Incoming, origin, Strings.OnDataPacket_UnknownStream, Helper.GetMemStringFromBytes(length, 4, true), id);
                return;
            }

            // The receiver was created from a list item, but its format reply has not been
            // processed yet, so there is no stream to read into.
            if (reader.Stream == null) {
                reporter.PrintError(Direction.Incoming, origin, Strings.OnDataPacket_UnknownStreamFormat, Helper.GetMemStringFromBytes(length, 4, true), id, reader.Name);
                return;
            }
            
            // Reading starts at index. length is only used for the log messages above, so the
            // reader itself decides how many bytes it consumes.
            reader.Read(data, ref offset);
        }

        /// <summary>
        /// This method constructs and transmits a stream request request packet that forces
        /// a remote host to respond with a stream list response packet
        /// </summary>
        public void RequestStreamList()
        {
            // With no Origin the agent serves any endpoint, so the list request is broadcast and
            // every host that answers may add readers.
            if (Origin == null) {
                reporter.PrintNormal(Direction.Outgoing, Strings.Literal_Broadcast, Strings.Command_StreamListRequest);
                transmitter.Broadcast(TransportPacketPriority.Critical, statistics, Commands.StreamList.Request());
                return;
            }
            
            reporter.PrintNormal(Direction.Outgoing, Origin, Strings.Command_StreamListRequest);
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, Origin, Commands.StreamList.Request());
        }

        /// <summary>
        /// Locate the target reader
        /// </summary>
        /// <param name="id">The local id of the reader</param>
        /// <param name="reader">A data stream receiver object that was located</param>
        /// <returns>True if the target reader was located</returns>
        public bool TryGetValue(ushort id, out TransportDataStreamReceiver reader)
        {
            return lookup.TryGetValue(id, out reader);
        }
        #endregion

        #region Protected

        /// <summary>
        /// This abstract method will need to be extended so that it can create
        /// the correct data stream implementation for the remote data stream
        /// </summary>
        /// <param name="receiver">The reader object that was created to read data from the transport layer</param>
        /// <param name="descriptor">The stream format descriptor that was obtained from the remote host</param>
        protected abstract void CreateDataStream(TransportDataStreamReceiver receiver, ref TransportStreamFormatDescriptor descriptor);
        #endregion

        #region Private

        #region Command, event and event handlers

        private void OnListStreams(OscMessage message)
        {
            // this doesn't live or the correct origin, it is a different endpoint, leave
            if (Origin != null && !Origin.Equals(message.Origin)) return;
            
            ushort id;
            CommandState state;
            string error;
            Commands.StreamList.Parse(message, out id, out state, out error);

            switch (state) {
                    case CommandState.Failed:
                        reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_StreamList_Failed, error);
                        break;

                    case CommandState.ListHeader:
                        // The header carries the number of items that follow; it is only logged,
                        // and nothing checks it against the items that arrive.
                        ParseListHeader(message, out id, out state);
                        break;

                    case CommandState.ListItem:
                        ParseListItem(message, out id);
                        break;
            }
        }

        private void ParseListHeader(OscMessage message, out ushort id, out CommandState state)
        {
            int count;
            Commands.StreamList.ParseHeader(message, out id, out state, out count);

            // A new list header always disposes and drops every known reader before the items
            // arrive, so each list replaces the previous one instead of merging into it.
            Clear();

            reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_StreamList_Header, count);
        }

        private void ParseListItem(OscMessage message, out ushort id)
        {
            string name;
            Commands.StreamList.ParseListItem(message, out id, out name);

            // A repeated item keeps the existing reader and its stream, but the format is still
            // requested again. The later reply then calls CreateDataStream a second time for the
            // same reader.
            if (!lookup.ContainsKey(id)) {
                lookup.Add(id, new TransportDataStreamReceiver(id, name, message.Origin, statistics));
            }

            reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_StreamList_ItemFormat, id, name);
            // Every listed item triggers a format request. The reply runs through OnStreamFormat,
            // ParseStreamFormat, CreateDataStream and JoinStream, so one stream list request ends
            // in joined streams without any further call.
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.StreamFormat.Get(id));
        }

        private void OnStreamFormat(OscMessage message)
        {
            // this doesn't live or the correct origin, it is a different endpoint, leave
            if (Origin != null && !Origin.Equals(message.Origin)) return;

            ushort id;
            CommandState state;
            string error;

            Commands.StreamFormat.Parse(message, out id, out state, out error);

            switch (state)
            {
                case CommandState.Failed:
                    reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_StreamFormat_Failed, error);
                    return;

                // Request states on this address are not handled here. Format requests are
                // answered by an agent that serves the local streams on the same address.
                case CommandState.Success:
                    ParseStreamFormat(message, out state, out error);
                    break;
            }
        }

        private void ParseStreamFormat(OscMessage message, out CommandState state, out string error)
        {
            TransportStreamFormatDescriptor descriptor;
            Commands.StreamFormat.ParseDescriptor(message, out descriptor, out state, out error);

            // A format reply for an id that is not in the lookup is dropped without a log entry.
            // This happens, for example, when a newer list header has already cleared the readers.
            if (!lookup.ContainsKey(descriptor.ID)) return;

            var reader = lookup[descriptor.ID];

            reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_StreamFormat_Set, descriptor.ID, descriptor.Type, descriptor.ChannelCount, descriptor.MaxCount, descriptor.MaxSizeInBytes, reader.Name);
            // The subclass must assign reader.Stream here; until it does, OnDataPacket drops every
            // packet for this id as having an unknown format.
            CreateDataStream(reader, ref descriptor);

            // The join is sent only after the local stream exists, so data the remote host starts
            // sending after accepting the join already has somewhere to go.
            JoinStream(descriptor.ID);
        }

        private void OnJoinStream(OscMessage message)
        {
            // this doesn't live or the correct origin, it is a different endpoint, leave
            if (Origin != null && !Origin.Equals(message.Origin)) return;

            ushort id;
            CommandState state;
            string error;

            Commands.JoinStream.Parse(message, out id, out state, out error);

            // Join and leave replies are only logged; the local reader and its stream stay as they
            // are either way.
            switch (state) {
                case CommandState.Failed:
                    reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_JoinStream_Failed, id, error);
                    return;

                case CommandState.Success:
                    reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_JoinStream_Success, id);
                    break;
            }
        }

        private void OnLeaveStream(OscMessage message)
        {
            // this doesn't live or the correct origin, it is a different endpoint, leave
            if (Origin != null && !Origin.Equals(message.Origin)) return;

            ushort id;
            CommandState state;
            string error;

            Commands.LeaveStream.Parse(message, out id, out state, out error);

            switch (state) {
                case CommandState.Failed:
                    reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_LeaveStream_Failed, id, error);
                    return;

                case CommandState.Success:
                    reporter.PrintNormal(Direction.Incoming, message.Origin, Strings.Command_LeaveStream_Success, id);
                    break;
            }
        }
        
        #endregion

        #endregion

        #endregion
    }
    #endregion
}
