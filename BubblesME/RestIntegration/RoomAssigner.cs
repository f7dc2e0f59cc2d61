/*
 * Keeps the room link of assets and smart icons up to date by listening to messenger events.
 * Creation and update events re-link the single node carried in the first parameter. Deleting a
 * room re-links every asset and smart icon through UpdateAllAssetsWithRooms, which clears all
 * links when no valid rooms remain. The listeners are registered in the constructor, and the
 * messenger is destroyed by the finalizer.
 */
using DraraVel.Eventing;
using System;

namespace RestIntegration
{
    public class RoomAssigner
    {
        public RoomAssigner()
        {
            Messenger = new ODD_Messenger();
            Messenger.AddMessageListener(UpdateNodeWithRoom, "AssetUpdate");
            Messenger.AddMessageListener(UpdateNodeWithRoom, "SmartIconCreated");
            Messenger.AddMessageListener(UpdateNodeWithRoom, "FurnishingCreated");
            Messenger.AddMessageListener(OnRoomNodeDelete, "NodeDeleted", "RoomDeleted", "NodeSync");
        }

        protected ODD_Messenger Messenger;

        /// <summary>
        /// Destroy runs only when the garbage collector finalizes this object, not at any
        /// predictable point.
        /// </summary>
        ~RoomAssigner()
        {
            Messenger.Destroy();
        }

        /// <summary>
        /// Any exception, including a failed cast of parameters[0] to NodeModel, is swallowed here,
        /// so a bad message only results in no update.
        /// </summary>
        private void UpdateNodeWithRoom(string filter, object[] parameters)
        {
            try
            {
                // When no event manager exists, the message is ignored.
                if (DraraVel.Context.BasicContext.EventManager != null)
                {
                    var filters = DraraVel.Context.BasicContext.EventManager.ParseEventName(filter);
                    if (parameters == null || parameters.Length == 0)
                    {
                        return;
                    }

                    NodeModel node = (NodeModel)parameters[0];
                    if (node != null)
                    {

                        // Only Assets and SmartIcons have LinkedRoom 
                        if (node.Type != NodeType.Asset && node.Type != NodeType.SmartIcon)
                        {
                            return;
                        }
                        // Exceptions to Asset LinkedRoom
                        if (node.PrefabName == "Wall" || node.PrefabName == "Window" || node.PrefabName == "Door")
                        {
                            return;
                        }

                        UpdateNodeWithRoom(node);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Only the deletion of a Room node triggers the full relink. Other node types return at
        /// once.
        /// </summary>
        private void OnRoomNodeDelete(string messageName, object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return;
            }
            if (((RestIntegration.NodeModel)parameters[0]).Type != RestIntegration.NodeType.Room)
            {
                return;
            }

            UpdateAllAssetsWithRooms();
        }

        /// <summary>
        /// With no valid rooms, the room link of every asset and smart icon is reset to an empty
        /// string, and nothing else happens.
        /// </summary>
        public static void UpdateAllAssetsWithRooms()
        {
            if (UserData.MENodes == null)
            {
                return;
            }

            if (!UserData.IsNodeTypePopulatedAndValid(UserData.MENodes, NodeType.Room))
            {
                if (UserData.IsNodeTypePopulatedAndValid(UserData.MENodes, NodeType.Asset))
                {
                    foreach (NodeModel asset in UserData.MENodes[NodeType.Asset].Values)
                    {
                        if (asset != null)
                        {
                            asset.LinkedRoomUUID = "";
                        }
                    }
                }
                if (UserData.IsNodeTypePopulatedAndValid(UserData.MENodes, NodeType.SmartIcon))
                {
                    foreach (NodeModel assetIcon in UserData.MENodes[NodeType.SmartIcon].Values)
                    {
                        if (assetIcon != null)
                        {
                            assetIcon.LinkedRoomUUID = "";
                        }
                    }
                }
                return;
            }

            // Each room's connected-asset list is cleared before any node is re-linked, so links
            // to the deleted room cannot remain on a room.
            foreach (NodeModel node in UserData.MENodes[NodeType.Room].Values)
            {
                if (node != null)
                {
                    node.ClearConnectedAssets();
                }
            }

            if (UserData.IsNodeTypePopulatedAndValid(UserData.MENodes, NodeType.Asset))
            {
                foreach (NodeModel asset in UserData.MENodes[NodeType.Asset].Values)
                {
                    if (asset == null)
                    {
                        continue;
                    }
                    // Updating walls is probably just a waste of time.  Let's skip that.
                    if (asset.PrefabName == "Wall" || asset.PrefabName == "Window" || asset.PrefabName == "Door")
                    {
                        continue;
                    }

                    UpdateNodeWithRoom(asset);
                }
            }

            if (!UserData.IsNodeTypePopulatedAndValid(UserData.MENodes, NodeType.SmartIcon))
            {
                return;
            }

            foreach (NodeModel assetIcon in UserData.MENodes[NodeType.SmartIcon].Values)
            {
                if (assetIcon == null)
                {
                    continue;
                }
                // must have a valid type
                if (assetIcon.MyBubbleType == 0)
                {
                    continue;
                }

                UpdateNodeWithRoom(assetIcon);
            }
        }

        /// <summary>
        /// Public and static, so the type is checked again here for callers that bypass the message
        /// handler.
        /// </summary>
        public static void UpdateNodeWithRoom(NodeModel node)
        {
            // Only Assets and SmartIcons have LinkedRoom 
            if (node.Type != RestIntegration.NodeType.Asset &&
                node.Type != RestIntegration.NodeType.SmartIcon)
            {
                return;
            }

            node.UpdateConnectedRoom();
        }
    }
}
