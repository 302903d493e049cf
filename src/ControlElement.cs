/*
 * A serializable record for one on-screen control. It holds the PlayerPrefs key prefix, the live
 * and mirror RectTransforms, and the default, saved and current position and scale that
 * ControlsSettingsManager copies between.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class ControlElement
{    
    public string ppKey;
    public RectTransform rectTransform;
    public RectTransform rectTransformChild;
    public RectTransform rectTransformPositionSetter;
    public RectTransform rectTransformMirror;
    public RectTransform rectTransformChildMirror;

    [Space(10)]
    public Vector2 defaultPos;
    public Vector2 savedPos;
    public Vector2 currentPos;

    [Space(10)]
    public Vector2 defaultSize;
    public Vector2 defaultSizeChild;
    public float defaultScale;  //Should always be == 1
    public float savedScale;
    public float currentScale;
}
