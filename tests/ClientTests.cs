/*
 * Runs the client end to end against a server started as a separate process. Each test starts a
 * server, connects through SimboxConnection and attaches typed sync buffers by stream id. It then
 * polls with ServerProcess.WaitFor until the expected data or state shows up. The buffers read
 * stream 1 as positions, 2 as atom types, 3 as bonds and 7 as a long frame number. Commands and
 * input fields go out through the Client cast of connection.Client, while replay reads a file
 * written by ServerProcess.Record instead of a socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Assets.Code;
using Nano.Client;
using PridaNix;
using PridaNix.Core.Unity;
using PridaNix.Transport.Comms;
using Xunit;
using Vector3 = UnityEngine.Vector3;

namespace Tests
{
    /// <summary>
    /// The client's jobs against the stand-in server.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own reporter and its
        /// Errors list starts empty.
        /// </summary>
        private readonly TestReporter reporter = new TestReporter();

        /// <summary>
        /// Every network test connects as "ethanol" on loopback at that server's own port; only the
        /// recording test passes recordingPath and expects the file to fill.
        /// </summary>
        private SimboxConnection Connect(ServerProcess server, string recordingPath = null)
        {
            return new SimboxConnection(new NetworkConnectionInfo("ethanol", IPAddress.Loopback, server.Port), reporter, recordingPath);
        }

        [Fact]
        public void ClientReceivesTypedStreamsAndRecordsTheSession()
        {
            string path = Path.GetTempFileName();
            using (var server = new ServerProcess())
            {
                using (var connection = Connect(server, path))
                {
                    var positions = new UnitySimboxSyncBuffer_UncompressHalf3ToVector3(1);
                    var types = new UnitySimboxSyncBuffer<ushort>(2);
                    var bonds = new UnitySimboxSyncBuffer<BondPair>(3);
                    positions.Attach(((Client)connection.Client));
                    types.Attach(((Client)connection.Client));
                    bonds.Attach(((Client)connection.Client));
                    connection.Start();

                    // Nine atoms, nine types and eight bonds must all be present at once before
                    // the assertions below read the data.
                    ServerProcess.WaitFor(() => positions.Count == 9 && types.Count == 9 && bonds.Count == 8, "streams");
                    Assert.Equal(new ushort[] { 6, 6, 8, 1, 1, 1, 1, 1, 1 }, types.Data.Take(9));
                    // The server was started with hydroxyl=2,8, and the bond list is expected to
                    // hold that pair of atoms.
                    Assert.Contains(bonds.Data.Take(8), b => b.A == 2 && b.B == 8);
                    Assert.InRange(positions.Data[2].x, -0.13f, -0.105f);
                    // Variables arrive apart from the data streams, so they get their own wait;
                    // exactly one is expected.
                    ServerProcess.WaitFor(() => ((Client)connection.Client).Variables.Variables.Count == 1, "variables");

                    // Detaching must also empty the buffer: after a 200 ms pause the count is
                    // expected back at zero rather than holding the last frame.
                    positions.Detach((Client)connection.Client);
                    Thread.Sleep(200);
                    Assert.Equal(0, positions.Count);
                }
            }

            // The file size is read only after both connection and server are disposed, so the
            // session is over; 1000 bytes is a floor, not an exact size.
            Assert.True(new FileInfo(path).Length > 1000);
        }

        [Fact]
        public void InputFieldsPullTheNearestAtom()
        {
            using (var server = new ServerProcess())
            {
                using (var connection = Connect(server))
                {
                    var positions = new UnitySimboxSyncBuffer_UncompressHalf3ToVector3(1);
                    positions.Attach(((Client)connection.Client));
                    connection.Start();
                    ServerProcess.WaitFor(() => positions.Count == 9, "positions");

                    var inputs = ((Client)connection.Client).InputFields;
                    // One input point at x = -1 goes into slot 0 with Count 1; it is sent only
                    // when stream 1 of the outgoing streams is flushed.
                    inputs.Data[0] = new Vector3(-1f, 0.04f, 0f);
                    inputs.Count = 1;
                    ((Client)connection.Client).OutgoingStreams.Flush(1);

                    // Success means atom 8 has been dragged past x = -0.3 toward the input point;
                    // otherwise the wait times out after ten seconds.
                    ServerProcess.WaitFor(() => positions.Data[8].x < -0.3f, "the hydroxyl hydrogen pulled");
                }
            }
        }

        [Fact]
        public void PauseStepRestartAndPlayDriveTheSimulation()
        {
            using (var server = new ServerProcess())
            {
                using (var connection = Connect(server))
                {
                    var frame = new UnitySimboxSyncBuffer<long>(7);
                    frame.Attach(((Client)connection.Client));
                    connection.Start();
                    // A frame above 3 shows the simulation is advancing on its own before it is
                    // paused.
                    ServerProcess.WaitFor(() => frame.Count == 1 && frame.Data[0] > 3, "frames");

                    ((Client)connection.Client).SendPause();
                    // The first sleep lets frames already in flight arrive; the second checks that
                    // the number then stays put while paused.
                    Thread.Sleep(200);
                    long paused = frame.Data[0];
                    Thread.Sleep(200);
                    Assert.Equal(paused, frame.Data[0]);

                    ((Client)connection.Client).SendStep();
                    // A step while paused must advance the frame by exactly one.
                    ServerProcess.WaitFor(() => frame.Data[0] == paused + 1, "one step");
                    ((Client)connection.Client).SendRestart();
                    ((Client)connection.Client).SendStep();
                    // Restart and a step were sent together while paused; frame 0 is what shows
                    // the restart took effect.
                    ServerProcess.WaitFor(() => frame.Data[0] == 0, "restart");

                    ((Client)connection.Client).SendPlay();
                    ServerProcess.WaitFor(() => frame.Data[0] > 3, "play");
                }
            }
        }

        [Fact]
        public void ReplayDeliversTheRecordedFramesOneAtATimeAndEnds()
        {
            // Records a fresh session until its frame number reaches 15, then replays that file
            // with no server running.
            string path = ServerProcess.Record(Path.GetTempFileName(), 15);
            var frames = new List<long>();
            var ended = new ManualResetEvent(false);
            bool atEnd = false;
            var watch = Stopwatch.StartNew();

            using (var connection = new SimboxConnection(new TrajactoryFileConnectionInfo(path), reporter))
            {
                var frame = new UnitySimboxSyncBuffer<long>(7);
                frame.Attach(((Client)connection.Client));
                // Updated fires once per delivered frame, so the list holds the frame numbers in
                // arrival order.
                frame.Updated += buffer => frames.Add(buffer.Data[0]);
                // Disconnected fires when playback stops; EndOfStream separates reaching the end
                // of the file from other disconnects, and Set releases the wait below.
                connection.ConnectionImplementation.Disconnected += (sender, e) =>
                {
                    atEnd = ((TrajectoryPlayer)sender).EndOfStream;
                    ended.Set();
                };
                connection.Start();

                Assert.True(ended.WaitOne(10000));
                Assert.True(atEnd);
                Assert.Equal(SimulationClientState.NotConnected, connection.ConnectionImplementation.State);
            }

            // Recording began at whatever frame the server was on, so the first number is not
            // fixed, but at least ten frames must arrive.
            Assert.True(frames.Count >= 10);
            // The numbers must be consecutive: starting at 5 with 12 frames they must be exactly 5
            // through 16, none skipped or repeated.
            Assert.Equal(Enumerable.Range((int)frames[0], frames.Count).Select(i => (long)i), frames);
            // n frames need at least (n - 1) × 25 ms, e.g. 12 frames no less than 275 ms, so
            // replay is paced rather than delivered all at once.
            Assert.True(watch.ElapsedMilliseconds >= (frames.Count - 1) * 25);
        }

        [Fact]
        public void ConnectingToNoServerReportsItAndStaysDisconnected()
        {
            int port;
            using (var server = new ServerProcess())
            {
                // A server is started only to take a free port and is disposed at once, so nothing
                // listens there when the client connects.
                port = server.Port;
            }

            var connection = new SimboxConnection(new NetworkConnectionInfo("gone", IPAddress.Loopback, port), reporter);

            connection.Start();
            ServerProcess.WaitFor(() =>
            {
                // TestReporter appends to Errors under a lock from the connection's threads, so
                // reading takes the same lock.
                lock (reporter.Errors)
                {
                    return reporter.Errors.Contains("Could not connect to server");
                }
            }, "the failure reported");
            Assert.Equal(SimulationClientState.NotConnected, connection.ConnectionImplementation.State);
            connection.Dispose();
        }

        [Fact]
        public void MathUtilitiesCentreVectors()
        {
            var vectors = new[] { new Vector3(0, 0, 0), new Vector3(2, 4, 6) };

            // (0,0,0) and (2,4,6) average to (1,2,3); centring subtracts that from each vector.
            Assert.Equal(new Vector3(1, 2, 3), MathUtilities.GetCenter(vectors));
            Assert.Equal(new[] { new Vector3(-1, -2, -3), new Vector3(1, 2, 3) }, MathUtilities.CenterAboutZero(vectors));
        }
    }

    /// <summary>
    /// The test sets process-wide static discovery settings; the collection stops xUnit running it
    /// in parallel with other classes in the same collection.
    /// </summary>
    [Collection("Host")]
    public class DiscoveryTests
    {
        [Fact]
        public void SearchReportsAServerThatAnswersAndExpiresOneThatStops()
        {
            var discovered = new List<SimboxConnectionInfo>();
            var expired = new List<SimboxConnectionInfo>();
            var server = new ServerProcess();
            SearchForConnections.DiscoveryAddress = IPAddress.Loopback;
            // Discovery is aimed at loopback and this server's discovery port, which is Port + 1.
            SearchForConnections.DiscoveryPort = server.DiscoveryPort;
            var search = new SearchForConnections(0, 100);
            // Both events may be raised on search threads, so each list is guarded by its own
            // lock.
            search.DeviceDiscovered += info =>
            {
                lock (discovered)
                {
                    discovered.Add(info);
                }
            };
            search.DeviceExpired += info =>
            {
                lock (expired)
                {
                    expired.Add(info);
                }
            };
            // Contains depends on the discovered info comparing equal to one built from the same
            // name, address and port.
            var expected = new NetworkConnectionInfo("ethanol", IPAddress.Loopback, server.Port);

            search.BeginSearch();
            try
            {
                ServerProcess.WaitFor(() =>
                {
                    lock (discovered)
                    {
                        return discovered.Contains(expected);
                    }
                }, "discovery");
                // The server is outside a using block so it can be stopped midway; its stopping is
                // what the expiry wait expects to see reported.
                server.Dispose();
                ServerProcess.WaitFor(() =>
                {
                    lock (expired)
                    {
                        return expired.Contains(expected);
                    }
                }, "expiry");
                // Repeated answers from the same server must not count as new discoveries.
                Assert.Single(discovered);
            }
            finally
            {
                // Runs even when a wait times out, so the search does not carry on into later
                // tests.
                search.BeginEndSearch();
            }
        }
    }
}
