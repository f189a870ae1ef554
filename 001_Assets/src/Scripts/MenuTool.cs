/*
 * Base for menu tool components: it holds the unserialized UI button for the tool and raises
 * OnToolClosed when the component is destroyed.
 */
using Parkitect.UI;
using UnityEngine;

public abstract class MenuTool : MonoBehaviour
{
    [System.NonSerialized]
    public UIMenuToolButton button;

    public event ToolClosedEventHandler OnToolClosed;

    public delegate void ToolClosedEventHandler();

    protected virtual void OnDestroy()
    {
        if (OnToolClosed != null)
        {
            OnToolClosed();
        }
    }
}
