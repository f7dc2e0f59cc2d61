/*
 * Holds static editor-wide state and helpers. These are physics layer masks built from layer
 * names, the sets of selected nodes and bubble markers keyed by node UUID, and per-type counters
 * that produce sequential names for new walls, doors, windows, poles and rooms. It also provides
 * inch, meter and foot conversions. The dictionaries start null and are created on first add or by
 * ResetMEData, which also restarts every counter at 0; ResetRoomData restarts only the room
 * counter. Floor area is summed from room nodes held in UserData.
 */
using RestIntegration;
using System.Collections.Generic;
using Bubbles_ME;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME_Data
{
    public static class MEData
    {
        /// <summary>
        /// These layers form All3DHitMask and, together with the 2D list, AllHitMask.
        /// </summary>
        private static string[] all3DLayersToHit = new string[]
        {
            "Floor",
            "Wall",
            "Window",
            "Door",
            "Appliance",
            "Pole"
        };

        private static string[] all2DLayersToHit = new string[]
        {
            "3D_UI",
            "RotateUI",
            "Bubble"
        };

        #region Layers
        /// <summary>
        /// Each mask is a single bit at the layer's index; for example, a layer at index 8 gives 1
        /// &lt;&lt; 8 = 256. A name that does not exist gives -1, and 1 &lt;&lt; -1 sets bit 31.
        /// </summary>
        private static readonly int floorMask = 1 << LayerMask.NameToLayer("Floor");
        private static readonly int wallMask = 1 << LayerMask.NameToLayer("Wall");
        private static readonly int doorMask = 1 << LayerMask.NameToLayer("Door");
        private static readonly int windowMask = 1 << LayerMask.NameToLayer("Window");
        private static readonly int uiMarkersMask = 1 << LayerMask.NameToLayer("3D_UI");

        /// <summary>
        /// Walls, doors and windows together.
        /// </summary>
        private static readonly int structureMask = wallMask | doorMask | windowMask;
        /// <summary>
        /// &lt;&lt; binds tighter than |, so the Appliance bit is shifted before being OR-ed onto
        /// the structure mask.
        /// </summary>
        private static readonly int stackableMask = structureMask | 1 << LayerMask.NameToLayer("Appliance");

        public static int FloorMask { get { return floorMask; } }
        public static int UIMarkersMask { get { return uiMarkersMask; } }
        public static int WallMask { get { return wallMask; } }
        public static int DoorMask { get { return doorMask; } }
        public static int WindowMask { get { return windowMask; } }

        public static int StructureMask { get { return structureMask; } }
        public static int StackableMask { get { return stackableMask; } }

        /// <summary>
        /// 0 means not yet built; the getter fills it on first read and keeps it.
        /// </summary>
        private static int allHitMask = 0;
        public static int AllHitMask
        {
            get
            {
                // Built lazily, so layer names are resolved on the first read; for example, Floor
                // at 8 and Wall at 9 give 256 | 512 = 768 after two layers.
                if (allHitMask == 0)
                {
                    foreach (string layerName in all3DLayersToHit)
                    {
                        int layerMask = 1 << LayerMask.NameToLayer(layerName);
                        allHitMask |= layerMask;
                    }

                    // The UI layers are OR-ed onto the same field, so AllHitMask contains every
                    // bit of All3DHitMask.
                    foreach (string layerName in all2DLayersToHit)
                    {
                        int layerMask = 1 << LayerMask.NameToLayer(layerName);
                        allHitMask |= layerMask;
                    }
                }

                return allHitMask;
            }
        }

        /// <summary>
        /// Same lazy pattern as allHitMask, but with the 3D layers only.
        /// </summary>
        private static int all3DHitMask = 0;
        public static int All3DHitMask
        {
            get
            {
                if (all3DHitMask == 0)
                {
                    foreach (string layerName in all3DLayersToHit)
                    {
                        int layerMask = 1 << LayerMask.NameToLayer(layerName);
                        all3DHitMask |= layerMask;
                    }
                }

                return all3DHitMask;
            }
        }
        #endregion Layers

        public static Dictionary<string, NodeModel> SelectedNodes { get { return selectedNodes; } }
        /// <summary>
        /// Keyed by node UuId; null until SelectObject or ResetMEData creates it, so readers of
        /// SelectedNodes must allow for null.
        /// </summary>
        private static Dictionary<string, NodeModel> selectedNodes;
        /// <summary>
        /// Keyed by the marker's node UuId; null until AddBubbleMarker or ResetMEData creates it.
        /// </summary>
        private static Dictionary<string, BubbleMarker> bubbleMarkers;
        public static Dictionary<string, BubbleMarker> BubbleMarkers { get { return bubbleMarkers; } }

        public static BubbleMarker GoldenBubbleMarker { get; set; }

        /// <summary>
        /// Each counter gives new object names a running number, starting at 0 and rising by one
        /// per name issued.
        /// </summary>
        private static int floorWallCount;
        private static int floorDoorCount;
        private static int floorWindowCount;
        private static int floorPoleCount;
        private static int floorRoomCount;

        /// <summary>
        /// One inch is 0.0254 m by definition.
        /// </summary>
        public const float InchToMeter = 0.025400f;
        /// <summary>
        /// Equals 9 feet: 9 × 0.3048 = 2.7432.
        /// </summary>
        private const float defaultWallHeightinMeter = 2.743200f;
        public static float DefaultWallHeightinMeter { get { return defaultWallHeightinMeter; } }
        public static float DefaultWallHeightinFeet { get { return (defaultWallHeightinMeter / 0.3048f); } }

        public static RoomController CurrentRoomNodeController { get; set; }

        /// <summary>
        /// Returns 0 instead of throwing while the dictionary does not exist yet.
        /// </summary>
        public static int BubbleCount
        {
            get
            {
                if (BubbleMarkers == null)
                {
                    return 0;
                }
                else
                {
                    return BubbleMarkers.Count;
                }
            }
        }

        public static string GetNewWallName()
        {
            // Post-increment: the first call returns "UserWall_0" and leaves the counter at 1.
            return string.Format("UserWall_{0}", floorWallCount++);
        }

        public static string GetNewDoorName()
        {
            return string.Format("UserDoor_{0}", floorDoorCount++);
        }

        public static string GetNewWindowName()
        {
            return string.Format("UserWindow_{0}", floorWindowCount++);
        }

        public static string GetNewPoleName()
        {
            return string.Format("UserPole_{0}", floorPoleCount++);
        }

        /// <summary>
        /// The room counter also restarts on ResetRoomData, so names repeat after it, starting
        /// again at "Room_0".
        /// </summary>
        public static string GetNewRoomName()
        {
            return string.Format("Room_{0}", floorRoomCount++);
        }

        public static float GetFloorAreaInMeter()
        {
            float tFloorAreaInMeter = 0.0f;

            // With no room entry at all, the area is 0.
            if (!UserData.MENodes.ContainsKey(NodeType.Room))
            {
                return tFloorAreaInMeter;
            }

            foreach (var item in UserData.MENodes[NodeType.Room].Values)
            {
                // Rooms without border wall ends add nothing; for example, bordered rooms of 12
                // and 8 square meters plus one without borders give 20.
                if (item.RoomData.BorderWallEnds != null)
                {
                    tFloorAreaInMeter += item.RoomData.GetRoomAreaInMeters();
                }
            }

            return tFloorAreaInMeter;
        }

        public static void ResetMEData()
        {
            floorWallCount = 0;
            floorDoorCount = 0;
            floorWindowCount = 0;
            floorPoleCount = 0;
            floorRoomCount = 0;
            // New dictionaries replace the old ones, so a caller still holding the previous
            // SelectedNodes reference keeps the old contents.
            selectedNodes = new Dictionary<string, NodeModel>();
            bubbleMarkers = new Dictionary<string, BubbleMarker>();
        }

        public static void ResetRoomData()
        {
            floorRoomCount = 0;
        }

        /// <summary>
        /// Returns true only when the node is newly added; a node whose UuId is already present is
        /// left in place and false is returned.
        /// </summary>
        public static bool SelectObject(NodeModel objectNode)
        {
            if (selectedNodes == null)
            {
                selectedNodes = new Dictionary<string, NodeModel>();
            }

            if (selectedNodes.ContainsKey(objectNode.UuId) == false)
            {
                selectedNodes.Add(objectNode.UuId, objectNode);
                return true;
            }

            return false;
        }

        public static bool DeselectObject(string objectUUID)
        {
            // A null or empty set returns false before any lookup, so a missing dictionary does
            // not throw.
            if (selectedNodes == null || selectedNodes.Count == 0)
            {
                return false;
            }

            if (selectedNodes.ContainsKey(objectUUID) == true)
            {
                selectedNodes.Remove(objectUUID);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads objectNode.UuId, so a null node throws.
        /// </summary>
        public static bool DeselectObject(NodeModel objectNode)
        {
            return DeselectObject(objectNode.UuId);
        }

        /// <summary>
        /// Clears in place, so references obtained through SelectedNodes see the emptied set.
        /// </summary>
        public static void ClearSelectedNodes()
        {
            if (selectedNodes == null)
            {
                return;
            }

            selectedNodes.Clear();
        }

        /// <summary>
        /// The first marker for a node wins; later markers with the same node UuId are not stored
        /// and return false.
        /// </summary>
        public static bool AddBubbleMarker(BubbleMarker marker)
        {
            if (bubbleMarkers == null)
            {
                bubbleMarkers = new Dictionary<string, BubbleMarker>();
            }

            if (bubbleMarkers.ContainsKey(marker.Node.UuId) == false)
            {
                bubbleMarkers.Add(marker.Node.UuId, marker);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty set returns false; otherwise true only if the key was present and
        /// removed.
        /// </summary>
        public static bool RemoveBubbleMarker(string markerNodeUUID)
        {
            if (bubbleMarkers == null || bubbleMarkers.Count == 0)
            {
                return false;
            }

            if (bubbleMarkers.ContainsKey(markerNodeUUID) == true)
            {
                bubbleMarkers.Remove(markerNodeUUID);
                return true;
            }

            return false;
        }

        public static bool RemoveBubbleMarker(BubbleMarker marker)
        {
            return RemoveBubbleMarker(marker.Node.UuId);
        }

        /// <summary>
        /// For example, 36 inches × 0.0254 = 0.9144 m.
        /// </summary>
        public static float ConvertInchToMeter(float valueInInches)
        {
            return InchToMeter * valueInInches;
        }

        public static double ConvertInchToMeter(double valueInInches)
        {
            // The float constant is widened to double, so the factor keeps float precision rather
            // than being exactly 0.0254.
            return (double)InchToMeter * valueInInches;
        }

        public static float ConvertMeterToInch(float valueInMeters)
        {
            // For example, 1 m / 0.0254 ≈ 39.37 inches.
            return valueInMeters / InchToMeter;
        }

        public static double ConvertMeterToInch(double valueInMeters)
        {
            return valueInMeters / (double)InchToMeter;
        }

        /// <summary>
        /// For example, 3.048 m / 0.3048 = 10 feet.
        /// </summary>
        public static float ConvertMeterToFeet(float valueInMeters)
        {
            return valueInMeters / 0.3048f;
        }

        public static double ConvertMeterToFeet(double valueInMeters)
        {
            // The float literal is promoted to double, so the divisor has float precision.
            return valueInMeters / 0.30480f; // 30.48cm (Converted from Meter to Feet)
        }
    }
}
