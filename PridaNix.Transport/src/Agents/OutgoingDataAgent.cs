using System.Net;
using Rug.Osc;
using PridaNix.Collections;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;

namespace PridaNix.Transport.Agents
{

    #region Outgoing Data Agent
    /// <summary>
    /// Object responsible for handling incoming OSC-commands and distribute stream write requests
    /// and similar packets.
    /// </summary>
    public class OutgoingDataAgent : System.IDisposable
    {
        private readonly OscAddressManager oscAddressManager;
        private readonly ITransportPacketTransmitter transmitter;
        private readonly PacketStatistics statistics;
        private readonly IReporter reporter;

        private LockingDictionary<ushort, TransportDataStreamTransmitter> lookup = new LockingDictionary<ushort, TransportDataStreamTransmitter>();

        #region Events and Event handlers
        /// <summary>
        /// This event occurs when an agent has added a stream
        /// </summary>
        public event OutgoingDataAgentEvent Added;
        
        /// <summary>
        /// This event occurs when the agent has removed a stream
        /// </summary>
        public event OutgoingDataAgentEvent Removed;
        
        private void WriterLookup_Added(LockingDictionary<ushort, TransportDataStreamTransmitter> collection, ushort id, TransportDataStreamTransmitter writer)
        {
            // Added is raised synchronously from DefineStream, before the new stream is returned
            // to the caller.
            if (Added == null) return;
            Added(this, id, writer);
        }

        private void WriterLookup_Removed(LockingDictionary<ushort, TransportDataStreamTransmitter> collection, ushort id, TransportDataStreamTransmitter writer)
        {
            if (Removed == null) return;
            Removed(this, id, writer);
        }
        #endregion


        #region Acessors and properties
        /// <summary>
        /// Gets the number of stream writers defined by this agent.
        /// </summary>
        public int Count { get { return lookup.Count; } }

        /// <summary>
        /// Get the identifiers of all of the writers
        /// </summary>
        public System.Collections.Generic.IEnumerable<ushort> Keys { get { return lookup.Keys; } }

        /// <summary>
        /// Get all of the writers attached to this object
        /// </summary>
        public System.Collections.Generic.IEnumerable<TransportDataStreamTransmitter> Writers { get { return lookup.Values; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance of an outgoing data agent
        /// </summary>
        /// <param name="oscAddressManager">The OSC address manager that will process the inputs for this agent.</param>
        /// <param name="transmitter">The transmitter that will be used to send packets to invididual recipiants.</param>
        /// <param name="statistics">A packet statistic object used to collect statistics for all outgoing data streams serviced by this agent</param>
        /// <param name="reporter">The reporter object used to output messages to the user</param>
        public OutgoingDataAgent(OscAddressManager oscAddressManager, ITransportPacketTransmitter transmitter, PacketStatistics statistics, IReporter reporter)
        {
            lookup.Added += WriterLookup_Added;
            lookup.Removed += WriterLookup_Removed;

            this.transmitter = transmitter;
            this.statistics = statistics;
            this.reporter = reporter;

            this.oscAddressManager = oscAddressManager;

            // The same four addresses an incoming agent uses are attached here. Each side acts
            // only on the states it owns: requests here and replies there.
            this.oscAddressManager.Attach(Commands.GetAddress(Command.ListStreams), OnListStreams);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.StreamFormat), OnStreamFormat);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.JoinStream), OnJoinStream);
            this.oscAddressManager.Attach(Commands.GetAddress(Command.LeaveStream), OnLeaveStream);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a new outgoing data stream that can be later fed data by a local software module.
        /// The stream data will be sent to remote endpoints that has registered a join stream request packet.
        /// If no endpoints has joined the stream jet, no packets are sent, and the stream can be safely filled
        /// with data even if no one is listening.
        /// </summary>
        /// <typeparam name="T">The type of data of the stream, can be one of float, sbyte, short, int, long, byte, ushort, uint, ulong.</typeparam>
        /// <param name="id">A unique stream identifier that must be unique within the remote endpoint and the local.</param>
        /// <param name="name">The name of the stream, preferables a string that is unique within the remote endpoint and the local.</param>
        /// <param name="type">Describes the primitive data type of the stream, must be matching the data type of the template parameter T</param>
        /// <param name="channelCount">Describes the channel count of the data stream, typically these are sent as tuples in the OSC Blobs.</param>
        /// <param name="maxCount">The maximum number of individual tuples in the stream, typically 1000 during calibration.</param>
        /// <param name="mode">If the stream is registered to automatically send packets once the stream holds Stream.PayloadSize elements,
        /// or the so-called AutoSend mode, or to Flush only (ManualFlush) at the user's request.</param>
        /// <returns>An IDataStream of type T, where IDataStream.Definition describes the current setup according to the specified parameters.</returns>
        public IDataStream<T> DefineStream<T>(ushort id, string name, VariableType type, int channelCount, int maxCount, TransportDataStreamTransmitMode mode) where T : struct
        {
            // The format descriptor built here is what ParseGetFormat later sends back to remote
            // hosts through writer.Stream.Format.
            var descriptor = new TransportStreamFormatDescriptor(id, type, channelCount, maxCount);
            reporter.PrintNormal(Direction.None, string.Empty, Strings.DefineStream, name, descriptor);

            var writer = new TransportDataStreamTransmitter(id, name, transmitter, statistics, mode);
            writer.CreateStream<T>(ref descriptor);
            // The writer is stored only after its stream has been created, so a join request that
            // finds this id always finds a stream with a format.
            lookup.Add(id, writer);

            // Because of the as cast, null is returned when the created stream is not a
            // DataStream<T>, for example when T does not match type.
            return writer.Stream as DataStream<T>;
        }

