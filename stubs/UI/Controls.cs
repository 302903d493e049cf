// Stand-in for UnityEngine.UI controls (Selectable, Button, Toggle, Slider, Dropdown, InputField): values, events and a host "click".
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        internal virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Every enabled CanvasGroup up to the root counts here, while Unity stops climbing at
            // a group that has ignoreParentGroups set.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        // What a pointer click needs: active, enabled, interactable and no disabled Canvas above it.
        protected bool CanClick()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Canvas c in t.GetComponents<Canvas>())
                    if (!c.enabled) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public bool Press()
        {
            if (!CanClick()) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn = true;
        /// <summary>
        /// The stub has no ToggleGroup, so turning one toggle on never switches others off as a
        /// Unity toggle group does.
        /// </summary>
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float v)
        {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public Text captionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0) return;
                int v = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        private void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string s in texts) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>
        /// Setting text here never raises onValueChanged and applies no character limit, unlike
        /// Unity's InputField, whose text setter notifies listeners.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        // A user typing the whole text and leaving the field: onValueChanged if it differs, then onEndEdit.
        public bool Enter(string typed)
        {
            if (!CanClick()) return false;
            typed = typed ?? "";
            if (typed != m_Text)
            {
                m_Text = typed;
                onValueChanged.Invoke(typed);
            }
            onEndEdit.Invoke(m_Text);
            return true;
        }
    }
}
