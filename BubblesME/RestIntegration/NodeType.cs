namespace RestIntegration
{
    /// <summary>
    /// Names match the node type names of the metadata tables, which callers parse with Enum.Parse.
    /// Undefined is the same value as None: no type.
    /// </summary>
    public enum NodeType
    {
        None,
        Undefined = None,
        Competition,
        Workspace,
        Folder,
        Project,
        Floor,
        FloorPlan,
        Asset,
        SmartIcon,
        Room,
        Wall,
        Pole,
        Bubble,
        PhotoRealityMap
    }
}
