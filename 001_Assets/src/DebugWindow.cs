/*
 * Base for debug windows. When drawUI is on, each GUI pass draws a boxed, scrolling panel at x 180
 * spanning the screen height, titled with getName and filled by the subclass's drawUI.
 */
using UnityEngine;

public abstract class DebugWindow : MonoBehaviour
{
    protected GameController gameController;
    protected Vector2 scrollPosition;

    public abstract string getName();

    protected abstract void drawUI();

    protected virtual void Awake()
    {
        this.gameController = GameController.Instance;
    }

    public virtual void OnGUI()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
            return;
        // Area and background box both use getWidth, which is 220 unless a subclass overrides it.
        GUILayout.BeginArea(new Rect(180f, 0.0f, this.getWidth(), Screen.height));
        GUI.Box(new Rect(0.0f, 0.0f, this.getWidth(), Screen.height), string.Empty);
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
        GUILayout.Label(this.getName(), new GUILayoutOption[0]);
        this.drawUI();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    protected virtual float getWidth()
    {
        return 220f;
    }
}
