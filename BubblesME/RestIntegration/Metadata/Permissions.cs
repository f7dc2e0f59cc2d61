namespace RestIntegration.Metadata
{
    /// <summary>
    /// Each value is a bit position in a role's permissionINT, the same positions as the local
    /// action indexes of BubblesPermissions.Action.
    /// </summary>
    public enum Permissions
    {
        DELETE_NODE = 0,
        OPEN_SETTINGS_NODE = 1,
        COPY_NODE = 2,
        CHAT_NODE = 3,
        SHARING_OPEN = 4,
        SHARING_ADD_NON_OWNER_ROLE = 6,
        CREATE_CHILDREN = 9,
        MOVE_NODE = 10
    }
}
