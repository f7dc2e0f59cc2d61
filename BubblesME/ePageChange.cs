/// <summary>
/// Page navigation steps: first, previous, next and last, numbered 0 to 3.
/// </summary>
public enum ePageChange
{
    FIRST,
    PREV,
    NEXT,
    LAST
}
