using System;
using SlimMath;

namespace PridaNix.Maths
{
    /// <summary>
    /// Bounding box helpers for the simulation box.
    /// </summary>
    public static class MathUtilities
    {
        /// <summary>
        /// A cube centred on the origin with the given volume, e.g. 1000 gives -5..5 on every axis.
        /// </summary>
        public static BoundingBox CreateCube(float volume)
        {
            float half = (float)Math.Pow(volume, 1.0 / 3.0) * 0.5f;

            return new BoundingBox(-half, -half, -half, half, half, half);
        }

        /// <summary>
        /// Width times height times depth of the box.
        /// </summary>
        public static float CalculateVolume(this BoundingBox box)
        {
            Vector3 size = box.Maximum - box.Minimum;

            return size.X * size.Y * size.Z;
        }
    }
}
