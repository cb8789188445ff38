/*
 * Deactivates its game object on startup unless the running player matches the chosen Platform; in
 * the editor it always stays active.
 */
using UnityEngine;

public class EnableByPlatform : MonoBehaviour
{
    [SerializeField]
    public Platform Platform;

    private void Awake()
    {
        if (Application.isEditor)
            return;

        switch (Platform)
        {
            // Apple covers both iPhone and macOS players.
            case Platform.Apple:
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                    return;
                break;
            case Platform.Android:
                if (Application.platform == RuntimePlatform.Android)
                    return;
                break;
            case Platform.Windows:
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                    return;
                break;
        }

        // Reached on any mismatch, including Platform values that have no case.
        gameObject.SetActive(false);
    }
}
