// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Nano.Client;
using Nano.Core;
using PridaNix;
using PridaNix.Transport.Agents;
using PridaNix.Transport.Comms;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using Rug.Osc;
using SlimMath;
using Half = SlimMath.Half;

namespace SimboxServer
{
    /// <summary>
    /// The simulation loop and what it serves: the streams (1 atom positions, 2 atom types, 3
    /// bonds, 7 frame, 100 and up the named atom groups), the "Simulation Box" variable, an
    /// incoming agent per session for its input fields, and the loop commands.
    /// </summary>
    public sealed class Simulation : ITransportPacketReceiver, IClientSessionHandler
    {
        private const float Amplitude = 0.01f, PullFraction = 0.2f, BoxEasing = 0.2f, BoxMargin = 0.5f;

        private readonly OscAddressManager osc = new OscAddressManager();
        private readonly PacketStatistics statistics = new PacketStatistics();
        private readonly ConcurrentDictionary<IPEndPoint, SessionDataAgent> sessions = new ConcurrentDictionary<IPEndPoint, SessionDataAgent>(ReferenceEqualityComparer.Instance);
        private readonly List<Vector3> inputs = new List<Vector3>();
        private readonly object syncLock = new object();
        private readonly IReporter reporter;
        private readonly TransportServer server;
        private readonly OutgoingDataAgent streams;
        private readonly VariableManager variables;
        private readonly IDataStream<Half3> positions;
        private readonly IDataStream<long> frames;
        private readonly IVariable<BoundingBox> box;
        private readonly Vector3[] start, rest, current;
        private readonly int rate;
        private long frame, time;
        private bool playing = true;

        /// <summary>
        /// Defines the streams and fills the on-request ones (types, bonds, groups) before any
        /// client can join them.
        /// </summary>
        public Simulation(Molecule molecule, IList<KeyValuePair<string, ushort[]>> groups, int rate, IReporter reporter)
        {
            int count = molecule.Positions.Length;
            this.reporter = reporter;
            this.rate = rate;
            this.start = (Vector3[])molecule.Positions.Clone();
            this.rest = (Vector3[])molecule.Positions.Clone();
            this.current = (Vector3[])molecule.Positions.Clone();
            this.server = new TransportServer(this, this, reporter);

            this.streams = new OutgoingDataAgent(this.osc, this.server, this.statistics, reporter);
            this.positions = this.streams.DefineStream<Half3>(1, "Atom Positions", VariableType.Half, 3, count, TransportDataStreamTransmitMode.Continuous);
            this.Fill(this.streams.DefineStream<ushort>(2, "Atom Types", VariableType.UInt16, 1, count, TransportDataStreamTransmitMode.OnRequest), molecule.Elements);
            this.Fill(this.streams.DefineStream<BondPair>(3, "Bonds", VariableType.UInt16, 2, Math.Max(1, molecule.Bonds.Length), TransportDataStreamTransmitMode.OnRequest), molecule.Bonds);
            this.frames = this.streams.DefineStream<long>(7, "Frame", VariableType.Int64, 1, 1, TransportDataStreamTransmitMode.Continuous);

            ushort id = 100;
            foreach (KeyValuePair<string, ushort[]> group in groups)
            {
                this.Fill(this.streams.DefineStream<ushort>(id++, group.Key, VariableType.UInt16, 1, Math.Max(1, group.Value.Length), TransportDataStreamTransmitMode.OnRequest), group.Value);
            }

            Vector3 min = this.start[0], max = this.start[0];
            foreach (Vector3 p in this.start)
            {
                min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }

            var margin = new Vector3(BoxMargin, BoxMargin, BoxMargin);
            this.variables = new VariableManager(this.osc, this.server, this.statistics, reporter);
            this.box = (IVariable<BoundingBox>)this.variables.Variables.Add(VariableName.GetName("Simulation Box"), VariableType.BoundingBox);
            this.box.Value = this.box.DesiredValue = new BoundingBox(min - margin, max + margin);

            foreach (SimboxCommand command in Enum.GetValues<SimboxCommand>())
            {
                this.osc.Attach(SimboxCommands.GetAddress(command), message => this.Command(command));
            }
        }

        /// <summary>
        /// Starts accepting sessions on the TCP port, and the loop.
        /// </summary>
        public void Start(int port)
        {
            this.server.Start(port);
            new Thread(this.Run) { IsBackground = true, Name = "Simulation" }.Start();
        }

