// Stand-in for UnityEngine.EventSystems (Unity can't run here): only what the project calls.
// There is no UI raycaster, so raycasts find nothing; the Host delivers clicks itself.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// The first EventSystem on an active object, or null.
        /// </summary>
        public static EventSystem current => Object.FindObjectsOfType<EventSystem>().FirstOrDefault();

        /// <summary>
        /// Only clears raycastResults: there is no UI raycaster.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        /// <summary>
        /// Always false: there is no UI raycaster.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        /// <summary>
        /// Screen position in pixels.
        /// </summary>
        public Vector2 position { get; set; }
        public int clickCount { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>
    /// Gets the Host's clicks on its GameObject.
    /// </summary>
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
