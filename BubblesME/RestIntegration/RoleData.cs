/*
 * Answers role questions from metadata that Init copies out of a MetadataTable. Init has to run
 * before most members, which index the dictionaries directly and throw on unknown ids. Permissions
 * are bit masks: a role's permissionINT is tested against bits built from Permissions values, and
 * node-type moves are tested the same way with NodeTypeData bits. Role levels carry a rank where
 * smaller means higher, and that rank decides which of a user's memberships wins. Lookups by name
 * scan the dictionaries one entry at a time, and the role levels of each node type are cached on
 * first request.
 */
using System;
using System.Collections.Generic;
using RestIntegration.Metadata;
using UnityEngine;
using static RestIntegration.RoleData;
namespace RestIntegration
{
    public static class RoleData
    {
        private delegate bool FilterFunction(BubblesPermissions.NodeMember member);
        public static Dictionary<string, NodeTypeData> NodeTypes;

        public static Dictionary<string, Role> Roles;

        public static Dictionary<string, RoleLevel> RoleLevels;

        public static Dictionary<string, Metadata.Products> Products;

        /// <summary>
        /// Built lazily by GetAllRoleLevelsForNodeType, and it holds entries only for node types
        /// that have at least one role.
        /// </summary>
        private static Dictionary<NodeType, List<RoleLevel>> RoleLevelsPerNodeType;

        /// <summary>
        /// These are fixed role level ids, and only the Owner entry is read here, by
        /// GetOwnerMembership; None has no entry.
        /// </summary>
        private static Dictionary<eRoleLevel, string> RoleLevelIds = new Dictionary<eRoleLevel, string>
        {
            { eRoleLevel.Owner, "8b738728-d1fb-4bc8-b188-9b70cc130f15" },
            { eRoleLevel.Admin, "a19e5de5-9165-44d1-8b94-7a596213d7ac" },
            { eRoleLevel.Member, "28e2a37d-1e26-4ac1-b60b-35bc0c715f1a" },
            { eRoleLevel.Editor, "96ef4ac4-f934-4874-9959-d2999bc4e22a" },
            { eRoleLevel.Viewer, "e9bd7886-2dc8-4479-8853-18a20dcbd4fe" }
        };

        /// <summary>
        /// The names must equal RoleLevel.name exactly, because GetRoleIdByName passes the value's
        /// ToString.
        /// </summary>
        public enum eRoleLevel
        {
            Owner,
            Editor,
            Admin,
            Member,
            Viewer,
            None
        }
        
        public static void Init(MetadataTable metadata)
        {
            NodeTypes = metadata.NodeType;
            Roles = metadata.Role;
            RoleLevels = metadata.RoleLevel;
            Products = metadata.Products;
        }

        public static bool IsPermitted(string roleID, params Permissions[] permissions)
        {
            if (string.IsNullOrEmpty(roleID)) {
                return false;
            }
            if ((permissions == null) || (permissions.Length == 0)) {
                return false;
            }

            // Each Permissions value sets its own bit, so values 0 and 3 give 1 | 8 = 9; only
            // values 0 to 63 get a distinct bit in a ulong.
            ulong permissionBits = 0UL;
            foreach (Permissions permission in permissions) {
                ulong calc = (ulong)1;
                calc <<= (byte)permission;
                permissionBits |= calc;
            }

            return IsPermitted(roleID, permissionBits);
        }

        public static bool IsPermitted(string roleID, ulong permissionBits)
        {
            if (string.IsNullOrEmpty(roleID)) {
                return false;
            }

            // Returns true when the role has any of the requested bits, not all of them: a request
            // of 9 against a role mask of 8 leaves 8, which is true. An id missing from Roles
            // throws KeyNotFoundException.
            ulong roleBits = Roles[roleID].permissionINT;
            permissionBits &= roleBits;
            return Convert.ToBoolean(permissionBits);
        }

        public static string GetRoleIdByName(string nodeType, eRoleLevel roleLevel)
        {
            return GetRoleIdByName(nodeType, roleLevel.ToString());
        }

        public static string GetRoleIdByName(string nodeType, string roleLevel)
        {
            // Names are matched case-sensitively, and the first role in dictionary order with both
            // ids wins; null means no role matched.
            string nodeTypeId = GetNodeTypeIdByName(nodeType);
            string roleLevelId = GetRoleLevelIdByName(roleLevel);
            foreach(var r in Roles)
            {
                if(r.Value.nodeTypeId == nodeTypeId && r.Value.roleLevelId == roleLevelId)
                {
                    return r.Key;
                }
            }
            return null;
        }

