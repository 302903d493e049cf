/*
 * Static events that broadcast settings-screen activation, control selection and control movement.
 * ControlsSettingsManager subscribes to all three in OnEnable and removes itself in OnDisable.
 */
using UnityEngine;

public class EventsAgregator : MonoBehaviour
{
    public delegate void ControlElementsSettingsScreenActivatedEvent();
    public static event ControlElementsSettingsScreenActivatedEvent OnControlElementsSettingsScreenActivated;
    /// <summary>
    /// Each raiser checks for subscribers first, so raising an event nobody listens to does
    /// nothing. Because the events are static, a subscriber stays referenced until it unsubscribes.
    /// </summary>
    public static void ControlElementsSettingsScreenActivated()
    {
        if (OnControlElementsSettingsScreenActivated != null)
        {
            OnControlElementsSettingsScreenActivated();
        }
    }

    public delegate void ControlElementPositionChangeEvent(Vector2 newPosition);
    public static event ControlElementPositionChangeEvent OnControlElementPositionChange;
    public static void ControlElementPositionChange(Vector2 newPosition)
    {
        if (OnControlElementPositionChange != null)
        {
            OnControlElementPositionChange(newPosition);
        }
    }

    public delegate void ControlElementSelectedEvent(RectTransform rectTransform, bool selected);
    public static event ControlElementSelectedEvent OnControlElementSelected;
    public static void ControlElementSelected(RectTransform rectTransform, bool selected)
    {
        if (OnControlElementSelected != null)
        {
            OnControlElementSelected(rectTransform, selected);
        }
    }
}
