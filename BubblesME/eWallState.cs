/// <summary>
/// Wall states: idle, growing, mouse over and selected, followed by END at 4.
/// </summary>
public enum eWallState 
{
    IDLE,
    GROW,
    MOUSEOVER,
    SELECTED,
    END
}
