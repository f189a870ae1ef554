/*
 * Answers whether pointer and keyboard input should go to the game world or to the UI. It checks
 * the Unity EventSystem, the IMGUI hot control, the active mouse tool's disallowed features, the
 * game input lock and open modal windows. A missing EventSystem counts as no UI under the pointer
 * and no focused field.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UIUtility
{
    public static bool isMouseOverUIElement()
    {
        EventSystem current = EventSystem.current;
        if (current == null)
        {
            return false;
        }
        // A positive hotControl means an IMGUI control is currently capturing the mouse.
        return GUIUtility.hotControl > 0 || current.IsPointerOverGameObject();
    }

    public static bool isMouseUsable(GameController.GameFeature feature)
    {
        IMouseTool activeMouseTool = GameController.Instance.getActiveMouseTool();
        // The feature is a bit flag, and any overlap with the tool's disallowed set blocks the
        // mouse.
        if (activeMouseTool != null && (activeMouseTool.getDisallowedFeatures() & feature) != 0)
        {
            return false;
        }
        return !GameController.Instance.isGameInputLocked() && !isMouseOverUIElement() && !UIWindowsController.Instance.isModalWindowOpen();
    }

    public static bool isMouseUsable()
    {
        // A zero mask can never overlap the tool's disallowed features, so only the lock, UI hover
        // and modal checks apply.
        return isMouseUsable((GameController.GameFeature)0);
    }

    public static bool isInputFieldFocused()
    {
        EventSystem current = EventSystem.current;
        if (current == null)
        {
            return false;
        }
        GameObject currentSelectedGameObject = current.currentSelectedGameObject;
        if (currentSelectedGameObject == null)
        {
            return false;
        }
        InputField component = currentSelectedGameObject.GetComponent<InputField>();
        if (component == null)
        {
            return false;
        }
        return component.isFocused;
    }
}
