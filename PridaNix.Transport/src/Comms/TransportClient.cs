/*
 * Connects over TCP and runs a background thread that parses incoming packets into the receiver,
 * while sends are framed as one bundle or written as raw bytes under a lock. AttachReceiver must
 * be called before Start, which refuses to run without a receiver. State goes from Connecting to
 * Connected, then to ForcedDisconnection when the read loop ends on its own, or to Disconnecting
 * and then NotConnected through Dispose. Priority and statistics arguments are ignored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using PridaNix.Transport.Agents;
using Rug.Osc;

namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// A TCP connection to one server. Packets it reads go to the attached receiver on a
    /// background thread, all stamped with one IPEndPoint for the session; everything it sends
    /// goes to that server, whatever endpoints the caller names.
    /// </summary>
    public sealed class TransportClient : ITransportPacketTransmitter, IDisposable
    {
        private readonly IPAddress address;
        private readonly int port;
        private readonly IReporter reporter;
        /// <summary>
        /// Serialises writes so that bytes from sends on different threads do not interleave on the
        /// stream.
        /// </summary>
        private readonly object writeLock = new object();

        private ITransportPacketReceiver receiver;
        private TcpClient tcpClient;
        private NetworkStream stream;
        private Thread readThread;
        /// <summary>
        /// Set in the constructor so errors before the first connection have an endpoint to report,
        /// and replaced on each successful Start.
        /// </summary>
        private IPEndPoint remoteEndPoint;

        /// <summary>
        /// Raised once the socket is connected, before any packet is read.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Raised when a start fails or the connection ends, on either side.
        /// </summary>
        public event EventHandler Disconnected;

        public SimulationClientState State { get; private set; }

        public bool IsConnected
        {
            get { return State == SimulationClientState.Connected; }
        }

        public TransportClient(IPAddress address, int port, IReporter reporter)
        {
            this.address = address;
            this.port = port;
            this.reporter = reporter;
            this.remoteEndPoint = new IPEndPoint(address, port);
        }

        public void AttachReceiver(ITransportPacketReceiver receiver)
        {
            // Only one receiver is kept; a second attach is reported and ignored.
            if (this.receiver != null)
            {
                reporter.PrintError(Strings.TcpTransportClient_PacketReceiverAlreadyAttached, remoteEndPoint);
                return;
            }

            this.receiver = receiver;
        }

        /// <summary>
        /// Connects and starts reading. A failure is reported and ends in Disconnected.
        /// </summary>
        public void Start()
        {
            // Only the Connected state is refused; in any other state a new TcpClient is created
            // and connected.
            if (IsConnected)
            {
                reporter.PrintError(Strings.TcpTransportClient_AlreadyConnected);
                return;
            }

            if (receiver == null)
            {
                reporter.PrintError(Strings.TcpTransportClient_PacketReceiverNotAttached, remoteEndPoint);
                return;
            }

            State = SimulationClientState.Connecting;
            reporter.PrintNormal(Direction.Outgoing, remoteEndPoint, Strings.TcpTransportClient_ConnectAttempt, address, port);

            try
            {
                // The socket takes the target's address family so IPv6 addresses connect. NoDelay
                // sends small bundles without waiting to batch them. Connect blocks the calling
                // thread until it succeeds or throws.
                tcpClient = new TcpClient(address.AddressFamily) { NoDelay = true };
                tcpClient.Connect(address, port);
                stream = tcpClient.GetStream();
            }
            catch (Exception e)
            {
                reporter.PrintException(e, Strings.TcpTransportClient_Exception_CouldNotStart, e.Message);
                // Disconnected is raised even though Connected never was, so listeners see every
                // attempt end.
                State = SimulationClientState.NotConnected;
                if (Disconnected != null)
                {
                    Disconnected(this, EventArgs.Empty);
                }

                return;
            }

            // A new endpoint instance per session, so agents tell the sessions apart.
            remoteEndPoint = new IPEndPoint(address, port);
            // State becomes Connected before the event, so handlers that send at once are not
            // dropped by Send's IsConnected check.
            State = SimulationClientState.Connected;
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }

            readThread = new Thread(Read) { IsBackground = true, Name = "TransportClient " + remoteEndPoint };
            readThread.Start();
        }

        public void Dispose()
        {
            if (tcpClient == null)
            {
                return;
            }

            // Leaving Connected before Close lets the read thread tell a local close from a remote
            // one: it neither reports the resulting exception nor marks a forced disconnection.
            State = SimulationClientState.Disconnecting;
            tcpClient.Close();

            // Join waits for the read thread to raise Disconnected. It is skipped on the read
            // thread itself, which would otherwise wait on itself forever.
            if (readThread != null && readThread != Thread.CurrentThread)
            {
                readThread.Join();
            }

            tcpClient = null;
            State = SimulationClientState.NotConnected;
        }

        #region ITransportPacketTransmitter

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Broadcast(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count)
        {
            Send(data, index, count);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IEnumerable<IPEndPoint> endpoints, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, IPEndPoint endpoint, params OscPacket[] packet)
        {
            Send(packet);
        }

        public void Transmit(TransportPacketPriority priority, PacketStatistics statistics, byte[] data, int index, int count, IEnumerable<IPEndPoint> endpoints)
        {
            Send(data, index, count);
        }

        /// <summary>
        /// Writes go straight to the NetworkStream, so nothing is held back to flush.
        /// </summary>
        public void Flush()
        {
        }

        #endregion

        /// <summary>
        /// Sends the packets as one bundle; no packets sends nothing.
        /// </summary>
        private void Send(OscPacket[] packets)
        {
            if (packets.Length == 0)
            {
                return;
            }

            byte[] data = TransportPacketParser.FrameBundle(packets);
            Send(data, 0, data.Length);
        }

        private void Send(byte[] data, int index, int count)
        {
            // Sends made while not connected are dropped without a report.
            if (!IsConnected)
            {
                return;
            }

            try
            {
                lock (writeLock)
                {
                    stream.Write(data, index, count);
                }
            }
            catch (Exception e)
            {
                // A failed write is reported but does not change State; losing the connection is
                // left for the read loop to notice.
                reporter.PrintException(e, Strings.ClientSession_Exception_Send_General, e.Message);
            }
        }

        private void Read()
        {
            var parser = new TransportPacketParser(receiver);

            try
            {
                // Reads until ProcessSinglePacket returns false or throws.
                while (parser.ProcessSinglePacket(remoteEndPoint, stream))
                {
                }
            }
            catch (Exception e)
            {
                // When Dispose closed the socket, State is no longer Connected, so the resulting
                // exception is not reported.
                if (IsConnected)
                {
                    reporter.PrintException(e, Strings.ClientSession_Exception_Receive, e.Message);
                }
            }

            // Reaching here still Connected means the read loop ended on its own. The socket is
            // closed and IsConnected turns false, which lets Start be called again.
            if (State == SimulationClientState.Connected)
            {
                State = SimulationClientState.ForcedDisconnection;
                tcpClient.Close();
            }

            reporter.PrintNormal(Direction.Incoming, remoteEndPoint, Strings.ClientSession_SessionEnded);
            if (Disconnected != null)
            {
                // Raised on the read thread. When Dispose closed the socket, this runs while
                // Dispose waits in Join.
                Disconnected(this, EventArgs.Empty);
            }
        }
    }
}
