// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Toggle and ToggleGroup with their real state and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f), highlightedColor = new Color(0.96f, 0.96f, 0.96f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        bool isInteractable = true;
        ColorBlock colorBlock = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic target; // copied with the prefab, as Unity serializes it

        public bool interactable { get { return isInteractable; } set { isInteractable = value; UpdateTint(); } }
        public ColorBlock colors { get { return colorBlock; } set { colorBlock = value; UpdateTint(); } }
        public Graphic targetGraphic { get { return target; } set { target = value; UpdateTint(); } }
        public Image image { get { return target as Image; } set { targetGraphic = value; } }

        // Interactable unless switched off here or by an enclosing CanvasGroup.
        public virtual bool IsInteractable()
        {
            if (!isInteractable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        // The target graphic is tinted with the normal or disabled colour at once.
        void UpdateTint()
        {
            if (target == null) return;
            // Unity also tints for the highlighted, pressed and selected states, which come from
            // pointer and selection events, and it fades over a duration. Pointer enter, exit and
            // up are not handled here, so only these two colours are ever used.
            Color c = IsInteractable() ? colorBlock.normalColor : colorBlock.disabledColor;
            target.CrossFadeColor(c * colorBlock.colorMultiplier, 0f, true, true);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateTint(); }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable()) Select();
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] bool on;
        [SerializeField] ToggleGroup toggleGroup;

        // a copied toggle joins its group again, as Unity's does
        protected override void OnEnable() { base.OnEnable(); if (toggleGroup != null) toggleGroup.RegisterToggle(this); }

        public bool isOn { get { return on; } set { Set(value, true); } }

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.UnregisterToggle(this);
                toggleGroup = value;
                if (value == null) return;
                value.RegisterToggle(this);
                if (on) value.NotifyToggleOn(this);
            }
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        void Set(bool value, bool sendCallback)
        {
            if (on == value) return;
            // In a group that may not be empty, the last toggle on stays on.
            if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && !toggleGroup.ActiveToggles().Any(t => t != this)) return;
            on = value;
            if (on && toggleGroup != null) toggleGroup.NotifyToggleOn(this, sendCallback);
            if (graphic != null) graphic.CrossFadeAlpha(on ? 1f : 0f, 0f, true);
            if (sendCallback) onValueChanged.Invoke(on);
        }

        void Flip() { if (IsActive() && IsInteractable()) isOn = !isOn; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }

        protected override void OnDestroy()
        {
            if (toggleGroup != null) toggleGroup.UnregisterToggle(this);
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Unity's ToggleGroup turns its first registered toggle on when it is enabled with none on and
    /// allowSwitchOff false; this one never switches a toggle on by itself.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

        // Turning one toggle on turns the others of the group off.
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity first throws an ArgumentException when the toggle is null or not registered in
            // the group; here any toggle is accepted.
            foreach (Toggle t in toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t != null && t.isOn).ToList(); }
        public bool AnyTogglesOn() { return ActiveToggles().Any(); }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in toggles.ToArray())
            {
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = old;
        }
    }
}
