/*
 * Binds scene objects to node models and keeps the two in step. Init links a NodeSync component to
 * its model, registers it in UserData, creates bubble nodes for its child records and pushes it.
 * The Update methods copy transform values into the model and can push them through
 * NodeTaskScheduler and REST. Deletion clears children first, detaches the node from rooms,
 * parents and poles, then broadcasts and destroys the object. Two undo mechanisms keep static
 * state: a stack of UndoableAction objects, and a bounded list of model snapshots walked by a
 * history pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraraVel.Eventing;

using UnityEngine;


namespace RestIntegration
{
    /// <summary>
    /// Records an undo step by node type and object name, because the action finds its node again
    /// later through UserData by that pair instead of keeping the model.
    /// </summary>
    public class UndoableAction
    {
        public string NodeName;
        public NodeType Type;

        public UndoableAction(NodeModel node)
        {
            // node.NodeSync must already be set; the name of its GameObject is copied.
            NodeName = new string(node.NodeSync.name);
            Type = node.Type;
        }

        public virtual void UndoMyself()
        {
        }


    }

    public class UndoableMovement : UndoableAction
    {
        public Vector3 Position;

        public UndoableMovement(NodeModel node) : base(node)
        {
            // Captures the world-space position, while the model's Position field holds the local
            // one.
            Position = node.NodeSync.transform.position;
        }

        public override void UndoMyself()
        {
            var asset = UserData.GetNode(Type, NodeName);
            asset.NodeSync.transform.position = Position;
            Bubbles_ME.WallTracing.AdjustTouchingWalls(asset);
        }
    }


    public class NodeSync : MyMonoBehaviour
    {
        public NodeModel Node { get; set; }
        /// <summary>
        /// Starts null; the parameterless Undo does nothing while it is null or empty.
        /// </summary>
        public static Stack<UndoableAction> UndoStack = null;
        /// <summary>
        /// Caps the snapshot list: ArchiveNode removes the oldest entry only when the count already
        /// exceeds this value, so with 20 the list settles at 21 entries (21 &gt; 20, remove to 20,
        /// add to 21).
        /// </summary>
        public static int HistoryDepth = 20;
        /// <summary>
        /// Index in GlobalNodeHistory of the snapshot last restored; -1 means no undo has happened
        /// yet, and Undo then starts from the newest entry.
        /// </summary>
        private static int HistoryPointer = -1;

        // archiveNodes
        private static LinkedList<Tuple<NodeSync, NodeModel>> GlobalNodeHistory = new LinkedList<Tuple<NodeSync, NodeModel>>();


        public void Init(NodeModel node)
        {
            // The model and component are linked both ways first, because SetNewInitData reads and
            // writes Node.
            Node = node;
            Node.NodeSync = this;


            // Only nodes created on this client or announced by the network get init data,
            // registration and bubbles; any other node is only bound.
            if (node.IsLocal || node.IsNetworkCreated)
            {
                SetNewInitData();

                if (node.IsLocal)
                {
                    UserData.AddNode(Node);
                }

                else if (node.IsNetworkCreated)
                {
                    UserData.AddNetworkCreatedNode(Node);
                }

                foreach (var child in node.Children)
                {
                    // Each child record becomes a bubble node whose own UuId is the child's Id,
                    // titled after this node with a "_Bubble" suffix and parented to it.
                    var bubble = NodeFactory.CreateLocalNode(child.Type, node.Title + "_Bubble", node.UuId, node.Type, child.Id);
                    bubble.Position = Point3.zero;
                    bubble.Rotation = Point4.identity;
                    bubble.MyBubbleType = SmartIconType.Design;
                    bubble.BubbleLocationCategory = SmartIconLocationCategory.None;
                    // The advice bubble carries the budget its asset was given before this init.
                    bubble.Budget = node.Budget;
                    // The bubble takes its owner's origin flags, so it is registered and synced
                    // the same way.
                    bubble.IsLocal = node.IsLocal;
                    bubble.IsNetworkCreated = node.IsNetworkCreated;

                    if (node.IsLocal)
                    {
                        UserData.AddNode(bubble);
                    }

                    else if (node.IsNetworkCreated)
                    {
                        UserData.AddNetworkCreatedNode(bubble);
                    }

                }
            }

            // Network-created nodes are not pushed back, so only changes made here go to REST.
            if (!node.IsNetworkCreated)
            {
                UpdateNodeData();
            }

            aja.AddMessageListener(OnNetworkNodeDeleted, "NetworkNodeDeleted", Node.UuId.ToString(), "");

        }


        private void OnNetworkNodeDeleted( string eventFilter, object[] p )
        {

            var parentNode = Node.GetParent();

            // sendToNetwork is false so a deletion received from the network is not broadcast
            // again; unlike DeleteMe, children and links are not cleaned up here.
            FinalizeDeleteNode(parentNode, false);
        }


        /// <summary>
        /// the initial state/value of the assets tranform is the one declared in the editor.
        /// but since we can have multiple level of parenting patterns the correct initial transform is 
        /// Wall -> connected to floor
        /// Room -> connected to floor
        /// Pole -> connected to floor
        /// Asset -> converted to pole position (cause we guarantee that asset is connected to a pole)
        /// </summary>
        private void SetNewInitData()
        {

            // Every listed type is linked to the current floor, so UserData.CurrentFloorNode must
            // be set; transform values go into the model with pushToRemote false, leaving any push
            // to Init.
            switch (Node.Type)
            {
                case NodeType.Wall:
                    Node.LinkedFloorUUID = UserData.CurrentFloorNode.UuId;
                    break;
                case NodeType.Room:
                    Node.LinkedFloorUUID = UserData.CurrentFloorNode.UuId;
                    break;
                case NodeType.Pole:
                    Node.LinkedFloorUUID = UserData.CurrentFloorNode.UuId;
                    this.UpdatePosition(transform.localPosition, false);
                    break;
                case NodeType.Asset:
                    Node.LinkedFloorUUID = UserData.CurrentFloorNode.UuId;
                    this.UpdatePosition(transform.localPosition, false);
                    this.UpdateRotation(transform.localRotation, false);
                    this.UpdateScale(transform.localScale, false);

                    break;
                case NodeType.SmartIcon:
                    Node.LinkedFloorUUID = UserData.CurrentFloorNode.UuId;
                    this.UpdatePosition(transform.localPosition, false);
                    this.UpdateRotation(transform.localRotation, false);

                    break;
                
              
            }

            // The node joins its parent's child list here; DeleteMe later removes it through
            // RemoveChild.
            var parent = Node.GetParent();
            if (parent != null)
            {
                parent.AddChild(this.Node);
            }

            return;
        }

        public void DeleteMe()
        {
            if (Node.Children != null)
            {
                // Iterates over a copy because a child's own DeleteMe removes it from this node's
                // Children, which would otherwise change the list during the loop.
                foreach (var child in new List<NodeChildModel>(Node.Children))
                {
                    var childModel = UserData.GetNode(child);
                    if (childModel == null)
                    {
                        Node.RemoveChild(child.Id);
                        continue;
                    }

                    if (childModel.NodeSync != null)
                    {
                        childModel.NodeSync.DeleteMe();
                    }
                    else
                    {
                        // A child model without a scene object cannot delete itself, so it is
                        // flagged, pushed as a delete and added as a dependency of this node.
                        childModel.IsDelete = true;
                        UpdateNodeData(childModel);
                        Node.AddDependency(childModel);
                    }

                }
            }

            if (Node.Type == NodeType.Asset || Node.Type == NodeType.SmartIcon)
            {
                var linkedRoom = Node.GetLinkedRoom();
                if (linkedRoom != null)
                {
                    var removeConnectedAsset = linkedRoom.RemoveConnectedAsset(Node.UuId);
                    // The room is pushed only when it really listed this node as connected.
                    if (removeConnectedAsset)
                        UpdateNodeData(linkedRoom);
                }
            }

            var parentModel = Node.GetParent();
            if (parentModel != null)
            {
                
                
                parentModel.RemoveChild(Node.UuId);
            }

            if(Node.Type == NodeType.Wall)
            {
                var endPole = Node.GetEndPole();

                if(endPole != null)
                {   
                    if(endPole.ConnectedWallsandPoles.ContainsKey(Node.UuId))
                    {
                        endPole.RemoveConnectedWall(Node.UuId);
                    }
                }
            }

            FinalizeDeleteNode(Node.GetParent());
        }


        protected void FinalizeDeleteNode(NodeModel parentNode, bool sendToNetwork = true)
        {
            if (sendToNetwork)
            {
                aja.SendNetworkMessage("NetworkNodeDeleted", Node.UuId);
            }

            // AnnotationText nodes are forced non-local so the branch below marks and pushes them
            // as deleted.
            if (Node.PrefabName == "AnnotationText")
            {
                Node.isLocal = false;
            }


            // Only nodes that already exist remotely need a delete request; a still-local node is
            // just dropped from UserData.
            if (!Node.IsLocal)
            {
                Node.IsDelete = true;
                UpdateNodeData();
            }

            UserData.RemoveNode(Node);

            



            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // second destroy is skipped.
            if (this != null)
            {
                Destroy(gameObject);
            }

            // The event name is built from the type, e.g. "WallDeleted"; Node is still readable
            // because Destroy is deferred to the end of the frame.
            aja.SendMessage("NodeDeleted", $"{Node.Type}Deleted", "NodeSync", Node);
            aja.SendMessage("NodeUpdated", parentNode);


        }


        /// <summary>
        /// wrapper function to add none on add the new node
        /// </summary>
        public void UpdateNodeData()
        {
            // Refreshes the isLocal flag from the registry first, so the scheduler chooses between
            // create and patch from the stored copy's state.
            CheckIsLocal();
            UpdateNodeData(this.Node);
        }

        public void CheckIsLocal()
        {
            // Only Asset and SmartIcon entries with this UuId are read; if both exist the
            // SmartIcon value wins because it is read last.
            if (UserData.MENodes == null) return;

            if (UserData.MENodes.ContainsKey(NodeType.Asset))
            {

                if (UserData.MENodes[NodeType.Asset].ContainsKey(Node.UuId))
                {
                    Node.isLocal = UserData.MENodes[NodeType.Asset][Node.UuId].isLocal;
                }
            }


            if (UserData.MENodes.ContainsKey(NodeType.SmartIcon))
            {

                if (UserData.MENodes[NodeType.SmartIcon].ContainsKey(Node.UuId))
                {
                    Node.isLocal = UserData.MENodes[NodeType.SmartIcon][Node.UuId].isLocal;
                }
            }

        }

        public static void Undo()
        {
            if (UndoStack == null) return;

            if (UndoStack.Count == 0) return;

            // Restores only the most recent action; each call uses up one entry.
            UndoStack.Pop().UndoMyself();
        }

        /// <summary>
        /// Steps back undoDepth entries from the current snapshot (the newest one before any undo)
        /// and gives that snapshot to its
        /// NodeSync. With 5 entries and undoDepth 1, the fourth entry is restored.
        /// </summary>
        public static int Undo(short undoDepth = 1)
        {

            // Depths reaching past the oldest entry are refused: with 5 entries, undoDepth 5 or
            // more returns the pointer unchanged.
            if (GlobalNodeHistory.Count == 0 || undoDepth >= GlobalNodeHistory.Count) return HistoryPointer;
            // An unset or out-of-range pointer restarts at the newest entry; otherwise repeated
            // calls keep stepping back from the snapshot last restored.
            int start = HistoryPointer < 0 || HistoryPointer >= GlobalNodeHistory.Count ? GlobalNodeHistory.Count - 1 : HistoryPointer;

            // Example: pointer 3 and depth 2 give 1; a depth at or beyond the start clamps to
            // entry 0.
            HistoryPointer = undoDepth >= start ? 0 : start - undoDepth;

            LinkedListNode<Tuple<NodeSync, NodeModel>> lastNode = GlobalNodeHistory.Last;
            // The walk stops at HistoryPointer, which always lies inside the list here.
            for (int i = GlobalNodeHistory.Count - 1; i > HistoryPointer; i--)
            {
                lastNode = lastNode.Previous;
            }

            var undoEvent = lastNode.Value;
            // The entry stays in the list, so the same snapshot can be restored again.
            undoEvent.Item1.RevertToArchiveNode(undoEvent.Item2);

            return HistoryPointer;
        }

        public static int ArchiveNode(NodeModel node, LinkedList<Tuple<NodeSync, NodeModel>> archiveList = null)
        {
            // archive the priors
            NodeSync sync = node.NodeSync;
            NodeModel snapshot = node.Copy();

            // With no list given, the snapshot goes into the shared history that Undo walks.
            archiveList = archiveList == null ? GlobalNodeHistory : archiveList;

            // prune old archives
            if (archiveList.Count > HistoryDepth)
            {
                archiveList.RemoveFirst();
            }

            // add a new timestep
            archiveList.AddLast(new Tuple<NodeSync, NodeModel>(sync, snapshot));

            return archiveList.Count - 1 ;
        }

        private static void PruneArchive()
        {
            // A negative pointer means no undo is active, so there is nothing ahead of it to drop.
            if (HistoryPointer < 0) return;

            // prune the future
            for (var i = GlobalNodeHistory.Count - 1; i > HistoryPointer; i--)
            {
                GlobalNodeHistory.RemoveLast();
            }
        }


        public void RevertToArchiveNode(NodeModel archiveNode)
        {
            // The snapshot replaces the stored record, the transform takes its values back and
            // the restored node is sent.
            Node = archiveNode;
            UserData.ReplaceLocalNode(Node);
            // Transform parts that are null in the snapshot leave the current transform value
            // unchanged.
            if (Node.Position != null) transform.localPosition = Node.Position.ToVector3();
            if (Node.Rotation != null) transform.localRotation = Node.Rotation.ToQuaternion();
            if (Node.Scale != null) transform.localScale = Node.Scale.ToVector3();
            UpdateNodeData();
        }



        public static async void UpdateNodeData(NodeModel node)
        {
            // Returns early for null, while a floor edit is initialising, or while a smart icon is
            // being edited; in those cases nothing is scheduled or sent.
            if (node == null) return;

            if (Bubbles_ME.FloorManager.Instance != null && Bubbles_ME.FloorManager.Instance.OnFloorEditInit)
            {
                return;
            }

            if (node.EditSmartIcon)
            {
                return;
            }
            // The scheduler fills PendingTasks and PatchFields on the node before
            // REST.PerformNodeTask receives it; callers cannot await this async void method.
            NodeTaskScheduler.UpdatePendingNodeTasks(node);
            node.isTransformPatched = false;
            await REST.PerformNodeTask(node);
        }
        public static void DeleteNode(NodeModel node)
        {
            if (node == null) return;

            // IsDelete is set before the push so the scheduler takes its delete path: a
            // DeleteEntity task for a remote node, or plain removal for a local one.
            node.IsDelete = true;
            UserData.RemoveNode(node);

            if (node.NodeSync != null)
            {
                // Destroys only the GameObject; unlike DeleteMe, children, rooms, parent and poles
                // are not detached.
                node.NodeSync.DoDelete();
            }

            UpdateNodeData(node);


        }

        void DoDelete()
        {
            GameObject.Destroy(this.gameObject);
        }
        static IEnumerator DeleteAsync(GameObject node)
        {
            yield return null;
            GameObject.Destroy(node);
        }


        /// <summary>
        /// wrapper function for external scripts.. 
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        /// <param name="scale"></param>
        public void UpdateSyncData(Vector3 pos, Quaternion rot, Vector3 scale, bool pushToRemote = false)
        {
            if (this == null || Node == null) return;

            // Writes all three values without pushing, then sends at most one request when
            // pushToRemote is true.
            UpdatePosition(pos, false);
            UpdateRotation(rot, false);
            UpdateScale(scale, false);

            if (pushToRemote)
            {
                this.UpdateNodeData();
            }
        }


        public void UpdatePosition(Vector3 pos, bool pushToRemote = true)
        {
            if (this == null || Node == null) return;
            Point3 newPos = new Point3(pos, .00001f);
        
            // The model is written, and optionally pushed, only when the new point differs from
            // the stored one.
            if ( Node.Position != newPos)
            {
                Node.Position = newPos;

                if (pushToRemote)
                {
                    UpdateNodeData();
                }
            }


        }

     

        public void UpdateRotation(Quaternion rot, bool pushToRemote = true)
        {
            if (this == null || Node == null) return;

            Point4 rotModel = new Point4( rot);
            if (!ReferenceEquals( Node.Rotation, rotModel) )
            {
                Node.Rotation = rotModel;


                if (pushToRemote)
                {
                    UpdateNodeData();
                }
            }

        }

        public void UpdateScale(Vector3 scale, bool pushToRemote = true)
        {
            // Also returns when there is no current floor, so scale changes are ignored outside a
            // floor.
            if (this == null || Node == null || UserData.CurrentFloorNode == null) return;

            Point3 newScale = new Point3(scale, .00001f);
            if (Node.Scale != newScale)
            {
                Node.Scale = newScale;
                if (pushToRemote)
                {
                    UpdateNodeData();
                }
            }

        }

      
    }
}
