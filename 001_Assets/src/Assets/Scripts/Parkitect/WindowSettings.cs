using UnityEngine;

// Where a window was last placed and how big it was, by window name (see Settings.getWindowSettings)
public class WindowSettings
{
	public Vector2 position;
	public Vector2 size;
}
