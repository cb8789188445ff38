using PridaNix.Transport.Comms;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Nano.Client
{
    /// <summary>
    /// Replays a recorded packet stream on a background thread, feeding each packet to the receiver
    /// as if it came from the given endpoint. Reading starts at the first ContinueReading.
    /// </summary>
    public class TrajectoryPlayer : IDisposable
    {
        public delegate void TrajectoryPlayerEvent(TrajectoryPlayer player);
        public delegate void TrajectoryPlayerThreadExceptionEvent(TrajectoryPlayer player, Exception ex);

        public event TrajectoryPlayerEvent EndOfStreamReached;
        public event TrajectoryPlayerEvent ReadThreadExited;
        public event TrajectoryPlayerThreadExceptionEvent ThreadException;

        public readonly IPEndPoint ImposterIPEndPoint;
        private readonly ITransportPacketReceiver transportPacketReceiver;

        /// <summary>
        /// Starts unset, so the read thread blocks here until ContinueReading is called; Stop calls
        /// it too, so stopping never hangs on a paused reader.
        /// </summary>
        private ManualResetEvent pauseReadEvent = new ManualResetEvent(false);
        private TransportPacketParser parser;

        private Thread readThread;
        /// <summary>
        /// Starts set so the first Stop, called from Start, returns at once when no thread is
        /// running yet.
        /// </summary>
        private ManualResetEvent threadExitEvent = new ManualResetEvent(true);

        private Boolean shouldExit;
        private Stream stream;

        public bool EndOfStream { get; private set; }
        public bool Paused { get; private set; }

        public TrajectoryPlayer(IPEndPoint imposterIPEndPoint, ITransportPacketReceiver transportPacketReceiver, Stream stream)
        {
            this.ImposterIPEndPoint = imposterIPEndPoint;
            this.transportPacketReceiver = transportPacketReceiver;
            this.stream = stream;
            this.parser = new TransportPacketParser(this.transportPacketReceiver);

            // Playback does not begin here: the new thread waits on the pause event until
            // ContinueReading is called.
            this.Start();
        }

        public void ContinueReading()
        {
            this.Paused = false;
            this.pauseReadEvent.Set();
        }

        public void Dispose()
        {
            // Stop must return before the stream is disposed, so the read thread cannot touch a
            // closed stream.
            Stop();

            stream.Dispose();
        }

        public void PauseReading()
        {
            this.Paused = true;
            this.pauseReadEvent.Reset();
        }        

        public void Start()
        {
            // Waits for any earlier read thread to exit, so two threads never share the stream or
            // parser.
            Stop(); // In case already running.
            // Stop leaves the pause event set; the new thread waits for ContinueReading.
            this.PauseReading();

            this.shouldExit = false;
            this.readThread = new Thread(new ThreadStart(DoRead));
            // Reset before the thread starts, so a Stop racing the new thread waits for it.
            this.threadExitEvent.Reset();
            this.readThread.Start();
        }

        public void Stop()
        {
            this.shouldExit = true;
            this.ContinueReading(); // In case paused, otherwise we'll deadlock on stop.            
            // Blocks until DoRead's finally runs; calling Stop from a handler on the read thread
            // would wait on itself forever.
            this.threadExitEvent.WaitOne();
        }

        #region Private Functions (1)

        private void DoRead()
        {
            try
            {
                try
                {
                    while (true)
                    {
                        // A pause raised by the receiver after Stop's ContinueReading would
                        // otherwise wait here forever.
                        if (this.shouldExit)
                        {
                            return;
                        }

                        // Wait until read is unpaused, or we are exiting.
                        this.pauseReadEvent.WaitOne();
                        // Checked after the wait, so a Stop issued while paused exits without
                        // parsing another packet.
                        if (this.shouldExit)
                        {
                            return;
                        }

                        // A false return ends the loop and raises EndOfStreamReached; the early
                        // return on exit skips it.
                        if (this.parser.ProcessSinglePacket(this.ImposterIPEndPoint, this.stream) == false)
                        {
                            //The last parse has failed
                            //This most likely indicates that the stream has been exhausted. 
                            break;
                        }
                    }
                    // If we exited because read failed end of stream occured we want to call EofReached, else we will assume the exit
                    // occured because we received a request to stop being alive.
                    this.EndOfStream = true;
                    if (this.EndOfStreamReached != null)
                        this.EndOfStreamReached(this);
                }
                catch (Exception e)
                {
                    if (this.ThreadException != null)
                        this.ThreadException(this, e);
                }
            }
            finally
            {
                // Set before ReadThreadExited runs, so Stop can return while handlers are still
                // running.
                this.threadExitEvent.Set();
                if (this.ReadThreadExited != null)
                {
                    this.ReadThreadExited(this);
                }
            }
        }                

        #endregion Private Functions
    }
}
