/// <summary>
/// Workspace kinds Bubble, Personal and Pro as 0 to 2, followed by End at 3.
/// </summary>
public enum eWorkspaceTypes
{
    Bubble,
    Personal,     
    Pro,
    End
}
