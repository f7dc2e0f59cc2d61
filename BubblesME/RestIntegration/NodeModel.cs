namespace RestIntegration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BubblesPermissions;
    using Newtonsoft.Json;
    using RestService;
    using UnityEngine;
    
    /// <summary>
    /// A data class that represent a single node and its members that are serializable
    /// </summary>
    [Serializable]
    public class NodeModel : BaseNodeModel
    {
        /// <summary>
        /// A non-Rest variable only for smart property editor to make smart icons to be editable after they are saved
        /// </summary>
        public bool EditSmartIcon;

        // === For studio usage only === // 
        public bool Owner = false;
        // ============================= //

        [JsonIgnore]
        private List<NodeField> pFields = null;
        [JsonIgnore]
        private float6 mEScaleFactor = null;
        [JsonIgnore]
        private NodeMember role = null;
        [JsonIgnore]
        private List<FileDupe> myImageDupes = null;
        [JsonIgnore]
        private List<ImageEntity> otherImagesEntities = null;
        [JsonIgnore]
        public List<FloorPlanData> myFloorPlansData = null;
        [JsonIgnore]
        private List<FloorPlan> myFloorPlans = null;
        [JsonIgnore]
        private ProjectProperty MyProjectProperty = default;
        [JsonIgnore]
        private ProjectPurpose MyProjectPurpose = default;
        public List<ImageEntityData> otherImagesData { get; set; } = null;
        [JsonIgnore]
        private SmartIconLocationCategory bubbleLocationCategory = default;
        [JsonIgnore]
        private List<NodeChildModel> children = new List<NodeChildModel>();
        [JsonIgnore]
        private List<string> roomPoles = new List<string>();
        [JsonIgnore]
        private Dictionary<string, NodeType> connectedAssets = new Dictionary<string, NodeType>();
        [JsonIgnore]
        private SmartIconType myBubbleType = SmartIconType.Design;
        [JsonIgnore]
        private ImageEntity joinImageEntity = null;
        [JsonIgnore]
        private float6 wallHeight = null;
        [JsonIgnore]
        private Point3 MyPosition = null;
        [JsonIgnore]
        private Point4 MyRotation = null;
        [JsonIgnore]
        private Point3 MyScale = null;
        [JsonIgnore]
        private bool locked = false;
        [JsonIgnore]
        private string endPole = null;
        [JsonIgnore]
        private float storageUsed = 0;
        [JsonIgnore]
        private string linkedFloorUUID = null;
        [JsonIgnore]
        private string linkedRoomUUID = null;
        [JsonIgnore]
        private bool isWallAssets = false;
        [JsonIgnore]
        private bool isCompetition = false;
        [JsonIgnore]
        private float6 poleHeight = null;
        [JsonIgnore]
        private string endDate = null;
        [JsonIgnore]
        private string judgeDate = null;
        [JsonIgnore]
        private string terms = null;
        [JsonIgnore]
        private bool isJoined = false;
        [JsonIgnore]
        private bool isSubmitted = false;
        [JsonIgnore]
        private string competitionProjectId = null;
        [JsonIgnore]
        private ImageEntity myImageEntity = null;

        /// <summary>
        /// The title of the node
        /// </summary>
        [JsonIgnore]
        public string Title
        {
            get { return name; }
            set { name = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The node type of the node. Personal and pro workspaces are both treated as workspaces
        /// </summary>
        [JsonIgnore]
        public NodeType Type
        {
            // Both "Personal" and "Pro" map to Workspace. Any other non-empty string must match a
            // NodeType name exactly, or Enum.Parse throws.
            get
            {
                if (type == "Personal" || type == "Pro")
                    return NodeType.Workspace;

                if (!string.IsNullOrEmpty(type))
                    return (NodeType)Enum.Parse(typeof(NodeType), type);

                return NodeType.None;
            }
            set { type = value.ToString(); }
        }
        [JsonIgnore]
        public string TypeId
        {
            get { return typeId; }
            set { typeId = value; }
        }
        [JsonIgnore]
        public string UuId
        {
            get { return id; }
            set { id = value; }
        }
        [JsonIgnore]
        public string DateTimeStamp
        {
            get { return lastSync; }
            set { lastSync = value; }
        }

        [JsonIgnore]
        public string Attributes
        {
            get { return attributesString; }
            set { attributesString = value; }
        }

        [JsonIgnore]
        public string AssetTypeId
        {
            get { return assetTypeId; }
            set { assetTypeId = value; }
        }

        [JsonIgnore]
        public string LinkedWorkspaceUUID
        {
            get { return workspaceId; }
            set { workspaceId = value; UpdateTimeStamp(); }
        }
        [JsonIgnore]
        public string FolderId 
        { 
            get { return folderId; }
            set { folderId = value; }
        }

        [JsonIgnore]
        public string ProjectId
        {
            get { return parentProjectId; }
            set { parentProjectId = value; }
        }

        // Local Only Params --- NOT S--E--R--I--A--L--I--Z--A--B--L--E

        /// <summary>
        /// The represented node is deleted
        /// </summary>
        [JsonIgnore]
        public bool IsDelete
        {
            get { return isDelete; }
            set { isDelete = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The represented node is newly created and will not be uploaded to the server as a new node
        /// </summary>
        [JsonIgnore]
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The represented node has been changed and changes will be uploaded to the server using a patch request of the given fields or all fields
        /// </summary>
        [JsonIgnore]
        public bool IsPatch
        {
            get { return isPatch; }
            set { isPatch = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The fields the node model is changed
        /// </summary>
        [JsonIgnore]
        public List<NodeField> PatchFields 
        { 
            // Assigning also flattens the list into the comma-separated patchFields string.
            // Assigning null throws in string.Join, and AddPatchField refreshes that string
            // after adding to the list.
            get { return pFields; }
            set { 
                pFields = value;
                patchFields = string.Join(",", pFields);
            }
        }
        /// <summary>
        /// The current background color of the current room node
        /// </summary>
        [JsonIgnore]
        public string BackgroundColor 
        { 
            get { return backgroundColor; }
            set { backgroundColor = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// A boolean that determines if the node is properly initialized for the first time. Normally used with smart icons and assets
        /// </summary>
        [JsonIgnore]
        public bool IsInitialized
        {
            get { return isInitialized; }
            set { isInitialized = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The budget identified by the designer
        /// </summary>
        [JsonIgnore]
        public int Budget
        {
            // Budget and Cost are stored as strings. Empty or null reads as 0, and a non-numeric
            // string throws FormatException.
            get { return (string.IsNullOrEmpty(budget)) ? 0 : int.Parse(budget); }
            set { budget = value.ToString(); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The cost calculated from all the components of the current node if any
        /// </summary>
        [JsonIgnore]
        public int Cost
        {
            get { return (string.IsNullOrEmpty(cost)) ? 0 : int.Parse(cost); }
            set { cost = value.ToString(); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The Mixed Environment Scale factor for floor nodes
        /// </summary>
        [JsonIgnore]
        public float MEScaleFactor
        {
            get { return (mEScaleFactor != null) ? mEScaleFactor.data : 0f; }
            // Keeps both the wrapped float6 and the raw scaleFactor in step. When nothing has been
            // set yet, the getter returns 0.
            set { mEScaleFactor = new float6(value); scaleFactor = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// A raw JSON string that contains the extrusion data
        /// </summary>
        [JsonIgnore]
        public string ExtrusionData
        {
            get { return lineZJson; }
            set { lineZJson = value; }
        }
        /// <summary>
        /// The unique floor plan uuid selected to be displayed on the default model
        /// </summary>
        [JsonIgnore]
        public string SelectedFloorPlanId
        {
            get { return selectedFloorPlanId; }
            set { selectedFloorPlanId = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The role for the node model if it's available
        /// </summary>
        [JsonIgnore]
        public NodeMember Role
        {
            get { return role; }
            set { role = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The image dupes of the referenced image field
        /// </summary>
        [JsonIgnore]
        public List<FileDupe> MyImageDupes
        {
            get { return myImageDupes; }
            // The list and its JSON string are kept together here. Changing items inside the list
            // afterwards does not update the string.
            set { myImageDupes = value; imageDupes = (myImageDupes == null) ? null : JsonConvert.SerializeObject(myImageDupes); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The other upload images of the referenced upload image field
        /// </summary>
        [JsonIgnore]
        public List<ImageEntity> MyOtherImages
        {
            get { return otherImagesEntities; }
            set { otherImagesEntities = value; otherImages = (otherImagesEntities == null) ? null : JsonConvert.SerializeObject(otherImagesEntities); UpdateTimeStamp(); }
        }
        /// <summary>
        /// A List of FloorPlans
        /// </summary>
        [JsonIgnore]
        public List<FloorPlan> MyFloorPlans
        {
            get { return myFloorPlans; }
            set { myFloorPlans = value; floorPlans = (myFloorPlans == null) ? null : JsonConvert.SerializeObject(myFloorPlans); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The parent UUID of the node
        /// </summary>
        [JsonIgnore]
        public string ParentUuId
        {
            get { return parentUuId; }
            set { parentUuId = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The parent node type of the node
        /// </summary>
        [JsonIgnore]
        public NodeType ParentType
        {
            // An empty parent type reads as None, while an unknown name throws in Enum.Parse.
            get
            {
                var type = NodeType.None;
                if (!string.IsNullOrEmpty(parentType))
                    type = (NodeType)Enum.Parse(typeof(NodeType), parentType);

                return type;
            }
            set { parentType = value.ToString(); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The relations dictionary contains the node types as thier keys
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, NodeType> Dependencies { get; set; } = null;
        /// <summary>
        /// The current property of the referenced project node
        /// </summary>
        [JsonIgnore]
        public ProjectProperty ProjectProperty
        {
            get { return MyProjectProperty; }
            set { MyProjectProperty = value; EncodeAttributes(); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The current purpose of the referenced project node
        /// </summary>
        [JsonIgnore]
        public ProjectPurpose ProjectPurpose
        {
            get { return MyProjectPurpose; }
            set { MyProjectPurpose = value; EncodeAttributes(); UpdateTimeStamp(); }
        }

        /// <summary>
        /// Rebuilds the attribute string from the node type. Only projects carry data, a Base64
        /// encoding of indented JSON holding the property and purpose. Workspaces, folders and
        /// floors are reset to an empty string, and other types are left unchanged.
        /// </summary>
        private void EncodeAttributes()
        {
            switch (Type)
            {
                case NodeType.Workspace:
                    attributesString = "";
                    break;
                case NodeType.Folder:
                    attributesString = "";
                    break;
                case NodeType.Project:
                    var attr = new ProjectAttributes();
                    // Both are enum values, never null, so either can be set before the other.
                    attr.projectProperty = this.ProjectProperty.ToString();
                    attr.projectPurpose = this.ProjectPurpose.ToString();
                    attr.isSample = false;
                    string attrString = JsonConvert.SerializeObject(attr, Formatting.Indented);

                    attributesString = Encode.ToBase64Encode(attrString);
                    break;
                case NodeType.Floor:
                    attributesString = "";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The current data type of the node. Using this with the type data will identify the node's data type
        /// </summary>
        [JsonIgnore]
        public string NodeTypeData
        {
            // For example, a Floor node gives "node--floor". SmartIcon gives "node--smart_icon",
            // which GetNodeTypeFromNodeDataType maps back.
            get { return GetNodeTypeData(Type); }
        }
        /// <summary>
        /// The image entity reference
        /// </summary>
        [JsonIgnore]
        public ImageEntity MyImageEntity
        {
            get { return myImageEntity; }
            set { myImageEntity = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The join image entity reference
        /// </summary>
        [JsonIgnore]
        public ImageEntity JoinImageEntity
        {
            get { return joinImageEntity; }
            set { joinImageEntity = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// A list of children associated with the current node
        /// </summary>
        [JsonIgnore]
        public List<NodeChildModel> Children
        {
            get { return children; }
            set { children = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The project purpose taxonomy data type
        /// </summary>
        [JsonIgnore]
        public string ProjectPurposeTaxonomyType
        {
            get { return "taxonomy_term--project_purpose"; }
        }
        /// <summary>
        /// The room type taxonomy data type 
        /// </summary>
        [JsonIgnore]
        public string RoomTypeTaxonomyType
        {
            get { return "taxonomy_term--room_type"; }
        }
        /// <summary>
        /// The project property taxonomy data type
        /// </summary>
        [JsonIgnore]
        public string ProjectPropertyTaxonomyType
        {
            get { return "taxonomy_term--project_property"; }
        }

        //================= SMART ICON PROPERTIES ==================================
        /// <summary>
        /// The smart icon bubble location taxonomy type
        /// </summary>
        [JsonIgnore]
        public SmartIconLocationCategory BubbleLocationCategory
        {
            get { return bubbleLocationCategory; }
            set { bubbleLocationCategory = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The smart icon bubble location taxonomy data type
        /// </summary>
        [JsonIgnore]
        public string BubbleLocationCategoryTaxonomyType
        {
            get { return "taxonomy_term--smart_icon_location_category"; }
        }
        /// <summary>
        /// The smart the icon type
        /// </summary>
        [JsonIgnore]
        public SmartIconType MyBubbleType
        {
            get { return myBubbleType; }
            set { myBubbleType = value; bubbleType = myBubbleType.ToString(); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The smart icon type taxonomy type
        /// </summary>
        [JsonIgnore]
        public string BubbleTypeTaxonomyType
        {
            get { return "taxonomy_term--smart_icon_type"; }
        }

        // ====================================

        [JsonIgnore]
        public string ImageUUID
        {
            // The image uuid and URL live on MyImageEntity, and setting either one creates that
            // entity on demand. Only the uuid is also copied to imageId.
            get { return MyImageEntity?.ImageUUID; }
            set
            {
                if (MyImageEntity == null)
                    MyImageEntity = new ImageEntity();
                MyImageEntity.ImageUUID = value;
                imageId = value;
                UpdateTimeStamp();
            }
        }
        [JsonIgnore]
        public string ImageURL
        {
            get { return MyImageEntity?.ImageURL; }
            set
            {
                if (MyImageEntity == null)
                    MyImageEntity = new ImageEntity();
                MyImageEntity.ImageURL = value;
                UpdateTimeStamp();
            }
        }
        [JsonIgnore]
        public string JoinImageUUID
        {
            get { return JoinImageEntity?.ImageUUID; }
            set
            {
                if (JoinImageEntity == null)
                    JoinImageEntity = new ImageEntity();
                JoinImageEntity.ImageUUID = value;
                UpdateTimeStamp();
            }
        }
        [JsonIgnore]
        public string JoinImageURL
        {
            get { return JoinImageEntity?.ImageURL; }
            set
            {
                if (JoinImageEntity == null)
                    JoinImageEntity = new ImageEntity();
                JoinImageEntity.ImageURL = value;
                UpdateTimeStamp();
            }
        }

        [JsonIgnore]
        public float WallHeight
        {
            get { return (wallHeight != null) ? wallHeight.data : 0f; }
            set { wallHeight = new float6(value); UpdateTimeStamp(); }
        }
        /// <summary>
        /// An identical reference is ignored. Replacing an existing position flags the transform as
        /// patched, while the first assignment from null does not. Assigning null leaves the stored
        /// X, Y and Z values as they were.
        /// </summary>
        [JsonIgnore]
        public Point3 Position
        {
            get { return MyPosition; }
            set
            {
                if (MyPosition == value)
                    return;

                if (MyPosition != null)
                    isTransformPatched = true;

                MyPosition = value;
                if (MyPosition != null)
                {
                    PositionX = MyPosition.x;
                    PositionY = MyPosition.y;
                    PositionZ = MyPosition.z;
                }

                UpdateTimeStamp();
            }
        }
        [JsonIgnore]
        public Point4 Rotation
        {
            get { return MyRotation; }
            set
            {
                MyRotation = value;
                if(MyRotation != null)
                {
                    RotationX = MyRotation.x;
                    RotationY = MyRotation.y;
                    RotationZ = MyRotation.z;
                    RotationW = MyRotation.w;
                }
                UpdateTimeStamp();
            }
        }
        [JsonIgnore]
        public Point3 Scale
        {
            get { return MyScale; }
            set
            {
                MyScale = value;
                if (MyScale != null)
                {
                    ScaleX = MyScale.x;
                    ScaleY = MyScale.y;
                    ScaleZ = MyScale.z;
                }
                UpdateTimeStamp();
            }
        }

        [JsonIgnore]
        public string PrefabName
        {
            get { return prefabName; }
            set { prefabName = value; }
        }
        [JsonIgnore]
        public bool Locked
        {
            get { return locked; }
            set { locked = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The type of the wall set in the back end
        /// </summary>
        [JsonIgnore]
        public WallType WallType { get; set; }
        [JsonIgnore]
        public string Description
        {
            get { return description; }
            set { description = value; UpdateTimeStamp(); }
        }
        [JsonIgnore]
        public string Notes
        {
            get { return notes; }
            set { notes = value; UpdateTimeStamp(); }
        }
        [JsonIgnore]
        public string StartPole { get; set; }
        [JsonIgnore]
        public string EndPole
        {
            get { return endPole; }
            set { endPole = value; UpdateTimeStamp(); }
        }
        [JsonIgnore]
        public Dictionary<string, NodeType> ConnectedAssets
        {
            get { return connectedAssets; }
            set { connectedAssets = value; UpdateTimeStamp(); }
        }
        [JsonIgnore]
        public bool IsSample { get; set; }

        [JsonIgnore]
        public float StorageUsed
        {
            get { return storageUsed; }
            set { storageUsed = value; }
        }
        /// <summary>
        /// The associated floor uuid of the current room asset
        /// </summary>
        [JsonIgnore]
        public string LinkedFloorUUID
        {
            get { return floorId; }
            set { floorId = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// The associated room uuid of the current asset
        /// </summary>
        [JsonIgnore]
        public string LinkedRoomUUID
        {
            get { return roomId; }
            set { roomId = value; UpdateTimeStamp(); }
        }

        [JsonIgnore]
        public eWorkspaceTypes WorkspaceType { get; set; }
        /// <summary>
        /// The product reference from where this node is created from. Can be either a prton catalog or pro catalog item
        /// </summary>
        [JsonIgnore]
        public CatalogProductEntity CatalogProduct { get; set; }
        /// <summary>
        /// The connected walls (start and end poles) and poles (Other walls) dictionary with the uuid as keys and position as thier values
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> ConnectedWallsandPoles { get; set; } = null;
        /// <summary>
        /// The rooms associated with the current pole node
        /// </summary>
        [JsonIgnore]
        public List<string> RoomIds { get; set; } = null;
        /// <summary>
        /// A boolean used to determin if the current pole is a wall assets
        /// </summary>
        [JsonIgnore]
        public bool IsWallAssets
        {
            get { return isWallAssets; }
            set { isWallAssets = value; UpdateTimeStamp(); }
        }
        /// <summary>
        /// A bollean used to mark the the competition is active
        /// </summary>
        [JsonIgnore]
        public bool IsCompetition
        {
            get { return isCompetition; }
            set { isCompetition = value; }
        }
        /// <summary>
        /// The pole height of the current pole node
        /// </summary>
        [JsonIgnore]
        public float PoleHeight
        {
            get { return (poleHeight == null) ? 0f : poleHeight.data; }
            set { poleHeight = new float6(value); UpdateTimeStamp(); }
        }
        /// <summary>
        /// The end date of the competition
        /// </summary>
        [JsonIgnore]
        public string EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
        /// <summary>
        /// The judge date of the competition
        /// </summary>
        [JsonIgnore]
        public string JudgeDate
        {
            get { return judgeDate; }
            set { judgeDate = value; }
        }
        /// <summary>
        /// The terms of the current workspace
        /// </summary>
        [JsonIgnore]
        public string Terms
        {
            get { return terms; }
            set { terms = value; }
        }
        /// <summary>
        /// A boolean used to determine if the current project desing is joined to the competition
        /// </summary>
        [JsonIgnore]
        public bool IsJoined
        {
            get { return isJoined; }
            set { isJoined = value; }
        }
        /// <summary>
        /// A boolean used to determine if the current project desing is submitted for the competition
        /// </summary>
        [JsonIgnore]
        public bool IsSubmitted
        {
            get { return isSubmitted; }
            set { isSubmitted = value; }
        }
        [JsonIgnore]
        public string CompetitonProjectId
        {
            get { return competitionProjectId; } 
            set { competitionProjectId = value; }
        }
        /// <summary>
        /// A boolean used to determine if the node is a remote copy of the node created by collaboration
        /// </summary>
        [JsonIgnore]
        public bool IsRemoteCopy { get; set; } = false;
        /// <summary>
        /// A boolean used to determine if the node is newly created locally or if it is network created
        /// </summary>
        [JsonIgnore]
        public bool IsNewlyCreated { get; set; } = false;
        /// <summary>
        /// A boolean used to determine if the node is newly created locally or if it is network created
        /// </summary>
        [JsonIgnore]
        public bool IsNetworkCreated { get; set; } = false;

        /// <summary>
        /// The only flag left for the wall, doors and windows
        /// </summary>
        [JsonIgnore]
        public bool isCopyInProgress = false;
        /// <summary>
        /// The only flag left for the wall, doors and windows
        /// </summary>
        [JsonIgnore]
        public bool isTransformPatched = false;
        /// <summary>
        /// The uuid of the associated workspace in the coop mode
        /// </summary>
        [JsonIgnore]
        public string CoOpWorkspaceUuId = null;

        /// <summary>
        /// Returns false when either string is null. Otherwise it matches a substring without
        /// regard to case.
        /// </summary>
        private static bool ContainsCaseInsensitive(string a, string b)
        {
            return (a != null) && (b != null) && (a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        /// <summary>
        /// Returns true if the current node is a wall node or an assets with a wall prefab
        /// </summary>
        [JsonIgnore]
        public bool IsWall
        {
            // A node counts as a wall either through its backend wall type or, for assets, through
            // an exact and case-sensitive "Wall" prefab name. The same rule applies to windows and
            // doors.
            get { return (((Type == NodeType.Wall && WallType == WallType.Wall) || 
                         (Type == NodeType.Asset && PrefabName == "Wall"))); }
        }
        /// <summary>
        /// Returns true if the current node is a window wall node or an assets with a window prefab
        /// </summary>
        [JsonIgnore]
        public bool IsWindow
        {
            get { return (((Type == NodeType.Wall && WallType == WallType.Window) ||
                         (Type == NodeType.Asset && PrefabName == "Window"))); }
        }
        /// <summary>
        /// Returns true if the current node is a door wall node or an assets with a door prefab
        /// </summary>
        [JsonIgnore]
        public bool IsDoor
        {
            get { return (((Type == NodeType.Wall && WallType == WallType.Door) ||
                         (Type == NodeType.Asset && PrefabName == "Door"))); }
        }
        /// <summary>
        /// The nodesync component that has been attached to the node for network sync
        /// </summary>
        [JsonIgnore]
        public NodeSync NodeSync { get; set; }
        /// <summary>
        /// Return a list of pending tasks
        /// </summary>
        [JsonIgnore]
        public List<RequestType> PendingTasks { get; set; } = null;

        /// <summary>
        /// The associated room data
        /// </summary>
        [JsonIgnore]
        public Bubbles_ME.RoomsUtils.Room RoomData
        {
            get { return roomData; }
            // Also snapshots the room's border walls into an array, so assigning null throws, and
            // walls added to the room later are not reflected.
            set { roomData = value; borderWalls = roomData.BorderWalls.ToArray(); UpdateTimeStamp(); }
        }
        public Bubbles_ME.RoomsFactory.RoomType RoomType
        {
            get { return roomType; }
            set { roomType = value; UpdateTimeStamp(); }
        }

        /// <summary>
        /// Returns the node type from the characters identified in the data reference
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static NodeType GetNodeTypeFromNodeDataType(string type)
        {
            switch (type)
            {
                case "node--workspace":
                    return NodeType.Workspace;
                case "node--folder":
                    return NodeType.Folder;
                case "node--project":
                    return NodeType.Project;
                case "node--floor":
                    return NodeType.Floor;
                case "node--pole":
                    return NodeType.Pole;
                case "node--wall":
                    return NodeType.Wall;
                case "node--room":
                    return NodeType.Room;
                case "node--asset":
                    return NodeType.Asset;
                case "node--smart_icon":
                    return NodeType.SmartIcon;
                default:
                    return NodeType.None;
            }
        }
        /// <summary>
        /// Returns the node type data reference from the given node type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetNodeTypeData(NodeType type)
        {
            return (type == NodeType.SmartIcon) ? "node--smart_icon" : "node--" + type.ToString().ToLower();
        }

        /// <summary>
        /// Remote copies keep the timestamp they were received with, so that applying collaboration
        /// changes does not mark them as newer than the source.
        /// </summary>
        public void UpdateTimeStamp()
        {
            if (!IsRemoteCopy)
                DateTimeStamp = Encode.GetUTCTimeStamp();
        }

        public NodeChildModel GetAsChild()
        {
            return new NodeChildModel() { Id = UuId, Type = Type };
        }

        /// <summary>
        /// Returns a shallow MemberwiseClone in which positions, rotations, scales, children,
        /// connection maps and image entities are replaced by fresh instances, so edits to the copy
        /// don't reach this node. NodeSync is still shared with the original, along with any fields
        /// not rebuilt here.
        /// </summary>
        public NodeModel Copy()
        {
            NodeModel copy = (NodeModel)this.MemberwiseClone();

            // Copying through the property setters sets isTransformPatched on the copy, because
            // the cloned MyPosition is already non-null, and every setter also refreshes the
            // copy's timestamp.
            if (this.Position != null)
                copy.Position = new Point3(this.Position, 0.00001f);
            if (this.Rotation != null)
                copy.Rotation = new Point4(this.Rotation);
            if (this.Scale != null)
                copy.Scale = new Point3(this.Scale, 0.00001f);
            if(this.Children != null)
            {
                copy.Children = new List<NodeChildModel>();
                foreach(NodeChildModel child in this.Children)
                {
                    copy.Children.Add(new NodeChildModel() { Id = child.Id, Type = child.Type });
                }
            }
            if(this.ConnectedAssets != null)
            {
                copy.ConnectedAssets = new Dictionary<string, NodeType>(this.ConnectedAssets);
            }
            if(this.NodeSync != null)
            {
                copy.NodeSync = this.NodeSync;
            }
            if (this.RoomIds != null)
            {
                copy.RoomIds = new List<string>(this.RoomIds);
            }
            if (this.ConnectedWallsandPoles != null)
            {
                copy.ConnectedWallsandPoles = new Dictionary<string, string>(this.ConnectedWallsandPoles);
            }
            // A null list or entity stays null. The setters also re-serialize the backing JSON
            // strings from the cloned values.
            copy.MyImageEntity = MyImageEntity?.Clone();
            copy.JoinImageEntity = JoinImageEntity?.Clone();
            copy.MyImageDupes = MyImageDupes?.ConvertAll(other => other?.Clone());
            copy.MyOtherImages = MyOtherImages?.ConvertAll(other => other?.Clone());

            return copy;
        }

        /// <summary>
        /// Carries over the sync component and the pole room and wall maps from another instance of
        /// the node, such as one freshly loaded. The maps are copied, while NodeSync is shared, and
        /// any source value that is null leaves this node's value unchanged.
        /// </summary>
        public void TransferLocalDataFromOtherNode(NodeModel otherNode)
        {
            if (otherNode.NodeSync != null)
            {
                this.NodeSync = otherNode.NodeSync;
            }
            if (otherNode.RoomIds != null)
            {
                RoomIds = new List<string>(otherNode.RoomIds);
            }
            if (otherNode.ConnectedWallsandPoles != null)
            {
                ConnectedWallsandPoles = new Dictionary<string, string>(otherNode.ConnectedWallsandPoles);
            }
        }

        /// <summary>
        /// Adds a child by its type and uuid. Returns false for null or an empty uuid, and also
        /// when a child with the same uuid already exists, even if its type differs.
        /// </summary>
        public bool AddChild(NodeModel child)
        {
            if (child == null) return false;
            return AddChild(child.Type, child.UuId);
        }

        public bool AddChild(NodeChildModel child)
        {
            if (child == null) return false;
            return AddChild(child.Type, child.Id);
        }

        public bool AddChild(NodeType childType, string childUUID)
        {
            if (string.IsNullOrEmpty(childUUID)) return false;
            if (Children == null) Children = new List<NodeChildModel>();
            if (Children.Where(i => i.Id == childUUID).Count() == 0)
            {
                Children.Add(new NodeChildModel() { Id = childUUID, Type = childType });
                UpdateTimeStamp();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first child with this uuid. On a pole the same uuid is also dropped from the
        /// connected-wall map, since a pole's wall children and wall links are kept together.
        /// </summary>
        public bool RemoveChild(string childUUID)
        {
            if (string.IsNullOrEmpty(childUUID) || Children == null || Children.Count == 0) return false;

            int idx = Children.FindIndex(a => a.Id == childUUID);
            if (idx == -1) return false;
            Children.RemoveAt(idx);

            UpdateTimeStamp();

            // Only poles keep ConnectedWallsandPoles, which is why the extra cleanup is limited to
            // them.
            if (Type == NodeType.Pole && ConnectedWallsandPoles != null && ConnectedWallsandPoles.Count != 0)
            {
                RemoveConnectedWall(childUUID);
            }

            return true;
        }

        /// <summary>
        /// Looks up the parent through UserData using the stored parent type and uuid, and returns
        /// whatever that lookup returns when nothing matches.
        /// </summary>
        public NodeModel GetParent()
        {
            return UserData.GetNode(ParentType, ParentUuId);
        }

        public NodeModel GetStartPole()
        {
            return UserData.GetNode(NodeType.Pole, StartPole);
        }
        /// <summary>
        /// Moves this wall's start to another pole. The old start pole drops the wall, the new one
        /// records it with the end pole as its partner, and the end pole's entry is pointed at the
        /// new start. Both the old start pole and the end pole must already resolve, and the end
        /// pole's ConnectedWallsandPoles must be non-null, because they are dereferenced directly.
        /// </summary>
        public bool SetStartPole(NodeModel startPole)
        {
            if (startPole == null) return false;

            var previousStartPole = GetStartPole();
            previousStartPole.RemoveConnectedWall(UuId);

            StartPole = startPole.UuId;
            // AddConnectedWall skips a wall already present, so a pole that still lists this wall
            // keeps its old partner value.
            startPole.AddConnectedWall(UuId, EndPole);

            var endPole = GetEndPole();
            endPole.ConnectedWallsandPoles[UuId] = startPole.UuId;

            UpdateTimeStamp();
            return true;
        }

        public NodeModel GetEndPole()
        {
            return UserData.GetNode(NodeType.Pole, EndPole);
        }
        /// <summary>
        /// Mirrors SetStartPole with the roles swapped. The old end pole and the current start pole
        /// must resolve, and the start pole's map must be non-null.
        /// </summary>
        public bool SetEndPole(NodeModel endPole)
        {
            if (endPole == null) return false;

            var previousEndPole = GetEndPole();
            previousEndPole.RemoveConnectedWall(UuId);

            EndPole = endPole.UuId;
            endPole.AddConnectedWall(UuId, StartPole);

            var startPole = GetStartPole();
            startPole.ConnectedWallsandPoles[UuId] = endPole.UuId;

            UpdateTimeStamp();
            return true;
        }

        /// <summary>
        /// Records on a pole a wall and the pole at the wall's other end. The map key is the wall
        /// uuid and the value is the other pole's uuid. An empty argument only logs a warning, and
        /// an existing key is left as it is.
        /// </summary>
        public void AddConnectedWall(string wallUUID, string otherPoleUUID)
        {
            if (string.IsNullOrEmpty(wallUUID) || string.IsNullOrEmpty(otherPoleUUID))
            {
                Debug.LogWarning(string.Format("Connected wall couldn't be added to [{0}:{1}:{2}] because the given wall UUID or pole UUID is emtpy", Type, Title, UuId));
                return;
            }
            if (ConnectedWallsandPoles == null)
                ConnectedWallsandPoles = new Dictionary<string, string>();

            if (!ConnectedWallsandPoles.ContainsKey(wallUUID))
            {
                ConnectedWallsandPoles.Add(wallUUID, otherPoleUUID);
                UpdateTimeStamp();
            }
        }

        /// <summary>
        /// Only valid on pole nodes. Any other type logs a warning and returns with no change, and
        /// removing an unknown wall uuid changes nothing.
        /// </summary>
        public void RemoveConnectedWall(string wallUUID)
        {
            if(Type != NodeType.Pole)
            {
                Debug.LogWarning(string.Format("RemoveConnectedWall() triggered on incorrect node [{0}:{1}:{2}]", Type, Title, UuId));
                return;
            }
            if(string.IsNullOrEmpty(wallUUID))
            {
                Debug.LogWarning(string.Format("Connected wall couldn't be removed from [{0}:{1}:{2}] because, the given wall UUID is emtpy", Type, Title, UuId));
                return;
            }
            if (ConnectedWallsandPoles == null)
            {
                Debug.LogWarning(string.Format("NullRef: Connected wall [{0}] couldn't be removed from [{1}:{2}:{3}] because, the ConnectedWallsandPoles is null", wallUUID, Type, Title, UuId));
                return;
            }

            if (ConnectedWallsandPoles.ContainsKey(wallUUID))
            {
                ConnectedWallsandPoles.Remove(wallUUID);
                UpdateTimeStamp();
            }
        }

        /// <summary>
        /// Returns true when every child in the given list matches one valid child of this node by
        /// both Id and Type and the two counts agree, so order does not matter. Duplicates in the
        /// given list can still pass if the counts happen to line up.
        /// </summary>
        public bool CompareChildren(List<NodeChildModel> children)
        {
            // The floor node is overwritten from loaded ME and Bubbles nodes there are two floor node relations, so skip floor node children comparission
            if (Type == NodeType.Floor && (UserData.MENodes == null || UserData.MENodes.Count == 0))
                return true;

            // Local, deleted or missing children are dropped before comparing, and each dropped
            // one is recorded as a dependency of this node as a side effect of the call.
            List<NodeChildModel> current = GetValidChildren();
            if (current.Count != children.Count)
                return false;

            foreach (var child in children)
            {
                if (current.Where(i => i.Id == child.Id && i.Type == child.Type).Count() == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a copy of the relation dictionary without entries whose node is missing, local
        /// or deleted. The given dictionary itself is left unchanged, and each dropped node is
        /// added as a dependency of originNode.
        /// </summary>
        public static Dictionary<string, NodeType> CheckAndRemoveLocalOrDeletedNodes(NodeModel originNode, Dictionary<string, NodeType> relationDict)
        {
            var resDict = new Dictionary<string, NodeType>(relationDict);
            foreach (var item in relationDict)
            {
                var node = UserData.GetNode(item.Value, item.Key);
                if(node == null || node.IsLocal || node.IsDelete)
                {
                    // When the node is null, AddDependency returns false and nothing is recorded,
                    // but the entry is still removed from the result.
                    originNode.AddDependency(node);
                    resDict.Remove(item.Key); // Never Remove it from the node, since it has been deleted, set relations right
                }
            }

            return resDict;
        }

        /// <summary>
        /// Works on a copy, so the node's own Children list keeps local and deleted entries and
        /// only the returned list is filtered.
        /// </summary>
        public List<NodeChildModel> CheckAndRemoveLocalOrDeletedNodes(List<NodeChildModel> relationList)
        {
            var resList = new List<NodeChildModel>(relationList);

            int count = resList.Count;
            for (int i = 0; i < count; i++)
            {
                var node = UserData.GetNode(resList[i]);
                if (node == null || node.IsLocal || node.IsDelete)
                {
                    AddDependency(node);
                    resList.RemoveAt(i); // Never Remove it from the node, since it has been deleted, set relations right
                    // After RemoveAt the next item moves into slot i, so both the bound and the
                    // index step back to revisit that slot. For example, with three items where
                    // item 1 is deleted, the loop removes it and checks the old item 2 at index 1.
                    count--;
                    i--;
                }
            }

            return resList;
        }

        public List<NodeChildModel> GetValidChildren()
        {
            return CheckAndRemoveLocalOrDeletedNodes(Children);
        }

        public NodeModel GetLinkedRoom()
        {
            return UserData.GetNode(NodeType.Room, LinkedRoomUUID);
        }

        /// <summary>
        /// The list is created before the type check, so even non-pole nodes end up with an empty
        /// RoomIds list.
        /// </summary>
        public bool AddRoomToPole(string roomUUID)
        {
            if (RoomIds == null)
                RoomIds = new List<string>();

            if (Type != NodeType.Pole || string.IsNullOrEmpty(roomUUID) || RoomIds.Contains(roomUUID))
                return false;

            RoomIds.Add(roomUUID);
            UpdateTimeStamp();
            return true;
        }

        public bool RemoveRoomFromPole(string roomUUID)
        {
            if (Type != NodeType.Pole || string.IsNullOrEmpty(roomUUID) || RoomIds == null || !RoomIds.Contains(roomUUID))
                return false;

            RoomIds.Remove(roomUUID);
            UpdateTimeStamp();
            return true;
        }

        /// <summary>
        /// Clears a uuid from the room, wall and child lists. On non-pole nodes the connected-wall
        /// step logs a warning, and the timestamp is refreshed even when nothing was found.
        /// </summary>
        public void RemoveNodeFromAllLists(string uuid)
        {
            RemoveRoomFromPole(uuid);
            RemoveConnectedWall(uuid);
            RemoveChild(uuid);
            UpdateTimeStamp();
        }

        /// <summary>
        /// Re-links an asset or smart icon to the room that contains its position. Returns true
        /// only when it moves to a new room. It returns false when the current room still contains
        /// it, or when no room matches, in which case the link is reset to an empty string.
        /// </summary>
        public bool UpdateConnectedRoom()
        {
            if (Type != NodeType.Asset && Type != NodeType.SmartIcon)
            {
                Debug.LogWarning("Trying to update connected room on something other than assets and smartIcons");
                return false;
            }

            var currentRoomNode = UserData.GetNode(NodeType.Room, LinkedRoomUUID);
            if (currentRoomNode != null && currentRoomNode.RoomData != null)
            {
                // Like the search below, this check scales the position by the floor's
                // MEScaleFactor before testing the room polygon.
                if (BubblesUtil.GeometricProperties.IsPointInsidePolygon(MyPosition.ToVector3() * UserData.CurrentFloorNode.MEScaleFactor,
                    currentRoomNode.RoomData.GetRoomPolygon()))
                {
                    // Current room still holds the node within it, so keep it that way
                    return false;
                }
                // The node is dropped from the old room before searching, so an asset found in no
                // room ends up linked to none.
                currentRoomNode.RemoveConnectedAsset(UuId);
            }

            if (UserData.MENodes != null && UserData.MENodes.ContainsKey(NodeType.Room))
            {
                foreach (var roomNode in UserData.MENodes[NodeType.Room].Values)
                {
                    if (roomNode.RoomData != null)
                    {
                        // For example, a position of (2, 0, 3) with a scale factor of 0.5 is
                        // tested as (1, 0, 1.5). A floor with a scale factor of 0 collapses every
                        // position to the origin.
                        var pos = Position.ToVector3() * UserData.CurrentFloorNode.MEScaleFactor;
                        var polygon = roomNode.RoomData.GetRoomPolygon();
                        if (BubblesUtil.GeometricProperties.IsPointInsidePolygon(pos, polygon))
                        {
                            LinkedRoomUUID = roomNode.UuId;
                            roomNode.AddConnectedAsset(Type, UuId);
                            return true;
                        }
                    }
                }
            }

            LinkedRoomUUID = "";
            return false;
        }

        /// <summary>
        /// Only rooms accept connected assets, keyed by asset uuid. A duplicate uuid or an empty
        /// one returns false. The map is created on first use even when the node is not a room.
        /// </summary>
        public bool AddConnectedAsset(NodeType assetType, string assetUUID)
        {
            if (ConnectedAssets == null)
                ConnectedAssets = new Dictionary<string, NodeType>();

            if (Type != NodeType.Room || string.IsNullOrEmpty(assetUUID) || ConnectedAssets.ContainsKey(assetUUID))
                return false;

            ConnectedAssets.Add(assetUUID, assetType);
            UpdateTimeStamp();
            return true;
        }

        public bool RemoveConnectedAsset(string assetUUID)
        {
            if (Type != NodeType.Room || string.IsNullOrEmpty(assetUUID) || ConnectedAssets == null || !ConnectedAssets.ContainsKey(assetUUID))
                return false;

            ConnectedAssets.Remove(assetUUID);
            UpdateTimeStamp();
            return true;
        }

        public void ClearConnectedAssets()
        {
            if (ConnectedAssets == null || ConnectedAssets.Count == 0)
                return;

            ConnectedAssets.Clear();
            UpdateTimeStamp();
        }

        /// <summary>
        /// Records that this node must wait for the given node before syncing. Returns false for
        /// null, for its own uuid, for a uuid already present, for a node that cannot be found, or
        /// when the other node already depends on this one.
        /// </summary>
        public bool AddDependency(NodeModel node)
        {
            if (node == null) return false;
            return AddDependency(node.Type, node.UuId);
        }

        public bool AddDependency(NodeType type, string uuid)
        {
            if (Dependencies == null)
                Dependencies = new Dictionary<string, NodeType>();

            if (string.IsNullOrEmpty(uuid) || Dependencies.ContainsKey(uuid) || uuid == UuId)
                return false;

            var node = UserData.GetNode(type, uuid);
            if (node == null)
                return false;

            // If the other node has nothing pending (not local, patched or deleted), its leftover
            // dependencies are cleared first, so stale links can't block the check below.
            if (node.Dependencies != null && node.Dependencies.Count != 0)
            {
                if (!node.IsLocal && !node.IsPatch && !node.IsDelete)
                    node.ClearAllDependencies();

                // Refusing a reverse link keeps two nodes from waiting on each other in a cycle.
                if (node.Dependencies.ContainsKey(UuId))
                    return false;
            }

            Dependencies.Add(uuid, type);
            return true;
        }

        public bool RemoveDependency(NodeModel node)
        {
            return RemoveDependency(node.UuId);
        }

        /// <summary>
        /// For a node with nothing pending, removing any one known dependency clears them all and
        /// returns true. Otherwise only the given uuid is removed.
        /// </summary>
        public bool RemoveDependency(string uuid)
        {
            if (Dependencies == null || string.IsNullOrEmpty(uuid) || !Dependencies.ContainsKey(uuid))
                return false;

            if (!IsLocal && !IsPatch && !IsDelete)
            {
                ClearAllDependencies();
                return true;
            }

            Dependencies.Remove(uuid);
            return true;
        }

        /// <summary>
        /// Dependencies starts as null, so this throws if no dependency was ever added.
        /// </summary>
        public void ClearAllDependencies()
        {
            Dependencies.Clear();
        }

        /// <summary>
        /// Adds the field only once. A list created here goes through the PatchFields setter, and
        /// fields added later are also written into the patchFields string.
        /// </summary>
        public bool AddPatchField(NodeField field)
        {
            if (PatchFields == null)
                PatchFields = new List<NodeField>();

            if (!PatchFields.Contains(field))
            {
                PatchFields.Add(field);
                patchFields = string.Join(",", pFields);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skipped for non-image nodes and for null or empty data, and in those cases the result is
        /// false. Otherwise the entity is created if needed and the image work is handed to it.
        /// </summary>
        public Task<bool> SetNewImage(byte[] imageData)
        {
            if (!UserData.IsImageNode(Type) || imageData == null || imageData.Length == 0) return Task.FromResult(false);
            UpdateTimeStamp();

            if (MyImageEntity == null)
                MyImageEntity = new ImageEntity();

            return MyImageEntity.SetNewImage(imageData);
        }

        public byte[] GetNewImage()
        {
            if (!UserData.IsImageNode(Type) || MyImageEntity == null) return null;

            UpdateTimeStamp();
            return MyImageEntity.GetNewImage();
        }

        public void ClearTempImage()
        {
            if (!UserData.IsImageNode(Type) || MyImageEntity == null) return;

            UpdateTimeStamp();
            MyImageEntity.ClearTempImage();
        }

        public Task<Sprite> GetImage()
        {
            return GetImage(ImageUUID);
        }

        public Task<Sprite> GetJoinCompetitionImage()
        {
            return GetImage(JoinImageUUID);
        }
        /// <summary>
        /// Returns one pending load per other image, or an empty list when none are set.
        /// </summary>
        public List<Task<Sprite>> GetOtherImages()
        {
            List<Task<Sprite>> otherImagesList = new List<Task<Sprite>>();
            foreach(var image in otherImagesEntities ?? new List<ImageEntity>())
            {
                otherImagesList.Add(GetImage(image.ImageUUID));
            }

            return otherImagesList;
        }

        /// <summary>
        /// A newly cached main image takes priority. After that, the image is read from the local
        /// data folder by uuid, or downloaded and written there. An empty download, or a missing
        /// uuid or URL, falls back to the default for the node type.
        /// </summary>
        private async Task<Sprite> GetImage(string imageUUID)
        {
            if (MyImageEntity != null && MyImageEntity.HasNewCachedImage) // Experimental condition to test the the new cached image
                return TextureManager.ConvertByteArray(MyImageEntity.GetNewImage());

            if (!UserData.IsImageNode(Type)) return null;

            string imageURL = (imageUUID == ImageUUID) ? ImageURL
                : (imageUUID == JoinImageUUID) ? JoinImageURL
                : otherImagesEntities?.FirstOrDefault(i => i != null && i.ImageUUID == imageUUID)?.ImageURL;

            if (!string.IsNullOrEmpty(imageUUID) && !string.IsNullOrEmpty(imageURL))
            {
                if (!TextureManager.FileExistsInDataFolder(imageUUID))
                {
                    SimpleWebResult result = await REST.GetURLImage(imageURL);
                    if (result.RawData == null || result.RawData.Length == 0)
                        return TextureManager.ReadDefault(Type);

                    TextureManager.Write(imageUUID, result.RawData);
                    return TextureManager.ConvertByteArray(result.RawData);
                }
                else
                {
                    return TextureManager.Read(imageUUID);
                }
            }

            return TextureManager.ReadDefault(Type);
        }

        public bool SkipExtrusion { get; set; } = false;

        /// <summary>
        /// Returns the uuid and URL of the first dupe whose purpose matches the given location. The
        /// result is a pair of empty strings when none matches or the image has no dupes. The image
        /// must not be null.
        /// </summary>
        public  (string, string) SetImageIdByLocationAndDupe(string location, ImageEntity image)
        {
            string imageUUID = "";
            string imageURL = "";

            var imagePurpose = ImageDupeUsed.GetPurposeByNodeType(location);

            if (image.fileDupes != null)
            {
                foreach (FileDupe imageDupe in image.fileDupes)
                {
                    if (imageDupe.ImagePurpose == imagePurpose)
                    {
                        imageUUID = imageDupe.ImageUUID;
                        imageURL = imageDupe.ImageURL;
                        break;
                    }
                }
            }

            return (imageUUID, imageURL);
        }
    }
}
