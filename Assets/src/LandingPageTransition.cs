using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the landing page out: its CanvasGroup goes to transparent, then the page is hidden and
/// its alpha restored for the next time it is shown.
/// </summary>
public class LandingPageTransition : MonoBehaviour
{
    [SerializeField]
    private float duration = 0.5f;

    /// <summary>
    /// Does nothing while the landing page is hidden.
    /// </summary>
    public void FadeOut()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(Fade(GetComponent<CanvasGroup>()));
    }

    private IEnumerator Fade(CanvasGroup group)
    {
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            group.alpha = 1 - time / duration;
            yield return null;
        }

        gameObject.SetActive(false);
        group.alpha = 1;
    }
}
