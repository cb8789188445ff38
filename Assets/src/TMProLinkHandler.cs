using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports clicks on the &lt;link&gt; spans of the TMP text on this object.
/// </summary>
public class TMProLinkHandler : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Raised with the link's ID and its visible text.
    /// </summary>
    public event Action<string, string> OnLinkClicked;

    public void OnPointerClick(PointerEventData eventData)
    {
        var text = GetComponent<TMP_Text>();
        int index = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, null);
        if (index == -1)
        {
            return;
        }

        var link = text.textInfo.linkInfo[index];
        if (OnLinkClicked != null)
        {
            OnLinkClicked(link.GetLinkID(), link.GetLinkText());
        }
    }
}