        public void OnSessionStarted(IPEndPoint endpoint)
        {
            var agent = new SessionDataAgent(this.osc, this.server, this.statistics, this.reporter, endpoint);
            this.sessions[endpoint] = agent;
            agent.RequestStreamList();
        }

        public void OnSessionEnded(IPEndPoint endpoint)
        {
            this.streams.RemoveClient(endpoint);
            SessionDataAgent agent;
            if (this.sessions.TryRemove(endpoint, out agent))
            {
                agent.Dispose();
            }
        }

        public void OnOscPacket(IPEndPoint origin, OscBundle bundle)
        {
            try
            {
                this.osc.Invoke(bundle);
            }
            catch (Exception e)
            {
                this.reporter.PrintException(e, "Could not handle a message from {0}.", origin);
            }
        }

        public void OnDataPacket(IPEndPoint origin, ushort id, byte[] data, int index, int length)
        {
            SessionDataAgent agent;
            try
            {
                if (this.sessions.TryGetValue(origin, out agent))
                {
                    agent.OnDataPacket(origin, id, data, index, length);
                }
            }
            catch (Exception e)
            {
                this.reporter.PrintException(e, "Could not read stream {0} from {1}.", id, origin);
            }
        }

        private void Fill<T>(IDataStream<T> stream, T[] values) where T : struct
        {
            values.CopyTo(stream.Data, 0);
            stream.Count = values.Length;
            this.streams.Flush(stream.ID);
        }

        private void Run()
        {
            while (true)
            {
                lock (this.syncLock)
                {
                    if (this.playing)
                    {
                        this.Step();
                    }
                }

                Thread.Sleep(Math.Max(1, 1000 / this.rate));
            }
        }

        /// <summary>
        /// Play and pause the loop; step runs one step while paused; restart puts the atoms back
        /// at their start and the frame counter to 0.
        /// </summary>
        private void Command(SimboxCommand command)
        {
            lock (this.syncLock)
            {
                switch (command)
                {
                    case SimboxCommand.Play:
                        this.playing = true;
                        break;
                    case SimboxCommand.Pause:
                        this.playing = false;
                        break;
                    case SimboxCommand.Step:
                        if (!this.playing)
                        {
                            this.Step();
                        }

                        break;
                    case SimboxCommand.Restart:
                        this.start.CopyTo(this.rest, 0);
                        this.frame = this.time = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Pulls the atoms nearest to the input points received since the last step toward them,
        /// moves every atom about its rest position, eases the box toward its desired value, and
        /// sends the box, the positions and, last, the frame number.
        /// </summary>
        private void Step()
        {
            this.inputs.Clear();
            foreach (SessionDataAgent agent in this.sessions.Values)
            {
                agent.TakeInputs(this.inputs);
            }

            foreach (Vector3 point in this.inputs)
            {
                int nearest = 0;
                for (int i = 1; i < this.current.Length; i++)
                {
                    if (LengthSquared(this.current[i] - point) < LengthSquared(this.current[nearest] - point))
                    {
                        nearest = i;
                    }
                }

                this.rest[nearest] += (point - this.rest[nearest]) * PullFraction;
            }

            this.time++;
            for (int i = 0; i < this.current.Length; i++)
            {
                // Each atom circles its rest position about once a second, with its own phase.
                double angle = this.time * 2 * Math.PI / this.rate + i;
                var offset = new Vector3((float)Math.Sin(angle), (float)Math.Sin(angle + 2.1), (float)Math.Sin(angle + 4.2));
                Vector3 p = this.current[i] = this.rest[i] + offset * Amplitude;
                this.positions.Data[i] = new Half3(new Half(p.X), new Half(p.Y), new Half(p.Z));
            }

            this.positions.Count = this.current.Length;

            BoundingBox value = this.box.Value, desired = this.box.DesiredValue;
            Vector3 toMin = desired.Minimum - value.Minimum, toMax = desired.Maximum - value.Maximum;
            float gap = LengthSquared(toMin) + LengthSquared(toMax);
            if (gap > 0)
            {
                this.box.Value = gap < 1e-6f ? desired : new BoundingBox(value.Minimum + toMin * BoxEasing, value.Maximum + toMax * BoxEasing);
            }

            this.variables.Flush();
            this.streams.Flush(this.positions.ID);
            this.frames.Data[0] = this.frame++;
            this.frames.Count = 1;
            this.streams.Flush(this.frames.ID);
        }

        private static float LengthSquared(Vector3 v)
        {
            return v.X * v.X + v.Y * v.Y + v.Z * v.Z;
        }
    }
}
