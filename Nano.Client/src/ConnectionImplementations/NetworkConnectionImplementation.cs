/*
 * Connects to a simulation server over the network by wrapping a TransportClient built from the
 * connection info's address and port. BeginStart connects on a new thread, waits for the transport
 * to report either connected or disconnected, and reports the outcome through the reporter.
 * Incoming packets go to whatever receiver AttachReceiver hands to the transport, and outgoing
 * packets go through the transport itself.
 */
using PridaNix;
using PridaNix.Transport.Comms;
using System;
using System.Threading;

namespace Nano.Client.ConnectionImplementations
{
    class NetworkConnectionImplementation : IConnectionImplementation
    {
        private NetworkConnectionInfo info;
        private IReporter reporter;
        private TransportClient transportClient;

        public SimboxConnectionInfo Info => this.info;
        public SimulationClientState State => this.transportClient.State;
        public ITransportPacketTransmitter Transmitter => this.transportClient;
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public NetworkConnectionImplementation(NetworkConnectionInfo info, IReporter reporter)
        {
            this.info = info;
            this.reporter = reporter;
            this.transportClient = new TransportClient(info.Address, info.Port, reporter);
            this.transportClient.Connected += this.TransportClient_Connected;
            this.transportClient.Disconnected += this.TransportClient_Disconnected;
        }

        public void AttachReceiver(ITransportPacketReceiver receiver)
        {
            this.transportClient.AttachReceiver(receiver);
        }

        public void BeginStart(ClientBase client)
        {
            // The connect runs on its own thread so BeginStart returns at once; the caller learns
            // the outcome only through the Connected event or the reporter.
            Thread connectThread = new Thread(() =>
            {
                ManualResetEvent continueEvent = new ManualResetEvent(false);
                // Whichever of the transport's Connected or Disconnected events fires first
                // releases the wait below.
                EventHandler handler = new EventHandler((s, e) => continueEvent.Set());
                this.transportClient.Connected += handler;
                this.transportClient.Disconnected += handler;
                try
                {
                    this.transportClient.Start();
                    // Waits at most 5000 ms and ignores the result of WaitOne, because the State
                    // check below decides success, so both a timeout and an early disconnect end
                    // in the error message.
                    continueEvent.WaitOne(5000);

                    if (this.transportClient.State != SimulationClientState.Connected)
                    {
                        this.reporter.PrintError("Could not connect to server");
                    }
                    else
                    {
                        this.reporter.PrintEmphasized("Connected to server");
                        // The public Connected event is raised only here, after State is confirmed
                        // Connected.
                        this.Connected?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception e)
                {
                    this.reporter.PrintException(e, "Exception while creating client.");
                }
                finally
                {
                    // The temporary handlers are removed before the wait handle is disposed, so
                    // later transport events no longer reach it.
                    this.transportClient.Connected -= handler;
                    this.transportClient.Disconnected -= handler;
                    continueEvent.Dispose();
                }
            });
            connectThread.Start();
        }

        public void Dispose()
        {
            this.transportClient?.Dispose();
        }

        private void TransportClient_Connected(object sender, EventArgs e)
        {

        }

        private void TransportClient_Disconnected(object sender, EventArgs e)
        {
            // Passes on the transport's own sender and arguments, unlike the Connected event
            // raised in BeginStart, which uses this object as sender.
            this.Disconnected?.Invoke(sender, e);
        }
    }
}
