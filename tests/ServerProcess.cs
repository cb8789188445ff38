/*
 * Starts the server as a child dotnet process on a fresh pair of ports, blocks until it prints a
 * line starting with "listening", and kills it on Dispose. Record and WaitFor are the shared
 * helpers the client tests use to produce a session file and to poll for results that arrive on
 * other threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Assets.Code;
using Nano.Client;
using PridaNix.Core.Unity;

namespace Tests
{
    /// <summary>
    /// The stand-in simulation server, started as its own process on free ports and killed on
    /// dispose.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        /// <summary>
        /// The base is spread by process id so concurrent test runs seldom pick the same ports:
        /// process 12345 gives 10000 + 345 × 20 = 16900, as % and * evaluate left to right.
        /// </summary>
        private static int nextPort = 10000 + Environment.ProcessId % 1000 * 20;

        /// <summary>
        /// Each instance atomically reserves two ports: with base 16900 the first gets 16902 for
        /// data and 16903 for discovery, the next 16904 and 16905.
        /// </summary>
        public readonly int Port = Interlocked.Add(ref nextPort, 2);
        public int DiscoveryPort { get { return Port + 1; } }
        private readonly Process process;

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the test binaries to the directory that holds the solution file.
                while (!File.Exists(Path.Combine(dir.FullName, "PridaNix.slnx")))
                {
                    dir = dir.Parent;
                }

                return dir.FullName;
            }
        }

        public ServerProcess()
        {
            // The folder above the target-framework folder names the build configuration, e.g.
            // bin/Debug/net10.0/ yields Debug, so the server built in that configuration is run.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            string dll = Path.Combine(Root, "stubs", "SimboxServer", "bin", configuration, "net10.0", "SimboxServer.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { dll, Path.Combine(Root, "stubs", "SimboxServer", "ethanol.xyz"), "--port", Port.ToString(), "--discovery-port", DiscoveryPort.ToString(), "hydroxyl=2,8" })
            {
                info.ArgumentList.Add(argument);
            }

            process = Process.Start(info);
            string line;
            // Startup output is discarded up to the listening line; a null line means standard
            // output closed before the server was listening.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }

            if (line == null)
            {
                throw new InvalidOperationException("server did not start: " + process.StandardError.ReadToEnd());
            }

            // Both redirected pipes keep draining so the server cannot stall on a full output
            // buffer later.
            process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting after Kill means the process has exited before Dispose returns.
            process.WaitForExit();
        }

        /// <summary>
        /// Records a session with a fresh server until its frame number reaches frames.
        /// </summary>
        public static string Record(string path, int frames)
        {
            using (var server = new ServerProcess())
            {
                using (var connection = new SimboxConnection(new NetworkConnectionInfo("ethanol", IPAddress.Loopback, server.Port), new TestReporter(), path))
                {
                    var frame = new UnitySimboxSyncBuffer<long>(7);
                    frame.Attach((Client)connection.Client);
                    connection.Start();
                    // The recorded path is returned only after the connection and the server are
                    // both disposed.
                    WaitFor(() => frame.Count == 1 && frame.Data[0] >= frames, "frames");
                }
            }

            return path;
        }

        /// <summary>
        /// Polls until the condition holds, failing after ten seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > 10)
                {
                    throw new TimeoutException("waited for " + what);
                }

                // The condition is checked before each 20 ms sleep, so one that already holds
                // returns at once.
                Thread.Sleep(20);
            }
        }
    }
}
