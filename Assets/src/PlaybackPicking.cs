using UnityEngine;

/// <summary>
/// Finds the atom under a ray: one pooled sphere collider per atom, placed at the atoms of the
/// last built frame.
/// </summary>
public class PlaybackPicking : MonoBehaviour
{
    [SerializeField]
    private PlaybackInterpolateParticles interpolate;

    private IndexedPool<AtomColliderInfo> colliders;

    private void Awake()
    {
        var template = new GameObject("Atom Collider");
        template.transform.SetParent(transform, false);
        template.AddComponent<SphereCollider>();
        colliders = new IndexedPool<AtomColliderInfo>(template.AddComponent<AtomColliderInfo>(), transform);
    }

    /// <summary>
    /// Moves one collider onto each atom, sized to it.
    /// </summary>
    public void RefreshColliders()
    {
        colliders.SetActive(interpolate.atomCount);
        for (int i = 0; i < interpolate.atomCount; i++)
        {
            var atom = interpolate.atomParticles[i / interpolate.atomsPerBatch][i % interpolate.atomsPerBatch];
            var info = colliders[i];
            info.AtomID = i;
            info.transform.position = atom.position;
            info.GetComponent<SphereCollider>().radius = atom.startSize * 0.5f;
        }
    }

    public bool Raycast(Ray ray, out RaycastHit hit)
    {
        return Physics.Raycast(ray, out hit);
    }
}
