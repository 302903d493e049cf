// Small helpers that build UI objects the way the editor's scene files hold them: RectTransform objects,
// texts, images, controls, screens and panels, and the persistent calls that wire a control to what it calls.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UiKit
{
    public const string Translatable = "TranslatableText";

    public static GameObject Node(Transform parent, string name, float x = 0, float y = 0, float w = 160, float h = 40)
    {
        var g = new GameObject(name, typeof(RectTransform));
        var r = (RectTransform)g.transform;
        if (parent != null) r.SetParent(parent, false);
        r.anchoredPosition = new Vector2(x, y);
        r.sizeDelta = new Vector2(w, h);
        return g;
    }

    // Fills its parent: anchors 0..1, no offsets.
    public static GameObject Stretch(GameObject g)
    {
        var r = (RectTransform)g.transform;
        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        r.sizeDelta = Vector2.zero;
        r.anchoredPosition = Vector2.zero;
        return g;
    }

    public static GameObject Group(Transform parent, string name) { return Stretch(Node(parent, name)); }

    // A Text; a translatable one is tagged and named after its localisation key.
    public static Text Text(Transform parent, string name, string text, bool translatable = true, float x = 0, float y = 0)
    {
        Text t = Node(parent, name, x, y).AddComponent<Text>();
        t.text = text;
        if (translatable) t.gameObject.tag = Translatable;
        return t;
    }

    public static Image Image(Transform parent, string name, float x = 0, float y = 0, float w = 100, float h = 100)
    {
        return Node(parent, name, x, y, w, h).AddComponent<Image>();
    }

    // Scene files keep an enum argument (a screen type) as its number.
    public static void Call(UnityEventBase e, Object target, string method, object arg = null)
    {
        e.AddPersistentListener(target, method, arg is System.Enum ? System.Convert.ToInt32(arg) : arg);
    }

    // A button with its image and (when labelKey is given) a translatable label child.
    public static Button Button(Transform parent, string name, string labelKey, string label, float x = 0, float y = 0)
    {
        GameObject g = Node(parent, name, x, y);
        g.AddComponent<Image>();
        Button b = g.AddComponent<Button>();
        if (labelKey != null) Text(g.transform, labelKey, label);
        return b;
    }

    public static Button Button(Transform parent, string name, string labelKey, string label, Object target, string method, object arg = null)
    {
        Button b = Button(parent, name, labelKey, label);
        Call(b.onClick, target, method, arg);
        return b;
    }

    public static Toggle Toggle(Transform parent, string name, string labelKey, string label, bool on)
    {
        GameObject g = Node(parent, name);
        g.AddComponent<Image>();
        Toggle t = g.AddComponent<Toggle>();
        t.isOn = on;
        if (labelKey != null) Text(g.transform, labelKey, label);
        return t;
    }

    public static Slider Slider(Transform parent, string name, float min, float max, float value)
    {
        Slider s = Node(parent, name).AddComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.value = value;
        return s;
    }

    // A dropdown with its caption text ("Label" child) and the given options.
    public static Dropdown Dropdown(Transform parent, string name, params string[] options)
    {
        GameObject g = Node(parent, name);
        g.AddComponent<Image>();
        Dropdown d = g.AddComponent<Dropdown>();
        d.captionText = Text(g.transform, name + "Label", "", false);
        d.AddOptions(new System.Collections.Generic.List<string>(options));
        return d;
    }

    public static InputField Input(Transform parent, string name, string placeholderKey, string placeholder)
    {
        GameObject g = Node(parent, name);
        g.AddComponent<Image>();
        InputField f = g.AddComponent<InputField>();
        if (placeholderKey != null) Text(g.transform, placeholderKey, placeholder);
        return f;
    }

    // A full-size screen: Canvas, CanvasGroup and the UIScreen kind that runs it.
    public static T Screen<T>(Transform parent, string name, UIScreen.UIScreenType type, bool overlay = false) where T : UIScreen
    {
        T s = Group(parent, name).AddComponent<T>();
        s.screenType = type;
        s.overlayScreen = overlay;
        return s;
    }

    // A single-screen panel, saved inactive: it shows when something activates it.
    public static T Panel<T>(Transform parent, string name) where T : UISingleScreenBase
    {
        GameObject g = Group(parent, name);
        g.AddComponent<CanvasGroup>();
        T p = g.AddComponent<T>();
        g.SetActive(false);
        return p;
    }
}
