// Stand-in for UnityEngine.EventSystems (Unity UI): EventSystem, pointer event data, handler interfaces; UnityEngine.RectTransformUtility.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        protected internal override void OnEngineEnable() { current = this; }
        protected internal override void OnEngineDisable() { if (current == this) current = null; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Camera pressEventCamera { get; set; }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Screen-space overlay: screen pixels are world units, so the point is taken into the rect's plane.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // cam is ignored, so every canvas is treated as screen-space overlay, whereas Unity
            // casts a ray through cam when one is given.
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
