/*
 * Averages Unity vectors into their centroid and returns a new list of the inputs shifted so that
 * centroid sits at the origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PridaNix.Core.Unity
{
    /// <summary>
    /// Provides methods for working with vectors in Unity.
    /// </summary>
    public class MathUtilities
    {
        public static Vector3 GetCenter(ICollection<Vector3> vectors)
        {
            Vector3 center = Vector3.zero;
            foreach (Vector3 v in vectors)
            {
                center += v;
            }
            // For example, (0,0,0) and (2,4,0) sum to (2,4,0) and give (1,2,0). An empty
            // collection divides a zero vector by 0, which gives NaN components.
            center /= vectors.Count;
            return center;
        }

        public static ICollection<Vector3> CenterAboutZero(ICollection<Vector3> vectors)
        {
            List<Vector3> centeredVecs = new List<Vector3>();
            Vector3 center = GetCenter(vectors);
            foreach (Vector3 v in vectors)
            {
                centeredVecs.Add(v - center);
            }
            return centeredVecs;
        }
    }
}
