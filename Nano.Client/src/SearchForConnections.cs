using Rug.Osc;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Nano.Client
{
    public delegate void SimboxConnectionInfoEvent(SimboxConnectionInfo info);

    /// <summary>
    /// Finds simulation servers: every interval a UDP probe goes to DiscoveryAddress and
    /// DiscoveryPort, and each server that answers (with its descriptor and TCP port) is reported
    /// once; one not heard for ExpiryIntervals intervals is reported expired.
    /// </summary>
    public class SearchForConnections
    {
        /// <summary>
        /// The OSC address of a probe; a server answers at ReplyAddress with its descriptor and
        /// port.
        /// </summary>
        public const string ProbeAddress = "/simbox/discover";
        public const string ReplyAddress = "/simbox/discover/reply";
        private const int ExpiryIntervals = 3;

        /// <summary>
        /// Where probes go; broadcast unless set (runs and tests set 127.0.0.1).
        /// </summary>
        public static IPAddress DiscoveryAddress = IPAddress.Broadcast;
        public static int DiscoveryPort = 54545;

        private readonly int localPort;
        private readonly int intervalMs;
        private readonly Dictionary<SimboxConnectionInfo, DateTime> lastHeard = new Dictionary<SimboxConnectionInfo, DateTime>();
        private Thread searchThread;
        private volatile bool shouldExit;

        public event SimboxConnectionInfoEvent DeviceDiscovered;
        public event SimboxConnectionInfoEvent DeviceExpired;

        public SearchForConnections(int localPort, int intervalMs)
        {
            this.localPort = localPort;
            this.intervalMs = intervalMs;
        }

        /// <summary>
        /// Starts probing on a background thread; a search already running carries on.
        /// </summary>
        public void BeginSearch()
        {
            if (this.searchThread != null && this.searchThread.IsAlive && !this.shouldExit)
            {
                return;
            }

            this.shouldExit = false;
            this.searchThread = new Thread(Search) { IsBackground = true, Name = "SearchForConnections" };
            this.searchThread.Start();
        }

        /// <summary>
        /// Asks the search to stop and returns at once; it ends within one interval.
        /// </summary>
        public void BeginEndSearch()
        {
            this.shouldExit = true;
        }

        private void Search()
        {
            byte[] probe = new OscMessage(ProbeAddress).ToByteArray();

            using (var udp = new UdpClient(this.localPort) { EnableBroadcast = true })
            {
                udp.Client.ReceiveTimeout = this.intervalMs;

                while (!this.shouldExit)
                {
                    try
                    {
                        udp.Send(probe, probe.Length, new IPEndPoint(DiscoveryAddress, DiscoveryPort));
                    }
                    catch (SocketException)
                    {
                        // No route to the discovery address now; the next interval tries again.
                    }

                    DateTime next = DateTime.UtcNow.AddMilliseconds(this.intervalMs);

                    while (!this.shouldExit && DateTime.UtcNow < next)
                    {
                        Receive(udp);
                    }

                    Expire();
                }
            }

            lock (this.lastHeard)
            {
                this.lastHeard.Clear();
            }
        }

        private void Receive(UdpClient udp)
        {
            IPEndPoint sender = null;
            SimboxConnectionInfo info;
            try
            {
                byte[] bytes = udp.Receive(ref sender);
                var reply = OscPacket.Read(bytes, 0, bytes.Length, sender) as OscMessage;
                if (reply == null || reply.Address != ReplyAddress)
                {
                    return;
                }

                info = new NetworkConnectionInfo((string)reply[0], sender.Address, (int)reply[1]);
            }
            catch (Exception)
            {
                // A timeout, a port that refused the last probe, or a datagram that is no reply.
                return;
            }

            bool isNew;
            lock (this.lastHeard)
            {
                isNew = !this.lastHeard.ContainsKey(info);
                this.lastHeard[info] = DateTime.UtcNow;
            }

            if (isNew)
            {
                this.DeviceDiscovered?.Invoke(info);
            }
        }

        private void Expire()
        {
            var expired = new List<SimboxConnectionInfo>();
            lock (this.lastHeard)
            {
                foreach (var entry in this.lastHeard)
                {
                    if ((DateTime.UtcNow - entry.Value).TotalMilliseconds > this.intervalMs * ExpiryIntervals)
                    {
                        expired.Add(entry.Key);
                    }
                }

                foreach (var info in expired)
                {
                    this.lastHeard.Remove(info);
                }
            }

            foreach (var info in expired)
            {
                this.DeviceExpired?.Invoke(info);
            }
        }
    }
}
