/*
 * Packs a node type and a per-node action index into one global action number, and turns actions
 * into bit sets that can be tested. Action builds that number either from a NodeType plus a local
 * index or from an ActionType value, and recovers the other half from it. PermissionFlags is a
 * 32-bit mask in which bit n means local action n is allowed. Action.Flags feeds it with the
 * number's last two digits, so ProjectCopy (302) becomes bit 2, value 4. Combine merges sets and
 * AreActionsPermissable checks one set against another.
 */
using System;
using RestIntegration;

namespace BubblesPermissions
{
    [Serializable]
    public class Action
    {
        /// <summary>
        /// Each node type owns a block of one hundred action numbers starting at its constant, and
        /// the remainder inside the block is the local index.
        /// </summary>
        private const int WorkspaceIndex = 100;
        private const int FolderIndex = 200;
        private const int ProjectIndex = 300;
        private const int FloorIndex = 400;

        private NodeType type;
        public NodeType Type { get { return type; } }

        private uint actionValue;
        public ActionType ActionValue { get { return (ActionType)actionValue; } }
        /// <summary>
        /// Takes the local index (value mod 100) and sets that one bit in a fresh set. For example,
        /// FloorCopy 402 gives index 2 and FlagString 4.
        /// </summary>
        public PermissionFlags Flags { get { return new PermissionFlags(actionValue % WorkspaceIndex, true); } }

        /// <summary>
        /// Adds the node's base to the local index, so Folder with index 3 yields 203
        /// (FolderTransferOwnerToOtherUser). A node type outside the four cases adds nothing, so
        /// the value equals the index.
        /// </summary>
        public Action(NodeType t, uint localizedActionValue)
        {
            type = t;
            uint baseval = 0;
            switch (type)
            {
                case NodeType.Floor: baseval = FloorIndex; break;
                case NodeType.Project: baseval = ProjectIndex; break;
                case NodeType.Workspace: baseval = WorkspaceIndex; break;
                case NodeType.Folder: baseval = FolderIndex; break;
            }
            actionValue = baseval + localizedActionValue;
        }

        /// <summary>
        /// Takes the node type from the hundreds digit. NotSet (0), or any value outside 100 to
        /// 499, matches no case and leaves type at its default.
        /// </summary>
        public Action(ActionType at)
        {
            actionValue = (uint)at;
            switch (actionValue / 100)
            {
                case 1: type = NodeType.Workspace; break;
                case 2: type = NodeType.Folder; break;
                case 3: type = NodeType.Project; break;
                case 4: type = NodeType.Floor; break;
            }
        }

        /// <summary>
        /// Each value's hundreds digit selects its node type, matching the base constants, and its
        /// last two digits select its bit in PermissionFlags.
        /// </summary>
        public enum ActionType
        {
            NotSet = 0,
            //Folder Actions
            FolderDelete = 200,
            FolderViewAndModifySettings = 201,
            FolderOpenSharing = 202,
            FolderTransferOwnerToOtherUser = 203,
            FolderAddRoleNonOwner = 204,
            FolderChangeUserRoleNonOwner = 205,
            FolderRemoveUserRoleNonOwner = 206,

            //Project Actions
            ProjectDelete = 300,
            ProjectViewAndModifySettings = 301,
            ProjectCopy = 302,
            ProjectOpenAndPerformChat = 303,
            ProjectOpenSharing = 304,
            ProjectTransferOwnerToOtherUser = 305,
            ProjectAddRoleNonOwner = 306,
            ProjectChangeUserRoleNonOwner = 307,
            ProjectRemoveUserRoleNonOwner = 308,
            ProjectCreateFloor = 309,

            //Floor Actions
            FloorDelete = 400,
            FloorViewAndModifySettings = 401,
            FloorCopy = 402,
            FloorOpenAndPerformChat = 403,
            FloorOpenSharing = 404,
            FloorTransferOwnerToOtherUser = 405,
            FloorAddRoleNonOwner = 406,
            FloorChangeUserRoleNonOwner = 407,
            FloorRemoveUserRoleNonOwner = 408,
        }
    }

    public class PermissionFlags
    {
        private uint flag;
        public uint FlagString { get { return flag; } }

        /// <summary>
        /// ORs the second set into the first and returns that same instance, so the first argument
        /// is changed in place.
        /// </summary>
        public static PermissionFlags Combine(PermissionFlags first, PermissionFlags second)
        {
            first.flag |= second.flag;
            return first;
        }

        public PermissionFlags(uint action, bool allowed = true)
        {
            SetAction(action, allowed);
        }

        public PermissionFlags() { }

        public void SetAction(uint action, bool allowed = true)
        {
            // For a uint, C# takes the shift count mod 32, so only actions 0 to 31 get their own
            // bit.
            uint mask = (1u << (int)action);
            if (allowed)
                flag |= mask;
            else
                flag &= ~(mask);
        }

        /// <summary>
        /// True when every required bit is also set in myFlags. An empty required set always
        /// passes.
        /// </summary>
        public static bool AreActionsPermissable(PermissionFlags requiredPermissionFlags, PermissionFlags myFlags)
        {
            return (requiredPermissionFlags.flag & myFlags.flag) == requiredPermissionFlags.flag;
        }

        public bool IsActionPermissable(uint action)
        {
            uint mask = (1u << (int)action);
            return (flag & mask) == mask;
        }
    }
}
