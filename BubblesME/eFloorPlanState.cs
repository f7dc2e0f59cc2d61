/// <summary>
/// Floor plan states: idle, fading in, fading out, and END at 3.
/// </summary>
public enum eFloorPlanState
{
    IDLE,
    FADEIN,
    FADEOUT,
    END
}
