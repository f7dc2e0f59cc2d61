/*
 * Turns in-app node models into the payload objects sent to a REST service, copying only the
 * fields a caller names. GetEntityData looks at the node's type, picks the matching list on
 * BaseEntity, builds a fresh payload object, and lets a per-type setter copy one named field at a
 * time before appending the result. The setters also convert values into the form the payload
 * expects: numbers and enums become strings, positions and rotations go through PacketSerializer,
 * and attribute objects become JSON. Floor extrusion data is URL-escaped, with a chunked fallback
 * when a single escape call throws. Folder and project parents that are folders read the workspace
 * id from UserData.CurrentWorkspaceNode, so that node must already be set.
 */
using Newtonsoft.Json;
using static DraraVel.Network.NetUtility;
using RestService;
using System;
using System.Collections.Generic;

namespace RestIntegration {
    /// <summary>
    /// Stateless helpers; the only shared value read from outside the arguments is
    /// UserData.CurrentWorkspaceNode, used by the folder and project Parent cases.
    /// </summary>
    public static class CAPIHelper {
        /// <summary>
        /// Largest number of characters the chunked fallback passes to one Uri.EscapeDataString
        /// call; ExtrusionToEscapeDataString sizes its chunks so none exceeds it.
        /// </summary>
        private const int MaxEscapeDataString = 32766;
        #region Get Entity Data
        /// <summary>
        /// Appends one payload object for the node to the list on baseEntity that matches
        /// node.Type, filled only with the fields in nodeFields. Node types with no case here add
        /// nothing. An empty nodeFields still appends an object that holds only its defaults. Each
        /// call appends another entry and never checks for one with the same id already in the
        /// list.
        /// </summary>
        public static void GetEntityData(List<NodeField> nodeFields, NodeModel node, ref BaseEntity baseEntity) {
            switch (node.Type) {
                case NodeType.Workspace: {
                    NodeModel value = new NodeModel();
                    // The setter runs once per requested field, so the order of nodeFields decides
                    // which write wins when two fields set the same property, as ProjectProperty
                    // and ProjectPurpose both do.
                    foreach (NodeField item in nodeFields) {
                        SetWorkspaceData(item, value, node);
                    }
                    // Each list is created on first use, so a BaseEntity that only ever gets walls
                    // leaves every other list null.
                    if (baseEntity.workspaces == null) {
                        baseEntity.workspaces = new List<NodeModel>();
                    }
                    baseEntity.workspaces.Add(value);
                }
                break;
                case NodeType.Folder: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetFolderData(item, value, node);
                    }
                    if (baseEntity.folders == null) {
                        baseEntity.folders = new List<NodeModel>();
                    }
                    baseEntity.folders.Add(value);
                }
                break;
                case NodeType.Project: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetProjectData(item, value, node);
                    }
                    if (baseEntity.projects == null) {
                        baseEntity.projects = new List<NodeModel>();
                    }
                    baseEntity.projects.Add(value);
                }
                break;
                case NodeType.Floor: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetFloorData(item, value, node);
                    }
                    if (baseEntity.floors == null) {
                        baseEntity.floors = new List<NodeModel>();
                    }
                    baseEntity.floors.Add(value);
                }
                break;
                case NodeType.FloorPlan: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetFloorPlanData(item, value, node);
                    }
                    if (baseEntity.floorPlans == null) {
                        baseEntity.floorPlans = new List<NodeModel>();
                    }
                    baseEntity.floorPlans.Add(value);
                }
                break;
                // Poles and walls use their own payload types, PoleData and WallData, rather than
                // NodeModel.
                case NodeType.Pole: {
                    PoleData value = new PoleData();
                    foreach (NodeField item in nodeFields) {
                        SetPoleData(item, value, node);
                    }
                    if (baseEntity.poles == null) {
                        baseEntity.poles = new List<PoleData>();
                    }
                    baseEntity.poles.Add(value);
                }
                break;
                // Wall fields are copied by SetWallData, which reads from the same NodeModel
                // source as every other type.
                case NodeType.Wall: {
                    WallData value = new WallData();
                    foreach (NodeField item in nodeFields) {
                        SetWallData(item, value, node);
                    }
                    if (baseEntity.walls == null) {
                        baseEntity.walls = new List<WallData>();
                    }
                    baseEntity.walls.Add(value);
                }
                break;
                case NodeType.Room: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetRoomData(item, value, node);
                    }
                    if (baseEntity.rooms == null) {
                        baseEntity.rooms = new List<NodeModel>();
                    }
                    baseEntity.rooms.Add(value);
                }
                break;
                case NodeType.Asset: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetAssetData(item, value, node);
                    }
                    if (baseEntity.assets == null) {
                        baseEntity.assets = new List<NodeModel>();
                    }
                    baseEntity.assets.Add(value);
                }
                break;
                case NodeType.SmartIcon: {
                    NodeModel value = new NodeModel();
                    foreach (NodeField item in nodeFields) {
                        SetSmartIconData(item, value, node);
                    }
                    if (baseEntity.smartIcons == null) {
                        baseEntity.smartIcons = new List<NodeModel>();
                    }
                    baseEntity.smartIcons.Add(value);
                }
                break;
            }
        }

        /// <summary>
        /// Adds an entry that carries only the given id to the list matching objectType, creating
        /// the list if needed. This fits calls that only need to name an object, not send its
        /// fields.
        /// </summary>
        public static void GetEntityData(string objectId, NodeType objectType, ref BaseEntity baseEntity) {
            switch (objectType) {
                case NodeType.Workspace:
                    if (baseEntity.workspaces == null) {
                        baseEntity.workspaces = new List<NodeModel>();
                    }
                    baseEntity.workspaces.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.Folder:
                    if (baseEntity.folders == null) {
                        baseEntity.folders = new List<NodeModel>();
                    }
                    baseEntity.folders.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.Project:
                    if (baseEntity.projects == null) {
                        baseEntity.projects = new List<NodeModel>();
                    }
                    baseEntity.projects.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.Floor:
                    if (baseEntity.floors == null) {
                        baseEntity.floors = new List<NodeModel>();
                    }
                    baseEntity.floors.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.FloorPlan:
                    if (baseEntity.floorPlans == null) {
                        baseEntity.floorPlans = new List<NodeModel>();
                    }
                    baseEntity.floorPlans.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.Pole:
                    if (baseEntity.poles == null) {
                        baseEntity.poles = new List<PoleData>();
                    }
                    baseEntity.poles.Add(new PoleData() { id = objectId });
                    break;

                case NodeType.Wall:
                    if (baseEntity.walls == null) {
                        baseEntity.walls = new List<WallData>();
                    }
                    baseEntity.walls.Add(new WallData() { id = objectId });
                    break;

                case NodeType.Room:
                    if (baseEntity.rooms == null) {
                        baseEntity.rooms = new List<NodeModel>();
                    }
                    baseEntity.rooms.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.Asset:
                    if (baseEntity.assets == null) {
                        baseEntity.assets = new List<NodeModel>();
                    }
                    baseEntity.assets.Add(new NodeModel() { id = objectId });
                    break;

                case NodeType.SmartIcon:
                    if (baseEntity.smartIcons == null) {
                        baseEntity.smartIcons = new List<NodeModel>();
                    }
                    baseEntity.smartIcons.Add(new NodeModel() { id = objectId });
                    break;

                // Types with no case leave baseEntity unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// There is no UUID case here, so a workspace payload built this way never gets its id from
        /// these fields.
        /// </summary>
        private static void SetWorkspaceData(NodeField patchField, NodeModel workspaceData, NodeModel node) {
            switch (patchField) {
                case NodeField.Title:
                    workspaceData.name = node.Title;
                    break;

                case NodeField.BackgroundColor:
                    workspaceData.backgroundColor = node.BackgroundColor;
                    break;

                case NodeField.IsInitialized:
                    workspaceData.isInitialized = node.IsInitialized;
                    break;

                case NodeField.TimeStamp:
                    workspaceData.lastSync = node.DateTimeStamp;
                    break;

                // A default WorkspaceAttributes is serialized only when the node has no attribute
                // string yet. If the node already has one, the payload's attributesString is left
                // untouched rather than copied.
                case NodeField.WorkspaceAttributes:
                    if (string.IsNullOrEmpty(node.attributesString)) {
                        WorkspaceAttributes attributes = new WorkspaceAttributes();
                        workspaceData.attributesString = JsonConvert.SerializeObject(attributes);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies one requested folder field into folderData. Fields with no case here are ignored.
        /// </summary>
        private static void SetFolderData(NodeField patchField, NodeModel folderData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    folderData.id = node.UuId;
                    break;

                case NodeField.Title:
                    folderData.name = node.Title;
                    break;

                // A folder under a workspace gets only workspaceId. A folder under another folder
                // gets that folder as parentFolderId and the current workspace as workspaceId. Any
                // other parent type sets neither.
                case NodeField.Parent:
                    if (node.ParentType == NodeType.Workspace) {
                        folderData.workspaceId = node.ParentUuId;
                    } else if (node.ParentType == NodeType.Folder) {
                        // Reads the shared current workspace, not the node's own ancestry, so the
                        // result depends on which workspace is active when this runs.
                        folderData.workspaceId = UserData.CurrentWorkspaceNode.UuId;
                        folderData.parentFolderId = node.ParentUuId;
                    }
                    break;

                case NodeField.TimeStamp:
                    folderData.lastSync = node.DateTimeStamp;
                    break;

                case NodeField.FolderAttributes:
                    if (string.IsNullOrEmpty(node.attributesString)) {
                        FolderAttributes attributes = new FolderAttributes();
                        folderData.attributesString = JsonConvert.SerializeObject(attributes);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies one requested project field into projectData. Unlike the other setters, this one
        /// Base64-encodes the attributes JSON it builds.
        /// </summary>
        private static void SetProjectData(NodeField patchField, NodeModel projectData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    projectData.id = node.UuId;
                    break;

                case NodeField.Title:
                    projectData.name = node.Title;
                    break;

                // Budget and the other numeric values are sent as strings made by ToString, which
                // uses the current culture. The floor plan scale is the one exception and uses the
                // invariant culture.
                case NodeField.Budget:
                    projectData.budget = node.Budget.ToString();
                    break;

                // Same parent rule as folders, except a folder parent goes into folderId.
                case NodeField.Parent:
                    if (node.ParentType == NodeType.Workspace) {
                        projectData.workspaceId = node.ParentUuId;
                    } else if (node.ParentType == NodeType.Folder) {
                        projectData.workspaceId = UserData.CurrentWorkspaceNode.UuId;
                        projectData.folderId = node.ParentUuId;
                    }
                    break;

                case NodeField.TimeStamp:
                    projectData.lastSync = node.DateTimeStamp;
                    break;

                // Both fields rebuild the whole attribute object from the node. Requesting either
                // one sends both values, and requesting both writes the same result twice.
                case NodeField.ProjectProperty:
                case NodeField.ProjectPurpose:
                    ProjectAttributes attributes = new ProjectAttributes {
                        projectProperty = node.ProjectProperty.ToString(),
                        projectPurpose = node.ProjectPurpose.ToString()
                    };

                    // isSample is set only when true. A false value keeps the ProjectAttributes
                    // default.
                    if (node.IsSample) {
                        attributes.isSample = node.IsSample;
                    }

                    var attributeString = JsonConvert.SerializeObject(attributes);
                    // The JSON is Base64-encoded. Example: a serialized string is stored in its
                    // encoded form, not as readable JSON as in the workspace, folder and floor
                    // cases.
                    projectData.attributesString = Encode.ToBase64Encode(attributeString);
                    break;

                // This case copies the node's attribute string as it is, with no JSON building or
                // encoding, which differs from the Property/Purpose cases.
                case NodeField.AssetAttributes:
                    projectData.attributesString = node.attributesString;
                    break;
            }
        }

        /// <summary>
        /// Maps one image duplicate onto its payload form by copying id, purpose and URL.
        /// </summary>
        private static FileDupeData FormatFileDupeData(FileDupe node) {
            return new FileDupeData() {
                id = node.ImageUUID,
                purpose = node.ImagePurpose,
                url = node.ImageURL
            };
        }

        /// <summary>
        /// Builds the payload for an image along with all of its duplicates.
        /// </summary>
        private static ImageEntityData FormatImageEntityData(ImageEntity node) {
            // A null duplicate list gives a count of 0, so the payload gets an empty array rather
            // than null.
            var dupeCount = node.fileDupes != null ? node.fileDupes.Count : 0;
            ImageEntityData imageData = new ImageEntityData() {
                id = node.ImageUUID,
                purpose = node.ImagePurpose,
                url = node.ImageURL,
                fileDupes = new FileDupeData[dupeCount]
            };

            // Each duplicate keeps its index. Example: three duplicates fill positions 0, 1 and 2
            // in the same order.
            for (int i = 0; i < dupeCount; i++) {
                imageData.fileDupes[i] = FormatFileDupeData(node.fileDupes[i]);
            }

            return imageData;
        }

        /// <summary>
        /// Copies one requested floor-plan field into floorPlanData.
        /// </summary>
        private static void SetFloorPlanData(NodeField patchField, NodeModel floorPlanData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    floorPlanData.id = node.UuId;
                    break;

                case NodeField.Title:
                    floorPlanData.name = node.Title;
                    break;

                // For floor plans the timestamp goes into uploadTime, while every other type here
                // writes lastSync.
                case NodeField.TimeStamp:
                    floorPlanData.uploadTime = node.DateTimeStamp;
                    break;

                case NodeField.Scale:
                    // Only the x and z scale components are sent: x becomes widthSpacing and z
                    // becomes heightSpacing, with y dropped. The values are converted with the
                    // invariant culture, as BaseModel parses them.
                    floorPlanData.widthSpacing = node.Scale.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    floorPlanData.heightSpacing = node.Scale.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;

                // A floor plan's parent is stored as floorId, with no check on the parent's type.
                case NodeField.Parent:
                    floorPlanData.floorId = node.ParentUuId;
                    break;
            }
        }

        /// <summary>
        /// Copies one requested floor field into floorData.
        /// </summary>
        private static void SetFloorData(NodeField patchField, NodeModel floorData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    floorData.id = node.UuId;
                    break;

                case NodeField.Title:
                    floorData.name = node.Title;
                    break;

                // Extrusion data is sent URL-escaped in lineZJson.
                case NodeField.ExtrusionData:
                    try {
                        // A single escape call is tried first. If it throws for any reason, the
                        // chunked version below is used instead.
                        floorData.lineZJson = Uri.EscapeDataString(node.ExtrusionData);
                    } catch (Exception) {
                        // This fallback result is what gets stored. Any exception thrown inside
                        // the fallback is not caught here and leaves the method.
                        floorData.lineZJson = ExtrusionToEscapeDataString(node.ExtrusionData);

                        var test = Uri.UnescapeDataString(floorData.lineZJson);
                    }
                    break;

                case NodeField.MEScaleFactor:
                    floorData.scaleFactor = node.MEScaleFactor;
                    break;

                case NodeField.TimeStamp:
                    floorData.lastSync = node.DateTimeStamp;
                    break;

                // Budget and cost are converted with ToString, so their format follows the current
                // culture.
                case NodeField.Budget:
                    floorData.budget = node.Budget.ToString();
                    break;

                case NodeField.Cost:
                    floorData.cost = node.Cost.ToString();
                    break;

                case NodeField.Parent:
                    floorData.parentProjectId = node.ParentUuId;
                    break;

                // Sends the id of the floor plan chosen for this floor.
                case NodeField.SelectedFloorPlan:
                    floorData.selectedFloorPlanId = node.SelectedFloorPlanId;
                    break;

                // As with workspaces, default attributes are written only when the node has none
                // yet. An existing string is not copied.
                case NodeField.FloorAttributes:
                    if (string.IsNullOrEmpty(node.attributesString)) {
                        FloorAttributes attributes = new FloorAttributes();
                        floorData.attributesString = JsonConvert.SerializeObject(attributes);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one reads the node's payload-style fields (id, name,
        /// lastSync, floorId) instead of UuId, Title and DateTimeStamp.
        /// </summary>
        private static void SetRoomData(NodeField patchField, NodeModel roomData, NodeModel node) {
            //always set the budget regardless of the field
            roomData.budget = node.budget;

            // The budget copy above runs once for every requested field, but it only happens when
            // nodeFields has at least one entry.
            switch (patchField) {
                case NodeField.UUID:
                    roomData.id = node.id;
                    break;

                case NodeField.Title:
                    roomData.name = node.name;
                    break;

                case NodeField.TimeStamp:
                    roomData.lastSync = node.lastSync;
                    break;

                case NodeField.FloorUUID:
                    roomData.floorId = node.floorId;
                    break;

                case NodeField.BorderWalls:
                    roomData.borderWalls = node.borderWalls;
                    break;

                // The room type is sent as its enum name, produced by ToString.
                case NodeField.RoomType:
                    roomData.type = node.roomType.ToString();
                    break;

                case NodeField.RoomColor:
                    roomData.color = node.color;
                    break;

                case NodeField.AssetAttributes:
                    roomData.attributesString = node.attributesString;
                    break;
            }
        }

        /// <summary>
        /// Escapes a long string in pieces of at most MaxEscapeDataString characters and joins the
        /// escaped pieces in order. When the whole string fits in one chunk, the input is returned
        /// as it is, without escaping.
        /// </summary>
        private static string ExtrusionToEscapeDataString(string extrusionData) {
            string result = extrusionData;

            //EscapeDataString can only run on limited data sizes, so the data is escaped in chunks
            var chunks = (extrusionData.Length + MaxEscapeDataString - 1) / MaxEscapeDataString;
            // startIndex is where the next chunk begins. Despite its name, endIndex holds that
            // chunk's length, because Substring takes a start and a length.
            var startIndex = 0;
            var endIndex = 0;

            // chunks is the input length divided by the limit, rounded up. Example: 70000
            // characters gives (70000 + 32765) / 32766 = 3.
            if (chunks > 1) {
                result = "";

                //get chunk size
                var iChunkSize = (extrusionData.Length + chunks - 1) / chunks;
                // The chunk size is also the length divided by the count, rounded up, so it never
                // goes over the limit. Example: (70000 + 2) / 3 = 23334.
                endIndex = iChunkSize;

                // Example trace for 70000 characters: chunks cover 0 to 23334, 23334 to 46668, and
                // 46668 to 70000, the last being 23332 characters long, so together they cover the
                // whole input exactly once.
                for (int i = 0; i < chunks; i++) {
                    // Substring throws if start plus length passes the end of the string. The
                    // remainder rule below keeps the last chunk inside the bounds.
                    var chunk = extrusionData.Substring(startIndex, endIndex);
                    result += Uri.EscapeDataString(chunk);

                    // Moves the start forward by the full chunk size, since every chunk except the
                    // last is exactly iChunkSize long.
                    startIndex += iChunkSize;

                    //calculate length for next loop, the last chunk takes the remainder to handle odd length extrusion
                    if (i == chunks - 2) {
                        // This runs on the second-to-last pass, so the final pass takes exactly
                        // what is left, which is never more than iChunkSize.
                        endIndex = extrusionData.Length - startIndex;
                    } else {
                        endIndex = iChunkSize;
                    }
                }
            }

            // Either the original string, or the escaped chunks joined in order.
            return result;
        }

        /// <summary>
        /// Copies one requested pole field into poleData.
        /// </summary>
        private static void SetPoleData(NodeField patchField, PoleData poleData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    poleData.id = node.UuId;
                    break;

                case NodeField.TimeStamp:
                    poleData.lastSync = node.DateTimeStamp;
                    break;

                case NodeField.FloorUUID:
                    poleData.floorId = node.LinkedFloorUUID;
                    break;

                // The position is converted to a Vector3 and serialized with PacketSerializer, the
                // same encoding used for asset and smart icon positions.
                case NodeField.Position:
                    poleData.position = PacketSerializer.SerializeData(node.Position.ToVector3());
                    break;

                // A new PoleAttributes is created each time, so any attributes set earlier on this
                // payload are replaced and only poleHeight is carried.
                case NodeField.PoleHeight:
                    poleData.attributes = new PoleAttributes();
                    poleData.attributes.poleHeight = node.PoleHeight;
                    break;
            }
        }

        /// <summary>
        /// Copies one requested wall field into wallData. The start and end pole ids link the wall
        /// to its pole payloads.
        /// </summary>
        private static void SetWallData(NodeField patchField, WallData wallData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    wallData.id = node.UuId;
                    break;

                case NodeField.TimeStamp:
                    wallData.lastSync = node.DateTimeStamp;
                    break;

                case NodeField.FloorUUID:
                    wallData.floorId = node.LinkedFloorUUID;
                    break;

                case NodeField.EndPole:
                    wallData.endId = node.EndPole;
                    break;

                case NodeField.StartPole:
                    wallData.startId = node.StartPole;
                    break;

                case NodeField.WallHeight:
                    wallData.height = node.WallHeight;
                    break;

                // As with poles, the attributes object is replaced, so it holds only wallType,
                // sent as the enum name.
                case NodeField.WallType:
                    wallData.attributes = new WallAttributes();
                    wallData.attributes.wallType = node.WallType.ToString();
                    break;
            }
        }

        /// <summary>
        /// Copies one requested asset field into assetData. Transform parts are serialized one at a
        /// time, so sending just one field, such as Rotation, leaves the others unset.
        /// </summary>
        private static void SetAssetData(NodeField patchField, NodeModel assetData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    assetData.id = node.UuId;
                    break;

                // Position, rotation and scale each go through PacketSerializer after being
                // converted to Unity-style Vector3 or Quaternion values.
                case NodeField.Position:
                    assetData.position = PacketSerializer.SerializeData(node.Position.ToVector3());
                    break;

                case NodeField.Rotation:
                    assetData.rotation = PacketSerializer.SerializeData(node.Rotation.ToQuaternion());
                    break;

                // Assets send the full Vector3 scale, while floor plans send only x and z as
                // spacing strings.
                case NodeField.Scale:
                    assetData.scale = PacketSerializer.SerializeData(node.Scale.ToVector3());
                    break;

                case NodeField.TimeStamp:
                    assetData.lastSync = node.DateTimeStamp;
                    break;

                case NodeField.FloorUUID:
                    assetData.floorId = node.LinkedFloorUUID;
                    break;

                case NodeField.RoomUUID:
                    assetData.roomId = node.LinkedRoomUUID;
                    break;

                case NodeField.PrefabName:
                    assetData.prefabName = node.PrefabName;
                    break;

                case NodeField.AssetAttributes:
                    assetData.attributesString = node.attributesString;
                    break;

                case NodeField.Locked:
                    assetData.locked = node.Locked;
                    break;

                // The asset name comes from capiName, not from Title.
                case NodeField.Name:
                    assetData.name = node.capiName;
                    break;

                case NodeField.AssetTypeID:
                    assetData.assetTypeId = node.assetTypeId;
                    break;

                case NodeField.AutoLayerID:
                    assetData.autoLayerId = node.autoLayerId;
                    break;

                case NodeField.OverrideLayerID:
                    assetData.overrideLayerId = node.overrideLayerId;
                    break;

                case NodeField.LayerState:
                    assetData.layerState = node.layerState;
                    break;
            }
        }

        /// <summary>
        /// Copies one requested smart icon field into smartIconData.
        /// </summary>
        private static void SetSmartIconData(NodeField patchField, NodeModel smartIconData, NodeModel node) {
            switch (patchField) {
                case NodeField.UUID:
                    smartIconData.id = node.UuId;
                    break;

                case NodeField.Title:
                    smartIconData.name = node.Title;
                    break;

                // assetId is set only when the parent is an asset. For any other parent type, the
                // current value is kept, which on a new payload is its default.
                case NodeField.Parent:
                    smartIconData.assetId = (node.ParentType == NodeType.Asset) ? node.ParentUuId : smartIconData.assetId;
                    break;

                case NodeField.TimeStamp:
                    smartIconData.lastSync = node.DateTimeStamp;
                    break;

                case NodeField.FloorUUID:
                    smartIconData.floorId = node.LinkedFloorUUID;
                    break;

                case NodeField.RoomUUID:
                    smartIconData.roomId = node.LinkedRoomUUID;
                    break;

                case NodeField.Cost:
                    smartIconData.cost = node.Cost.ToString();
                    break;

                case NodeField.Description:
                    smartIconData.description = node.Description;
                    break;

                case NodeField.Notes:
                    smartIconData.notes = node.Notes;
                    break;

                // Position and rotation use the same PacketSerializer encoding as assets.
                case NodeField.Position:
                    smartIconData.position = PacketSerializer.SerializeData(node.Position.ToVector3());
                    break;

                case NodeField.Rotation:
                    smartIconData.rotation = PacketSerializer.SerializeData(node.Rotation.ToQuaternion());
                    break;
            }
        }

        #endregion Get Entity Data
    }
}
