/// <summary>
/// Lists node kinds to select, in order Workspace to SmartIcon, then End at 5.
/// </summary>
public enum SelectNode
{
    Workspace,
    Folder,
    Project,
    Floor,
    SmartIcon,
    End
}
