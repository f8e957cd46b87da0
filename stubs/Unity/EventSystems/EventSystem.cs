// Stand-in for uGUI's UnityEngine.EventSystems (UIBehaviour, EventSystem, pointer events, raycast results), which can't run here.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component; UI objects get a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>Screen position in pixels (origin bottom left).</summary>
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>Raycasts the pointer against the screen-space UI (see UILayout.Raycast).</summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem fallback;

        /// <summary>The first enabled EventSystem, or one made on first use if the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem es in FindObjectsByType<EventSystem>(FindObjectsSortMode.InstanceID))
                {
                    if (es.isActiveAndEnabled)
                    {
                        return es;
                    }
                }
                if (fallback == null)
                {
                    fallback = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return fallback;
            }
        }

        /// <summary>Fills results with the UI objects under the pointer, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject go in UILayout.Raycast(eventData.position))
            {
                raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }
    }
}
