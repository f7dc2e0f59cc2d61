/*
 * Holds the signed-in user record and every node loaded from the backend in static, process-wide
 * state, with UI node types (workspace, folder, project, floor, competition) in UINodes and all
 * other types in MENodes. Add, replace and remove calls decide which dictionary to use with
 * IsUINode, and any existing entry for a key is overwritten. The per-type "current" selections
 * live in currentNodes and are only set to nodes that UINodes already holds, so nodes must be
 * added before they can be selected. Removing an ME node queues it in DeleteAssets, which
 * GetDeleteBatch drains later, while GetCreateBatch and GetPatchBatch scan the isLocal and isPatch
 * flags of MENodes entries. The class also caches remote members and downloads their icons, tracks
 * pending invitees, and keeps per-workspace custom library ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using RestService;
using Bubbles;
using static Bubbles_ME.RoomsUtils;
using static Bubbles_ME.RoomsFactory;
using DraraVel.Context;
using UnityEngine;

/// <summary>
///  This class is based on the iOS Components/Backend/UserData.cs
///  There are no UI components here. This is a pure C# class
/// </summary>
namespace RestIntegration
{
    //=======================
    public static class UserData
    {
        //------code start-------
        //=======================
        private static UserEntity user = new UserEntity();
        /// <summary>
        /// The setter replaces the whole entity. GetUserRecord and SetUserRecord read through this
        /// property at call time, so they always work on whatever entity is assigned at that
        /// moment.
        /// </summary>
        public static UserEntity User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

        //------------------------
        //CAMPUS IS ALL OF THE UINodes dictionary
        // this dictionary to split UINodes from MENodes
        public static Dictionary<NodeType, Dictionary<string, NodeModel>> UINodes { get; set; }
        /// <summary>
        /// This is everything that didn't come from restService
        /// i.e. Rooms, SmartActors
        /// but only the Materials, AssetFiles 
        /// so not everything in the MENodea from iOS
        /// </summary>
        public static Dictionary<NodeType, Dictionary<string, NodeModel>> MENodes { get; set; }
        //------------------------

        public static bool PersonalWorkspaceLoaded { get; set; }

        public static List<string> SharedWithMeUINodes { get; set; }

        public static bool OnSharedWithMe { get; set; }

        /// <summary>
        /// Queue of ME nodes removed through RemoveMENode. It stays null until the first removal,
        /// and GetDeleteBatch reads it and then clears it.
        /// </summary>
        public static List<NodeModel> DeleteAssets = null;

        /// <summary>
        /// Lookup tables from enum values to string ids. Nothing in this class fills or reads them.
        /// </summary>
        public static Dictionary<ProjectProperty, string> ProjectPropertyIds { get; set; }
        public static Dictionary<ProjectPurpose, string> ProjectPurposeIds { get; set; }
        public static Dictionary<RoomType, string> RoomTypeIds { get; set; }

        public static Dictionary<SmartIconType, string> SmartIconTypeIds { get; set; }

        public static Dictionary<SmartIconLocationCategory, string> SmartIconLocationCategoryIds { get; set; }

        /// <summary>
        /// Created lazily by AddFile and keyed by file UuId. The first file added for a uuid keeps
        /// its place.
        /// </summary>
        public static Dictionary<string, FileModel> Files { get; set; }

        /// <summary>
        /// Pre-seeded with a null slot for each of the five UI node types, so the getters below can
        /// index these keys without a missing-key exception. SetCurrentNode writes into the slot
        /// named by the node's own Type.
        /// </summary>
        private static Dictionary<NodeType, NodeModel> currentNodes = new Dictionary<NodeType, NodeModel>()
        {
            {NodeType.Workspace, null},
            {NodeType.Folder, null},
            {NodeType.Project, null},
            {NodeType.Floor, null},
            {NodeType.Competition, null}
        };

        /// <summary>
        /// Filled by AddUINode for every workspace node, including remote ones, and pruned in
        /// RemoveNode.
        /// </summary>
        public static List<string> WorkspaceUuIds { get; set; }

        /// <summary>
        /// This is hacky to just return it, but iOS does this and then does
        /// a bunch of unrelated checks outside of this. Which is cool for iOS
        /// since they only have the one screen. But that makes this not particularly
        /// useful for us since we can't see what else is currently open. Whatever.
        /// Good enough.
        /// </summary>
        public static NodeModel CurrentWorkspaceNode
        {
            // Reading this property can change state. When no workspace is current and UINodes
            // holds at least one workspace, the first one the dictionary enumerates becomes
            // current. For example, with an empty slot and workspaces {w1, w2}, the getter selects
            // and returns whichever entry comes first in enumeration.
            get
            {
                if(currentNodes[NodeType.Workspace] == null
                    && UINodes != null
                    && UINodes.ContainsKey(NodeType.Workspace)
                    && UINodes[NodeType.Workspace].Count > 0)
                {
                    SetCurrentNode(UINodes[NodeType.Workspace].Values.First());
                }
                return currentNodes[NodeType.Workspace];
            }
            // Null clears the slot directly. Any other value goes through SetCurrentNode, which
            // stores it under the node's own Type and clears that slot when the node is not in
            // UINodes.
            set
            {
                if (value == null)
                {
                    currentNodes[NodeType.Workspace] = null;
                }
                else
                {
                    SetCurrentNode(value);
                }
            }
        }

        /// <summary>
        /// This is hacky to just return it, but iOS does this and then does
        /// a bunch of unrelated checks outside of this. Which is cool for iOS
        /// since they only have the one screen. But that makes this not particularly
        /// useful for us since we can't see what else is currently open. Whatever.
        /// Good enough.
        /// </summary>
        public static NodeModel CurrentCompetitionNode
        {
            // Uses the same lazy fallback as CurrentWorkspaceNode, taking the first competition in
            // UINodes when none is current.
            get
            {
                if(currentNodes[NodeType.Competition] == null
                    && UINodes != null
                    && UINodes.ContainsKey(NodeType.Competition)
                    && UINodes[NodeType.Competition].Count > 0)
                {
                    SetCurrentNode(UINodes[NodeType.Competition].Values.First());
                }
                return currentNodes[NodeType.Competition];
            }
            set
            {
                if (value == null)
                {
                    currentNodes[NodeType.Competition] = null;
                }
                else
                {
                    SetCurrentNode(value);
                }
            }
        }

        /// <summary>
        /// Unlike the workspace and competition getters, this one has no fallback and simply
        /// returns null until a folder is selected.
        /// </summary>
        public static NodeModel CurrentFolderNode
        {
            get
            {
                return currentNodes[NodeType.Folder];
            }
            set
            {
                if (value == null)
                {
                    currentNodes[NodeType.Folder] = null;
                }
                else
                {
                    SetCurrentNode(value);
                }
            }
        }

        /// <summary>
        /// Plain read of the project slot with no fallback. The setter validates the node through
        /// SetCurrentNode.
        /// </summary>
        public static NodeModel CurrentProjectNode
        {
            get
            {
                return currentNodes[NodeType.Project];
            }
            set
            {
                if (value == null)
                {
                    currentNodes[NodeType.Project] = null;
                }
                else
                {
                    SetCurrentNode(value);
                }
            }
        }

        /// <summary>
        /// Plain read of the floor slot. The setter follows the same null-or-validate rule as the
        /// other current-node properties.
        /// </summary>
        public static NodeModel CurrentFloorNode
        {
            get
            {
                return currentNodes[NodeType.Floor];
            }
            set
            {
                if (value == null)
                {
                    currentNodes[NodeType.Floor] = null;
                }
                else
                {
                    SetCurrentNode(value);
                }
            }
        }

        //This is where we track the "current floorplan" in the same way we make the Current UINodes
        //So that the user doesn't have to actually open a floorplan to made one active
        //We need to track this for the SmartIcons and other annotations that aren't
        //the actual floorplan itself.
        private static NodeModel SelectedFloorPlan = null;
        /// <summary>
        /// Backed by its own field rather than currentNodes, and not checked against either node
        /// dictionary, so any node, including null, is stored as given.
        /// </summary>
        public static NodeModel CurrentFloorPlanNode
        {
            get
            {
                return SelectedFloorPlan;
            }
            set
            {
                SelectedFloorPlan = value;
            }
        }

        //Just track this as the standard CurrentNode to use when Annotations are being created
        public static NodeModel CurrentNode { get; set; } = null;

#region Computed/Action Properties

        private static bool hasProWorkspace = false;
        public static bool HasProWorkspace
        {
            get
            {
                return hasProWorkspace;
            }
            set
            {
                hasProWorkspace = value;
            }
        }

        /// <summary>
        /// Preference key shared by SetUserRecord (write) and GetUserRecord (read).
        /// </summary>
        private static string UserRecordPrefKey = "NORMETOUser";

        // Would probably be better to change all of the callers to use this function instead of accessing User.Id directly
        // as a general standard of how to get data from the user record.
        public static UserEntity GetUserRecord()
        {
            // Need to pull in the locally stored data since it doesn't all cut through in the PersonResponse
            if(string.IsNullOrEmpty(User.id))
            {
                // Stored prefs are only consulted while User.id is null or empty, so once an id is
                // present the saved record is not reread.
                string userPrefJson = Prefs.GetStringPref(UserRecordPrefKey, false);
                // Only a stored value that differs from Prefs.Default is decoded, so nothing is
                // overwritten when no record has been saved.
                if(userPrefJson != Prefs.Default)
                {
                    // Reverses the steps SetUserRecord takes: the stored string is decoded with
                    // Encode.ToBase64Decode and then deserialized from JSON.
                    UserEntityPref userPref = JsonConvert.DeserializeObject<UserEntityPref>(Encode.ToBase64Decode(userPrefJson));
                    // Only the five fields that SetUserRecord saves are restored. Every other
                    // field of User keeps its current value.
                    User.id = userPref.id;
                    User.CurrentWorkspaceUuId = userPref.CurrentWorkspaceUuId;
                    User.FTUX = userPref.FTUX;
                    User.FTUXME = userPref.FTUXME;
                    User.isInitialized = userPref.isInitialized;
                }
            }

            return User;
        }

        /// <summary>
        /// Persists exactly the id, CurrentWorkspaceUuId, FTUX, FTUXME and isInitialized fields.
        /// GetUserRecord restores the same set, so a field added here must also be copied there.
        /// </summary>
        public static void SetUserRecord()
        {
            // Vals will be looked up at runtime just in case the backing var is changed out
            UserEntityPref userPref = new UserEntityPref()
            {
                id = User.id
                , CurrentWorkspaceUuId = User.CurrentWorkspaceUuId
                , FTUX = User.FTUX
                , FTUXME = User.FTUXME
                , isInitialized = User.isInitialized
            };
            // JSON is serialized first and then encoded, the mirror order of the decode in
            // GetUserRecord.
            string userPrefJson = Encode.ToBase64Encode(JsonConvert.SerializeObject(userPref));
            Prefs.SetStringPref(UserRecordPrefKey, userPrefJson);
        }

        /// <summary>
        /// Returns true only when the uuid was new. For a duplicate uuid the existing entry is kept
        /// and false is returned.
        /// </summary>
        public static bool AddFile(FileModel file)
        {
            if (Files == null)
            {
                Files = new Dictionary<string, FileModel>();
            }

            if (!Files.ContainsKey(file.UuId))
            {
                Files.Add(file.UuId, file);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the dictionary has not been created yet, when uuid is null or empty,
        /// or when no entry has that key.
        /// </summary>
        public static bool RemoveFile(string uuid)
        {
            if (Files == null || string.IsNullOrEmpty(uuid))
            {
                return false;
            }

            if (Files.ContainsKey(uuid))
            {
                Files.Remove(uuid);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty uuid clears the slot for the type. Otherwise the node is resolved with GetNode.
        /// An unknown uuid makes GetNode return null, so the other overload returns false and
        /// leaves the slot unchanged.
        /// </summary>
        public static bool SetCurrentNode(NodeType type, string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                currentNodes[type] = null;
                return false;
            }

            return SetCurrentNode(GetNode(type, uuid));
        }

        /// <summary>
        /// Succeeds only when UINodes holds the node under its Type and UuId. Otherwise the slot
        /// for that type is cleared and false is returned.
        /// </summary>
        public static bool SetCurrentNode(NodeModel node)
        {
            if (node == null) { return false; }

            // Creating an empty UINodes here lets the lookup below run without a null check. With
            // an empty dictionary the result is simply false.
            if (UINodes == null) { UINodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>(); }

            if(!UINodes.ContainsKey(node.Type) || !UINodes[node.Type].ContainsKey(node.UuId))
            {
                currentNodes[node.Type] = null;
                return false;
            }

            currentNodes[node.Type] = node;

            return true;
        }

        /// <summary>
        /// Returns null for any type that has no slot, such as ME types, instead of throwing like a
        /// direct index would.
        /// </summary>
        public static NodeModel GetCurrentNode(NodeType nodeType)
        {
            if (currentNodes == null || currentNodes.Count == 0)
            {
                return null;
            }

            if (!currentNodes.ContainsKey(nodeType))
            {
                return null;
            }

            return currentNodes[nodeType];
        }

        /// <summary>
        /// UINodes is searched first. MENodes is only consulted when UINodes has no dictionary at
        /// all for the type, so an existing but empty UINodes entry for a type ends the search with
        /// null.
        /// </summary>
        public static NodeModel GetNode(NodeType type, string id)
        {
            if(string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (UINodes != null && UINodes.ContainsKey(type))
            {
                if (UINodes[type].ContainsKey(id))
                {
                    return UINodes[type][id];
                }
            }
            else if (MENodes != null && MENodes.ContainsKey(type))
            {
                if (MENodes[type].ContainsKey(id))
                {
                    return MENodes[type][id];
                }
            }

            return null;
        }

        /// <summary>
        /// True when the node list holds a non-empty dictionary for the type.
        /// </summary>
        public static bool IsNodeTypePopulatedAndValid(Dictionary<NodeType, Dictionary<string, NodeModel>> nodeList, NodeType type)
        {
            // The null check on nodeList[type] covers a type key that exists but maps to null. An
            // empty inner dictionary also yields false.
            return nodeList != null && nodeList.ContainsKey(type) && nodeList[type] != null && nodeList[type].Count > 0;
        }

        /// <summary>
        /// Child references carry their id in Id, while full nodes use UuId, as in the next
        /// overload.
        /// </summary>
        public static NodeModel GetNode(NodeChildModel nodeChild)
        {
            return GetNode(nodeChild.Type, nodeChild.Id);
        }

        public static NodeModel GetNode(NodeModel remoteNode)
        {
            return GetNode(remoteNode.Type, remoteNode.UuId);
        }

        /// <summary>
        /// Routes by node type with isRemote left false, so the node is always stored and its
        /// IsRemoteCopy flag reset.
        /// </summary>
        public static bool AddNetworkCreatedNode(NodeModel node)
        {
            bool added;
            if (IsUINode(node))
            {
                added = AddUINode(node);
            }
            else
            {
                added = AddMENode(node);
            }

            return added;
        }

        /// <summary>
        /// isRemote only has an effect for UI nodes. AddMENode does not read it, so ME nodes are
        /// stored either way.
        /// </summary>
        public static bool AddNode(NodeModel node, bool isRemote = false)
        {
            if (IsUINode(node))
            {
                return AddUINode(node, isRemote);
            }

            return AddMENode(node, isRemote);
        }

        /// <summary>
        /// Rejects ME types. A remote UI node only has its workspace id recorded and returns false
        /// before anything is stored in UINodes.
        /// </summary>
        private static bool AddUINode(NodeModel node, bool isRemote = false)
        {
            if (!IsUINode(node)) { return false; }

            //***HACKISH but review this**** since we're having issues with workspaces not getting deleted.
            // Pulling all of the Workspace uuids into a seperate list.
            // iOS actually has this list in Prefs but doesn't ever do anything with it
            if (node.Type == NodeType.Workspace)
            {
                if(WorkspaceUuIds == null)
                {
                    WorkspaceUuIds = new List<string>();
                }


                // Keeps the id list free of duplicates. It runs before the isRemote check, so
                // remote workspaces are listed too.
                if(!WorkspaceUuIds.Contains(node.UuId))
                {
                    WorkspaceUuIds.Add(node.UuId);
                }
            }

            //If it's remote we need to keep track of it separately in the hopes
            // that we don't put any files in Files folder? We shouldn't but just something
            // to check if things go wrong.
            //Sure seems weird to me that we're returning FALSE when it's remote but only in the nodelist for light and files
            if (isRemote) { return false;}

            // Marks the stored instance as a local copy before it goes into UINodes.
            node.IsRemoteCopy = false;

            if(UINodes == null)
            {
                 UINodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>();
            }

            // replaceNode is true, so an existing entry with the same UuId is overwritten by this
            // instance.
            AddNodetoList(node, UINodes, true);

            // The result is read back from UINodes rather than taken from AddNodetoList, whose
            // return value is false whenever an existing entry was replaced.
            bool added = false;

            if (UINodes.ContainsKey(node.Type))
            {
                added = UINodes[node.Type].ContainsKey(node.id);
            }

            return added;
        }

        //-------------------------
        //PROJECT
        //-------------------------
        /// <summary>
        /// Just Override no questions asked, this is called from loadTextures
        /// we know if the uinode logic already fired
        /// and we already have any key we need to change to the image
        /// so just change it
        /// </summary>
        public static void OverrideLocalNode(NodeModel node)
        {
            // Requires UINodes to be non-null. There is no type check, so whatever node is passed
            // is stored under its own Type in UINodes.
            AddNodetoList(node, UINodes, true);
        }

        /// <summary>
        /// Creates the inner dictionary for the type on demand. Returns true only when a new key
        /// was inserted, and false when the key already existed, whether or not it was replaced.
        /// </summary>
        private static bool AddNodetoList(NodeModel node, Dictionary<NodeType, Dictionary<string, NodeModel>> nodeList, bool replaceNode)
        {
            if (!nodeList.ContainsKey(node.Type))
            {
                nodeList.Add(node.Type, new Dictionary<string, NodeModel>());
            }

            if (!nodeList[node.Type].ContainsKey(node.UuId))
            {
                nodeList[node.Type].Add(node.UuId, node);
            }
            else
            {
                if (replaceNode)
                {
                    // Room entries keep the RoomData of the instance they replace. For example, if
                    // the stored room has RoomData R and the incoming node has its own value, the
                    // new entry ends up holding R.
                    Room roomData = null;
                    if (node.Type == NodeType.Room)
                    {
                        roomData = nodeList[node.Type][node.UuId].RoomData;
                    }

                    nodeList[node.Type][node.UuId] = node;
                    // RoomData is only carried over when the old entry had a non-null value.
                    // Otherwise the incoming node keeps its own.
                    if (roomData != null)
                    {
                        nodeList[node.Type][node.UuId].RoomData = roomData;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Rejects UI types, creates MENodes on first use, and always replaces an existing entry.
        /// It returns true only for a newly inserted key.
        /// </summary>
        private static bool AddMENode(NodeModel node, bool isRemote = false)
        {
            if (IsUINode(node)) { return false; }

            node.IsRemoteCopy = false;

            if(MENodes == null) { MENodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>(); }

            return AddNodetoList(node, MENodes, true);
        }

        /// <summary>
        /// Same as AddNode with isRemote false.
        /// </summary>
        public static bool AddLocalNode(NodeModel node)
        {
            return AddNode(node);
        }

        /// <summary>
        /// Public entry point that always stores the node, because it passes isRemote as false to
        /// the private overload.
        /// </summary>
        public static bool AddUINode(NodeModel node)
        {
            return AddUINode(node, false);
        }

        /// <summary>
        /// Public entry point for ME nodes. isRemote is passed as false, though the private
        /// overload ignores it.
        /// </summary>
        public static bool AddMENode(NodeModel node)
        {
            return AddMENode(node, false);
        }

        /// <summary>
        /// After removing the node from its dictionary, this drops the id from WorkspaceUuIds and
        /// clears any current workspace, folder, project or floor selection that matches it.
        /// Removal happens first, so if the workspace getter's fallback runs it cannot pick the
        /// removed node.
        /// </summary>
        public static void RemoveNode(NodeType type, string id)
        {
            if (IsUINode(type))
            {
                RemoveUINode(type, id);
            }
            else
            {
                RemoveMENode(type, id);
            }

            // Ensure storage lists are updated to reflect node removal
            if (WorkspaceUuIds.Contains(id)) { WorkspaceUuIds.Remove(id); }

            if(CurrentWorkspaceNode != null && id == CurrentWorkspaceNode.UuId) { CurrentWorkspaceNode = null; }

            if (CurrentFolderNode != null && id == CurrentFolderNode.UuId) { CurrentFolderNode = null; }

            if (CurrentProjectNode != null && id == CurrentProjectNode.UuId) { CurrentProjectNode = null; }

            if (CurrentFloorNode != null && id == CurrentFloorNode.UuId) { CurrentFloorNode = null; }
        }

        /// <summary>
        /// Removes by the node's Type and UuId. The instance passed in is not itself examined
        /// beyond these two values.
        /// </summary>
        public static void RemoveNode(NodeModel node)
        {
            RemoveNode(node.Type, node.UuId);
        }

        /// <summary>
        /// Silently does nothing when the type or id is absent. Unlike RemoveNode, it leaves
        /// WorkspaceUuIds and the current-node slots unchanged.
        /// </summary>
        public static void RemoveUINode(NodeType type, string id)
        {
            if (UINodes != null)
            {
                if (UINodes.ContainsKey(type))
                {
                    if (UINodes[type].ContainsKey(id))
                    {
                        UINodes[type].Remove(id);                      
                        return;
                    }
                }
            }          
        }

        /// <summary>
        /// The node is added to DeleteAssets before it leaves MENodes, so GetDeleteBatch can still
        /// read its Type and id later. Ids that are not found are not queued.
        /// </summary>
        public static void RemoveMENode(NodeType type, string id)
        {
            if (MENodes != null)
            {
                if (MENodes.ContainsKey(type))
                {
                    if (MENodes[type].ContainsKey(id))
                    {
                        if (DeleteAssets == null)
                        {
                            DeleteAssets = new List<NodeModel>();
                        }
                        DeleteAssets.Add(MENodes[type][id]);
                        MENodes[type].Remove(id);
                    }
                }
            }

            // this is the last step in deleting a smart icon
            if (type == NodeType.SmartIcon)
            {
                // Runs for any smart icon id, whether or not MENodes held the node.
                Bubbles_ME_Data.MEData.RemoveBubbleMarker(id);
            }
        }

        /// <summary>
        /// This is used after a network create to swap out the temporary node used during the create
        /// for the one with all of the remote data that was just created on the backend.
        /// </summary>
        /// <param name="node"></param>
        public static void ReplaceLocalNode(NodeModel node)
        {
            // Chooses the target dictionary by node type, as the add methods do.
            if (IsUINode(node))
            {
                ReplaceLocalUINode(node);
            }
            else
            {
                ReplaceLocalMENode(node);
            }
        }

        /// <summary>
        /// Overwrites the entry for the node's UuId. Unlike AddMENode, there is no type check and
        /// no lazy creation, so MENodes must already exist.
        /// </summary>
        public static void ReplaceLocalMENode(NodeModel node)
        {
            node.IsRemoteCopy = false;
            AddNodetoList(node, MENodes, true);
        }

        /// <summary>
        /// Same replacement for UINodes, which must also already exist. Room entries still keep
        /// their previous RoomData through AddNodetoList.
        /// </summary>
        public static void ReplaceLocalUINode(NodeModel node)
        {
            node.IsRemoteCopy = false;
            AddNodetoList(node, UINodes, true);
        }

        /// <summary>
        /// Empties the dictionary but keeps the same instance, so MENodes stays non-null.
        /// DeleteAssets and the current-node slots are left as they are.
        /// </summary>
        public static void ClearMENodes()
        {
            if (MENodes != null) { MENodes.Clear(); }

            System.GC.Collect();
        }

        /// <summary>
        /// Recursively loads each child from Prefs and adds it as a UI node. Children that Prefs
        /// cannot load are collected and removed after the loop, because node.Children cannot
        /// change during the foreach. Example: with children {A, B} where only A loads, A and its
        /// subtree are added, B is removed, and the parent is saved again.
        /// </summary>
        private static void AddUINodeChildrenPrefs(NodeModel node)
        {
            List<NodeChildModel> list = new List<NodeChildModel>();
            foreach (NodeChildModel nodeChild in node.Children)
            {
                NodeModel child = Prefs.LoadNode(nodeChild.Id);
                if (child == null)
                {
                    list.Add(nodeChild);
                    continue;
                }
                AddUINode(child);
                AddUINodeChildrenPrefs(child);
            }
            if (list.Count > 0)
            {
                foreach (NodeChildModel childToRemove in list)
                {
                    node.RemoveChild(childToRemove.Id);
                }
                Prefs.SaveNode(node);
            }
        }

        //-------------------------
        public static bool IsUINode(NodeType type)
        {
            // These five types match the keys pre-seeded in currentNodes. Every other type is
            // treated as an ME node.
            return (
                type == NodeType.Workspace
                || type == NodeType.Folder
                || type == NodeType.Project
                || type == NodeType.Floor
                || type == NodeType.Competition
                );
        }

        public static bool IsUINode(NodeModel node)
        {
            return IsUINode(node.Type);
        }

        public static bool IsMENode(NodeModel node)
        {
            return !IsUINode(node);
        }

        public static bool IsMENode(NodeType type)
        {
            return !IsUINode(type);
        }

        /// <summary>
        /// The five UI types plus FloorPlan and SmartIcon.
        /// </summary>
        public static bool IsImageNode(NodeType type)
        {
            return (
                type == NodeType.Workspace
                || type == NodeType.Folder
                || type == NodeType.Project
                || type == NodeType.Floor
                || type == NodeType.FloorPlan
                || type == NodeType.SmartIcon
                || type == NodeType.Competition
                );
        }

        public static bool IsImageNode(NodeModel node)
        {
            return IsImageNode(node.Type);
        }

        /// <summary>
        /// Looks only in the dictionary chosen by the node's type, unlike GetNode, which can fall
        /// through to MENodes.
        /// </summary>
        public static bool NodeExists(NodeModel node)
        {
            if (node == null)
            {
                return false;
            }

            if (IsUINode(node))
            {
                return UINodes.ContainsKey(node.Type) && UINodes[node.Type].ContainsKey(node.UuId);
            }
            else
            {
                return MENodes.ContainsKey(node.Type) && MENodes[node.Type].ContainsKey(node.UuId);
            }
        }

        /// <summary>
        /// An empty id gives false before any dictionary is touched.
        /// </summary>
        public static bool NodeExists(NodeType nodeType, string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            if (IsUINode(nodeType))
            {
                return UINodes.ContainsKey(nodeType) && UINodes[nodeType].ContainsKey(nodeId);
            }
            else
            {
                return MENodes.ContainsKey(nodeType) && MENodes[nodeType].ContainsKey(nodeId);
            }
        }

        #endregion

        /// <summary>
        /// Reconciles the stored UI nodes of one type against the list returned by the server. It
        /// walks by index from the end with ElementAt instead of foreach, because a foreach over
        /// the dictionary would throw once RemoveUINode modifies it.
        /// </summary>
        public static void ManageNonOwnerProjects(NodeType type, List<NodeModel> nodeList, bool confirmDelete = true)
        {
            if (UINodes.ContainsKey(type))
            {
                Dictionary<string, NodeModel> projects = UINodes[type];
                for (int i = projects.Count - 1; i >= 0; i--)
                {
                    KeyValuePair<string, NodeModel> project = projects.ElementAt(i);
                    bool isRemove = false;

                    // With confirmDelete, only entries that are not owned, belong to the current
                    // workspace and are missing from nodeList are reported through a
                    // "ConfirmDeleteNode" message instead of being removed. Without it, every
                    // entry missing from nodeList is removed whatever its owner or workspace. For
                    // example, an owned project absent from nodeList is kept in the first mode and
                    // removed in the second.
                    if (confirmDelete)
                    {
                        if (!project.Value.Owner)
                        {
                            if (project.Value.workspaceId == CurrentWorkspaceNode.UuId)
                            {
                                isRemove = true;
                                foreach (NodeModel node in nodeList)
                                {
                                    // Matching compares the dictionary key with each server node's
                                    // id. The loop continues after a match, but the result is the
                                    // same.
                                    if (project.Key == node.id) { isRemove = false; }
                                }
                            }
                        }

                        if(isRemove)
                        {
                            BasicContext.SendMessage("ConfirmDeleteNode", project.Value, true);
                        }
                    }
                    else
                    {
                        isRemove = true;
                        foreach (NodeModel node in nodeList)
                        {
                            if (project.Key == node.id) { isRemove = false; }
                        }

                        if (isRemove)
                        {
                            RemoveUINode(project.Value.Type, project.Value.id);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Works like ManageNonOwnerProjects, but in confirm mode it selects entries by ParentUuId
        /// equal to parentId and applies no owner check.
        /// </summary>
        public static void ManageNonOwnerProjects2(string parentId, NodeType type, List<NodeModel> nodeList, bool confirmDelete = true)
        {
            if (UINodes.ContainsKey(type))
            {
                Dictionary<string, NodeModel> projects = UINodes[type];
                for (int i = projects.Count - 1; i >= 0; i--)
                {
                    KeyValuePair<string, NodeModel> project = projects.ElementAt(i);
                    bool isRemove = false;

                    if (confirmDelete)
                    {
                        if (project.Value.ParentUuId == parentId)
                        {
                            isRemove = true;
                            foreach (NodeModel node in nodeList)
                            {
                                if (project.Key == node.id) { isRemove = false; }
                            }
                        }

                        if (isRemove)
                        {
                            BasicContext.SendMessage("ConfirmDeleteNode", project.Value, true);
                        }
                    }
                    else
                    {
                        isRemove = true;
                        foreach (NodeModel node in nodeList)
                        {
                            if (project.Key == node.id) { isRemove = false; }
                        }

                        if (isRemove)
                        {
                            RemoveUINode(project.Value.Type, project.Value.id);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// This is a filter for the current collection of UINodes loaded into memory with workspaceId, Type,
        /// and (importantly) Owner checks. Will return all by default, but there are bool options for whether to check IsSettingsSet flag too.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="ownerOnly">Set to false if you want to return all, not just owned</param>
        /// <returns>Filtered list of UINodes</returns>
        public static List<NodeModel> GetWorkspacesByType(string type, bool ownerOnly = true) //Personal/Team/Public/Education
        {
            List<NodeModel> workspaces = new List<NodeModel>();
            // Expects UINodes to hold a workspace dictionary. The type argument is compared with
            // each workspace's string type field.
            foreach (KeyValuePair<string, NodeModel> workspace in UINodes[NodeType.Workspace])
            {
                if (workspace.Value.type == type)
                {
                    if (ownerOnly)
                    {
                        if (workspace.Value.Owner)
                        {
                            workspaces.Add(workspace.Value);
                        }
                    }
                    else
                    {
                        workspaces.Add(workspace.Value);
                    }

                }
            }
            return workspaces;
        }

        /// <summary>
        /// Checks for a UINode with the specified ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsWorkspacePro(string id)
        {
            // Returns true only when a workspace with that key exists and its type is "Pro". An
            // unknown id gives false.
            bool isPro = false;
            foreach (KeyValuePair<string, NodeModel> workspace in UINodes[NodeType.Workspace])
            {
                if (workspace.Key == id)
                {
                    isPro = workspace.Value.type == "Pro";
                    break;
                }
            }

            return isPro;
        }

        /// <summary>
        /// Only acts on project nodes. It adds a Floor child entry to node.Children for each floor
        /// in UINodes whose parentUuId is the project's UuId and whose id is not yet listed. The
        /// node is changed in place and nothing is returned.
        /// </summary>
        public static void GetChildren(NodeModel node)
        {
            if (node.Type == NodeType.Project)
            {
                if (UINodes.ContainsKey(NodeType.Floor))
                {
                    foreach (KeyValuePair<string, NodeModel> flooritem in UINodes[NodeType.Floor])
                    {
                        NodeModel floorplan = flooritem.Value;
                        if (floorplan.parentUuId == node.UuId)
                        {
                            bool isNew = true;
                            foreach (NodeChildModel child in node.Children)
                            {
                                if (child.Id == floorplan.UuId)
                                {
                                    isNew = false;
                                }
                            }
                            if (isNew)
                            {
                                NodeChildModel newNodeItem = new NodeChildModel()
                                {
                                    Type = NodeType.Floor,
                                    Id = floorplan.UuId
                                };
                                if (!node.Children.Contains(newNodeItem))
                                {
                                    node.Children.Add(newNodeItem);
                                }
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// True as soon as any Asset in MENodes has prefabName "AnnotationText". It is false when
        /// MENodes or its Asset dictionary is missing.
        /// </summary>
        public static bool AnnotationExists()
        {
            bool exists = false;
            if (MENodes != null)
            {
                if (MENodes.ContainsKey(NodeType.Asset))
                {
                    foreach (KeyValuePair<string, NodeModel> asset in MENodes[NodeType.Asset])
                    {
                        if (asset.Value.prefabName == "AnnotationText")
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Returns the live dictionary, which is null until SetRemoteUser first runs.
        /// </summary>
        public static Dictionary<string, UserEntity> GetRemoteUsers()
        {
            return RemoteMembers;
        }
        public static List<string> GetMemebersByType(NodeType type)
        {
            return new List<string>();
        }
        /// <summary>
        /// Copies each member's id, names, image and colour into a new entity. SetRemoteUser skips
        /// ids it already has, so calling this again does not update existing members.
        /// </summary>
        public static void SetRemoteUsers(BubblesPermissions.NodeMember[] members)
        {
            foreach (BubblesPermissions.NodeMember member in members)
            {
                SetRemoteUser(new UserEntity()
                {
                    id = member.UserID,
                    given_name = member.UserNameFirst,
                    family_name = member.UserNameLast,
                    image = member.Image,
                    backgroundColor = member.BackgroundColor
                });
            }
        }

        private static Dictionary<string, UserEntity> RemoteMembers = null;

        /// <summary>
        /// The user is stored before any image work. Then either the main image or a matching dupe
        /// is chosen, and the download is skipped when that file is already in the data folder.
        /// </summary>
        public static void SetRemoteUser(UserEntity remoteUser)
        {
            if (RemoteMembers == null)
            {
                RemoteMembers = new Dictionary<string, UserEntity>();
            }

            // Don't set them if they already exist, we don't replace them.
            if (RemoteMembers.ContainsKey(remoteUser.id))
            {
                return;
            }

            string typeToLookFor = ImageDupeUsed.GetPurposeByNodeType("userIcon");
            
            RemoteMembers.Add(remoteUser.id, remoteUser);
            
            // A user without an image, or with an empty image id, is still kept in RemoteMembers.
            if (remoteUser.image == null || string.IsNullOrEmpty(remoteUser.image.id))
            {
                return;
            }

            // Determine which imageID to use (main or a dupe)
            string imageId = remoteUser.image.id;
            string url = remoteUser.image.url;
            
            if(remoteUser.image.fileDupes != null)
            {
                // The first dupe whose purpose matches the value for "userIcon" replaces the main
                // image's id and url. When none match, the main image is used.
                foreach (FileDupeData dupe in remoteUser.image.fileDupes)
                {
                    if (dupe.purpose == typeToLookFor)
                    {
                        imageId = dupe.id;
                        url = dupe.url;
                        break;
                    }
                }
            }

            // Don't bother continuing if we have already have the image.
            if (TextureManager.FileExistsInDataFolder(imageId))
            {
                return;
            }

            CreateImageFromURL(imageId, url);
        }

        /// <summary>
        /// Being async void, this returns to SetRemoteUser at the first await, so the texture is
        /// written to TextureManager later under imageId. A null or empty payload writes nothing.
        /// </summary>
        private static async void CreateImageFromURL(string imageId, string url)
        {
            var result = await REST.GetURLImage(url);
            if (result.RawData == null || result.RawData.Length == 0)
            {
                return;
            }

            TextureManager.Write(imageId, result.RawData);
        }

        /// <summary>
        /// Returns null for ids that were never added.
        /// </summary>
        public static UserEntity GetRemoteUser(string id)
        {
            if (RemoteMembers.ContainsKey(id))
            {
                return RemoteMembers[id];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Rebuilt on each call to SetPendingRemoteUsers, with one entry per member in array order.
        /// </summary>
        private static List<UserEntity> PendingRemoteUsers = null;
        public static void SetPendingRemoteUsers(BubblesPermissions.NodeMember[] members)
        {
            if (PendingRemoteUsers == null)
            {
                PendingRemoteUsers = new List<UserEntity>();
            }
            else
            {
                PendingRemoteUsers.Clear();
            }


            foreach (BubblesPermissions.NodeMember member in members)
            {
                // For pending members the id field holds the email address, and the names and
                // colour are fixed placeholders.
                UserEntity user = new UserEntity()
                {
                    id = member.EmailAddress,
                    given_name = "NA",
                    family_name = "NA",
                    image = null,
                    backgroundColor = "0000"
                };
                PendingRemoteUsers.Add(user);
            }

        }

        /// <summary>
        /// The index follows the order of the members array given to the last SetPendingRemoteUsers
        /// call.
        /// </summary>
        public static UserEntity GetPendingRemoteUser(int index)
        {
            return PendingRemoteUsers[index];
        }

        /// <summary>
        /// Keyed by asset type id and read by GetAssetTypeNameById.
        /// </summary>
        public static Dictionary<string, AssetTypeModel> AssetTypes;
        //=================================================================================================
        //--------- BATCHING  --------------
        /*
        This section is for getting info before doing a batch and notifying the cllaer about
        what to do next.
        */

        /// <summary>
        /// This Method is designed to get everything for a batch operation with aynch await
        /// </summary>
        /// <returns></returns>
        public static Task<(bool useBatchPatch, bool useBatchDelete, Dictionary<NodeType, List<string>> nodesToBatch)> GetCreateBatch()
        {
            // Gathers the uuids of every ME node of the four listed types whose isLocal flag is
            // set, grouped by type and without duplicates. Both flags in the returned tuple are
            // false, and the task is already completed when returned.
            Dictionary<NodeType, List<string>> nodesToBatch = new Dictionary<NodeType, List<string>>();

            // CAMPUS is only UINOdes So we don't need to deal with things that are kept in CAMPUS
            List<NodeModel> nodesToAdd = new List<NodeModel>();
            foreach (var nodeType in new NodeType[] { NodeType.Asset, NodeType.FloorPlan, NodeType.SmartIcon, NodeType.Room })
            {
                if (MENodes != null && MENodes.ContainsKey(nodeType))
                {
                    foreach (var node in MENodes[nodeType].Values)
                    {
                        if (node.isLocal)
                        {
                            nodesToAdd.Add(node);
                            // Walls, windows and doors lose their isLocal flag as soon as they are
                            // batched, so a second call skips them. For example, a local wall and
                            // a local chair both appear in the first result, but only the chair
                            // appears again on the next call.
                            if (node.IsWall || node.IsWindow || node.IsDoor)
                            {
                                node.isLocal = false;
                            }
                        }
                    }
                }
            }

            foreach (NodeModel item in nodesToAdd)
            {
                NodeType nodeType = item.Type;
                if (nodesToBatch.ContainsKey(nodeType))
                {
                    if (!nodesToBatch[nodeType].Contains(item.UuId))
                    {
                        nodesToBatch[nodeType].Add(item.UuId);
                    }
                }
                else
                {
                    nodesToBatch.Add(nodeType, new List<string>() { item.UuId });
                }
            }

            return Task.FromResult((false, false, nodesToBatch));
        }


        /// <summary>
        /// This Method is designed to get everything for a batch operation with aynch await
        /// </summary>
        /// <returns></returns>
        public static Task<(bool useBatchCreate, bool useBatchDelete, Dictionary<NodeType, List<string>> nodesToBatch)> GetPatchBatch()
        {
            // Collects ids of nodes flagged isPatch: the current workspace plus Assets,
            // FloorPlans, SmartIcons and Rooms from MENodes. Only the workspace flag is cleared
            // here, so the ME nodes keep their isPatch flag after this call.
            Dictionary<NodeType, List<string>> nodesToBatch = new Dictionary<NodeType, List<string>>();
            bool useBatchCreate = false;
            bool useBatchDelete = false;

            List<NodeModel> nodesToPatch = new List<NodeModel>();

            // Reading CurrentWorkspaceNode can auto-select the first workspace when none is
            // current, so that workspace may be the one checked here.
            if (CurrentWorkspaceNode != null && CurrentWorkspaceNode.isPatch)
            {
                nodesToPatch.Add(CurrentWorkspaceNode);
                CurrentWorkspaceNode.isPatch = false;
            }

            // CAMPUS is only UINOdes So we don't need to deal with things that are kept in CAMPUS
            if (MENodes != null)
            {
                if (MENodes.ContainsKey(NodeType.Asset))
                {
                    foreach (var node in MENodes[NodeType.Asset].Values)
                    {
                        if (node.isPatch)
                        {
                            nodesToPatch.Add(node);
                        }
                    }
                }
                if (MENodes.ContainsKey(NodeType.FloorPlan))
                {
                    foreach (var node in MENodes[NodeType.FloorPlan].Values)
                    {
                        if (node.isPatch)
                        {
                            nodesToPatch.Add(node);
                        }
                    }
                }
                if (MENodes.ContainsKey(NodeType.SmartIcon))
                {
                    foreach (var node in MENodes[NodeType.SmartIcon].Values)
                    {
                        if (node.isPatch)
                        {
                            nodesToPatch.Add(node);
                        }
                    }
                }
                if (MENodes.ContainsKey(NodeType.Room))
                {
                    foreach (var node in MENodes[NodeType.Room].Values)
                    {
                        if (node.isPatch)
                        {
                            nodesToPatch.Add(node);
                        }
                    }
                }
            }

            // Groups the collected nodes by type, keyed by item.id, and skips ids already listed
            // for that type.
            foreach (NodeModel item in nodesToPatch)
            {
                NodeType nodeType = item.Type;

                bool batchCreated = false;
                bool batchApated = false;
                bool batchDeleted = false;

                if (REST.useBatchCreate)
                {
                    useBatchCreate |= batchCreated;
                }
                if (REST.useBatchDelete)
                {
                    useBatchDelete |= batchDeleted;
                }
                if (!(batchCreated || batchApated || batchDeleted))
                {
                    if (nodesToBatch.ContainsKey(nodeType))
                    {
                        if (!nodesToBatch[nodeType].Contains(item.id))
                        {
                            nodesToBatch[nodeType].Add(item.id);
                        }
                    }
                    else
                    {
                        nodesToBatch.Add(nodeType, new List<string>() { item.id });
                    }
                }
            }

            return Task.FromResult((useBatchCreate, useBatchDelete, nodesToBatch));
        }

        /// <summary>
        /// This Method is designed to get everything for a batch operation with aynch await
        /// </summary>
        /// <returns></returns>
        public static Task<(bool useBatchCreate, bool useBatchPatch, Dictionary<NodeType, List<string>> nodesToBatch)> GetDeleteBatch()
        {
            // Drains DeleteAssets into ids grouped by type, so each removed ME node is reported
            // once. A null queue gives an empty result.
            bool useBatchCreate = false;
            bool useBatchPatch = false;
            Dictionary<NodeType, List<string>> nodesToBatch = new Dictionary<NodeType, List<string>>();

            foreach (NodeModel item in DeleteAssets ?? new List<NodeModel>())
            {
                NodeType nodeType = item.Type;
                bool batchCreated = false;
                bool batchApated = false;
                bool batchDeleted = false;
                if (REST.useBatchCreate)
                {
                    useBatchCreate |= batchCreated;
                }
                if (REST.useBatchPatch)
                {
                    useBatchPatch |= batchApated;
                }
                if (!(batchCreated || batchApated || batchDeleted))
                {
                    if (nodesToBatch.ContainsKey(nodeType))
                    {
                        if (!nodesToBatch[nodeType].Contains(item.id))
                        {
                            nodesToBatch[nodeType].Add(item.id);
                        }
                    }
                    else
                    {
                        nodesToBatch.Add(nodeType, new List<string>() { item.id });
                    }
                }
            }

            // Clears the queue but keeps the list instance, so the next RemoveMENode appends to
            // the same list.
            DeleteAssets?.Clear();

            return Task.FromResult((useBatchCreate, useBatchPatch, nodesToBatch));
        }




        /// <summary>
        /// Returns an empty string when the table has not been set, in which case it also logs a
        /// message, or when the id is unknown.
        /// </summary>
        public static string GetAssetTypeNameById(string id)
        {

            string strName = "";
            if (AssetTypes != null)
            {
                    if (AssetTypes.ContainsKey(id))
                    {
                        strName = AssetTypes[id].name;
                    }
            }
            else
            {
                Debug.Log("AssetTypes NOT setup");
            }
            return strName;
        }

        /// <summary>
        /// Matching uuids are collected before any messages are sent, so handlers that remove
        /// assets from MENodes do not change the dictionary while it is being enumerated.
        /// </summary>
        public static void DeleteAssetByTypeId(string id)
        {
            List<string> uuids = new List<string>();
            if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Asset)) { return; }
            foreach (KeyValuePair<string, NodeModel> node in UserData.MENodes[NodeType.Asset])
            {
                if (node.Value.AssetTypeId == id)
                {
                    uuids.Add(node.Key);
                }
            }

            foreach (var uuid in uuids)
            {
                BasicContext.SendMessage("OnDeleteByTypeId", uuid);
            }
        }






        /// <summary>
        /// Maps a workspace id to the ids of its custom asset libraries. It is rebuilt by
        /// SetCustomLibrary.
        /// </summary>
        public static Dictionary<string, List<string>> CustomLibrary; //This is a small list with all workspaces and his respective libraries list

        /// <summary>
        /// Rebuilds the map from a workspaces JSON response. Only workspaces with at least one
        /// custom availability get an entry, and a workspace id that appears twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public static void SetCustomLibrary(string json)
        { //Get here when the workspaces responses is Done.
            //Clone a workspace collection downloaded from backend
            //And get all the libraries available to respective workspace.

            CAPIBaseEntity workspacesResponse = JsonConvert.DeserializeObject<CAPIBaseEntity>(json);

            if (CustomLibrary == null)
            {
                CustomLibrary = new Dictionary<string, List<string>>();
            }
            else
            {
                CustomLibrary.Clear(); //Clean the last list
            }

            //Iterate the entities and ids to got the custom list of libraries available to each workspace
            foreach (WorkspaceData eachWorkspace in workspacesResponse.workspaces)
            {
                if (eachWorkspace.assetLibraryCustomAvailabilities != null)
                {
                    if (eachWorkspace.assetLibraryCustomAvailabilities.Length > 0)
                    {
                        List<string> customLibraries = new List<string>();
                        foreach (AssetLibraryCustomAvailability custom in eachWorkspace.assetLibraryCustomAvailabilities)
                        {
                            customLibraries.Add(custom.libraryId);
                        }
                        CustomLibrary.Add(eachWorkspace.id, customLibraries);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, or null when the workspace has no custom libraries.
        /// Callers must handle null rather than an empty list.
        /// </summary>
        public static List<string> GetCustomLibraries(string id) {
            List<string> custom = null;
            if (CustomLibrary.ContainsKey(id) )
            {
                custom = CustomLibrary[id];
            }
            return custom;
        }



    }
}
