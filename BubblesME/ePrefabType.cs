/// <summary>
/// Lists six prefab kinds, numbered 0 to 5, with INVALID at 6.
/// </summary>
public enum ePrefabType
{
    WALL,
    FLOORPLAN,
    DOOR,
    WINDOW,
    WINDOW_MODEL,
    DOOR_MODEL,
    INVALID
}
