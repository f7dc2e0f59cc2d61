/*
 * Decides which remote requests a node model needs and which of its fields they carry.
 * UpdatePendingNodeTasks, called from NodeSync.UpdateNodeData before REST.PerformNodeTask, sorts
 * each node into create, delete or patch. It rebuilds PendingTasks, and for create and patch it
 * sets PatchFields from a fixed field list, appends image upload tasks and refreshes the
 * timestamp. Both paths also write the model back into the UserData node tables, and the patch
 * path clears IsLocal so later calls patch instead of create. A newer remote timestamp can instead
 * copy remote data over the local record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;



namespace RestIntegration
{
    public class NodeTaskScheduler
    {


        /// <summary>
        /// The driving force for our pull/push syncronization with remote data.
        /// Checks the datestamp of the local and compares it with datestamp of the remote data
        /// if datastamp == null we ar creating the node for the first time.
        /// If it is newer we need to update it
        /// if its older then we need to schedule the job to send the new data back
        /// </summary>
        /// <param name="localNode"></param>
        public static void UpdatePendingNodeTasks(NodeModel localNode)
        {

            // Nodes not yet created remotely get the full create path unless they are flagged
            // for deletion.
            if (localNode.IsLocal && !localNode.IsDelete)
            {
                // The create path returns at once; timestamps are not compared for nodes that do
                // not yet exist remotely.
                CreateNewNodeTasks(localNode);
                return;
            }

            // A node flagged for deletion loses its earlier tasks: a remote node gets a single
            // DeleteEntity, and a local one is only removed from UserData with no task, leaving
            // PatchFields as it was.
            if (localNode.IsDelete)
            {
                localNode.PendingTasks = new List<RequestType>();
                if (!localNode.IsLocal)
                {
                    AddDeleteTask(localNode);
                }
                else
                {
                    DeleteLocalNode(localNode);
                }
                return;
            }

            localNode.PendingTasks = new List<RequestType>();
            AddPatchTasks(localNode, localNode);


        }



        /// <summary>
        /// For local nodes we do a special syncing process to handle all the null values that our
        /// local model might have.
        /// The syncing process of filling the empty local values with remote values can take some time because this get deferred.
        /// 
        /// It is different from other PatchTasks because by default all fields are syncedWith remote data.
        /// In other patch syncs we only sync the date stamp and then get the diff of the changed fields.
        /// When dealing with locally created models the data stamp gets changed instantly and when the new datastamp flows to the update field
        /// task that comes after, 0 changes are computed.
        /// 
        /// hense the brute force non-optimized but logically correct approach of full sync.
        /// </summary>
        /// <param name="localNode"></param>
        private static void CreateNewNodeTasks(NodeModel localNode)
        {
            // Starts a fresh task list, so any earlier pending tasks are dropped.
            localNode.PendingTasks = new List<RequestType>();

            //if parent is null we will only create a node connected to its workspace & organization
            if (string.IsNullOrEmpty(localNode.ParentUuId))
            {
                // Without a parent only CreateEntity is queued and no dependency is added.
                localNode.PendingTasks.AddRange(new List<RequestType>() { RequestType.CreateEntity });
            }
            //if all are not null create node and connect it to the parent
            else
            {
                // A floor with no extrusion data gets FloorPlanExtrusion queued ahead of
                // CreateEntity, which makes it the first task.
                if (localNode.Type == NodeType.Floor && string.IsNullOrEmpty(localNode.ExtrusionData))
                {
                    localNode.PendingTasks.Add(RequestType.FloorPlanExtrusion);
                }

                localNode.PendingTasks.AddRange(new List<RequestType>(){
                    RequestType.CreateEntity,
                });

                var parent = UserData.GetNode(localNode.ParentType, localNode.ParentUuId);
                if (parent != null)
                {
                    // A parent that is itself still local is recorded as a dependency of this
                    // node; a parent not found in UserData adds none.
                    if (parent.IsLocal)
                    {
                        localNode.AddDependency(localNode.ParentType, localNode.ParentUuId);
                    }
                }
            }



            // No remote model exists yet, so null is passed and every image comparison is made
            // against nothing.
            PushLocalDataToRemote(localNode, null);
            // make sure that the last field pushed to remote is the identifier, that way the check for wether the node is synced with remote
            // fails and the sync is attempted again.
            localNode.PatchFields.Add(NodeField.UUID);
            if (localNode.Type == NodeType.Floor)
            {
                // Floors also repeat ExtrusionData at the end of the field list.
                localNode.PatchFields.Add(NodeField.ExtrusionData);
            }
            return;

        }
        private static void DeleteLocalNode(NodeModel localNode)
        {
            // A node that never reached the remote side needs no request; removing it from
            // UserData is all this path does.
            UserData.RemoveNode(localNode);
        }

        private static void AddDeleteTask(NodeModel localNode)
        {
            // Keeps any task list already present and appends DeleteEntity; the caller has just
            // reset it to empty.
            localNode.PendingTasks ??= new List<RequestType>();
            localNode.PendingTasks.Add(RequestType.DeleteEntity);
            return;
        }

        static void AddPatchTasks(NodeModel localNode, NodeModel remoteNode)
        {
            // Returns without adding tasks when the local timestamp is missing.
            if (string.IsNullOrEmpty(localNode.DateTimeStamp) || string.IsNullOrEmpty(localNode.DateTimeStamp))
            {
                return;
            }
            var localTS = Encode.ParseTimeStamp(localNode.DateTimeStamp);
            var remoteTS = Encode.ParseTimeStamp(remoteNode.DateTimeStamp);

            //if local TimeStamp is older then remote one update the local one
            if (localTS < remoteTS)
            {
                SaveRemoteDataToLocal(localNode, remoteNode);
                return;
            }

            // unregardless of what the diff shows we always want to push for local values missing that sometimes occur after remote update.
            if (!localNode.PendingTasks.Contains(RequestType.PatchEntity))
            {
                // Added before the field list is built, so on the fresh list it is the first task,
                // which is what PushLocalDataToRemote checks to choose the patch list over the
                // create list.
                localNode.PendingTasks.Add(RequestType.PatchEntity);
            }
            PushLocalDataToRemote(localNode, remoteNode);



            // PatchFields decides whether a patch is still needed: an empty list, or one holding
            // only TimeStamp, means nothing real changed, so PatchEntity is withdrawn and IsPatch
            // cleared.
            if (localNode.PatchFields.Count == 0)
            {
                localNode.PendingTasks.Remove(RequestType.PatchEntity);
                localNode.IsPatch = false;
            }
            else if (localNode.PatchFields.Count == 1 && localNode.PatchFields[0] == NodeField.TimeStamp)
            {
                localNode.PendingTasks.Remove(RequestType.PatchEntity);
                localNode.PatchFields.Clear();
                localNode.IsPatch = false;
            }
            else
            {
                localNode.IsPatch = true;
                // The flag is also set on the stored copy in UserData, found by type and id.
                UserData.GetNode(localNode.Type, localNode.id).isPatch = true;
            }
        }
        private static void PushLocalDataToRemote(NodeModel localNode, NodeModel remoteNode)
        {
            // a brittle check. Need to find a better way to determine whether it should be created or patched.
            if (localNode.PendingTasks[0] == RequestType.CreateEntity)
            {
                // Create nodes get the creation field list and other non-deleted nodes the patch
                // list; a deleted node keeps its existing PatchFields.
                ForceCreateFieldDiffs(localNode);
            }
            else if (!localNode.isDelete)
            {
                ForcePatchFieldDiffs(localNode);
            }

            // Image upload tasks are appended after the field list is chosen, comparing against
            // remoteNode, which may be null.
            GetImageDiffs(localNode, remoteNode);

            // The stamp is refreshed last, after TimeStamp has been listed as a field.
            localNode.UpdateTimeStamp();

        }

        private static void ForceCreateFieldDiffs(NodeModel localNode)
        {
            // Lists fields unconditionally instead of diffing, since a new node has no remote
            // state to compare; common transform and attribute fields are always listed, then
            // fields for the node's type are added.
            var localFields = new List<NodeField>();
            {
                localFields.Add(NodeField.Locked);
                localFields.Add(NodeField.PrefabName);

                localFields.Add(NodeField.TimeStamp);

        
                localFields.Add(NodeField.Position);
                localFields.Add(NodeField.Rotation);
                localFields.Add(NodeField.Scale);
                localFields.Add(NodeField.AssetAttributes);


                if (!string.IsNullOrEmpty(localNode.LinkedRoomUUID))
                {
                    // RoomUUID is listed only when a room is linked; a Room adds it again below,
                    // so the list can hold duplicates.
                    localFields.Add(NodeField.RoomUUID);

                }
                localFields.Add(NodeField.WallHeight);

                localFields.Add(NodeField.FloorUUID);


                if (localNode.Type == NodeType.Room)
                {
                    localFields.Add(NodeField.Title);
                    localFields.Add(NodeField.RoomUUID);
                    localFields.Add(NodeField.BorderWalls);
                    localFields.Add(NodeField.RoomColor);
                    localFields.Add(NodeField.RoomType);

                }


                if (localNode.Type == NodeType.SmartIcon)
                {

                    localFields.Add(NodeField.Title);
                    localFields.Add(NodeField.Description);
                    localFields.Add(NodeField.Notes);
                    localFields.Add(NodeField.Cost);

                    localFields.Add(NodeField.Parent);
                    if (localNode.ParentType == NodeType.Asset)
                    {
                        // A smart icon placed on an asset also records the parent UuId as its
                        // assetId.
                        localNode.assetId = localNode.ParentUuId;
                    }
                }


                if (localNode.Type == NodeType.Asset)
                {
                    localFields.Add(NodeField.AssetTypeID);
                    localFields.Add(NodeField.Name);
                    localFields.Add(NodeField.AutoLayerID);
                    localFields.Add(NodeField.OverrideLayerID);
                    localFields.Add(NodeField.LayerState);

                }

                localNode.PatchFields = localFields;

                // Stores the model in the MENodes table by type and id, replacing any entry there;
                // the table for that type must already exist.
                UserData.MENodes[localNode.Type][localNode.id] = localNode;
            }
        }
        private static void ForcePatchFieldDiffs(NodeModel localNode)
        {
            // Builds the patch field list without comparing to remote values; it depends only on
            // the node type and whether a room is linked.
            var localFields = new List<NodeField>();
            {

                if (!string.IsNullOrEmpty(localNode.LinkedRoomUUID))
                {
                    localFields.Add(NodeField.RoomUUID);
                }

                localFields.Add(NodeField.RoomType);
                localFields.Add(NodeField.WallHeight);
                localFields.Add(NodeField.Position);
                localFields.Add(NodeField.Rotation);
                localFields.Add(NodeField.Scale);
                localFields.Add(NodeField.Locked);
                localFields.Add(NodeField.AssetAttributes);

                if (localNode.Type == NodeType.Asset)
                {
                    localFields.Add(NodeField.Name);
                    localFields.Add(NodeField.AssetTypeID);
                    localFields.Add(NodeField.AutoLayerID);
                    localFields.Add(NodeField.OverrideLayerID);
                    localFields.Add(NodeField.LayerState);

                }


                if (localNode.Type == NodeType.Room)
                {
                    // Rooms drop the common fields and send only their descriptive ones, e.g. no
                    // Position, Rotation or Scale.
                    localFields.Clear();
                    localFields.Add(NodeField.Title);
                    localFields.Add(NodeField.RoomType);
                    localFields.Add(NodeField.RoomColor);
                    localFields.Add(NodeField.AssetAttributes);


                }


                if (localNode.Type == NodeType.SmartIcon)
                {

                    localFields.Add(NodeField.Title);
                    localFields.Add(NodeField.Description);
                    localFields.Add(NodeField.Notes);
                    localFields.Add(NodeField.Cost);

                }

                if (localNode.Type != NodeType.FloorPlan)
                {
                    // FloorPlan is the only type that does not send TimeStamp.
                    localFields.Add(NodeField.TimeStamp);

                }

                localNode.PatchFields = localFields;

                // Clearing IsLocal makes later calls for this node take the patch path instead of
                // create; the node is stored in UINodes or MENodes depending on IsUINode.
                localNode.IsLocal = false;
                (UserData.IsUINode(localNode) ? UserData.UINodes : UserData.MENodes)[localNode.Type][localNode.id] = localNode;
            }
        }

        



        /// <summary>
        /// Compares local and remote field by field and keeps only the fields that differ; a null
        /// remote counts every set field as changed. Where a field is guarded, an empty string,
        /// null vector or negative height counts as unset and is not listed.
        /// </summary>
        private static void GetFieldDiffs(NodeModel localNode, NodeModel remoteNode)
        {
            var localFields = new List<NodeField>();

            // Titles of poles, walls and assets are not diffed, and an empty title is never
            // listed.
            if (localNode.Type != NodeType.Pole &&
                    localNode.Type != NodeType.Wall &&
                    localNode.Type != NodeType.Asset && 
                    !string.IsNullOrEmpty(localNode.Title))
            {
                if (remoteNode == null || localNode.Title != remoteNode.Title)
                {
                    localFields.Add(NodeField.Title);
                }
            }

            // Type is listed for every type except None.
            if(localNode.Type != NodeType.None)
            {
                if (remoteNode == null || localNode.Type != remoteNode.Type)
                {
                    localFields.Add(NodeField.Type);

                }
            }

            if ((localNode.Type == NodeType.Workspace ||
                localNode.Type == NodeType.Room) )
            {
                if (!string.IsNullOrEmpty(localNode.BackgroundColor))
                {
                
                    if (remoteNode == null || localNode.BackgroundColor != remoteNode.BackgroundColor)
                    {
                        localFields.Add(NodeField.BackgroundColor);
                    }
                }
            }

            if (localNode.Type == NodeType.Workspace)
            {

                if (remoteNode == null || localNode.IsInitialized != remoteNode.IsInitialized)
                {
                    localFields.Add(NodeField.IsInitialized);

                }
            }
            if (localNode.Type == NodeType.Floor)
            {
                if(!string.IsNullOrEmpty(localNode.ExtrusionData))
                {
                    if (remoteNode == null || localNode.ExtrusionData != remoteNode.ExtrusionData)
                    {
                        localFields.Add(NodeField.ExtrusionData);

                    }
                }
            }

            if (!string.IsNullOrEmpty(localNode.ParentUuId))
            {
                if (remoteNode == null || localNode.ParentUuId != remoteNode.ParentUuId)
                {
                    localFields.Add(NodeField.Parent);
                }
            }
            if (localNode.Type == NodeType.Asset || localNode.Type == NodeType.SmartIcon)
            {
                if (!string.IsNullOrEmpty(localNode.LinkedRoomUUID))
                {
                    if (remoteNode == null || localNode.LinkedRoomUUID != remoteNode.LinkedRoomUUID)
                    {
                        localFields.Add(NodeField.RoomUUID);

                    }
                }
            }
            // FloorUUID is considered only for nodes that UserData classes as ME nodes.
            if (UserData.IsMENode(localNode) && !string.IsNullOrEmpty(localNode.LinkedFloorUUID))
            {
                if (remoteNode == null || localNode.LinkedFloorUUID != remoteNode.LinkedFloorUUID)
                {
                    localFields.Add(NodeField.FloorUUID);

                }
            }

            if (!string.IsNullOrEmpty(localNode.DateTimeStamp))
            {
                if (remoteNode == null || localNode.DateTimeStamp != remoteNode.DateTimeStamp)
                {
                    // When a remote is present a FloorPlan's timestamp is not listed; with no
                    // remote it is.
                    if (remoteNode == null || localNode.Type != NodeType.FloorPlan)
                    {
                        localFields.Add(NodeField.TimeStamp);
                    }
                }
            }

            if (localNode.Type == NodeType.Wall && !string.IsNullOrEmpty(localNode.StartPole))
            {
                if (remoteNode == null || localNode.StartPole != remoteNode.StartPole)
                {
                    localFields.Add(NodeField.StartPole);
                }
            }

            if (localNode.Type == NodeType.Wall && !string.IsNullOrEmpty(localNode.EndPole))
            {
                if (remoteNode == null || localNode.EndPole != remoteNode.EndPole)
                {
                    localFields.Add(NodeField.EndPole);
                }

            }

            if (localNode.Type == NodeType.Room && localNode.borderWalls != null)
            {
                // Compares as sets in both directions, so order and duplicates do not count: [A,
                // B] against [B, A] is no change, [A] against [A, B] is a change.
                if (remoteNode == null ||
                    localNode.borderWalls.Except(remoteNode.borderWalls).Count() > 0
                    || remoteNode.borderWalls.Except(localNode.borderWalls).Count() > 0)
                {
                    localFields.Add(NodeField.BorderWalls);
                }
            }

            if (localNode.Type == NodeType.Room && !string.IsNullOrEmpty(localNode.color ))
            {
                if (remoteNode == null || localNode.color != remoteNode.color)
                {
                    localFields.Add(NodeField.RoomColor);
                }
            }

            // A height of 0 still counts as set; only negative heights are skipped.
            if (localNode.Type == NodeType.Wall && localNode.WallHeight >= 0f)
            {
                if(remoteNode == null || localNode.WallHeight != remoteNode.WallHeight)
                {
                    localFields.Add(NodeField.WallHeight);
                }
            }

            if (localNode.Type == NodeType.Wall)
            {
                if (remoteNode == null || localNode.WallType != remoteNode.WallType)
                {
                    localFields.Add(NodeField.WallType);
                }
            }


            if (localNode.Type == NodeType.Room)
            {
                if (remoteNode == null || localNode.RoomType != remoteNode.RoomType)
                {
                    localFields.Add(NodeField.RoomType);
                }
            }


            // Position is diffed only for poles, assets and smart icons; walls, rooms and floors
            // never list it here.
            if (localNode.Type == NodeType.Pole || localNode.Type == NodeType.Asset || localNode.Type == NodeType.SmartIcon)
            {
                if (localNode.Position != null)
                {
                    if (remoteNode == null || !localNode.Position.Equals(remoteNode.Position))
                    {
                        localFields.Add(NodeField.Position);

                    }
                }
            }

            if (localNode.Type == NodeType.Pole && localNode.PoleHeight >= 0f)
            {
                if (remoteNode == null|| localNode.PoleHeight != remoteNode.PoleHeight)
                {
                    localFields.Add(NodeField.PoleHeight);
                }
            }

            if (localNode.Type == NodeType.Asset || localNode.Type == NodeType.SmartIcon)
            {
                if (localNode.Rotation != null)
                {
                    if (remoteNode == null || !localNode.Rotation.Equals(remoteNode.Rotation))
                    {
                        localFields.Add(NodeField.Rotation);
                    }
                }
            }

            if (localNode.Type == NodeType.Asset && localNode.Scale != null)
            {
                if (remoteNode == null || !localNode.Scale.Equals( remoteNode.Scale))
                {
                    localFields.Add(NodeField.Scale);
                }
            }

            // MEScaleFactor must be positive to be listed; CreateLocalNode starts floors at 1.0.
            if (localNode.Type == NodeType.Floor && localNode.MEScaleFactor > 0.0f)
            {
                if (remoteNode == null || localNode.MEScaleFactor != remoteNode.MEScaleFactor)
                {
                    localFields.Add(NodeField.MEScaleFactor);
                }
            }

            if (localNode.Type == NodeType.Asset && !string.IsNullOrEmpty(localNode.PrefabName))
            {
                if (remoteNode == null || localNode.PrefabName != remoteNode.PrefabName)
                {
                    localFields.Add(NodeField.PrefabName);
                }
            }

            if (localNode.Type == NodeType.Project)
            {


                if (remoteNode == null || localNode.ProjectPurpose != remoteNode.ProjectPurpose)
                {
                    localFields.Add(NodeField.ProjectPurpose);

                }


            }

            if (localNode.Type == NodeType.Project)
            {
                // ProjectProperty is also listed when the remote copy has no attributes string,
                // even if the property values match.
                if (remoteNode == null || localNode.ProjectProperty != remoteNode.ProjectProperty ||string.IsNullOrEmpty(remoteNode.attributesString))
                {
                    localFields.Add(NodeField.ProjectProperty);
                }
            }
            

            if (localNode.Type == NodeType.SmartIcon && !string.IsNullOrEmpty(localNode.Description))
            {

                if (remoteNode == null || localNode.Description != remoteNode.Description)
                {
                    localFields.Add(NodeField.Description);

                }


            }


            if (localNode.Type == NodeType.SmartIcon && !string.IsNullOrEmpty(localNode.Notes))
            {
                if (remoteNode == null || localNode.Notes != remoteNode.Notes)
                {
                    localFields.Add(NodeField.Notes);

                }


            }
            

            if (localNode.Type == NodeType.SmartIcon)
            {
                // Cost is compared even when zero, unlike Description and Notes, which are skipped
                // when empty.
                if (remoteNode == null || localNode.Cost != remoteNode.Cost)
                {
                    localFields.Add(NodeField.Cost);

                }
            }

            

            if (localNode.Type == NodeType.Asset)
            {
                if (remoteNode == null || localNode.Locked != remoteNode.Locked)
                {
                    localFields.Add(NodeField.Locked);
                }
            }

            if (localNode.Type == NodeType.Asset)
            {
                if (remoteNode == null || localNode.attributesString != remoteNode.attributesString)
                {
                    localFields.Add(NodeField.AssetAttributes);
                }
            }

            if (localNode.Type == NodeType.Folder ||
                localNode.Type == NodeType.Project ||
                localNode.Type == NodeType.Floor ||
                localNode.Type == NodeType.Room)
            {
                if (remoteNode == null || localNode.Budget != remoteNode.Budget)
                {
                    localFields.Add(NodeField.Budget);
                }
            }

            if (localNode.Type == NodeType.Floor)
            {
                if (remoteNode == null || localNode.Cost != remoteNode.Cost)
                {
                    localFields.Add(NodeField.Cost);

                }
            }


            if (localNode.Type == NodeType.Floor)
            {
                if (remoteNode == null || localNode.SelectedFloorPlanId != remoteNode.SelectedFloorPlanId)
                {
                    localFields.Add(NodeField.SelectedFloorPlan);
                }
            }

            if (localNode.Type == NodeType.FloorPlan)
            {
                if (remoteNode == null || localNode.Scale.x != remoteNode.Scale.x || localNode.Scale.z != remoteNode.Scale.z)
                {
                    localFields.Add(NodeField.Scale);
                }
            }

            // The result replaces PatchFields outright; an empty list means no field differs.
            localNode.PatchFields = localFields;


        }


        static bool AreImagesEqual(ImageEntity local, ImageEntity remote) {
            // A local image without a UUID counts as equal to anything, so only a local image
            // whose UUID differs from the remote one, or has no remote counterpart, counts as
            // changed.
            if (local == null && remote == null) {
                return true;
            }

            if (string.IsNullOrEmpty(local.ImageUUID) ||
                (remote != null && local.ImageUUID == remote.ImageUUID)) {
                return true;
            }

            return false;
        }

        static bool AreOtherImagesEqual(List<ImageEntity> first, List<ImageEntity> second) {
            bool result = false;

            if (first == null && second == null) {
                return true;
            }

            // Null and empty lists are interchangeable: null against an empty list is equal, null
            // against a non-empty list is not.
            if (first == null || second == null) {
                if (first == null || first.Count == 0) {
                    if (second == null || second.Count == 0) {
                        return true;
                    }
                }
                return false;
            }

            // Lists of different length are unequal; equal-length lists are sorted by ImageUUID in
            // place, reordering the callers' lists, then compared pairwise.
            if (first.Count == second.Count) {
                result = true;
                first.Sort((ImageEntity x, ImageEntity y) => { return string.Compare(x.ImageUUID, y.ImageUUID); });
                second.Sort((ImageEntity x, ImageEntity y) => { return string.Compare(x.ImageUUID, y.ImageUUID); });

                for (int i = 0; i < first.Count; i++) {
                    // The pairwise check uses AreImagesEqual, so a local entry with an empty UUID
                    // matches whatever sits at that position.
                    result = result && AreImagesEqual(first[i], second[i]);
                }
            }
            return result;
        }

        static string FormatDebugPrint(string nodePrefix, NodeModel model) {
            // Produces the prefix followed by NULL, NONE, or one tab-indented "uuid: purpose" line
            // per image, e.g. "\nLocal: NONE".
            string result = nodePrefix + ": ";
            if (model?.MyOtherImages == null) {
                  result += "NULL";
            } else if (model.MyOtherImages.Count == 0) {
                  result += "NONE";
            } else {
                foreach (var img in model?.MyOtherImages) {
                    result += ("\n\t" + img.ImageUUID + ": " + img.ImagePurpose);
                }
            }
            return result;
        }

        static void GetImageDiffs(NodeModel localNode, NodeModel remoteNode)
        {

            // Only image nodes compare their main image; the other-images list is compared for
            // every node.
            if ( UserData.IsImageNode(localNode))
            {
                // add other imagesif you want to check and see if we already have an upload scheduled for that node.
                if (!AreImagesEqual(localNode?.MyImageEntity, remoteNode?.MyImageEntity)) { 
                    localNode.PendingTasks.Add(RequestType.UploadEntityImage);
                }
            }

            if (!AreOtherImagesEqual(localNode?.MyOtherImages, remoteNode?.MyOtherImages)) {
                Debug.Log("Detected inequality in other images!" +
                    FormatDebugPrint("\nLocal", localNode) +
                    FormatDebugPrint("\nRemote", remoteNode));
                localNode.PendingTasks.Add(RequestType.UploadOtherImages);
            }
        }


        private static void SaveRemoteDataToLocal(NodeModel localNode, NodeModel remoteNode)
        {
            // The remote copy becomes the stored record after TransferLocalDataFromOtherNode takes
            // values from the local node; the timestamp refresh then applies to the localNode
            // object passed in, not to the stored replacement.
            var newNode = remoteNode.Copy();

            newNode.TransferLocalDataFromOtherNode(localNode);
            UserData.ReplaceLocalNode(newNode);
            localNode.UpdateTimeStamp();

        }

       
    }
}
