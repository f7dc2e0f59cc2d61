/*
 * Decides whether the current user may perform a set of actions on a node. It finds the user's
 * highest-ranking role among the node's members and checks that the role's permissionINT covers
 * every desired bit. NodeMember is the member record those roles come from. It also builds a
 * display name, loads a profile sprite from stored files or by download, and offers three equality
 * comparers that treat members as duplicates by role assignment, by user, or by role display name.
 */
using System;
using System.Threading.Tasks;
using RestIntegration;
using RestService;
using String = System.String;
using UnityEngine;

namespace BubblesPermissions
{
    public class UserPermissions
    {
        /// <summary>
        /// Passes the logged-in user's email and the node's member list to RoleData. The list is
        /// null when the node is null.
        /// </summary>
        private static NodeMember FindMyFunctionalRole(NodeModel targetNodeMembers) { return RoleData.FindHighestRankingRole(UserData.User.email, targetNodeMembers?.Members); }

        /// <summary>
        /// True only when every desired bit is in the role's permissionINT. For example, desired
        /// 0b110 passes against a role value of 0b111 and fails against 0b011.
        /// </summary>
        public static bool CanI(NodeModel targetNode, PermissionFlags desiredActionFlags)
        {
            // targetNode is read before any null check, so callers must pass a node.
            var nodeId = targetNode.id;
            if (desiredActionFlags == null || nodeId == null) return false;
            // An empty set needs no permission, so it passes even when the user holds no role on
            // the node.
            if (desiredActionFlags.FlagString == 0) return true;

            var highestRole = FindMyFunctionalRole(targetNode);

            if (highestRole != null)
            {
                var rolePermissionFlags = RoleData.Roles[highestRole.RoleID].permissionINT;

                return ((desiredActionFlags.FlagString & rolePermissionFlags) == desiredActionFlags.FlagString);
            }

            // Without a role for this user on the node, nothing is permitted.
            return false;
        }
    }

    public class NodeMembers
    {
        public NodeMember[] members;
        public NodeMember[] pendingMembers;
    }

    public class MemberResponse
    {
        public NodeMembers nodeMembers;
    }

    public class NodeMember
    {
        public string UserNameFirst { get; set; }
        public string UserNameLast { get; set; }
        public string EmailAddress { get; set; }
        public bool IsExplicit { get; set; }
        public string RoleAssignmentID { get; set; }
        public string UserID { get; set; }
        public string RoleID { get; set; }
        public string CreateDate { get; set; }
        public string WorkspaceID { get; set; }
        public string NodeID { get; set; }
        public string workspaceRoleID { get; set; }
        public string ImageId { get; set; }
        public ImageEntityData Image { get; set; }

        public string BackgroundColor { get; set; }

        public NodeMember() { }
        /// <summary>
        /// Copies identity and role fields only. ImageId, Image and BackgroundColor are left at
        /// their defaults.
        /// </summary>
        public NodeMember(NodeMember other)
        {
            this.RoleAssignmentID = other.RoleAssignmentID;
            this.UserID = other.UserID;
            this.RoleID = other.RoleID;
            this.UserNameFirst = other.UserNameFirst;
            this.UserNameLast = other.UserNameLast;
            this.EmailAddress = other.EmailAddress;
            this.IsExplicit = other.IsExplicit;
            this.CreateDate = other.CreateDate;
            this.WorkspaceID = other.WorkspaceID;
            this.NodeID = other.NodeID;
            this.workspaceRoleID = other.workspaceRoleID;
        }
        /// <summary>
        /// Uses the email when there is no first name. Otherwise it joins first and last name with
        /// a space.
        /// </summary>
        public string GetMemberDisplayName() => string.IsNullOrEmpty(this.UserNameFirst) ? this.EmailAddress : this.UserNameFirst + " " + this.UserNameLast;
        /// <summary>
        /// Empty when UserNameFirst is null or empty.
        /// </summary>
        public string GetInitials() => UserNameFirst.FirstLetter().ToUpper();

