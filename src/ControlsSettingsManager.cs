/*
 * Lets the player move and resize touch controls on a settings screen, and keeps the layout in
 * PlayerPrefs. Awake captures each element's default geometry, loads or seeds its saved values,
 * and applies them through ResetToSaved. While editing, selection and position events and the
 * scale slider change only the mirror RectTransforms and current values, and they set
 * settingsChanged. Save commits current values to the live controls and PlayerPrefs, ResetToSaved
 * discards edits, and ResetToDefaults restores default geometry on the mirrors.
 * activeControlElement is shared by all of these and doubles as a loop variable: Save and
 * ResetToDefaults restore it afterwards, and ResetToSaved clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsSettingsManager : MonoBehaviour
{    
    public UISingleScreenBase controlsSettingsPanel;
    public UISingleScreenBase controlsSettingsExitDialog;
    public GameObject lookJoystickMirrorGo;
    public GameObject fireButtonMirrorGo;

    public RectTransform marker;

    public Slider scaleSlider;
    public Dropdown cameraModeDropdown;

    [Space(10)]
    public ControlElement[] controlElements;

    /// <summary>
    /// Set by each accepted position or size change and by ResetToDefaults, and cleared by Save and
    /// ResetToSaved. CloseSettingsScreen uses it to choose between the exit dialog and closing the
    /// panel.
    /// </summary>
    [SerializeField]
    [Space(10)]
    private bool settingsChanged = false;

    private RectTransform selectedRectTransform;
    private Vector2 newSize;
    private ControlElement activeControlElement;
    private int cameraModeId;

    /// <summary>
    /// Suffixes appended to each ppKey to form its PlayerPrefs keys for X, Y and scale. A ppKey of
    /// "Fire" gives "FireX1", "FireY1" and "FireS1".
    /// </summary>
    private string enddingX = "X1";
    private string enddingY = "Y1";
    private string enddingS = "S1";

    /// <summary>
    /// Range of the scale slider. Its midpoint, (0.5 + 1.5) / 2 = 1, is the neutral value shown
    /// when nothing is selected.
    /// </summary>
    private float minScale = 0.5f;
    private float maxScale = 1.5f;

    /// <summary>
    /// Where the marker sits before it is attached to a selected control, so that clearing the
    /// selection can put it back.
    /// </summary>
    private Transform initialMarkerParent;
    private Vector2 initialMarkerPos;

    private void Awake()
    {
        float savedX = 0;
        float savedY = 0;
        float savedScale = 1;
        settingsChanged = false;
        GetDeviceSettings();

        // Defaults come from the live RectTransform when one is assigned, otherwise from the
        // mirror. defaultScale is fixed at 1 because sizes are always computed as defaultSize
        // times a scale.
        for (int i = 0; i < controlElements.Length; i++)
        {
            activeControlElement = controlElements[i];

            if (activeControlElement.rectTransform)
            {
                activeControlElement.defaultPos = activeControlElement.rectTransform.anchoredPosition;
                activeControlElement.defaultSize = activeControlElement.rectTransform.sizeDelta;

                if (activeControlElement.rectTransformChild)
                {
                    activeControlElement.defaultSizeChild = activeControlElement.rectTransformChild.sizeDelta;
                }

                activeControlElement.defaultScale = 1;
            }
            else
            {
                activeControlElement.defaultPos = activeControlElement.rectTransformMirror.anchoredPosition;
                activeControlElement.defaultSize = activeControlElement.rectTransformMirror.sizeDelta;

                if (activeControlElement.rectTransformChildMirror)
                {
                    activeControlElement.defaultSizeChild = activeControlElement.rectTransformChildMirror.sizeDelta;
                }

                activeControlElement.defaultScale = 1;
            }

            // The X key stands for all three keys. On first run, the current anchored position and
            // a scale of 1 are written as the saved layout. Afterwards the stored values are read,
            // and the GetFloat fallbacks matter only if the Y or S key is missing.
            if (!PlayerPrefs.HasKey(activeControlElement.ppKey + enddingX))
            {
                if (activeControlElement.rectTransform)
                {
                    savedX = activeControlElement.rectTransform.anchoredPosition.x;
                    savedY = activeControlElement.rectTransform.anchoredPosition.y;
                }
                else
                {
                    savedX = activeControlElement.rectTransformMirror.anchoredPosition.x;
                    savedY = activeControlElement.rectTransformMirror.anchoredPosition.y;
                }
                savedScale = 1;
                
                PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingX, savedX);
                PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingY, savedY);
                PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingS, savedScale);
                PlayerPrefs.Save();
            }
            else
            {
                savedX = PlayerPrefs.GetFloat(activeControlElement.ppKey + enddingX, activeControlElement.defaultPos.x);
                savedY = PlayerPrefs.GetFloat(activeControlElement.ppKey + enddingY, activeControlElement.defaultPos.y);
                savedScale = PlayerPrefs.GetFloat(activeControlElement.ppKey + enddingS, activeControlElement.currentScale);
            }

            activeControlElement.savedPos = new Vector2(savedX, savedY);
            activeControlElement.savedScale = savedScale;
            activeControlElement.currentPos = activeControlElement.savedPos;
            activeControlElement.currentScale = activeControlElement.savedScale;
        }

        initialMarkerParent = marker.parent;
        initialMarkerPos = marker.anchoredPosition;

        // Runtime listeners are cleared before the value is set, so no handler runs during setup.
        // ControlElementSizeChange is attached only once a control is selected.
        scaleSlider.onValueChanged.RemoveAllListeners();
        scaleSlider.minValue = minScale;
        scaleSlider.maxValue = maxScale;
        scaleSlider.value = (scaleSlider.maxValue + scaleSlider.minValue) / 2;
        // Needs at least two dropdown options; indexes 0 and 1 are the two modes handled by
        // CameraDropdownValChange.
        cameraModeDropdown.options[0].text = LocalisationManager.Translate("SetCamFbTxt");
        cameraModeDropdown.options[1].text = LocalisationManager.Translate("SetCamFaTxt");
        cameraModeDropdown.captionText.text = cameraModeDropdown.options[0].text;

        cameraModeId = 0;
        // The listener is detached while the value is assigned, and the handler is then called
        // directly, so the mirror visibility for mode 0 is applied exactly once.
        cameraModeDropdown.onValueChanged.RemoveAllListeners();
        cameraModeDropdown.value = cameraModeId;
        cameraModeDropdown.onValueChanged.AddListener(CameraDropdownValChange);
        
        CameraDropdownValChange(cameraModeId);

        ResetToSaved();
    }

    /// <summary>
    /// Subscriptions to the static events are paired with removals in OnDisable, so a disabled
    /// manager is not called.
    /// </summary>
    private void OnEnable()
    {
        EventsAgregator.OnControlElementsSettingsScreenActivated += ResetToSaved;
        EventsAgregator.OnControlElementSelected += ControlElementSelected;
        EventsAgregator.OnControlElementPositionChange += ControlElementPositionChange;
    }

    private void OnDisable()
    {
        EventsAgregator.OnControlElementsSettingsScreenActivated -= ResetToSaved;
        EventsAgregator.OnControlElementSelected -= ControlElementSelected;
        EventsAgregator.OnControlElementPositionChange -= ControlElementPositionChange;
    }

    /// <summary>
    /// Stretches the marker over the chosen control and looks up its element by mirror
    /// RectTransform. On a match, the slider is set to that element's scale with runtime listeners
    /// removed, so ControlElementSizeChange does not fire for the selection itself, and then it is
    /// reattached.
    /// </summary>
    private void ControlElementSelected(RectTransform rectTransform, bool selected)
    {
        selectedRectTransform = rectTransform;

        SetAndStretchToParentSize(marker, rectTransform);

        activeControlElement = null;
        for (int i = 0; i < controlElements.Length; i++)
        {
            activeControlElement = controlElements[i];

            if (activeControlElement.rectTransformMirror == rectTransform)
            {
                scaleSlider.onValueChanged.RemoveAllListeners();
                scaleSlider.value = activeControlElement.currentScale;
                scaleSlider.onValueChanged.AddListener(ControlElementSizeChange);
                break;
            }
        }
    }

    /// <summary>
    /// Mode 0 shows the fire-button mirror and hides the look-joystick mirror; any other value does
    /// the reverse.
    /// </summary>
    private void CameraDropdownValChange(int cameraMode)
    {
        if (cameraMode == 0)
        {
            lookJoystickMirrorGo.SetActive(false);
            fireButtonMirrorGo.SetActive(true);
        }
        else
        {
            fireButtonMirrorGo.SetActive(false);
            lookJoystickMirrorGo.SetActive(true);
        }

        // The marker is parented to the selected mirror. If hiding a mirror made the marker
        // inactive, the selection is dropped and the marker is returned to its starting parent and
        // position.
        if (!marker.gameObject.activeInHierarchy)
        {
            selectedRectTransform = null;
            activeControlElement = null;
            if (initialMarkerParent != null)
            {
                marker.SetParent(initialMarkerParent);
            }
            marker.anchoredPosition = initialMarkerPos;
        }
    }

    /// <summary>
    /// Takes the position from the active element's mirror anchoredPosition, so the mirror must
    /// already have moved when this event is raised.
    /// </summary>
    private void ControlElementPositionChange(Vector2 newPosition)
    {
        if ((selectedRectTransform == null) || (activeControlElement == null))
        {
            return;
        }
        
        activeControlElement.currentPos = activeControlElement.rectTransformMirror.anchoredPosition;

        settingsChanged = true;
    }

    /// <summary>
    /// Scale multiplies defaultSize, not the current size, so it is absolute. A 200 by 100 default
    /// at slider value 1.2 becomes 240 by 120 however often the slider moves.
    /// </summary>
    public void ControlElementSizeChange(float _scale)
    {
        if ((selectedRectTransform == null) || (activeControlElement == null))
        {
            return;
        }

        activeControlElement.rectTransformMirror.sizeDelta = activeControlElement.defaultSize * _scale;

        if (activeControlElement.rectTransformChildMirror)
        {
            activeControlElement.rectTransformChildMirror.sizeDelta = activeControlElement.defaultSizeChild * _scale;
        }

        activeControlElement.currentScale = _scale;

        settingsChanged = true;
    }

    /// <summary>
    /// Only the mirrors and current values are reset; saved values and live controls stay as they
    /// were until Save, so ResetToSaved can still undo this. The selection is kept, so the slider
    /// then shows the selected element's scale of 1.
    /// </summary>
    public void ResetToDefaults()
    {
        ControlElement selectedControlElement = activeControlElement;
        for (int i = 0; i < controlElements.Length; i++)
        {
            activeControlElement = controlElements[i];

            activeControlElement.currentPos = activeControlElement.defaultPos;
            activeControlElement.currentScale = 1;

            activeControlElement.rectTransformMirror.anchoredPosition = activeControlElement.defaultPos;
            activeControlElement.rectTransformMirror.sizeDelta = activeControlElement.defaultSize;

            if (activeControlElement.rectTransformChildMirror)
            {
                activeControlElement.rectTransformChildMirror.sizeDelta = activeControlElement.defaultSizeChild;
            }
        }
        activeControlElement = selectedControlElement;

        settingsChanged = true;

        ResetScaleSlider();
    }

    /// <summary>
    /// Runs from Awake and on the settings-screen-activated event. It copies saved values to
    /// current values and applies them to both the live and the mirror controls. Where a live child
    /// exists, it also calls ResetSize on any JoystickAdvanced on or above the live RectTransform.
    /// </summary>
    public void ResetToSaved()
    {
        for (int i = 0; i < controlElements.Length; i++)
        {
            activeControlElement = controlElements[i];

            activeControlElement.currentPos = activeControlElement.savedPos;
            activeControlElement.currentScale = activeControlElement.savedScale;

            if (activeControlElement.rectTransform)
            {
                if (activeControlElement.rectTransformPositionSetter)
                {
                    activeControlElement.rectTransformPositionSetter.anchoredPosition = activeControlElement.currentPos;
                }
                
                activeControlElement.rectTransform.anchoredPosition = activeControlElement.currentPos;
                activeControlElement.rectTransform.sizeDelta = activeControlElement.defaultSize * activeControlElement.currentScale;

                if (activeControlElement.rectTransformChild)
                {
                    activeControlElement.rectTransformChild.anchoredPosition = activeControlElement.currentPos;
                    activeControlElement.rectTransformChild.sizeDelta = activeControlElement.defaultSizeChild * activeControlElement.currentScale;

                    JoystickAdvanced ja = activeControlElement.rectTransform.GetComponentInParent<JoystickAdvanced>();
                    if (ja != null)
                    {
                        ja.ResetSize();
                    }
                }
            }

            activeControlElement.rectTransformMirror.anchoredPosition = activeControlElement.currentPos;
            activeControlElement.rectTransformMirror.sizeDelta = activeControlElement.defaultSize * activeControlElement.currentScale;

            if (activeControlElement.rectTransformChildMirror)
            {
                activeControlElement.rectTransformChildMirror.sizeDelta = activeControlElement.defaultSizeChild * activeControlElement.currentScale;
            }
        }

        // The selection is cleared before the slider reset, so a still-attached
        // ControlElementSizeChange fired by that reset returns early.
        selectedRectTransform = null;
        activeControlElement = null;
        if (initialMarkerParent != null)
        {
            marker.SetParent(initialMarkerParent);
        }
        marker.anchoredPosition = initialMarkerPos;

        settingsChanged = false;

        ResetScaleSlider();
    }
    
    /// <summary>
    /// With an element selected, the slider shows its scale without triggering a resize. Otherwise
    /// it returns to the neutral midpoint of 1.
    /// </summary>
    private void ResetScaleSlider()
    {
        if (activeControlElement != null)
        {
            scaleSlider.onValueChanged.RemoveAllListeners();
            scaleSlider.value = activeControlElement.currentScale;
            scaleSlider.onValueChanged.AddListener(ControlElementSizeChange);
        }
        else
        {
            scaleSlider.value = (scaleSlider.maxValue + scaleSlider.minValue) / 2;
        }
    }

    public void ShowControlsSettingsScreen()
    {
        if (!controlsSettingsPanel.ScreenActivated)
        {
            controlsSettingsPanel.Localize();
            controlsSettingsPanel.ActivateScreen();
        }
    }

    /// <summary>
    /// With unsaved edits, the exit dialog opens and the panel stays open.
    /// </summary>
    public void CloseSettingsScreen()
    {
        if (settingsChanged)
        {
            if (!controlsSettingsExitDialog.ScreenActivated)
            {
                controlsSettingsExitDialog.Localize();
                controlsSettingsExitDialog.ActivateScreen();
            }
        }
        else
        {
            controlsSettingsPanel.DeactivateScreen();
        }
    }

    /// <summary>
    /// Commits current values as saved and applies them to the live controls, since the mirrors
    /// already show them. It writes all three keys and calls PlayerPrefs.Save once per element. The
    /// selection is restored afterwards so editing can continue.
    /// </summary>
    public void Save()
    {
        ControlElement selectedControlElement = activeControlElement;
        for (int i = 0; i < controlElements.Length; i++)
        {
            activeControlElement = controlElements[i];

            activeControlElement.savedPos = activeControlElement.currentPos;
            activeControlElement.savedScale = activeControlElement.currentScale;

            if (activeControlElement.rectTransform)
            {
                if (activeControlElement.rectTransformPositionSetter)
                {
                    activeControlElement.rectTransformPositionSetter.anchoredPosition = activeControlElement.currentPos;
                }

                activeControlElement.rectTransform.anchoredPosition = activeControlElement.currentPos;
                activeControlElement.rectTransform.sizeDelta = activeControlElement.defaultSize * activeControlElement.currentScale;

                if (activeControlElement.rectTransformChild)
                {
                    activeControlElement.rectTransformChild.anchoredPosition = activeControlElement.currentPos;
                    activeControlElement.rectTransformChild.sizeDelta = activeControlElement.defaultSizeChild * activeControlElement.currentScale;

                    JoystickAdvanced ja = activeControlElement.rectTransform.GetComponentInParent<JoystickAdvanced>();
                    if (ja != null)
                    {
                        ja.ResetSize();
                    }
                }
            }

            PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingX, activeControlElement.currentPos.x);
            PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingY, activeControlElement.currentPos.y);
            PlayerPrefs.SetFloat(activeControlElement.ppKey + enddingS, activeControlElement.currentScale);
            PlayerPrefs.Save();
        }
        activeControlElement = selectedControlElement;

        settingsChanged = false;
    }

    /// <summary>
    /// Reparents _mRect and anchors it to the full parent rect with zero offsets, so it covers the
    /// parent exactly whatever the parent's size.
    /// </summary>
    public void SetAndStretchToParentSize(RectTransform _mRect, RectTransform _parent)
    {
        _mRect.transform.SetParent(_parent);
        _mRect.anchorMin = new Vector2(0, 0);
        _mRect.anchorMax = new Vector2(1, 1);
        _mRect.offsetMin = new Vector2(0, 0);
        _mRect.offsetMax = new Vector2(0, 0);
    }

    /// <summary>
    /// Acts only on the iOS player. Screens over 9 inches diagonally get a 1024 by 768 reference
    /// resolution on every CanvasScaler returned by GetComponentsInChildren, those over 7 inches
    /// get 1024 by 600, and smaller ones keep their scene values.
    /// </summary>
    private void GetDeviceSettings()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        float diagonalSizeInInches = GetDeviceDiagonalSizeInInches();
        if (diagonalSizeInInches > 9)
        {
            CanvasScaler[] canvasScalers = GetComponentsInChildren<CanvasScaler>();

            for (int i = 0; i < canvasScalers.Length; i++)
            {
                canvasScalers[i].referenceResolution = new Vector2(1024, 768);
            }
        }
        else if (diagonalSizeInInches > 7)
        {
            CanvasScaler[] canvasScalers = GetComponentsInChildren<CanvasScaler>();

            for (int i = 0; i < canvasScalers.Length; i++)
            {
                canvasScalers[i].referenceResolution = new Vector2(1024, 600);
            }
        }
    }

    /// <summary>
    /// Pixel size divided by dpi gives inches per side, which Pythagoras combines: 1536 by 2048 at
    /// 264 dpi is 5.82 by 7.76 inches, about 9.7 diagonally. If Screen.dpi is 0, the float division
    /// yields infinity, which counts as over 9.
    /// </summary>
    private float GetDeviceDiagonalSizeInInches()
    {
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

        return diagonalInches;
    }
}
