using System;
using System.Net;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the app as Unity would: loads the scene named on the command line into the host and
    /// runs the host on the console.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: Example stories --trajectories FOLDER\n       Example network --discovery ADDRESS [--discovery-port N] [--record PATH]";

        public static int Main(string[] args)
        {
            string trajectories = null, record = null;
            IPAddress discovery = null;
            int discoveryPort = Nano.Client.SearchForConnections.DiscoveryPort;
            try
            {
                // Starts at 1 because args[0] names the scene.
                for (int i = 1; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--trajectories":
                            // A missing value, a bad address or a bad number throws, and the catch
                            // below prints the usage.
                            trajectories = args[++i];
                            break;
                        case "--discovery":
                            discovery = IPAddress.Parse(args[++i]);
                            break;
                        case "--discovery-port":
                            discoveryPort = int.Parse(args[++i]);
                            break;
                        case "--record":
                            record = args[++i];
                            break;
                        default:
                            // An unknown option takes the same usage path.
                            throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            // With no arguments scene is null, which also ends in the usage.
            string scene = args.Length > 0 ? args[0] : null;
            // Options meant for the other scene are parsed but not used.
            if (scene == "stories" && trajectories != null)
            {
                Host.LoadScene(() => StoriesScene.Build(trajectories));
            }
            else if (scene == "network" && discovery != null)
            {
                Host.LoadScene(() => NetworkScene.Build(discovery, discoveryPort, record));
            }
            else
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            // The exit code is 0 once Run returns.
            Host.Run(Console.In, Console.Out);
            return 0;
        }
    }
}
