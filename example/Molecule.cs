using UnityEngine;
using UnityEngine.EventSystems;
using static Example.SceneObjects;

namespace Example
{
    /// <summary>
    /// The part both scenes share: an event system, the simulation and its playback, picking, the
    /// two molecule renderers with their cameras under the interaction tablet's pivot and depth.
    /// </summary>
    internal class Molecule
    {
        public Simulation Simulation;
        public PlaybackInterpolateParticles Interpolate;
        public PlaybackRendering Rendering;
        public PlaybackInteractionTablet Tablet;
        public GameObject BallAndStick;

        public static Molecule Build(float depth)
        {
            // Both layers are defined before any object of the scene is built.
            Host.DefineLayer("Topic Selection");
            Host.DefineLayer("Topic Spotlight");
            Add<EventSystem>("Event System");

            var molecule = new Molecule();
            molecule.Simulation = Add<Simulation>("Simulation");
            molecule.Interpolate = Add<PlaybackInterpolateParticles>("Interpolation");
            var picking = Add<PlaybackPicking>("Picking");
            // Picking reads from the same interpolation that the renderers draw.
            Set(picking, "interpolate", molecule.Interpolate);

            var pivot = Object("Camera Pivot");
            var cameraDepth = Object("Camera Depth", pivot);
            // Vector3.back is (0, 0, -1), so a depth of 0.5 places the cameras at (0, 0, -0.5)
            // from the pivot.
            cameraDepth.transform.localPosition = Vector3.back * depth;

            // Both renderers start inactive and are handed to PlaybackRendering below.
            var ballAndStick = Add<SimpleParticleRenderer>("Ball and Stick Renderer", null, false);
            var ballAndStickObject = ballAndStick.gameObject;
            // The particle systems and templates are children of the renderer, so they share its
            // inactive state. The line bond has 3 points; the skeletal bond line has 4.
            Set(ballAndStick,
                "atomsSelectedSystem", Add<ParticleSystem>("Selected Atoms", ballAndStickObject),
                "playback", molecule.Interpolate,
                "camera", Camera("Ball and Stick Camera", cameraDepth, false),
                "atomsSystemTemplate", Add<ParticleSystem>("Atoms", ballAndStickObject),
                "bondsSystemTemplate", Add<ParticleSystem>("Bonds", ballAndStickObject),
                "bondTemplate", Object("Bond", ballAndStickObject).transform,
                "lineBondTemplate", Line("Line Bond", ballAndStickObject, 3),
                "atomsPerBatch", 1000,
                "bondsPerBatch", 1000,
                "bondMode", PlaybackInterpolateParticles.BondMode.Default);

            var skeletal = Add<SkeletalRenderer>("Skeletal Renderer", null, false);
            Set(skeletal,
                "camera", Camera("Skeletal Camera", cameraDepth, false),
                "playback", molecule.Interpolate,
                "bondTemplate", Line("Bond Line", skeletal.gameObject, 4),
                "atomsSelectedSystem", Add<ParticleSystem>("Selected Atoms", skeletal.gameObject));

            molecule.Rendering = Add<PlaybackRendering>("Rendering");
            Set(molecule.Rendering, "simulation", molecule.Simulation, "interpolate", molecule.Interpolate, "ballAndStickRenderer", ballAndStick, "skeletalRenderer", skeletal);

            molecule.Tablet = Add<PlaybackInteractionTablet>("Interaction Tablet");
            Set(molecule.Tablet,
                "simulation", molecule.Simulation,
                "playback", molecule.Interpolate,
                "picking", picking,
                "interactionCursor", Object("Interaction Cursor", null, false),
                "cameraPivot", pivot.transform,
                "cameraDepth", cameraDepth.transform);
            // The same depth as Camera Depth's offset, so the tablet and the cameras agree from
            // the start.
            molecule.Tablet.targetDepth = depth;

            // The GameObject, not the component; analytics takes it.
            molecule.BallAndStick = ballAndStickObject;
            return molecule;
        }
    }
}
