/*
 * Up and down buttons with auto-repeat for the parent UIUnitInputField. A press steps the value
 * once right away, and Update then repeats the step every 0.3 unscaled seconds until the button is
 * released; scroll events are passed on to the field.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class UIUnitInputFieldSpinner : MonoBehaviour, IScrollHandler
    {
        private const float delayWhileHolding = 0.3f;

        private UIUnitInputField unitInputField;

        private bool holdingUp;
        private bool holdingDown;

        private float remainingDelay;

        void Awake()
        {
            unitInputField = GetComponentInParent<UIUnitInputField>();
        }

        void Update()
        {
            if (!holdingUp && !holdingDown)
            {
                return;
            }

            remainingDelay -= Time.unscaledDeltaTime;

            // Counts unscaled time, so repeating still works while the time scale is zero.
            if (remainingDelay > 0)
            {
                return;
            }

            // If both buttons are held, up wins.
            if (holdingUp)
            {
                triggerUp();
            } else
            {
                triggerDown();
            }
        }

        private void triggerUp()
        {
            unitInputField.raiseValue();
            // Every step resets the delay, including the step on a new press, so the first repeat
            // comes 0.3 seconds after the press.
            remainingDelay = delayWhileHolding;
        }

        private void triggerDown()
        {
            unitInputField.lowerValue();
            remainingDelay = delayWhileHolding;
        }

        public void onUpButtonPointerDown()
        {
            holdingUp = true;

            //Fix for not updating UIInputField even though new value is set
            EventSystem.current.SetSelectedGameObject(unitInputField.gameObject);

            triggerUp();
        }

        public void onUpButtonPointerUp()
        {
            holdingUp = false;
        }

        public void onDownButtonPointerDown()
        {
            holdingDown = true;

            //Fix for not updating UIInputField even though new value is set
            EventSystem.current.SetSelectedGameObject(unitInputField.gameObject);

            triggerDown();
        }

        public void onDownButtonPointerUp()
        {
            holdingDown = false;
        }

        public void OnScroll(BaseEventData eventData)
        {
            OnScroll((PointerEventData)eventData);
        }

        public void OnScroll(PointerEventData eventData)
        {
            // The field itself ignores scrolling unless it is focused.
            unitInputField.OnScroll(eventData);
        }
    }
}
