using UnityEngine;

/// <summary>
/// One interface sound, played through the AudioSource on this object; M4LControl finds it by its
/// type.
/// </summary>
public class UISound : MonoBehaviour
{
    public UISoundType UISoundType;

    public void Play()
    {
        GetComponent<AudioSource>().Play();
    }
}
