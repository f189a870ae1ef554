/*
 * Asset-backed singleton that maps cursor types to textures and hotspots. Setting a type records
 * it and applies the first matching configuration; when none matches, the system cursor is left
 * unchanged.
 */
using UnityEngine;

[System.Serializable]
public class CursorTypeConfiguration
{
    public CursorType cursorType;
    public Texture2D texture;
    public Vector2 hotspot;
}

public class CursorManager : ScriptableSingleton<CursorManager>
{
    /// <summary>
    /// Not saved into the asset, so the current type exists only at runtime.
    /// </summary>
    [System.NonSerialized]
    private CursorType __cursorType;
    [SerializeField]
    private CursorTypeConfiguration[] cursorTypeConfigurations;

    public CursorType cursorType
    {
        get
        {
            return __cursorType;
        }
        private set
        {
            __cursorType = value;
        }
    }

    public void setCursorType(CursorType cursorType)
    {
        this.cursorType = cursorType;
        foreach (CursorTypeConfiguration configuration in cursorTypeConfigurations)
        {
            if (configuration.cursorType == cursorType)
            {
                Cursor.SetCursor(configuration.texture, configuration.hotspot, CursorMode.Auto);
                break;
            }
        }
    }
}
