/*
 * Turns deserialized REST records into NodeModel objects for every node type, together with the
 * image, file-dupe and floor-plan models attached to them. GetNodeModelsAsync asks
 * GetNodeModelsAsyncTasks for one task per non-null record collection. Each task comes from
 * GetNodeModels, which sets the node's type, its parent link, its images and the current user's
 * ownership. Several branches also write shared state in UserData: HasProWorkspace, the remote
 * user list and the current floor node. GetNodeModels does all its work synchronously and returns
 * an already finished task, so every conversion runs while the task list is being built, not
 * inside the await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Bubbles_ME;
using BubblesPermissions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static DraraVel.Network.NetUtility;

namespace RestIntegration
{
    public class BaseModel : RestService.BaseEntity
    {
        /// <summary>
        /// Returns null for a null record. The DateTime.Parse call uses the current culture, the
        /// float.Parse calls use the invariant culture, and all throw on empty or badly formed strings.
        /// </summary>
        public static FloorPlan FloorPlanConvert(RestService.FloorPlanData fp)
        {
            // A null record gives null here, so callers that add the result to a list can end up
            // with null elements.
            if (fp == null) { return null; }
            FloorPlan mFp = new FloorPlan()
            {
                id = fp.id,
                displayName = fp.name,
                uploadTime = DateTime.Parse(fp.uploadTime),
                widthSpacing = float.Parse(fp.widthSpacing, CultureInfo.InvariantCulture),
                heightSpacing = float.Parse(fp.heightSpacing, CultureInfo.InvariantCulture),
                image = ImageEntityConvert(fp.image),
                floorId = fp.floorId
            };
            // otherImages is always a non-null list on the result, even when the record has none,
            // unlike fileDupes in ImageEntityConvert.
            mFp.otherImages = new List<ImageEntity>();
            if (fp.otherImages != null)
            {
                foreach (var fileDupeData in fp.otherImages)
                {
                    // Null entries in the source list become null elements, because
                    // ImageEntityConvert returns null for them.
                    mFp.otherImages.Add(ImageEntityConvert(fileDupeData));
                }
            }
            return mFp;
        }
        /// <summary>
        /// Copies the three fields one to one (id to ImageUUID, url to ImageURL, purpose to
        /// ImagePurpose) and returns null for a null record.
        /// </summary>
        public static FileDupe FileDupeConvert(RestService.FileDupeData fd)
        {
            if (fd == null) { return null; }
            FileDupe m = new FileDupe()
            {
                ImageUUID = fd.id,
                ImageURL = fd.url,
                ImagePurpose = fd.purpose
            };
            return m;
        }
        /// <summary>
        /// Maps id, url and purpose the same way FileDupeConvert does, then converts the nested
        /// dupes, so an ImageEntity carries its alternate files.
        /// </summary>
        public static ImageEntity ImageEntityConvert(RestService.ImageEntityData ie)
        {
            if (ie == null) { return null;}
            ImageEntity m = new ImageEntity()
            {
                ImageUUID = ie.id,
                ImageURL = ie.url,
                ImagePurpose = ie.purpose
            };
            // When the record has no dupes, fileDupes is left unassigned, so it holds whatever
            // ImageEntity sets by default rather than an empty list.
            if (ie.fileDupes != null)
            {
                m.fileDupes = new List<FileDupe>();
                foreach (var fileDupeData in ie.fileDupes)
                {
                    m.fileDupes.Add(FileDupeConvert(fileDupeData));
                }
            }
            return m;
        }

        
        /// <summary>
        /// Reuses the deserialized records as the models and mutates them in place. Only Room
        /// builds a fresh NodeModel. Node types with no case here (Pole, Wall) yield
        /// an empty list, not null.
        /// </summary>
        Task<List<NodeModel>> GetNodeModels(NodeType nodeType, object[] data)
        {
            // A null array gives a completed task whose result is null, and GetNodeModelsAsync
            // skips such results.
            if (data == null){return Task.FromResult<List<NodeModel>>(null);}

            List<NodeModel> modelList = new List<NodeModel>();
            switch (nodeType)
            {
                case NodeType.Workspace:
                    // The foreach casts each object element to NodeModel, so an element of any
                    // other runtime type throws InvalidCastException and ends the whole
                    // conversion.
                    foreach (RestIntegration.NodeModel w in data)
                    {
                        w.MyImageEntity = ImageEntityConvert(w.image);
                        if (w.MyImageEntity != null)
                        {
                            (string fileId, string fileURL) = w.SetImageIdByLocationAndDupe("workspaceIcon", w.MyImageEntity);
                            w.ImageUUID = fileId;
                            w.ImageURL = fileURL;
                        }
                        w.PatchFields = new List<NodeField>();
                        // A Pro workspace with no subscription id is dropped from the result, but
                        // only after its image fields and PatchFields have already been set on the
                        // shared record.
                        if ((w.type == "Pro") && string.IsNullOrEmpty(w.subscriptionId))
                        {
                            continue;
                        }
                        
                        w.typeId = RoleData.GetNodeTypeIdByName(w.Type.ToString());
                        modelList.Add(w);
                        // Owner is reset before the scan, so it ends up true only when one member
                        // entry is the current user holding the workspace owner role.
                        w.Owner = false;
                        for (int i = 0; i < w.Members.Length; i++)
                        {
                            NodeMember member = w.Members[i];
                            // Looks up the owner role id for the Workspace node type on every pass
                            // through the loop.
                            string ownerRoleId = RoleData.GetRoleIdByName(NodeType.Workspace.ToString(), RoleData.eRoleLevel.Owner);
                            if (member.UserID == UserData.User.id && member.RoleID == ownerRoleId)
                            {
                                w.Owner = true;
                                if (w.type == "Pro")
                                {
                                    // This only ever sets the flag to true, so an earlier true
                                    // survives later conversions in which the user owns no Pro
                                    // workspace.
                                    UserData.HasProWorkspace = true;
                                }
                                break;
                            }
                        }
                    }
                    break;
                case NodeType.Folder:
                    foreach (RestIntegration.NodeModel f in data)
                    {
                        f.Type = NodeType.Folder;
                        // A folder nested in another folder points at that folder, and a top-level
                        // folder points at its workspace. For example, parentFolderId "F1" gives
                        // ParentType Folder and ParentUuId "F1".
                        if (f.parentFolderId != null)
                        {
                            f.ParentType = NodeType.Folder;
                            f.ParentUuId = f.parentFolderId;
                        }
                        else
                        {
                            f.ParentType = NodeType.Workspace;
                            f.ParentUuId = f.workspaceId;
                        }
                        f.typeId = RoleData.GetNodeTypeIdByName(f.type);
                        // Ownership for folders comes from the member's role level name through
                        // CheckRole, unlike the owner-role-id match used for workspaces.
                        CheckRole(f);
                        UserData.SetRemoteUsers(f.Members);
                        modelList.Add(f);
                    }
                    break;
                case NodeType.Project:
                    foreach (RestIntegration.NodeModel p in data)
                    {
                        p.Type = NodeType.Project;
                        p.MyImageEntity = ImageEntityConvert(p.image);
                        if (p.MyImageEntity != null)
                        {
                            (string fileId, string fileURL) = p.SetImageIdByLocationAndDupe("tile", p.MyImageEntity);
                            p.ImageUUID = fileId;
                            p.ImageURL = fileURL;
                        }
                        if (p.image != null)
                        {
                            p.MyImageDupes = new List<FileDupe>();
                            foreach (var fileDupeData in p.image.fileDupes)
                            {
                                p.MyImageDupes.Add(FileDupeConvert(fileDupeData));
                            }
                        }
                        // The attributes string is decoded from Base64 and then parsed as JSON.
                        // Enum.Parse is case-sensitive here and throws when projectProperty or
                        // projectPurpose names no value of its enum.
                        if (!string.IsNullOrEmpty(p.attributesString))
                        {
                            var attributeString = Encode.ToBase64DecodeTry(p.attributesString);
                            RestService.ProjectAttributes attr = JsonConvert.DeserializeObject<RestService.ProjectAttributes>(attributeString);
                            p.ProjectProperty = (ProjectProperty)Enum.Parse(typeof(ProjectProperty), attr.projectProperty);
                            p.ProjectPurpose = (ProjectPurpose)Enum.Parse(typeof(ProjectPurpose), attr.projectPurpose);
                            p.IsSample = attr.isSample;
                        }
                        // A non-empty FolderId is copied into parentFolderId first, so it takes
                        // part in the parent choice just below.
                        if (!string.IsNullOrEmpty(p.FolderId))
                        {
                            p.parentFolderId = p.FolderId;
                        }
                        if (p.parentFolderId != null)
                        {
                            p.ParentType = NodeType.Folder;
                            p.ParentUuId = p.parentFolderId;
                        }
                        else
                        {
                            p.ParentType = NodeType.Workspace;
                            p.ParentUuId = p.workspaceId;
                        }
                        CheckRole(p);
                        p.typeId = RoleData.GetNodeTypeIdByName(p.type);
                        UserData.SetRemoteUsers(p.Members);
                        modelList.Add(p);
                    }
                    break;
                case NodeType.Floor:
                    foreach (RestIntegration.NodeModel f in data)
                    {
                        f.Type = NodeType.Floor;
                        f.MyImageEntity = ImageEntityConvert(f.image);
                        // Runs once for every floor record in the array, not once per call.
                        ExtrusionToAssets.GetExtrusionAssets();
                        f.ParentType = NodeType.Project;
                        f.ParentUuId = f.parentProjectId;
                        if (!string.IsNullOrEmpty(f.lineZJson))
                        {
                            // The stored lineZJson is percent-encoded, so it is decoded before
                            // use. For example, "%7B%7D" becomes "{}".
                            f.lineZJson = Uri.UnescapeDataString(f.lineZJson);
                            //update current floor node
                            if ((UserData.CurrentFloorNode != null) && (UserData.CurrentFloorNode.id == f.id))
                            {
                                UserData.CurrentFloorNode.lineZJson = f.lineZJson;
                            }
                        }
                        // The server's scaleFactor is copied to MEScaleFactor. The BaseNodeModel
                        // constructor sets scaleFactor to 1, so a record that omits it gives 1.
                        f.MEScaleFactor = f.scaleFactor;
                        if (f.image != null)
                        {
                            f.MyImageDupes = new List<FileDupe>();
                            foreach (var fileDupeData in f.image.fileDupes)
                            {
                                f.MyImageDupes.Add(FileDupeConvert(fileDupeData));
                            }
                        }
                        if (f.myFloorPlansData != null)
                        {
                            f.MyFloorPlans = new List<FloorPlan>();
                            foreach (var fileDupeData in f.myFloorPlansData)
                            {
                                f.MyFloorPlans.Add(FloorPlanConvert(fileDupeData));
                            }
                            //update current floor node
                            if ((UserData.CurrentFloorNode != null) && (UserData.CurrentFloorNode.id == f.id))
                            {
                                // The live floor node gets the same list instance, so later
                                // changes to either list show up in both.
                                UserData.CurrentFloorNode.MyFloorPlans = f.MyFloorPlans;
                            }
                        }
                        CheckRole(f);
                        f.typeId = RoleData.GetNodeTypeIdByName(f.type);
                        // Unlike the folder and project branches, this one guards against a null
                        // Members array before registering remote users.
                        if (f.Members != null)
                        {
                            UserData.SetRemoteUsers(f.Members);
                        }
                        modelList.Add(f);
                    }
                    break;
                case NodeType.FloorPlan:
                    foreach (RestIntegration.NodeModel fp in data)
                    {
                        fp.Type = NodeType.FloorPlan;
                        fp.MyImageEntity = ImageEntityConvert(fp.image);
                        fp.MyOtherImages = new List<ImageEntity>();
                        if (fp.otherImagesData != null)
                        {
                            for (int i = 0; i < fp.otherImagesData.Count; i++)
                            {
                                fp.MyOtherImages.Add(ImageEntityConvert(fp.otherImagesData[i]));
                            }
                        }
                        // The spacing strings become the X and Z scale with Y fixed at 1, parsed
                        // with the invariant culture. For example, "1.5" and "2" give (1.5, 1, 2)
                        // in any locale.
                        fp.Scale = new Point3(float.Parse(fp.widthSpacing, CultureInfo.InvariantCulture), 1, float.Parse(fp.heightSpacing, CultureInfo.InvariantCulture));
                        fp.ParentType = NodeType.Floor;
                        fp.ParentUuId = fp.floorId;
                        modelList.Add(fp);
                    }
                    break;
                case NodeType.Room:
                    foreach (RestIntegration.NodeModel r in data)
                    {
                        // Rooms are the only case that builds a new model instead of reusing the
                        // record. Fields not set here keep NodeModel's defaults.
                        NodeModel nodeRoom = new NodeModel()
                        {
                            Type = nodeType,
                            UuId = r.id,
                            ParentType = NodeType.Floor,
                            ParentUuId = r.floorId,
                            Title = r.name,
                            Budget = int.Parse(r.budget),
                            DateTimeStamp = r.lastSync,
                            LinkedFloorUUID = r.floorId,
                            roomType = (Bubbles_ME.RoomsFactory.RoomType)Enum.Parse(typeof(Bubbles_ME.RoomsFactory.RoomType), r.type),
                            borderWalls = r.borderWalls,
                            color = r.color,
                            Children = new List<NodeChildModel>(),
                            ConnectedAssets = new Dictionary<string, NodeType>(),
                            IsLocal = false,
                            attributesString = r.attributesString
                        };

                        if (r.assets != null)
                        {
                            foreach (string assetId in r.assets)
                            {
                                // Dictionary.Add throws on a repeated id, including an id that
                                // appears in both assets and smartIcons.
                                nodeRoom.ConnectedAssets.Add(assetId, NodeType.Asset);
                            }
                        }
                        if (r.smartIcons != null)
                        {
                            foreach (string bubbleId in r.smartIcons)
                            {
                                nodeRoom.ConnectedAssets.Add(bubbleId, NodeType.SmartIcon);
                            }
                        }
                        modelList.Add(nodeRoom);
                    }
                    break;
                case NodeType.Asset:
                    foreach (RestIntegration.NodeModel a in data)
                    {
                        a.Type = NodeType.Asset;
                        // The record's name is also stored as capiName.
                        a.capiName = a.name;
                        a.ParentType = NodeType.Floor;
                        a.ParentUuId = a.floorId;
                        // Each transform part is decoded from its byte array only when present, so
                        // a missing part keeps the model's default value.
                        if (a.position != null)
                        {
                            a.Position = new Point3(PacketSerializer.DeserializeData<Vector3>(a.position));
                        }
                        if (a.rotation != null)
                        {
                            a.Rotation = new Point4(PacketSerializer.DeserializeData<Quaternion>(a.rotation));
                        }
                        if (a.scale != null)
                        {
                            a.Scale = new Point3(PacketSerializer.DeserializeData<Vector3>(a.scale));
                        }
                        modelList.Add(a);
                    }
                    break;
                case NodeType.SmartIcon:
                    foreach (RestIntegration.NodeModel si in data)
                    {
                        si.Type = NodeType.SmartIcon;
                        // Position and rotation are decoded without a null check, unlike in the
                        // asset branch.
                        si.Position = new Point3(PacketSerializer.DeserializeData<Vector3>(si.position));
                        si.Rotation = new Point4(PacketSerializer.DeserializeData<Quaternion>(si.rotation));
                        // Smart icons always start with a zero scale.
                        si.Scale = new Point3(0, 0, 0);
                        si.MyBubbleType = SmartIconType.Design;
                        // Only the exact name "GoldenBubble" gives the Golden type. Any other name
                        // stays Design.
                        if (si.name == "GoldenBubble")
                        {
                            si.MyBubbleType = SmartIconType.Golden;
                        }

                        if (si.image != null)
                        {
                            si.MyImageEntity = ImageEntityConvert(si.image);
                            if (si.MyImageEntity != null)
                            {
                                (string fileId, string fileURL) = si.SetImageIdByLocationAndDupe("smartIconThumbnail", si.MyImageEntity);
                                si.ImageUUID = fileId;
                                si.ImageURL = fileURL;
                            }

                            // ImageUUID ends up as the image entity's own id, while ImageURL keeps
                            // the URL picked for the thumbnail location.
                            si.ImageUUID = si.MyImageEntity.ImageUUID;
                        }

                        si.MyOtherImages = new List<ImageEntity>();
                        if (si.otherImagesData != null)
                        {
                            for (int i = 0; i < si.otherImagesData.Count; i++)
                            {
                                si.MyOtherImages.Add(ImageEntityConvert(si.otherImagesData[i]));
                            }
                        }

                        // An icon attached to an asset is parented to that asset. Otherwise it is
                        // parented to its floor.
                        if (!string.IsNullOrEmpty(si.assetId))
                        {
                            si.ParentType = NodeType.Asset;
                            si.ParentUuId = si.assetId;
                        }
                        else
                        {
                            si.ParentType = NodeType.Floor;
                            si.ParentUuId = si.floorId;
                        }

                        modelList.Add(si);
                    }
                    break;
                case NodeType.Competition:
                    foreach (RestIntegration.NodeModel c in data)
                    {
                        c.Type = NodeType.Competition;
                        c.ParentType = NodeType.Workspace;
                        c.ParentUuId = c.workspaceId;
                        modelList.Add(c);
                    }
                    break;
            }
            
            // The task is already complete when returned, so any exception above is thrown to the
            // caller of this method, not when the task is awaited.
            return Task.FromResult<List<NodeModel>>(modelList);
        }

        /// <summary>
        /// Sets Owner from the current user's role. If the user is not a member, Owner is false.
        /// </summary>
        void CheckRole(NodeModel node)
        {
            // Only the first member entry that matches the current user is used, even if the user
            // appears more than once.
            int memberIndex = -1;
            // When Members is null, Owner is left as it was.
            if (node.Members != null)
            {
                for (int i = 0; i < node.Members.Length; i++)
                {
                    if (node.Members[i].UserID == UserData.User.id)
                    {
                        memberIndex = i;
                        break;
                    }
                }

                if (memberIndex < 0)
                {
                    node.Owner = false;
                    return;
                }
                string roleLevel = RoleData.GetRoleLevelDisplayName(node.Members[memberIndex].RoleID);

                // Ownership depends on the role level's display name being exactly "Owner".
                node.Owner = (roleLevel == "Owner");
            }
        }

        public async Task<List<NodeModel>> GetNodeModelsAsync()
        {
            List<Task<List<NodeModel>>> tasks = GetNodeModelsAsyncTasks();

            // Returns null, not an empty list, when every record collection is null.
            if (tasks == null || tasks.Count == 0) { return null; }
            
            // Task.WhenAll keeps the order of the tasks, so the combined list follows the fixed
            // type order that GetNodeModelsAsyncTasks uses.
            List<NodeModel>[] results = await Task.WhenAll(tasks);
            
            List<NodeModel> allModels = new List<NodeModel>();
            foreach (List<NodeModel> r in results)
            {
                if (r != null)
                {
                    allModels.AddRange(r);
                }
            }
            return allModels;
        }
        
        List<Task<List<NodeModel>>> GetNodeModelsAsyncTasks()
        {
            List<Task<List<NodeModel>>> tasks = new List<Task<List<NodeModel>>>();

            // Each collection gives at most one task, in this order: Workspace, Folder, Project,
            // Floor, FloorPlan, Pole, Wall, Room, Asset, SmartIcon, Competition. Calling
            // GetNodeModels here already runs the conversion, so workspaces are processed before
            // folders and so on.
            if (workspaces != null)
            {
                tasks.Add(GetNodeModels(NodeType.Workspace, workspaces.ToArray()));
            }
            if (folders != null)
            {
                tasks.Add(GetNodeModels(NodeType.Folder, folders.ToArray()));
            }
            if (projects != null)
            {
                tasks.Add(GetNodeModels(NodeType.Project, projects.ToArray()));
            }
            if (floors != null)
            {
                tasks.Add(GetNodeModels(NodeType.Floor, floors.ToArray()));
            }
            if (floorPlans != null)
            {
                tasks.Add(GetNodeModels(NodeType.FloorPlan, floorPlans.ToArray()));
            }
            if (poles != null)
            {
                // Poles and walls have no case in GetNodeModels, so these tasks add nothing to the
                // combined list.
                tasks.Add(GetNodeModels(NodeType.Pole, poles.ToArray()));
            }
            if (walls != null)
            {
                tasks.Add(GetNodeModels(NodeType.Wall, walls.ToArray()));
            }
            if (rooms != null)
            {
                tasks.Add(GetNodeModels(NodeType.Room, rooms.ToArray()));
            }
            if (assets != null)
            {
                tasks.Add(GetNodeModels(NodeType.Asset, assets.ToArray()));
            }
            if (smartIcons != null)
            {
                tasks.Add(GetNodeModels(NodeType.SmartIcon, smartIcons.ToArray()));
            }
            if (competitions != null)
            {
                tasks.Add(GetNodeModels(NodeType.Competition, competitions.ToArray()));
            }
            return tasks;
        }
    }
}
