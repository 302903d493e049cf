using UnityEngine;
using UnityEngine.EventSystems;

// A control's mirror on the controls settings panel: pressing selects it, dragging moves it and
// reports the new anchoredPosition to ControlsSettingsManager through EventsAgregator.
public class ControlElementMirror : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private RectTransform rectTransform;

    void Awake()
    {
        rectTransform = transform as RectTransform;
    }

    public void OnPointerDown(PointerEventData data)
    {
        EventsAgregator.ControlElementSelected(rectTransform, true);
    }

    public void OnDrag(PointerEventData data)
    {
        rectTransform.anchoredPosition += data.delta;
        EventsAgregator.ControlElementPositionChange(rectTransform.anchoredPosition);
    }
}
