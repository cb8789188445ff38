// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Nano.Client;
using PridaNix;
using Rug.Osc;

namespace SimboxServer
{
    /// <summary>
    /// Answers discovery probes (an OSC message at SearchForConnections.ProbeAddress) on a UDP
    /// port with the server's descriptor and TCP port, sent back to the prober.
    /// </summary>
    public sealed class DiscoveryResponder
    {
        private readonly UdpClient udp;
        private readonly byte[] reply;
        private readonly IReporter reporter;

        /// <summary>
        /// Binds the UDP port at once, so probes sent after the constructor returns are answered.
        /// </summary>
        public DiscoveryResponder(int port, string descriptor, int tcpPort, IReporter reporter)
        {
            this.udp = new UdpClient(port);
            this.reply = new OscMessage(SearchForConnections.ReplyAddress, descriptor, tcpPort).ToByteArray();
            this.reporter = reporter;
        }

        public void Start()
        {
            new Thread(this.Run) { IsBackground = true, Name = "DiscoveryResponder" }.Start();
        }

        private void Run()
        {
            while (true)
            {
                try
                {
                    IPEndPoint sender = null;
                    byte[] bytes = this.udp.Receive(ref sender);
                    var probe = OscPacket.Read(bytes, 0, bytes.Length, sender) as OscMessage;
                    if (probe != null && probe.Address == SearchForConnections.ProbeAddress)
                    {
                        this.udp.Send(this.reply, this.reply.Length, sender);
                    }
                }
                catch (Exception e)
                {
                    // A malformed probe, or a prober that is gone; keep answering the others.
                    this.reporter.PrintError(Direction.Incoming, "discovery", "Probe not answered: {0}", e.Message);
                }
            }
        }
    }
}
