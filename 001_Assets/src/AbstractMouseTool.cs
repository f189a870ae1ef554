/// <summary>
/// Base for mouse tools that relays enable, disable and remove callbacks to subscribers through
/// events. On enable, a tool that subclasses mark escapable pushes a callback onto the escape
/// hierarchy asking the game controller to remove this tool; disabling removes that callback again.
/// </summary>
public abstract class AbstractMouseTool : IMouseTool
{
    public delegate void OnEnabledHandler();
    public delegate void OnDisabledHandler();
    public delegate void OnRemovedHandler();
    
    public event OnEnabledHandler OnEnabled;
    public event OnDisabledHandler OnDisabled;
    public event OnRemovedHandler OnRemoved;

    public virtual void onMouseToolEnable()
    {
        if (canEscapeMouseTool())
            EscapeHierarchy.Instance.push(removeMouseTool);

        if (OnEnabled != null)
            OnEnabled();
    }

    public virtual void onMouseToolDisable()
    {
        // A new delegate from the same method group on the same instance compares equal, so this
        // matches the one pushed on enable.
        EscapeHierarchy.Instance.remove(removeMouseTool);

        if (OnDisabled != null)
            OnDisabled();
    }

    public virtual void onMouseToolRemove()
    {
        if (OnRemoved != null)
            OnRemoved();
    }

    public abstract bool canEscapeMouseTool();

    public abstract GameController.GameFeature getDisallowedFeatures();

    private void removeMouseTool()
    {
        GameController.Instance.removeMouseTool(this);
    }
}
