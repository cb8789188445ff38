using SlimMath;
using UnityEngine;

namespace Simbox.Assets.NanoSimbox.Simbox.Visualisers
{
    /// <summary>
    /// Shows one box of a BoundsVisualiser: its transform sits at the box centre, scaled to the
    /// box size.
    /// </summary>
    public class BoundsController : MonoBehaviour
    {
        /// <summary>
        /// Whether this shows the box the simulation has or the one asked for.
        /// </summary>
        public enum Type
        {
            Current,
            Desired
        }

        public Type ControllerType;

        public BoundingBox Bounds
        {
            set
            {
                var centre = (value.Minimum + value.Maximum) * 0.5f;
                var size = value.Maximum - value.Minimum;
                transform.localPosition = new UnityEngine.Vector3(centre.X, centre.Y, centre.Z);
                transform.localScale = new UnityEngine.Vector3(size.X, size.Y, size.Z);
            }
        }
    }
}
