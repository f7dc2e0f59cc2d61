/*
 * Plain data classes describing the records a REST service exchanges. Newtonsoft.Json's default
 * naming uses the lowercase property names as JSON keys. The data classes form a tree: workspaces
 * hold folders and projects, projects hold floors, and floors hold poles, walls, rooms, assets,
 * smart icons and floor plans. Each inherits id and lastSync from BaseData. CAPIBaseEntity groups
 * these records into typed lists. BaseEntity holds NodeModel lists per kind plus raw pole and wall
 * lists, and its IsEmpty, GetList and ReplaceList methods work on the list matching a NodeType.
 */
using Newtonsoft.Json;
using RestIntegration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RestService
{
    #region ENDPOINT_RESPONSE_PARAMS
    /// <summary>
    /// Public fields and [Serializable] let Unity serialize this class and show it in the
    /// inspector. MyParams holds the same EndPointParam trees used to build request bodies.
    /// </summary>
    [Serializable]
    public class EndPointParams
    {
        public string Name;
        public eRequestTypes Type;
        public string PutVar;
        public List<EndPointParam> MyParams;
        /// <summary>
        /// HideInInspector applies only to the field directly below, so SuccesCallback is hidden
        /// while FailCallback stays visible.
        /// </summary>
        [HideInInspector]
        public string SuccesCallback;
        public string FailCallback;
    }
    /// <summary>
    /// Response shape carrying the token and user id returned together in one body.
    /// </summary>
    public class LoginData
    {
        public string access_token { get; set; }
        public string user_id { get; set; }
    }
    public class VerificationData
    {
        public string message { get; set; }
        public string user_id { get; set; }//this field is added here to make it more generic for both login and verification response
    }
    #endregion

    #region ENDPOINT_REQUEST_HELPERS
    
    #region BASIC_ENTITY

    /// <summary>
    /// Every tree-level data class derives from this, so id and lastSync sit at the top level of
    /// each record's JSON alongside the class's own keys.
    /// </summary>
    public class BaseData
    {
        public string id { get; set; }
        public string lastSync { get; set; }
    }
    #endregion

    #region TREE_HIERARCHY

    /// <summary>
    /// Child folders and projects are nested here as arrays, so one workspace record can carry a
    /// whole subtree.
    /// </summary>
    public class WorkspaceData : BaseData
    {
        public string name { get; set; }
        public string type { get; set;}
        public bool isInitialized { get; set; }
        public string subscriptionId { get; set; }
        public string backgroundColor { get; set; }
        public ImageEntityData image { get; set; }
        /// <summary>
        /// Stored as float, so the JSON value is read and written as a number rather than a string.
        /// </summary>
        public float storageUsed { get; set; }
        public string ownerId { get; set; }
        public FolderEntity[] folders { get; set; }
        public ProjectEntity[] projects { get; set; }
        /// <summary>
        /// Holds attributes as a raw string, while the other data classes that also have a typed
        /// attributes property keep both side by side.
        /// </summary>
        public string attributesString { get; set; }
        public AssetLibraryCustomAvailability[] assetLibraryCustomAvailabilities { get; set; }

    }

    public class FolderData : BaseData
    {
        public string name { get; set; }
        public ImageEntityData image { get; set; }
        public FolderAttributes attributes { get; set; }
        public string workspaceId { get; set; }
        public string parentFolderId { get; set; }
        public FolderEntity[] folders { get; set; }
        public ProjectEntity[] projects { get; set; }
        public string attributesString { get; set; }
    }

    /// <summary>
    /// layerRulesetId appears both here and in ProjectAttributes, so the same value can arrive at
    /// either level.
    /// </summary>
    public class ProjectData : BaseData
    {
        public string name { get; set; }
        public string budget { get; set; }
        public ImageEntityData image { get; set; }
        public ProjectAttributes attributes { get; set; }
        public string workspaceId { get; set; }
        public string parentFolderId { get; set; }
        public FloorEntity[] floors { get; set; }
        public string attributesString { get; set; }
        public string layerRulesetId { get; set; }
    }
    public class CompetitionData : BaseData
    {
        public string name { get; set; }
        public string description { get; set; }
        public string headLine { get; set; }
        public string timeLine { get; set; }
        public string howToJoin { get; set; }
        public string terms { get; set; }
        public bool isPublished { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string judgeDate { get; set; }
        public string workspaceId { get; set; }
        public string templateId { get; set; }
        public string roleId { get; set; }
        public ImageEntityData image { get; set; }
        public ImageEntityData joinImage { get; set; }
        public Entry entry { get; set; }
        public string attributesString { get; set; }
    }

    public class FloorPlanData : BaseData
    {
        /// <summary>
        /// This id hides the inherited BaseData.id; code that sees the object as BaseData reads the
        /// base property, which is a separate value from this one.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string uploadTime { get; set; }
        public string widthSpacing { get; set; }
        public string heightSpacing { get; set; }
        public string floorId { get; set; }
        public ImageEntityData image { get; set; }
        /// <summary>
        /// Extra images beyond the main one, in the same ImageEntityData shape.
        /// </summary>
        public ImageEntityData[] otherImages { get; set; }
    }

    public class FloorData : BaseData
    {
        public string name { get; set; }
        public ImageEntityData image { get; set; }
        /// <summary>
        /// Kept as a string holding JSON text rather than a nested object, so its content is not
        /// parsed into typed fields here.
        /// </summary>
        public string lineZJson { get; set; }
        public float scaleFactor { get; set; }
        public string budget { get; set; }
        public string cost { get; set; }
        public FloorAttributes attributes { get; set; }
        public string parentProjectId { get; set; }
        public PoleEntity[] poles { get; set; }
        public WallEntity[] walls { get; set; }
        public RoomEntity[] rooms { get; set; }
        public AssetEntity[] assets { get; set; }
        public SmartIconEntity[] smartIcons { get; set; }
        public FloorPlanData[] FloorPlans { get; set; }
        public string selectedFloorPlanId { get; set; }
        public string attributesString { get; set; }
    }

    public class PoleData : BaseData
    {
        /// <summary>
        /// Newtonsoft writes byte arrays as base64 strings, so position travels as text in the JSON
        /// body.
        /// </summary>
        public byte[] position { get; set; }
        public PoleAttributes attributes { get; set; }
        public string floorId { get; set; }
    }

    public class WallData : BaseData
    {
        public float height { get; set; }
        public WallAttributes attributes { get; set; }
        public string floorId { get; set; }
        public string startId { get; set; }
        public string endId { get; set; }
    }

    public class RoomData : BaseData
    {
        public string name { get; set; }
        public string budget { get; set; }
        public string attributesString { get; set; }
        public string floorId { get; set; }
        /// <summary>
        /// Related assets, smart icons and border walls are listed as strings rather than nested
        /// records, unlike FloorData, which embeds full arrays.
        /// </summary>
        public string[] assets { get; set; }
        public string[] smartIcons { get; set; }
        public string color { get; set; }
        public string type { get; set; }
        public string[] borderWalls { get; set; }
    }

    public class AssetData : BaseData
    {
        public string name { get; set; }
        public string prefabName { get; set; } // prefabName = SafeAsset.name.
        public bool locked { get; set; }
        /// <summary>
        /// position, rotation and scale share the byte-array encoding used by PoleData and
        /// SmartIconData.
        /// </summary>
        public byte[] position { get; set; }
        public byte[] rotation { get; set; }
        public byte[] scale { get; set; }
        public string attributesString { get; set; }
        public string floorId { get; set; }
        public string roomId { get; set; }
        public SmartIconEntity[] smartIcon { get; set; }
        public string[] attachedRooms { get; set; }      
        public string assetTypeId { get; set; }
        public string autoLayerId { get; set; }
        public string overrideLayerId { get; set; }
        /// <summary>
        /// Kept as a plain int; its meaning is not defined in this class.
        /// </summary>
        public int layerState { get; set; }
    }

    public class SmartIconData : BaseData
    {
        public string name { get; set; }
        public string backgroundColor { get; set; }
        public ImageEntityData image { get; set; }
        public string description { get; set; }
        public string notes { get; set; }
        public byte[] position { get; set; }
        public byte[] rotation { get; set; }
        public string cost { get; set; }
        public string attributeString { get; set; }
        public string floorId { get; set; }
        public string roomId { get; set; }
        public string assetId { get; set; }
    }

    #endregion

    #region ATTRIBUTE_CLASSES

    /// <summary>
    /// Empty attribute classes still serialize, as an empty object {}, when an instance is set.
    /// </summary>
    public class WorkspaceAttributes
    {

    }

    public class FolderAttributes
    {

    }
    public class ProjectAttributes
    {
        public string projectProperty { get; set; }
        public string projectPurpose { get; set; }
        public bool isSample { get; set; }
        public string layerRulesetId { get; set; }
    }

    public class CompetitionAttributes
    {
        /// <summary>
        /// Competition attributes are an array of type/title/text entries rather than fixed fields.
        /// </summary>
        public CompetitionAttribute[] competitionData { get; set; }
    }

    public class FloorAttributes
    {

    }

    public class PoleAttributes
    {
        public float poleHeight { get; set; }
    }

    public class WallAttributes
    {
        public string wallType { get; set; }
    }

    public class RoomAttributes
    {
        public string roomType { get; set; }
        public string roomColor { get; set; }
    }

    public class AssetAttributes
    {

    }

    public class SmartIconAttributes
    {
        public string smartIconType { get; set; }
        public string smartIconLocationCategory { get; set; }
    }

    #endregion

    /// <summary>
    /// fileDupes repeats the id/url/purpose shape, one level deep, for other copies of the same
    /// file.
    /// </summary>
    public class ImageEntityData
    {
        public string id { get; set; }
        public string url { get; set; }
        public string purpose { get; set; }
        public FileDupeData[] fileDupes { get; set; }
    }

    public class FileDupeData
    {
        public string id { get; set; }
        public string url { get; set; }
        public string purpose { get; set; }
    }

    public class CompetitionAttribute
    {
        public string type { get; set; }
        public string title { get; set; }
        public string text { get; set; }
    }

    public class Entry
    {
        public bool submitted { get; set; }
        public string projectId { get; set; }
    }

    /// <summary>
    /// Unlike BaseEntity, these lists hold the concrete data classes and have no pole or wall
    /// lists.
    /// </summary>
    public class CAPIBaseEntity
    {
        public List<CompetitionData> competitions { get; set; }
        public List<WorkspaceData> workspaces { get; set; }
        public List<FolderData> folders { get; set; }
        public List<ProjectData> projects { get; set; }
        public List<FloorData> floors { get; set; }
        public List<FloorPlanData> floorPlans { get; set; }
        public List<AssetData> assets { get; set; }
        public List<SmartIconData> smartIcons { get; set; }
        public List<RoomData> rooms { get; set; }
    }

    /// <summary>
    /// Most lists hold NodeModel so they can be fetched or swapped generically by NodeType. Poles
    /// and walls keep their data types, so GetList and ReplaceList cannot reach them.
    /// </summary>
    public class BaseEntity
    {
        public List<NodeModel> competitions { get; set; }
        public List<NodeModel> workspaces { get; set; }
        public List<NodeModel> folders { get; set; }
        public List<NodeModel> projects { get; set; }
        public List<NodeModel> floors { get; set; }
        public List<NodeModel> assets { get; set; }
        public List<NodeModel> smartIcons { get; set; }
        public List<NodeModel> floorPlans { get; set; }
        public List<NodeModel> rooms { get; set; }

        // There are no SDK scene nodes for poles and walls, via worldpopulator, so lists are empty
        public List<PoleData> poles { get; set; }
        public List<WallData> walls { get; set; }

        // Returns true if no lists have any entries
        public bool IsEmpty()
        {
            // A null list counts the same as an empty one. All eleven lists are checked, including
            // poles and walls, and the first non-empty list found returns false.
            if (competitions != null && competitions.Count > 0)
            {
                return false;
            }
            if (workspaces != null && workspaces.Count > 0)
            {
                return false;
            }
            if (folders != null && folders.Count > 0)
            {
                return false;
            }
            if (projects != null && projects.Count > 0)
            {
                return false;
            }
            if (floors != null && floors.Count > 0)
            {
                return false;
            }
            if (floorPlans != null && floorPlans.Count > 0)
            {
                return false;
            }
            if (poles != null && poles.Count > 0)
            {
                return false;
            }
            if (walls != null && walls.Count > 0)
            {
                return false;
            }
            if (rooms != null && rooms.Count > 0)
            {
                return false;
            }
            if (assets != null && assets.Count > 0)
            {
                return false;
            }
            if (smartIcons != null && smartIcons.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the stored reference itself, so adding to or removing from the result changes
        /// this entity. A null list comes back as null, the same as an unmapped type.
        /// </summary>
        public List<NodeModel> GetList(NodeType type)
        {
            switch (type)
            {
                case NodeType.Competition:
                    return competitions;
                case NodeType.Workspace:
                    return workspaces;
                case NodeType.Folder:
                    return folders;
                case NodeType.Project:
                    return projects;
                case NodeType.Floor:
                    return floors;
                case NodeType.FloorPlan:
                    return floorPlans;
                case NodeType.Asset:
                    return assets;
                case NodeType.SmartIcon:
                    return smartIcons;
                case NodeType.Room:
                    return rooms;
                default:
                    // Pole, Wall and any other NodeType outside the cases reach this default.
                    return null;    // return null for NodePoledata and NodeWalldata
            }
        }
        /// <summary>
        /// Stores the caller's list reference, not a copy, so later changes to that list show
        /// through this entity. Passing null clears the slot.
        /// </summary>
        public void ReplaceList(NodeType type, List<NodeModel> data)
        {
            switch (type)
            {
                case NodeType.Competition:
                    competitions = data;
                    break;
                case NodeType.Workspace:
                    workspaces = data;
                    break;
                case NodeType.Folder:
                    folders = data;
                    break;
                case NodeType.Project:
                    projects = data;
                    break;
                case NodeType.Floor:
                    floors = data;
                    break;
                case NodeType.FloorPlan:
                    floorPlans = data;
                    break;
                case NodeType.Asset:
                    assets = data;
                    break;
                case NodeType.SmartIcon:
                    smartIcons = data;
                    break;
                case NodeType.Room:
                    rooms = data;
                    break;
                // NodeType.Wall and NodeType.Pole do not have a ListRetrievedNotifier in RetrieveCAPIDataManager
                case NodeType.Pole:
                case NodeType.Wall:
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs a type name string with a workspace record, so the payload can say what kind of node
    /// nodeData holds.
    /// </summary>
    public class WorkspaceEntity
    {
        public string nodeType { get; set; }
        public WorkspaceData nodeData { get; set; }
    }

    #endregion

}
