/// <summary>
/// The cursor kinds, from default to resizing, colour picking and selection.
/// </summary>
public enum CursorType
{
    DEFAULT,
    RESIZE,
    COLOR_PICKING,
    ADD_OBJECT,
    RECTANGLE_SELECTION
}
