/*
 * A mouse tool that, while it is the active tool and the pointer is not over UI, turns a left
 * click on a scene object into an OnAdvertisablePicked event carrying the first T component found
 * on the hit object or its parents. It does not poll by itself, so its owner must call tick every
 * frame. Enabling it switches the cursor to colour picking, and disabling it restores the default
 * cursor.
 */
using UnityEngine;

namespace Parkitect.UI
{
    internal class AdvertisablePickerTool<T> : AbstractMouseTool where T : IAdvertisable
    {
        public delegate void OnAdvertisablePickedHandler(T pickedShop);
        public event AdvertisablePickerTool<T>.OnAdvertisablePickedHandler OnAdvertisablePicked;
        public void tick()
        {
            if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement())
            {
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse();
                if (objectBelowMouse.hitObject != null)
                {
                    // GetComponentInParent checks the hit object itself before walking up its
                    // ancestors, so clicking any child part of a shop or attraction still finds
                    // it.
                    T componentInParent = objectBelowMouse.hitObject.GetComponentInParent<T>();
                    if (componentInParent != null && this.OnAdvertisablePicked != null)
                    {
                        this.OnAdvertisablePicked(componentInParent);
                    }
                }
            }
        }

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            // The cursor is reset only if it is still the picking cursor, so a cursor set by
            // another tool in the meantime is left alone.
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }
        }

        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }
    }
}
