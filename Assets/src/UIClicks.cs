using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Raises onSingleClick for a click that is not part of a double click.
/// </summary>
public class UIClicks : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onSingleClick = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 1)
        {
            onSingleClick.Invoke();
        }
    }
}
