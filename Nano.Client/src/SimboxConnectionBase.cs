using Nano.Client.ConnectionImplementations;
using PridaNix;
using PridaNix.Transport.Comms;
using System;
using System.IO;

namespace Nano.Client
{
    /// <summary>
    /// One connection to a simulation: picks the network or trajectory file implementation from
    /// the info, creates the client, puts a TrajectoryRecorder between the two when a recording
    /// path is given, and starts the client once connected.
    /// </summary>
    public abstract class SimboxConnectionBase : IDisposable
    {
        private readonly TrajectoryRecorder recorder;

        public IConnectionImplementation ConnectionImplementation { get; private set; }
        public IReporter Reporter { get; private set; }
        public ClientBase Client { get; private set; }

        protected SimboxConnectionBase(SimboxConnectionInfo info, IReporter reporter, string recordingPath = null)
        {
            this.Reporter = reporter;

            switch (info.ConnectionType)
            {
                case SimboxConnectionType.Network:
                    this.ConnectionImplementation = new NetworkConnectionImplementation((NetworkConnectionInfo)info, reporter);
                    break;
                case SimboxConnectionType.File:
                    this.ConnectionImplementation = new TrajactoryFileConnectionImplementation((TrajactoryFileConnectionInfo)info, reporter);
                    break;
            }

            this.Client = CreateClient();

            if (recordingPath != null)
            {
                this.recorder = new TrajectoryRecorder(this.Client, File.Create(recordingPath));
            }

            this.ConnectionImplementation.AttachReceiver((ITransportPacketReceiver)this.recorder ?? this.Client);
            this.ConnectionImplementation.Connected += (sender, e) => this.Client.Start();
        }

        /// <summary>
        /// Creates the client on ConnectionImplementation's transmitter.
        /// </summary>
        protected abstract ClientBase CreateClient();

        /// <summary>
        /// Begins connecting; the client starts when the connection is made.
        /// </summary>
        public void Start()
        {
            this.ConnectionImplementation.BeginStart(this.Client);
        }

        public void Dispose()
        {
            this.ConnectionImplementation.Dispose();
            this.recorder?.Dispose();
            this.Client.Dispose();
        }
    }
}
