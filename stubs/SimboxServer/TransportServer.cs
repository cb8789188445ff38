// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using Rug.Osc;

namespace SimboxServer
{
    /// <summary>
    /// The TCP side of the server. Each session gets one IPEndPoint instance that stamps every
    /// packet read from it and names it when sending (matched by reference).
    /// </summary>
    public sealed class TransportServer : ITransportPacketTransmitter
    {
        private readonly Dictionary<IPEndPoint, TcpClient> sessions = new Dictionary<IPEndPoint, TcpClient>(ReferenceEqualityComparer.Instance);
        private readonly ITransportPacketReceiver receiver;
        private readonly IClientSessionHandler sessionHandler;
        private readonly IReporter reporter;
        private TcpListener listener;

        public TransportServer(ITransportPacketReceiver receiver, IClientSessionHandler sessionHandler, IReporter reporter)
        {
            this.receiver = receiver;
            this.sessionHandler = sessionHandler;
            this.reporter = reporter;
        }

        public SimulationServerState State { get; private set; }

        public bool IsConnected
        {
            get { return this.State == SimulationServerState.Listening; }
        }

        /// <summary>
        /// Listens on the port and accepts sessions on a background thread.
        /// </summary>
        public void Start(int port)
        {
            this.listener = new TcpListener(IPAddress.Any, port);
            this.listener.Start();
            this.State = SimulationServerState.Listening;
            new Thread(this.Accept) { IsBackground = true, Name = "TransportServer" }.Start();
        }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, params OscPacket[] packet)
        {
            this.Send(null, packet);
        }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count)
        {
            this.Send(null, data, index, count);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IEnumerable<IPEndPoint> endpoints, params OscPacket[] packet)
        {
            this.Send(endpoints, packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IPEndPoint endpoint, params OscPacket[] packet)
        {
            this.Send(new[] { endpoint }, packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count, IEnumerable<IPEndPoint> endpoints)
        {
            this.Send(endpoints, data, index, count);
        }

        public void Flush()
        {
        }

        /// <summary>
        /// Sends the packets as one OSC bundle, framed as id 0, int32 length and the bundle bytes;
        /// no packets sends nothing.
        /// </summary>
        private void Send(IEnumerable<IPEndPoint> endpoints, OscPacket[] packets)
        {
            if (packets == null || packets.Length == 0)
            {
                return;
            }

            byte[] data = TransportPacketParser.FrameBundle(packets);
            this.Send(endpoints, data, 0, data.Length);
        }

        /// <summary>
        /// Writes the bytes to the sessions named by endpoints, or to all of them for null.
        /// </summary>
        private void Send(IEnumerable<IPEndPoint> endpoints, byte[] data, int index, int count)
        {
            KeyValuePair<IPEndPoint, TcpClient>[] targets;
            lock (this.sessions)
            {
                targets = this.sessions.Where(s => endpoints == null || endpoints.Any(e => ReferenceEquals(e, s.Key))).ToArray();
            }

            foreach (KeyValuePair<IPEndPoint, TcpClient> target in targets)
            {
                try
                {
                    lock (target.Value)
                    {
                        target.Value.GetStream().Write(data, index, count);
                    }
                }
                catch (Exception e)
                {
                    // Closing the socket ends the session's read thread, and so the session.
                    this.reporter.PrintError(Direction.Outgoing, target.Key, "Send failed: {0}", e.Message);
                    target.Value.Close();
                }
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = this.listener.AcceptTcpClient();
                client.NoDelay = true;
                var endpoint = (IPEndPoint)client.Client.RemoteEndPoint;
                lock (this.sessions)
                {
                    this.sessions.Add(endpoint, client);
                }

                this.reporter.PrintNormal(Direction.Incoming, endpoint, "Session started.");
                this.sessionHandler.OnSessionStarted(endpoint);
                new Thread(() => this.Read(endpoint, client)) { IsBackground = true, Name = "Session " + endpoint }.Start();
            }
        }

        private void Read(IPEndPoint endpoint, TcpClient client)
        {
            var parser = new TransportPacketParser(this.receiver);
            try
            {
                NetworkStream stream = client.GetStream();
                while (parser.ProcessSinglePacket(endpoint, stream))
                {
                }
            }
            catch (Exception e)
            {
                // An IOException only means that the client went away.
                if (!(e is IOException))
                {
                    this.reporter.PrintException(e, "Session read failed: {0}", e.Message);
                }
            }

            lock (this.sessions)
            {
                this.sessions.Remove(endpoint);
            }

            client.Close();
            this.sessionHandler.OnSessionEnded(endpoint);
            this.reporter.PrintNormal(Direction.Incoming, endpoint, "Session ended.");
        }
    }
}
