/*
 * Turns drags on a UI image into values for the cross-platform input manager's horizontal and
 * vertical virtual axes. It also starts automatic fire when a press begins inside the fire button
 * area. Each press records its start point, each drag publishes the scaled offset added to the
 * total kept from earlier presses, and each release stores the result as the new base. The static
 * touched flag reports whether a press is currently held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

[RequireComponent(typeof(Image))]
public class MyTouchPad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

    public RectTransform fireButtonArea;
    public ButtonsListener buttonListener;

    public enum AxisOption {
        Both,
        OnlyHorizontal,
        OnlyVertical
    }

    public string horizontalAxisName = "Horizontal";
    public string verticalAxisName = "Vertical";
    public AxisOption axesToUse;
    public float Xsensitivity = 1f;
    public float Ysensitivity = 1f;

    private Vector3 m_StartPos;
    private Vector2 m_PreviousDelta;
    private Vector2 pointerDelta;
	private Vector3 m_JoytickOutput;
	private bool m_UseX;
	private bool m_UseY;
	private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; 
	private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis;
    private Vector2 m_PreviousTouchPos;
    private Vector2 m_Center;
    private Image m_Image;
    private Vector2 m_PreviousMouse;
    bool touchSupported;
    Vector2 prevAxisValue;
    Vector2 axisValue;

    float touchPadWidth;
    float touchPadHeight;
    float horizontalContolCoeff;
    float verticalControlCoeff;
    public static bool touched;

    void OnEnable()
	{
        // Only Android and iOS players use the event position as the press point; elsewhere the
        // mouse position is read.
        if (UnityEngine.Application.platform == RuntimePlatform.Android ||
            UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            touchSupported = true;
        }

		CreateVirtualAxes();
        // The pad width is taken as half the screen, so before sensitivity a drag across half the
        // width adds 360 horizontally and one across the full height adds 180 vertically. On a
        // 1920 by 1080 screen, 100 pixels to the right gives 37.5.
        touchPadWidth = Screen.width / 2f;
        touchPadHeight = Screen.height;
        horizontalContolCoeff = 360f / touchPadWidth;
        verticalControlCoeff = 180f /touchPadHeight;
        // Publishes the stored base, which is zero right after CreateVirtualAxes, so the axes
        // start at rest.
        UpdateVirtualAxes(Vector2.zero);
	}

    void Start()
    {
        m_Image = GetComponent<Image>();
        m_Center = m_Image.transform.position;
    }

    public void CreateVirtualAxes()
	{
		m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal);
		m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical);
		
		if (m_UseX)
		{
			// An axis already registered under the same name is removed first, so the new one can
			// be registered in its place.
			if (CrossPlatformInputManager.AxisExists(horizontalAxisName))
			{
				CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
			}
            m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
		}
		if (m_UseY ) 
		{
			if (CrossPlatformInputManager.AxisExists(verticalAxisName))
			{
				CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
			}
            m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
		}
        prevAxisValue = Vector2.zero;
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (touchSupported)
        {
            m_Center = data.position;
        }
        else
        {
            m_Center = Input.mousePosition;
        }

        // Fire starts only when the press begins inside the fire area; dragging into the area
        // later does not start it.
        if (RectTransformUtility.RectangleContainsScreenPoint(fireButtonArea, data.position, data.pressEventCamera))
        {
            buttonListener.PlayerWeaponFireAuto(true);
        }
        touched = true;
    }

    public void OnDrag(PointerEventData data)
    {
        pointerDelta = new Vector2(data.position.x - m_Center.x, data.position.y - m_Center.y);
        pointerDelta.x = pointerDelta.x * Xsensitivity * horizontalContolCoeff;
        pointerDelta.y = pointerDelta.y * Ysensitivity * verticalControlCoeff;
        UpdateVirtualAxes(pointerDelta);
    }

    private void UpdateVirtualAxes(Vector2 newValue)
    {
        // Adds the drag offset to the base from previous presses, so the axes report an
        // accumulated total rather than per-frame change. After a release at 37.5, a new drag
        // worth 15 reports 52.5.
        axisValue = prevAxisValue + newValue;
        if(m_UseX) 
        {
            m_HorizontalVirtualAxis.Update(axisValue.x);
        }
        if(m_UseY) 
        {
            m_VerticalVirtualAxis.Update(axisValue.y);
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        // Keeps the total so the next press continues from it; auto fire stops on every release,
        // wherever the press began.
        prevAxisValue = axisValue;
        buttonListener.PlayerWeaponFireAuto(false);
        touched = false;
    }


}