        /// <summary>
        /// Prefers the file variant whose purpose matches the user-icon purpose, and otherwise uses
        /// the main image id and url. The stored file is read by that name and downloaded first
        /// only when it is absent. Returns null when there is no image id or the download yields
        /// nothing.
        /// </summary>
        public async Task<Sprite> GetImage()
        {
            var searchedPurpose = ImageDupeUsed.GetPurposeByNodeType("userIcon");
            if (Image == null || String.IsNullOrEmpty(Image.id))
                return null;

            var imageName = Image.id;
            var imageUrl = Image.url;
            if (Image.fileDupes != null)
            {
                foreach (var fileDupe in Image.fileDupes)
                {
                    if (fileDupe.purpose == searchedPurpose)
                    {
                        imageName = fileDupe.id;
                        imageUrl = fileDupe.url;
                        break;
                    }
                }
            }

            // Short-circuit evaluation means the download runs only when no file is already stored
            // under imageName.
            if (!TextureManager.FileExistsInDataFolder(imageName) && !(await CreateImageFromURL(imageName, imageUrl)))
                return null;

            Debug.Log("<color=yello>Remote Chat Image Id:[<color=green>" + imageName + "</color>] - Texture Manager Reponse </color>");
            return TextureManager.Read(imageName);
        }
        private static async Task<bool> CreateImageFromURL(string imageId, string url)
        {
            if (String.IsNullOrEmpty(imageId) || String.IsNullOrEmpty(url)) return false;

            // A response with null or empty RawData writes nothing and returns false.
            var iwr = await REST.GetURLImage(url);
            if (iwr.RawData != null && iwr.RawData.Length > 0)
            {
                TextureManager.Write(imageId, iwr.RawData);
                return true;
            }
            return false;
        }

        public static System.Collections.Generic.IEqualityComparer<NodeMember> DistinctRoleIdComparer { get; } = new RoleIdComparer();
        private sealed class RoleIdComparer : System.Collections.Generic.IEqualityComparer<NodeMember>
        {
            /// <summary>
            /// Two members are equal when their RoleAssignmentID strings match.
            /// </summary>
            private static string getUniqueId(NodeMember mem) => mem.RoleAssignmentID;

            public bool Equals(NodeMember b1, NodeMember b2) => string.Equals(getUniqueId(b1), getUniqueId(b2));
            public int GetHashCode(NodeMember obj) => getUniqueId(obj).GetHashCode();

        }
        public static System.Collections.Generic.IEqualityComparer<NodeMember> DistinctUsersComparer { get; } = new NodeMemberComparer();
        private sealed class NodeMemberComparer : System.Collections.Generic.IEqualityComparer<NodeMember>
        {
            /// <summary>
            /// Falls back to RoleAssignmentID when UserID is null, so members without a user id can
            /// still be told apart.
            /// </summary>
            private static string getUniqueId(NodeMember mem) => (mem.UserID != null) ? mem.UserID : mem.RoleAssignmentID;

            public bool Equals(NodeMember b1, NodeMember b2) => string.Equals(getUniqueId(b1), getUniqueId(b2));
            public int GetHashCode(NodeMember obj) => getUniqueId(obj).GetHashCode();

        }
        public static System.Collections.Generic.IEqualityComparer<NodeMember> NodeRoleComparer { get; } = new RoleComparer();
        private sealed class RoleComparer : System.Collections.Generic.IEqualityComparer<NodeMember>
        {
            /// <summary>
            /// Compares role display names, so members whose different role ids share a display
            /// name count as one.
            /// </summary>
            private static string getUniqueId(NodeMember mem) => (RoleData.GetRoleLevelDisplayName(mem.RoleID));

            public bool Equals(NodeMember b1, NodeMember b2) => string.Equals(getUniqueId(b1), getUniqueId(b2));
            public int GetHashCode(NodeMember obj) => getUniqueId(obj).GetHashCode();

        }
    }
}
