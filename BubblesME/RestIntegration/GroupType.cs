/*
 * Kinds of group a node can be, with None as zero.
 */
namespace RestIntegration
{
    public enum GroupType
    {
        None,
        Workspace,
        Folder,
        Project,
        Floor,
        Pole,
        Wall,
        Room,
        Asset,
        SmartIcon
    }
}
