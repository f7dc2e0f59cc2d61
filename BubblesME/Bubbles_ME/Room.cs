/*
 * Models one room as an ordered ring of wall ends and derives from it the end ids, the enclosed
 * floor area in square metres or square feet, a flat 3D outline with its centroid, and the
 * parent-node ids of the walls along its border. Every method reads BorderWallEnds in list order
 * and treats the last end as joined back to the first, so the list must follow the outline.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BubblesUtil;

namespace Bubbles_ME
{
    public static partial class RoomsUtils
    {
        [System.Serializable]
        public class Room
        {
            public string DebugTitle;
            public List<WallEnd> BorderWallEnds;
            /// <summary>
            /// Holds ParentNode.UniqueId values rather than Wall.Id, each one once;
            /// UpdateBorderWalls rebuilds it from scratch on every call.
            /// </summary>
            public List<string> BorderWalls;

            /// <summary>
            /// Returns the end ids in outline order, or null when no ends are set.
            /// </summary>
            public List<string> GetRoomPoles()
            {
                if (BorderWallEnds == null)
                    return null;

                return BorderWallEnds.Select(room => { return room.Id; }).ToList();
            }

            /// <summary>
            /// Works in the ground plane (x, z). For the square (0,0), (2,0), (2,2), (0,2) the sum
            /// comes to -8, giving 4. The sign depends only on the winding direction, so Mathf.Abs
            /// drops it.
            /// </summary>
            public float GetRoomAreaInMeters()
            {
                // Ensure there are at least three room poles to calculate a polygon area
                if (BorderWallEnds == null || BorderWallEnds.Count < 3)
                    return 0.0f;

                // Variable to accumulate the area, initialized to zero
                float area = 0.0f;

                // Index of the last room pole
                int j = BorderWallEnds.Count - 1;

                // Iterate through each room pole to calculate the polygon area
                for (int i = 0; i < BorderWallEnds.Count; i++)
                {
                    WallEnd currentWallEnd = BorderWallEnds[i];
                    WallEnd previousWallEnd = BorderWallEnds[j];

                    // Apply the shoelace formula to calculate the polygon area
                    area += (previousWallEnd.Position2D.x + currentWallEnd.Position2D.x) *
                            (previousWallEnd.Position2D.y - currentWallEnd.Position2D.y);

                    // Move to the next room pole
                    j = i;
                }

                // Return half the absolute value of the area to get the final result
                return Mathf.Abs(area) / 2.0f;
            }

            public float GetRoomAreaInFt()
            {
                // Squared below to about 10.764, so 4 square metres becomes about 43.06 square
                // feet.
                const float meterToFeetRatio = 3.28084f;
                // Convert the result to square feet
                return GetRoomAreaInMeters() * (Mathf.Pow(meterToFeetRatio, 2f));
            }

            /// <summary>
            /// Returns Vector3.zero when no ends are set, or when GetRoomPolygon returns null
            /// because there are fewer than two.
            /// </summary>
            public Vector3 GetRoomCentroid()
            {
                if (BorderWallEnds == null)
                    return Vector3.zero;

                Vector3[] roomPolygon = GetRoomPolygon(yPos: 0.1f);

                if (roomPolygon == null)
                    return Vector3.zero;

                return GeometricProperties.GetPolygonCentroid(roomPolygon);
            }

            /// <summary>
            /// Lifts each ground-plane point (x, z) to (x, yPos, z); two ends are enough here,
            /// although the area needs three.
            /// </summary>
            public Vector3[] GetRoomPolygon(float yPos = 0.1f)
            {
                if (BorderWallEnds == null || BorderWallEnds.Count < 2)
                {
                    Debug.LogWarning("Not enought room poles to make a polygon");
                    return null;
                }

                Vector3[] wallPositions = new Vector3[BorderWallEnds.Count];
                for (int i = 0; i < BorderWallEnds.Count; i++)
                {
                    wallPositions[i] = new Vector3(BorderWallEnds[i].Position2D.x, yPos, BorderWallEnds[i].Position2D.y);
                }

                return wallPositions;
            }

            /// <summary>
            /// Visits every edge of the ring, starting with the closing edge: for three ends the
            /// pairs are (2,0), (0,1), (1,2). Each pair must be linked and its wall must be present
            /// in wallsDict, or the lookups throw.
            /// </summary>
            public void UpdateBorderWalls(in Dictionary<string, Wall> wallsDict)
            {
                BorderWalls = new List<string>();

                for (int i = -1; i < BorderWallEnds.Count - 1; i++)
                {
                    int startIndex = i;
                    int endIndex = i + 1;
                    if (i == -1)
                    {
                        startIndex = BorderWallEnds.Count - 1;
                    }

                    var firstWallEnd = BorderWallEnds[startIndex];
                    var secondWallEnd = BorderWallEnds[endIndex];

                    var wallId = firstWallEnd.GetConnectedWallId(secondWallEnd.Id);

                    var wall = wallsDict[wallId];
                    // Pieces cut from one source wall share a parent node, so each parent id is
                    // kept only once.
                    if (!BorderWalls.Contains(wall.ParentNode.UniqueId))
                    {
                        BorderWalls.Add(wall.ParentNode.UniqueId);
                    }
                }
            }
        }
    }
}
