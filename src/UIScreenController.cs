/// <summary>
/// Enumerations of a direction, with NONE first, and of a screen entry mode: nothing, slide, zoom
/// or fade.
/// </summary>
public enum Direction
{
    NONE,
    UP,
    RIGHT,
    DOWN,
    LEFT
}

public enum EntryMode
{
    DO_NOTHING,
    SLIDE,
    ZOOM,
    FADE
}
