// Stand-in for UnityEngine's physics (Unity can't run here): only what the project calls, with
// raycasts against sphere colliders.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    /// <summary>
    /// Sphere around the transformed center; the radius scales with the largest lossyScale axis.
    /// </summary>
    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest hit on a sphere collider of an active object not on layer "Ignore
        /// Raycast"; as in Unity, a sphere holding the ray's origin is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            foreach (SphereCollider s in Object.FindObjectsOfType<SphereCollider>())
            {
                Vector3 scale = s.transform.lossyScale, offset = ray.origin - s.transform.TransformPoint(s.center);
                float r = s.radius * MathF.Max(MathF.Abs(scale.x), MathF.Max(MathF.Abs(scale.y), MathF.Abs(scale.z)));
                float b = Vector3.Dot(offset, ray.direction);
                float t = -b - MathF.Sqrt(b * b - offset.sqrMagnitude + r * r);
                if (s.gameObject.layer != 2 && t >= 0 && t <= hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = s };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
