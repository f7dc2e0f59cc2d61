/*
 * Holds a group's id, type, role and local flag, and turns its type into the "group--" strings
 * used for group entities and the "group_content--" strings used for membership links.
 * GetGroupNodeType and GetGroupTypeFromGroupDataType map between the enum and those strings, and
 * GetGroupContentType adds the member's node type to the link name.
 */
namespace RestIntegration
{
    [System.Serializable]
    public class GroupModel
    {
        public string UuId { get; set; }
        public GroupType Type { get; set; }
        public GroupRole Role { get; set; }
        public bool IsLocal { get; set; }

        public string GetGroupNodeType()
        {
            // This produces the same strings that GetGroupTypeFromGroupDataType parses, for
            // example Folder becomes "group--folder". SmartIcon is written as "group--smart_icon",
            // the form the parser expects, so that value survives a round trip.
            if (Type == GroupType.SmartIcon)
                return "group--smart_icon";
            return "group--" + Type.ToString().ToLower();
        }

        public string GetGroupContentType(NodeType memberType)
        {
            // Both parts are lowercased enum names, so a Workspace group with a member type named
            // Asset gives "group_content--workspace-group_node-asset", which carries the prefix
            // NodeEntitiesExtension looks for.
            return "group_content--" + Type.ToString().ToLower() + "-group_node-" + memberType.ToString().ToLower();
        }

        public static GroupType GetGroupTypeFromGroupDataType(string type)
        {
            // Matching is exact and case sensitive, so "Group--Folder" or a string with extra
            // spaces is not recognized.
            switch (type)
            {
                case "group--workspace":
                    {
                        return GroupType.Workspace;
                    }
                case "group--folder":
                    {
                        return GroupType.Folder;
                    }
                case "group--project":
                    {
                        return GroupType.Project;
                    }
                case "group--floor":
                    {
                        return GroupType.Floor;
                    }
                case "group--pole":
                    {
                        return GroupType.Pole;
                    }
                case "group--wall":
                    {
                        return GroupType.Wall;
                    }
                case "group--room":
                    {
                        return GroupType.Room;
                    }
                case "group--asset":
                    {
                        return GroupType.Asset;
                    }
                case "group--smart_icon":
                    {
                        return GroupType.SmartIcon;
                    }
                default:
                    // Any other string, including null, gives None instead of an exception.
                    return GroupType.None;
            }
        }
    }
}
