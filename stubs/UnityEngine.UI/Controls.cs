// Stand-in for the Unity engine (UnityEngine.UI): Slider, Scrollbar, ScrollRect, Dropdown and InputField with their real values and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform fillRect;
        [SerializeField] float min, max = 1f, current;
        [SerializeField] bool whole;

        public float minValue { get { return min; } set { min = value; Set(current); } }
        public float maxValue { get { return max; } set { max = value; Set(current); } }
        public bool wholeNumbers { get { return whole; } set { whole = value; Set(current); } }
        public float value { get { return current; } set { Set(value); } }

        public float normalizedValue
        {
            get { return Mathf.Approximately(min, max) ? 0f : Mathf.InverseLerp(min, max, current); }
            set { this.value = Mathf.Lerp(min, max, value); }
        }

        /// <summary>
        /// The stub never moves fillRect, whereas Unity's Slider repositions its fill and handle
        /// rects whenever the value changes.
        /// </summary>
        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged = new ScrollEvent();
        float current, barSize = 0.2f;

        public float size { get { return barSize; } set { barSize = Mathf.Clamp01(value); } }

        public float value
        {
            get { return current; }
            set
            {
                value = Mathf.Clamp01(value);
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        Vector2 position;

        // Moving the view moves the scrollbars with it and tells the listeners.
        public Vector2 normalizedPosition
        {
            get { return position; }
            // The stub moves no content rect, whereas Unity's ScrollRect scrolls its content to
            // match the position.
            set
            {
                if (value == position) return;
                position = value;
                if (horizontalScrollbar != null) horizontalScrollbar.value = value.x;
                if (verticalScrollbar != null) verticalScrollbar.value = value.y;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get { return position.x; } set { normalizedPosition = new Vector2(value, position.y); } }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        [SerializeField] List<OptionData> list = new List<OptionData>(); // a prefab's options are copied with it
        int current;

        public List<OptionData> options { get { return list; } }

        // Clamped to the options; with no options there is nothing to choose.
        public int value
        {
            get { return current; }
            set
            {
                if (list.Count == 0) return;
                value = Mathf.Clamp(value, 0, list.Count - 1);
                if (value == current) return;
                current = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current < list.Count ? list[current].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) list.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            list.Clear();
            current = 0;
            RefreshShownValue();
        }
    }

    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnValidateInput onValidateInput;
        string content = "";
        bool focused;

        public bool isFocused { get { return focused; } }

        // Each character goes through onValidateInput (a '\0' answer drops it), as if typed.
        public string text
        {
            get { return content; }
            set
            {
                value = value ?? "";
                if (onValidateInput != null)
                {
                    string typed = "";
                    foreach (char c in value)
                    {
                        char v = onValidateInput(typed, typed.Length, c);
                        if (v != '\0') typed += v;
                    }
                    value = typed;
                }
                if (value == content) return;
                content = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Focus takes effect immediately here, whereas Unity defers activation to the next update,
        /// so isFocused only turns true a frame later.
        /// </summary>
        public void ActivateInputField() { focused = true; }

        // Ending the edit reports the text to onEndEdit.
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(content);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
    }
}
