/// <summary>
/// Lists the six per-object UI actions, from Lock at 0 through Scale at 5.
/// </summary>
public enum eME_ObjectUI_Options
{
    Lock,
    Edit,
    Delete,
    Move,
    Rotate,
    Scale
}
