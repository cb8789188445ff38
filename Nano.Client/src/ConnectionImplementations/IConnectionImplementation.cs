/*
 * Declares a disposable connection that raises Connected and Disconnected events, exposes its
 * info, state and transmitter, takes a receiver, and starts through BeginStart.
 */
using PridaNix.Transport.Comms;
using System;

namespace Nano.Client.ConnectionImplementations
{
    public interface IConnectionImplementation : IDisposable
    {
        event EventHandler Connected;
        event EventHandler Disconnected;

        SimboxConnectionInfo Info { get; }
        SimulationClientState State { get; }
        ITransportPacketTransmitter Transmitter { get; }

        void AttachReceiver(ITransportPacketReceiver receiver);
        void BeginStart(ClientBase client);
    }
}