        /// <summary>
        /// This method disposes of this object and unattaches all of the  OSC address handlers attached to it
        /// </summary>
        public void Dispose()
        {
            // The handlers are detached before the writers are disposed, so no join request can
            // add an endpoint to a writer that is being torn down.
            oscAddressManager.Detach(Commands.GetAddress(Command.ListStreams), OnListStreams);
            oscAddressManager.Detach(Commands.GetAddress(Command.StreamFormat), OnStreamFormat);
            oscAddressManager.Detach(Commands.GetAddress(Command.JoinStream), OnJoinStream);
            oscAddressManager.Detach(Commands.GetAddress(Command.LeaveStream), OnLeaveStream);

            foreach (var writer in lookup.Values)
            {
                writer.Dispose();
            }

            lookup.Clear();
        }

        /// <summary>
        /// This method will Flush any stream targeting the specified remote endpoint.
        /// This will result in a packet dispatch if specified stream has any queued dataset.
        /// </summary>
        /// <param name="id">The unique id of the local stream.</param>
        public void Flush(ushort id)
        {
            TransportDataStreamTransmitter writer;
            if (!TryGetValue(id, out writer)) {
                // Unlike the request handlers, which answer with a failure packet, a local flush
                // for an unknown id throws.
                throw new SimboxException(SimboxExceptionType.InvalidOperation, string.Format(Strings.Error_StreamDoesNotExist, id));
            }

            // flush the stream (this will result in a packet dispatch if the stream has queued datasets
            writer.Flush();
        }


        /// <summary>
        /// Remove a client from the agent
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        public void RemoveClient(IPEndPoint endpoint)
        {
            foreach (TransportDataStreamTransmitter stream in lookup.Values)
            {
                // The endpoint is removed from every stream, so it stops receiving all data
                // without any leave reply being sent.
                stream.EndPoints.Remove(endpoint);
            }
        }

