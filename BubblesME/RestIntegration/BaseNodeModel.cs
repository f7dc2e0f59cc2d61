/*
 * Holds the flat set of node fields that Newtonsoft.Json reads from and writes to the REST API,
 * shared by every node type. Properties marked JsonIgnore are skipped by the serializer in both
 * directions and hold only local state. The Members setter clears the cached role id, so
 * CurrentUserRoleID works it out again from the new member list the next time it is read. The
 * constructor sets default values, and deserialization keeps them for any field the JSON omits.
 */
using Bubbles_ME;
using BubblesPermissions;
using Newtonsoft.Json;

namespace RestIntegration
{
    public class BaseNodeModel
    {
        /// <summary>
        /// Backing store for Members. It is written only through the property setter, so the cached
        /// role id is cleared whenever it changes.
        /// </summary>
        private NodeMember[] members;
        /// <summary>
        /// Cached result of CurrentUserRoleID. An empty or null value means it has to be computed
        /// again.
        /// </summary>
        private string currentUserRoleID;

        public string name { get; set; }
        public string type { get; set; }
        public string typeId { get; set; }
        public string capiName { get; set; }
        [JsonIgnore]
        public string bubbleType { get; set; }
        public string id { get; set; }
        public string lastSync { get; set; }
        public string imageId { get; set; }
        public string attributesString { get; set; }

        //common fields
        public string workspaceId { get; set; }
        public string workspaceType { get; set; }
        public string folderId { get; set; }
        public string parentProjectId { get; set; }
        public string parentFolderId { get; set; }
        public string parentNodeId { get; set; }
        public string parentNodeTypeId { get; set; }
        public bool isSubscriptionActive { get; set; }
        [JsonIgnore]
        public bool isLocal { get; set; }

        [JsonIgnore]
        public bool isPatch { get; set; }

        [JsonIgnore]
        public bool isDelete { get; set; }

        /// <summary>
        /// A string that defaults to empty in the constructor and is never sent to or read from the
        /// server.
        /// </summary>
        [JsonIgnore]
        public string patchFields { get; set; }
        public string backgroundColor { get; set; }
        public bool isInitialized { get; set; }
        public string subscriptionId { get; set; }
        public string budget { get; set; }
        public string cost { get; set; }
        public float scaleFactor { get; set; }
        public string lineZJson { get; set; }
        public string selectedFloorPlanId { get; set; }
        public string uploadTime { get; set; }
        public string widthSpacing { get; set; }
        public string heightSpacing { get; set; }
        [JsonIgnore]
        public string parentUuId { get; set; }
        [JsonIgnore]
        public string parentType { get; set; }
        [JsonIgnore]
        public string dependencies { get; set; }
        [JsonIgnore]
        public string imageDupes { get; set; }
        [JsonIgnore]
        public string otherImages { get; set; }
        [JsonIgnore]
        public string floorPlans { get; set; }
        public string assetTypeId { get; set; }
        public string prefabName { get; set; }
        public string floorId { get; set; }
        public string roomId { get; set; }
        public bool locked { get; set; }
        /// <summary>
        /// Position, rotation and scale travel as serialized byte arrays, which BaseModel decodes
        /// into Vector3 and Quaternion values.
        /// </summary>
        public byte[] position { get; set; }
        public byte[] rotation { get; set; }
        public byte[] scale { get; set; }
        [JsonIgnore]
        public float PositionX { get; set; }
        [JsonIgnore]
        public float PositionY { get; set; }
        [JsonIgnore]
        public float PositionZ { get; set; }
        [JsonIgnore]
        public float RotationX { get; set; }
        [JsonIgnore]
        public float RotationY { get; set; }
        [JsonIgnore]
        public float RotationZ { get; set; }
        [JsonIgnore]
        public float RotationW { get; set; }
        [JsonIgnore]
        public float ScaleX { get; set; }
        [JsonIgnore]
        public float ScaleY { get; set; }
        [JsonIgnore]
        public float ScaleZ { get; set; }

        public string description { get; set; }
        public string notes { get; set; }

        public string assetId { get; set; }

        public Bubbles_ME.RoomsUtils.Room roomData { get; set; }
        public string color { get; set; }

        public Bubbles_ME.RoomsFactory.RoomType roomType { get; set; }
        public string[] borderWalls { get; set; }
        public string[] assets { get; set; }
        public string[] smartIcons { get; set; }
        public string autoLayerId { get; set; }

        public string overrideLayerId { get; set; }

        public int layerState { get; set; }

        public RestService.ProjectAttributes project { get; set; }

        public string layerRulesetId { get; set; }

        [JsonIgnore]
        public RestService.ImageEntityData image { get; set; }
        public NodeMember[] Members
        {
            get => members;
            set
            {
                // Clears the cache so that a new member list can never be paired with a role id
                // worked out from the old one.
                currentUserRoleID = "";
                members = value;
            }
        }

        public NodeMember[] pendingMembers { get; set; }
        public string CurrentUserRoleID {
            get
            {
                // The role is computed only while the cache is empty. If the user has no entry,
                // the cache stays empty and the scan runs again on every read.
                if (string.IsNullOrEmpty(currentUserRoleID) && Members != null)
                {
                    // Takes the user's entry with the lowest rank number. Ties keep the first
                    // entry found. For example, entries with ranks 3 and 1 give the rank-1 role. A
                    // rank of 255 can never be picked, because the comparison is strict.
                    byte lowestRank = byte.MaxValue;
                    foreach (NodeMember member in Members)
                    {
                        if (member.UserID == UserData.User.id)
                        {
                            string roleLevelId = RoleData.Roles[member.RoleID].roleLevelId;
                            byte rank = RoleData.RoleLevels[roleLevelId].rank;
                            if (rank < lowestRank)
                            {
                                lowestRank = rank;
                                currentUserRoleID = member.RoleID;
                            }
                        }
                    }
                }

                return currentUserRoleID;
            }
            // A value set here is returned as is until Members is assigned again.
            set => currentUserRoleID = value;
        }
        public BaseNodeModel()
        {
            imageId = "";
            patchFields = "";
            backgroundColor = "";
            // Budget and cost are numeric strings that default to "0", so int.Parse on a budget
            // the JSON omits gives 0.
            budget = "0";
            cost = "0";
            scaleFactor = 1;
            description = "";
            notes = "";
        }
    }
}
