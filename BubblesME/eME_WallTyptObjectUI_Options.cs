/// <summary>
/// Wall tool options: three kinds of wall, a window, a door and two angle choices.
/// </summary>
public enum eME_WallTyptObjectUI_Options
{
    ChainWall,
    SingWall,
    CurveWall,
    Window,
    Door,
    NinetyDegree,
    OneEightyDegree
}