        /// <summary>
        /// Pack up the currently active streams and send them as a stream list response (packet).
        /// </summary>
        /// <param name="destination">The remote endpoint to send the packet to.</param>
        public void SendStreamList(IPEndPoint destination)
        {
            reporter.PrintNormal(Direction.Incoming, destination, Strings.Command_StreamList_Send_Request);
            // One snapshot of the streams sizes the array and fills it, so a stream defined or
            // removed meanwhile can't leave them apart.
            TransportDataStreamTransmitter[] streams = System.Linq.Enumerable.ToArray(lookup.Values);
            ListItem[] streamItems = new ListItem[streams.Length];
            
            int i = 0;
            reporter.PrintNormal(Direction.Outgoing, destination, Strings.Command_StreamList_Send_ListHeader, Count);
            foreach (TransportDataStreamTransmitter stream in streams) {
                streamItems[i] = new ListItem { ID = stream.ID, Name = stream.Name };
                reporter.PrintNormal(Direction.Outgoing, destination, Strings.Command_StreamList_ItemFormat, streamItems[i].ID, streamItems[i].Name);
                i++;
            }

            // The whole list goes out as a single success packet, not as a header packet followed
            // by separate item packets.
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, destination, Commands.StreamList.Success(streamItems));
        }


        /// <summary>
        /// Try to get a target write from the agent
        /// </summary>
        /// <param name="id">The target object id</param>
        /// <param name="writer">The returned writer if successful</param>
        /// <returns>True if the writer exists</returns>
        public bool TryGetValue(ushort id, out TransportDataStreamTransmitter writer)
        {
            return lookup.TryGetValue(id, out writer);
        }
        #endregion

        #region Private
        #region Message Handling
        
        private void OnJoinStream(OscMessage message)
        {
            ushort id;
            CommandState state;
            string error;
            Commands.JoinStream.Parse(message, out id, out state, out error);

            switch (state)
            {
                // Only requests are handled. Success and Failed replies on this shared address are
                // meant for an incoming agent.
                case CommandState.Request:
                    ParseJoinStream(message, id);
                    break;
            }
        }

        private void OnLeaveStream(OscMessage message)
        {
            ushort id;
            CommandState state;
            string error;
            Commands.LeaveStream.Parse(message, out id, out state, out error);

            switch (state)
            {
                case CommandState.Request:
                    ParseLeaveStream(message, id);
                    break;
            }
        }

        private void OnListStreams(OscMessage message)
        {
            ushort id;
            CommandState state;
            string error;

            Commands.StreamList.Parse(message, out id, out state, out error);

            switch (state) 
            {
                // The list is sent back to the endpoint that sent the request; the outgoing agent
                // never broadcasts it.
                case CommandState.Request:
                    // Packet is a request, send the stream list back
                    SendStreamList(message.Origin);
                    break;

                case CommandState.Failed:
                    reporter.PrintError(Direction.Incoming, message.Origin, Strings.Command_StreamList_Failed, error);
                    break;
            }
        }

        private void OnStreamFormat(OscMessage message)
        {
            // ID
            ushort id;

            // State
            CommandState state;

            // Error
            string error;

            Commands.StreamFormat.Parse(message, out id, out state, out error);
            
            switch (state) {
                case CommandState.Request:
                    ParseGetFormat(message, id);
                    break;
            }
        }
        #endregion

        private void ParseGetFormat(OscMessage message, ushort id)
        {
            TransportDataStreamTransmitter writer;
            if (!lookup.TryGetValue(id, out writer)) 
            {
                reporter.PrintError(Direction.Outgoing, message.Origin, Strings.Error_StreamDoesNotExist, id);
                // A failure is sent back, so the requester can log the error instead of waiting
                // for a format that will not come.
                transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.StreamFormat.Failed(id, string.Format(Strings.Error_StreamDoesNotExist, id)));
                return;
            }

            var streamFormat = writer.Stream.Format;

            if (Commands.StreamFormat.IsGet(message))
            {
                reporter.PrintNormal(Direction.Outgoing, message.Origin, Strings.Command_GetStreamFormat_ItemFormat, writer.Name, streamFormat);
                // The stream format is sent by reference as the reply, and the remote side passes
                // it to CreateDataStream.
                transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.StreamFormat.Set(ref streamFormat));

            }
            else
            {
                reporter.PrintNormal(Direction.Outgoing, message.Origin, Strings.Command_GetStreamFormat_ItemFormat, writer.Name, streamFormat);
                transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.StreamFormat.Set(ref streamFormat));
            }
        }

        private void ParseJoinStream(OscMessage message, ushort id)
        {
            TransportDataStreamTransmitter writer;
            if (!lookup.TryGetValue(id, out writer)) 
            {
                reporter.PrintError(Direction.Outgoing, message.Origin, Strings.Error_StreamDoesNotExist, id);
                // The join is refused with a failure reply, and no endpoint is registered for this
                // id.
                transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.JoinStream.Failed(id, string.Format(Strings.Error_StreamDoesNotExist, id)));
                return;
            }

            // A repeated join never adds the endpoint twice, so it receives each packet once. A
            // success reply is still sent every time.
            if (!writer.EndPoints.Contains(message.Origin))
            {
                writer.EndPoints.Add(message.Origin);
            }
            
            reporter.PrintNormal(Direction.Outgoing, message.Origin, Strings.Command_JoinStream_Request_Success, id);
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.JoinStream.Success(id));
        }

        private void ParseLeaveStream(OscMessage message, ushort id)
        {
            TransportDataStreamTransmitter writer;
            if (!lookup.TryGetValue(id, out writer)) 
            {
                reporter.PrintError(Direction.Outgoing, message.Origin, Strings.Error_StreamDoesNotExist, id);
                // As with joins, an unknown id is answered with a failure instead of being
                // ignored.
                transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.LeaveStream.Failed(id, string.Format(Strings.Error_StreamDoesNotExist, id)));
                return;
            }

            // Leaving a stream that the endpoint never joined still gets a success reply.
            if (writer.EndPoints.Contains(message.Origin))
            {
                writer.EndPoints.Remove(message.Origin);
            }
            
            reporter.PrintNormal(Direction.Outgoing, message.Origin, Strings.Command_LeaveStream_Request_Success, id);
            transmitter.Transmit(TransportPacketPriority.Critical, statistics, message.Origin, Commands.LeaveStream.Success(id));
        }
        #endregion
    }
    #endregion
}