        public static int GetRoleRank(string roleId)
        {
            // Int32.MaxValue puts an unknown role or level below every real role, whose rank is a
            // byte.
            if ( string.IsNullOrEmpty(roleId) || !Roles.ContainsKey(roleId) ) {
                return Int32.MaxValue;
            }

            var role = Roles[roleId];
            if ( string.IsNullOrEmpty(role.roleLevelId) || !RoleLevels.ContainsKey(role.roleLevelId) ) {
                return Int32.MaxValue;
            }

            return RoleLevels[role.roleLevelId].rank;
        }

        public static string GetProductName(string productKey)
        {
            // Returns a placeholder name here, and -1 in GetProductIndex, when products are not
            // loaded or the key is unknown.
            if ( (Products == null) ||
                (Products.Count == 0) ||
                !Products.ContainsKey(productKey) ) {
                return "Invalid Product Key";
            }

            return Products[productKey].name;
        }

        public static int GetProductIndex(string productKey)
        {
            if ((Products == null) ||
                (Products.Count == 0) ||
                !Products.ContainsKey(productKey)) {
                return -1;
            }

            return Products[productKey].uiIndex;
        }

        public static bool IsProduct(string productKey)
        {
            return productKey == BuildData.LocalProductKeyProduct;
        }

        public static bool NodeTypeMatch(string nodeTypeId, NodeType nodeType) {
            // The comparison ignores case, unlike the exact match in GetNodeTypeIdByName; an id
            // missing from NodeTypes throws.
            return string.Equals(NodeTypes[nodeTypeId].name, nodeType.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetNodeTypeIdByName(string nodeType)
        {
            // Returns an empty string when node types are not loaded or no name matches.
            string ret = "";
            if(NodeTypes == null)
            {
                return ret;
            }
            foreach (var t in NodeTypes)
            {
                if (t.Value.name == nodeType)
                {
                    ret = t.Key;
                    break;
                }
            }

            return ret;
        }

        public static string GetRoleLevelIdByName(string roleLevel)
        {
            string ret = "";
            // RoleLevels is read directly, so Init must have run; returns an empty string when no
            // name matches.
            foreach (var r in RoleLevels )
            {
                if (r.Value.name == roleLevel)
                {
                    ret = r.Key;
                    break;
                }
            }

            return ret;
        }

        public static BubblesPermissions.NodeMember FindHighestRankingRole(string userEmailId, BubblesPermissions.NodeMember[] allMemberships) {
            if (allMemberships == null) {
                return null;
            }

            BubblesPermissions.NodeMember retVal = null;
            int retRank = Int32.MaxValue;
            // Only memberships with the given email count, and the lowest rank wins. On a tie, an
            // explicit membership replaces the current one, so ranks 2, 1 implicit and 1 explicit
            // select the third. Returns null when no membership matches.
            foreach (var orgMbrship in allMemberships) {

                if (orgMbrship.EmailAddress != userEmailId) {
                    continue;
                }

                // RoleIdToRank throws on an unknown role id, where GetRoleRank would return
                // Int32.MaxValue.
                int newRank = RoleIdToRank(orgMbrship.RoleID);
                if (newRank < retRank) {
                    retVal = orgMbrship;
                    retRank = newRank;
                }
                else if (newRank == retRank && orgMbrship.IsExplicit) {
                    // Use explicit if there are 2 memberships with same rank
                    retVal = orgMbrship;
                    retRank = newRank;
                }
            }

            return retVal;
        }

        public static int RoleIdToRank(string roleId) {
            var roleLevelId = Roles[roleId].roleLevelId;
            return RoleLevels[roleLevelId].rank;
        }

        private static BubblesPermissions.NodeMember[] FilterMemberList(BubblesPermissions.NodeMember[] allMembers, FilterFunction filterFunction) {

            // The list is created on the first match, so this returns null rather than an empty
            // array when nothing passes or either argument is null.
            List<BubblesPermissions.NodeMember> filteredList = null;
            if (allMembers != null && filterFunction != null) {
                foreach(var member in allMembers) {

                    if (filterFunction(member)) {
                        if (filteredList == null) {
                            filteredList = new List<BubblesPermissions.NodeMember>();
                        }
                        filteredList.Add(member);
                    }
                }
            }

            return filteredList?.ToArray();
        }

        public static BubblesPermissions.NodeMember[] GetMembersFilteredByExplicit(BubblesPermissions.NodeMember[] allMembers, string memberUserId = "") {

            FilterFunction filterFunction = member => member.IsExplicit;
            // A null or empty memberUserId keeps the explicit members of every user; otherwise
            // only that user's memberships are kept.
            if (!string.IsNullOrEmpty(memberUserId)) {
                filterFunction = member => ( member.UserID == memberUserId && member.IsExplicit );

            }
            return FilterMemberList(allMembers, filterFunction);
        }

        public static BubblesPermissions.NodeMember[] GetMembersFilteredByNotExplicit(BubblesPermissions.NodeMember[] allMembers, string memberUserId = "") {

            FilterFunction filterFunction = member => !member.IsExplicit;
            if (!string.IsNullOrEmpty(memberUserId)) {
                filterFunction = member => ( member.UserID == memberUserId && !member.IsExplicit );

            }
            return FilterMemberList(allMembers, filterFunction);
        }

        /// <summary>
        /// Get Role Level name from role Id
        /// </summary>
        public static string GetRoleLevelDisplayName(string roleId)
        {
            // A null id yields "None", and an id missing from Roles throws.
            if (roleId == null) return "None";
            Role role = Roles[roleId];
            return RoleLevels[role.roleLevelId].name;
        }
        
        /// <summary>
        ///     Get all available Role Levels based on component type
        /// </summary>
        public static List<RoleLevel> GetAllRoleLevelsForNodeType(NodeType nodeType)
        {
            if (RoleLevelsPerNodeType == null)
                RoleLevelsPerNodeType = new Dictionary<NodeType, List<RoleLevel>>();

            // The levels are gathered once per node type from roles whose nodeTypeId matches.
            // Contains compares RoleLevel instances by reference, and callers receive the cached
            // list itself.
            if (!RoleLevelsPerNodeType.ContainsKey(nodeType)) {
                string currNodeTypeId = GetNodeTypeIdByName( nodeType.ToString() );
                
                foreach (Role role in Roles.Values) {
                    if (role.nodeTypeId != currNodeTypeId) {
                        continue;
                    }
                    RoleLevel roleLevel = RoleLevels[role.roleLevelId];
                    
                    if (!RoleLevelsPerNodeType.ContainsKey(nodeType)) {
                        RoleLevelsPerNodeType.Add(nodeType, new List<RoleLevel>{roleLevel});
                    }
                    else if (!RoleLevelsPerNodeType[nodeType].Contains(roleLevel)) {
                        RoleLevelsPerNodeType[nodeType].Add(roleLevel);
                    }
                }
            }

            // A node type with no roles is never cached, so each call rescans the roles and
            // returns null.
            if (!RoleLevelsPerNodeType.ContainsKey(nodeType)) {
                return null;
            }
            return RoleLevelsPerNodeType[nodeType];
        }

        public static BubblesPermissions.NodeMember GetOwnerMembership(BubblesPermissions.NodeMember[] members)
        {
            // Returns the first member whose role's level is the Owner id, or null; members must
            // not be null.
            foreach (var c in members) {
                if (Roles[c.RoleID].roleLevelId == RoleLevelIds[eRoleLevel.Owner]) {
                    return c;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Determines whether to move from Node Type to another Node Type is permitted 
        /// </summary>
        public static bool IsMovePermitted(string moveNodeTypeId, string moveToNodeTypeId)
        {
            if (string.IsNullOrEmpty(moveNodeTypeId))
                return false;
            
            if (string.IsNullOrEmpty(moveToNodeTypeId))
                return false;
            
            // A move is refused when the target lacks a bit position or the moving type lacks a
            // permission mask; ids absent from NodeTypes throw.
            if(!NodeTypes[moveToNodeTypeId].parentNodeTypeBitPosition.HasValue)
                return false;

            if (!NodeTypes[moveNodeTypeId].parentNodePermissionINT.HasValue)
                return false;
            
            // Example: a target bit position of 3 gives 8, so a moving type with
            // parentNodePermissionINT 12 (bits 2 and 3) may move there and one with 4 may not.
            int parentNodeIndex = 1 << NodeTypes[moveToNodeTypeId].parentNodeTypeBitPosition.Value;
            int parentNodePermission = NodeTypes[moveNodeTypeId].parentNodePermissionINT.Value;

            return Convert.ToBoolean(parentNodeIndex & parentNodePermission);
        }
    }
}
