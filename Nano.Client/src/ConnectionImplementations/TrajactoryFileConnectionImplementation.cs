/*
 * Plays back a recorded trajectory file in place of a live server connection, sending outgoing
 * packets to a NullPacketTransmitter. AttachReceiver builds a TrajectoryPlayer over the open file
 * stream with the given receiver, and BeginStart marks the connection as connected and starts a
 * thread that keeps asking the player to continue reading. Each update of the client's incoming
 * frame buffer pauses the player until the frame loop resumes it. When the player's read thread
 * exits, State drops to NotConnected, which ends the frame loop, and Disconnected is raised.
 */
using PridaNix;
using PridaNix.Transport.Comms;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Nano.Client.ConnectionImplementations
{
    internal class TrajactoryFileConnectionImplementation : IConnectionImplementation
    {
        /// <summary>
        /// Stream position at the first buffer update after BeginStart; -1 means none has been seen
        /// yet, and BeginStart resets it to -1.
        /// </summary>
        private long firstFramePosition;
        private TrajactoryFileConnectionInfo info;
        private TrajectoryPlayer player;
        private IReporter reporter;
        private SimulationClientState state;
        private FileStream trajectoryStream;
        private NullPacketTransmitter transmitter;
        private Thread frameThread;
        private SyncBuffer<long> frameStream = new SyncBuffer<long>(7);

        public SimboxConnectionInfo Info => this.info;
        public SimulationClientState State => this.state;
        public ITransportPacketTransmitter Transmitter => this.transmitter;
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public TrajactoryFileConnectionImplementation(TrajactoryFileConnectionInfo info, IReporter reporter)
        {
            this.info = info;
            this.reporter = reporter;

            this.transmitter = new NullPacketTransmitter();
            // The file is opened in the constructor, so a bad path fails at construction rather
            // than at BeginStart, and it stays open until Dispose.
            this.trajectoryStream = new FileStream(this.info.FilePath, FileMode.Open, FileAccess.Read);

            this.frameStream.Updated += FrameStream_Updated;
        }

        public void AttachReceiver(ITransportPacketReceiver receiver)
        {
            // BeginStart needs this to have run first, because the frame thread calls the player
            // without a null check.
            this.player = new TrajectoryPlayer(new IPEndPoint(info.Address, this.info.Port), receiver, trajectoryStream);
            this.player.ReadThreadExited += Player_ReadThreadExited;
            this.player.ThreadException += Player_ThreadException;
        }

        public void BeginStart(ClientBase client)
        {
            // State reaches Connected without waiting. Connected fires on the caller's thread before
            // the frame thread starts.
            this.state = SimulationClientState.Connecting;
            this.firstFramePosition = -1;
            this.frameStream.Attach(client.IncomingStreams);
            this.state = SimulationClientState.Connected;
            this.Connected?.Invoke(this, EventArgs.Empty);

            this.frameThread = new Thread(() => ReadFrames());
            this.frameThread.Start();
        }

        private void ReadFrames()
        {
            while (this.state == SimulationClientState.Connected)
            {
                this.player.ContinueReading();
                // Joining the current thread with a timeout cannot finish early, so this acts as a
                // 30 ms pause between ContinueReading calls.
                this.frameThread.Join(30);
            }
        }

        public void Dispose()
        {
            player?.Dispose();
            // The frame thread ends only once State leaves Connected. The stream is disposed last
            // because the player reads it.
            frameThread?.Join();
            trajectoryStream?.Dispose();
        }

        private void FrameStream_Updated(ISyncBuffer<long> buffer)
        {
            // Buffer updates before AttachReceiver are ignored entirely, including the
            // first-position capture.
            if (this.player != null)
            {
                if (this.firstFramePosition == -1)
                {
                    this.firstFramePosition = this.trajectoryStream.Position;
                }

                this.player.PauseReading();
            }
        }

        private void Player_ReadThreadExited(TrajectoryPlayer player)
        {
            // Setting NotConnected is what makes ReadFrames leave its loop, which lets Dispose's
            // join return.
            this.state = SimulationClientState.NotConnected;
            this.Disconnected?.Invoke(player, EventArgs.Empty);
        }

        private void Player_ThreadException(TrajectoryPlayer player, Exception ex)
        {
            this.reporter.PrintException(ex, "Trajectory player exception");
        }
    }
}
