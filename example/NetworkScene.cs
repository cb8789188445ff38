using System.Net;
using Nano.Client;
using Simbox.Assets.NanoSimbox.Simbox.Visualisers;
using UnityEngine;
using static Example.SceneObjects;

namespace Example
{
    /// <summary>
    /// The server view: the servers found on the network, and once one is picked its molecule, the
    /// time slider and the simulation box with buttons to resize it.
    /// </summary>
    public static class NetworkScene
    {
        /// <summary>
        /// Builds the scene; call it inside Host.LoadScene. Discovery probes go to the address and
        /// port given; a recording path records the session as a trajectory file.
        /// </summary>
        public static void Build(IPAddress discoveryAddress, int discoveryPort, string recordingPath = null)
        {
            SearchForConnections.DiscoveryAddress = discoveryAddress;
            SearchForConnections.DiscoveryPort = discoveryPort;

            var molecule = Molecule.Build(1);
            var controller = Add<Controller>("Controller");

            var selection = Add<ServerSelectionPanel>("Server Selection");
            Text("Server Selection Title", selection.gameObject, "Servers");
            var servers = Object("Servers", selection.gameObject);
            var server = Add<ServerElement>("Server", servers, false);
            Set(server,
                "panel", selection,
                "selectButton", Add<UnityEngine.UI.Button>("Select", server.gameObject),
                "descriptionText", Text("Descriptor", server.gameObject),
                "addressText", Text("Address", server.gameObject));
            var serversSetup = new InstancePoolSetup();
            Set(serversSetup, "template", server.gameObject, "parent", servers.transform);
            Set(selection, "controller", controller, "serversSetup", serversSetup);

            var hud = Object("HUD", null, false);
            TimeSlider(hud, molecule);
            Button("Box +", hud, () => controller.AdjustVariables(1));
            Button("Box -", hud, () => controller.AdjustVariables(-1));
            var values = Text("Box Values", hud);

            var box = Add<BoundsVisualiser>("Simulation Box");
            box.Name = "Simulation Box";
            box.Units = "nm^3";
            box.DeltaScale = 0.1f;
            Add<BoundsController>("Current Box", box.gameObject).ControllerType = BoundsController.Type.Current;
            Add<BoundsController>("Desired Box", box.gameObject).ControllerType = BoundsController.Type.Desired;

            Set(controller,
                "serverSelection", selection.gameObject,
                "hud", hud,
                "simulation", molecule.Simulation,
                "rendering", molecule.Rendering,
                "variablesText", values,
                "recordingPath", recordingPath ?? "");
        }
    }
}
