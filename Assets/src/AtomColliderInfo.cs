using UnityEngine;

/// <summary>
/// Names the atom that the collider on this object stands for.
/// </summary>
public class AtomColliderInfo : MonoBehaviour
{
    public int AtomID;
}
