/*
 * Defines the graph the room tools work on. WallEnd is a node with a position and a map from each
 * neighbouring end's id to the id of the wall joining them. Wall is an edge holding its two end
 * objects and the scene node it came from. Each link is stored separately on each end, so code
 * that adds or removes a link must update both ends. Wall's line equation and box test read the
 * ends' current positions, so they change as soon as an end moves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

using FendaTo.Framework;
using DraraVel;

namespace Bubbles_ME
{
    public static partial class RoomsUtils
    {
        #region Data Structures
        [Serializable]
        public class WallEnd
        {
            /// <summary>
            /// This is the stored position, and Position2D is derived from it on every read, so an
            /// end is moved by assigning this field.
            /// </summary>
            public Vector3 Position3D;

            /// <summary>
            /// Maps to the ground plane: (1, 2, 3) becomes (1, 3), so the Vector2's y holds world
            /// z.
            /// </summary>
            public Vector2 Position2D
            {
                get
                {
                    return new Vector2(Position3D.x, Position3D.z);
                }
            }

            /// <summary>
            /// Zero means the end is idle, and CleanIdleWallEnds removes such ends.
            /// </summary>
            public int ConnectionCount
            {
                get
                {
                    return ConnectedWallEndsAndWalls.Count;
                }
            }

            /// <summary>
            /// Keyed by neighbour end id and valued by wall id, so at most one wall is recorded
            /// between any two ends.
            /// </summary>
            private Dictionary<string, string> ConnectedWallEndsAndWalls = new Dictionary<string, string>();

            #region Public Functions
            /// <summary>
            /// Records one direction only; the caller adds the reverse link on the other end. A
            /// second wall between the same pair replaces the first wall's id, and a link from an
            /// end to itself is refused with an error.
            /// </summary>
            public void AddConnection(string wallEndId, string wallId)
            {
                if (wallEndId == Id)
                {
                    Debug.LogError("Trying to create a wall joining the same wallEnd!");
                    return;
                }

                if (!ConnectedWallEndsAndWalls.ContainsKey(wallEndId))
                {
                    ConnectedWallEndsAndWalls.Add(wallEndId, wallId);
                    return;
                }

                ConnectedWallEndsAndWalls[wallEndId] = wallId;
            }

            public void RemoveConnection(string wallEndId)
            {
                if (!ConnectedWallEndsAndWalls.ContainsKey(wallEndId))
                {
                    Debug.LogError("Connection does not exist!");
                    return;
                }

                ConnectedWallEndsAndWalls.Remove(wallEndId);
            }

            /// <summary>
            /// Logs and returns null for an empty or unlinked id, so callers that compare or index
            /// with the result must expect null.
            /// </summary>
            public string GetConnectedWallId(string wallEndId)
            {
                if (string.IsNullOrEmpty(wallEndId))
                {
                    Debug.Log("Given wallEndId is empty!");
                    return null;
                }

                if (!ConnectedWallEndsAndWalls.ContainsKey(wallEndId))
                {
                    Debug.Log("Given wallEndId is not connected!");
                    return null;
                }

                return ConnectedWallEndsAndWalls[wallEndId];
            }

            public bool IsWallEndConnected(string wallEndId)
            {
                return ConnectedWallEndsAndWalls.ContainsKey(wallEndId);
            }

            /// <summary>
            /// ContainsValue scans every link, unlike the key lookup above.
            /// </summary>
            public bool IsWallConnected(string wallId)
            {
                return ConnectedWallEndsAndWalls.ContainsValue(wallId);
            }

            /// <summary>
            /// These getters return copies, so callers may change this end's links while iterating
            /// the result.
            /// </summary>
            public List<string> GetConnectedWallEndIds()
            {
                return new List<string>(ConnectedWallEndsAndWalls.Keys);
            }

            public List<string> GetConnectedWallIds()
            {
                return new List<string>(ConnectedWallEndsAndWalls.Values);
            }

            public Dictionary<string, string> GetConnectedWallEndsAndWalls()
            {
                return new Dictionary<string, string>(ConnectedWallEndsAndWalls);
            }

            /// <summary>
            /// A fresh UUID for each instance; being readonly, it never changes after construction.
            /// </summary>
            public readonly string Id = Encode.GetNewUUID();

            public Color color = Color.grey;
            #endregion
        }

        [Serializable]
        public class Wall
        {
            public WallEnd LeftEnd;
            public WallEnd RightEnd;
            /// <summary>
            /// Pieces produced by splitting keep the source wall's node.
            /// </summary>
            public BaseNodeController ParentNode;

            /// <summary>
            /// Returns [a, b, c] for a x + b y + c = 0 in the ground plane. It uses a = 1, b = 0
            /// when the ends' x values differ by less than 0.001, and b = 1 otherwise. For example,
            /// ends (0,1) and (2,5) give m = 2 and [-2, 1, -1]. A new array is built on every read.
            /// </summary>
            public float[] Eqn
            {
                get
                {
                    float a;
                    float b;
                    float c;

                    if (Mathf.Abs(RightEnd.Position2D.x - LeftEnd.Position2D.x) < 0.001)
                    {
                        a = 1;
                        b = 0;
                        c = -LeftEnd.Position2D.x;
                    }
                    else
                    {
                        float m = (RightEnd.Position2D.y - LeftEnd.Position2D.y) / (RightEnd.Position2D.x - LeftEnd.Position2D.x);
                        a = -m;
                        b = 1;
                        c = -(LeftEnd.Position2D.y - m * LeftEnd.Position2D.x);
                    }

                    return new float[] { a, b, c };
                }
            }

            #region Public Functions

            /// <summary>
            /// Tests the wall's axis-aligned bounding box, grown on each side and inclusive of its
            /// edges. Both axes get the same margin: max(|cos|, |sin|) of the wall's angle times
            /// diagSqOffset, rounded to four decimals. With offset 0.1, a horizontal wall is padded
            /// by 0.1 and a 45-degree wall by 0.0707.
            /// </summary>
            public bool IsPointWithinDiagSquare(Vector2 point, float diagSqOffset = 0.0f)
            {
                float[] xValues = RightEnd.Position2D.x > LeftEnd.Position2D.x
                    ? new float[] { LeftEnd.Position2D.x, RightEnd.Position2D.x }
                    : new float[] { RightEnd.Position2D.x, LeftEnd.Position2D.x };

                float[] zValues = RightEnd.Position2D.y > LeftEnd.Position2D.y
                    ? new float[] { LeftEnd.Position2D.y, RightEnd.Position2D.y }
                    : new float[] { RightEnd.Position2D.y, LeftEnd.Position2D.y };

                float diagSqDiagTheta = Mathf.Atan2(RightEnd.Position2D.y - LeftEnd.Position2D.y, RightEnd.Position2D.x - LeftEnd.Position2D.x);

                float diagSqOffsetX1 = Mathf.Round(diagSqOffset * Mathf.Abs(Mathf.Cos(diagSqDiagTheta)) * 10000f) / 10000f;
                float diagSqOffsetZ1 = Mathf.Round(diagSqOffset * Mathf.Abs(Mathf.Sin(diagSqDiagTheta)) * 10000f) / 10000f;

                float diagSqOffsetX2 = Mathf.Round(diagSqOffset * Mathf.Abs(Mathf.Sin(diagSqDiagTheta)) * 10000f) / 10000f;
                float diagSqOffsetZ2 = Mathf.Round(diagSqOffset * Mathf.Abs(Mathf.Cos(diagSqDiagTheta)) * 10000f) / 10000f;

                float diagSqOffsetX = diagSqOffsetX1 > diagSqOffsetX2 ? diagSqOffsetX1 : diagSqOffsetX2;
                float diagSqOffsetZ = diagSqOffsetZ1 > diagSqOffsetZ2 ? diagSqOffsetZ1 : diagSqOffsetZ2;

                // Min and Max keep x1 <= x2 and z1 <= z2 even when a negative offset would make
                // the shrunken bounds cross.
                float x1 = Mathf.Min(xValues[0] - diagSqOffsetX, xValues[1] + diagSqOffsetX);
                float x2 = Mathf.Max(xValues[0] - diagSqOffsetX, xValues[1] + diagSqOffsetX);

                float z1 = Mathf.Min(zValues[0] - diagSqOffsetZ, zValues[1] + diagSqOffsetZ);
                float z2 = Mathf.Max(zValues[0] - diagSqOffsetZ, zValues[1] + diagSqOffsetZ);

                if (point.x < x1 || point.x > x2)
                {
                    return false;
                }
                if (point.y < z1 || point.y > z2)
                {
                    return false;
                }

                return true;
            }

            public readonly string Id = Encode.GetNewUUID();
            #endregion
        }
        #endregion
    }
}
