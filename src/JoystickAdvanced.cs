/*
 * Turns pointer presses and drags on a UI element into two CrossPlatformInput axis values.
 * OnEnable registers the axes and records the base's home position and movement range. Pointer
 * down optionally moves the base under the finger, then runs the drag path. The drag path clamps
 * the pointer's offset to the range, places the handle, and writes offset divided by range to the
 * axes. Pointer up, and disabling, return both axes to zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

// On-screen stick of the twin-stick controls. The handle follows the pointer within the base's
// radius; the offset, scaled to -1..1, feeds two CrossPlatformInput virtual axes. A dynamic
// joystick moves its base to where the press starts, a static one stays in place.
public class JoystickAdvanced : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public RectTransform joystickBase;
    public RectTransform joystickHandle;
    public string horizontalAxisName = "Horizontal";
    public string verticalAxisName = "Vertical";
    public bool staticJoystick = true;

    private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis;
    private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis;
    private Vector2 baseHomePos;
    /// <summary>
    /// Half the base's width, at least 1, so the division in OnDrag never divides by zero.
    /// </summary>
    private float movementRange = 1f;

    void OnEnable()
    {
        if (joystickBase == null)
        {
            joystickBase = transform as RectTransform;
        }
        CreateVirtualAxes();
        ResetSize();
    }

    void OnDisable()
    {
        // A hidden stick must not leave its axes held.
        UpdateVirtualAxes(Vector2.zero);
    }

    public void CreateVirtualAxes()
    {
        if (CrossPlatformInputManager.AxisExists(horizontalAxisName))
        {
            // An axis with the same name is removed first, so re-enabling this stick, or another
            // stick using the same names, replaces the registration instead of adding a duplicate.
            CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
        }
        m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);

        if (CrossPlatformInputManager.AxisExists(verticalAxisName))
        {
            CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
        }
        m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
    }

    // Takes the base's place and size again after the controls layout moved or scaled it.
    public void ResetSize()
    {
        if (joystickBase == null)
        {
            return;
        }
        // The current position becomes home, so call this while the base is at rest and not moved
        // by a dynamic press.
        baseHomePos = joystickBase.anchoredPosition;
        // Example: a base 200 wide gives a range of 100.
        movementRange = Mathf.Max(1f, joystickBase.sizeDelta.x / 2f);
        CenterHandle();
    }

    public void SetStaticJoystick(bool isStatic)
    {
        staticJoystick = isStatic;
        if (staticJoystick && joystickBase != null)
        {
            joystickBase.anchoredPosition = baseHomePos;
            CenterHandle();
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (!staticJoystick)
        {
            // Only x and y follow the pointer and z is kept; the following OnDrag then sees a zero
            // offset, so the press starts with centred axes.
            joystickBase.position = new Vector3(data.position.x, data.position.y, joystickBase.position.z);
        }
        OnDrag(data);
    }

    public void OnDrag(PointerEventData data)
    {
        // With range 100, a pointer 150 px to the right clamps to (100, 0) and sends (1, 0); a
        // pointer 50 right and 50 up lies inside the circle and sends (0.5, 0.5).
        Vector2 offset = Vector2.ClampMagnitude(data.position - (Vector2)joystickBase.position, movementRange);
        if (joystickHandle != null)
        {
            joystickHandle.position = joystickBase.position + (Vector3)offset;
        }
        UpdateVirtualAxes(offset / movementRange);
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (!staticJoystick)
        {
            // Returns a dynamic base to the home recorded in ResetSize.
            joystickBase.anchoredPosition = baseHomePos;
        }
        CenterHandle();
        UpdateVirtualAxes(Vector2.zero);
    }

    void CenterHandle()
    {
        if (joystickHandle != null)
        {
            joystickHandle.position = joystickBase.position;
        }
    }

    void UpdateVirtualAxes(Vector2 value)
    {
        if (m_HorizontalVirtualAxis != null)
        {
            m_HorizontalVirtualAxis.Update(value.x);
        }
        if (m_VerticalVirtualAxis != null)
        {
            m_VerticalVirtualAxis.Update(value.y);
        }
    }
}
