/// <summary>
/// Three states for where a node exists: Original, Parent or Workspace.
/// </summary>
public enum eNodeExistsState
{
    Original,
    Parent,
    Workspace
}
