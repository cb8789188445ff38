// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Nano.Client;

namespace SimboxServer
{
    /// <summary>
    /// Serves a molecule from an XYZ file; each name=i,j,k argument is a named group of atoms.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: SimboxServer file.xyz [name=i,j,k ...] [--port N] [--discovery-port N] [--name TEXT] [--rate N]";

        public static int Main(string[] args)
        {
            string path = null, name = null;
            int port = 8000, discoveryPort = SearchForConnections.DiscoveryPort, rate = 30;
            var groups = new List<KeyValuePair<string, ushort[]>>();

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port":
                            port = int.Parse(args[++i]);
                            break;
                        case "--discovery-port":
                            discoveryPort = int.Parse(args[++i]);
                            break;
                        case "--name":
                            name = args[++i];
                            break;
                        case "--rate":
                            rate = int.Parse(args[++i]);
                            break;
                        default:
                            int equals = args[i].IndexOf('=');
                            if (equals > 0)
                            {
                                groups.Add(new KeyValuePair<string, ushort[]>(args[i].Substring(0, equals), Array.ConvertAll(args[i].Substring(equals + 1).Split(','), ushort.Parse)));
                            }
                            else
                            {
                                path = args[i];
                            }

                            break;
                    }
                }

                if (path == null || rate < 1)
                {
                    throw new ArgumentException(Usage);
                }

                Molecule molecule = Molecule.Load(path);
                foreach (KeyValuePair<string, ushort[]> group in groups)
                {
                    foreach (ushort index in group.Value)
                    {
                        if (index >= molecule.Elements.Length)
                        {
                            throw new ArgumentException("Group " + group.Key + ": no atom " + index + ".");
                        }
                    }
                }

                var reporter = new ConsoleReporter();
                var simulation = new Simulation(molecule, groups, rate, reporter);
                simulation.Start(port);
                new DiscoveryResponder(discoveryPort, name ?? Path.GetFileNameWithoutExtension(path), port, reporter).Start();
                Console.Out.WriteLine("listening on port {0}, discovery on port {1}", port, discoveryPort);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
