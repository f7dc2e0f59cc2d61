using DraraVel.Management;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace DraraVel.Utilities
{
    public class TrigUtilities
    {

        public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 lineDir, Vector3 pnt)
        {
            // Works on a local copy, so the caller's direction is left unchanged. A zero direction
            // normalizes to zero, and the result is then linePnt.
            lineDir.Normalize();//this needs to be a unit vector
            var v = pnt - linePnt;
            var d = Vector3.Dot(v, lineDir);
            return linePnt + lineDir * d;
        }

        /// <summary>
        /// Test if point "C" (already on the segment) is between the "A" and "B".
        /// If no, that means (page 142) "C" belong just to the infinite "First line". And that's not what we want.
        /// </summary>
        /// <param name="A"> Position on Unity Space</param>
        /// <param name="B"> Position on Unity Space</param>
        /// <param name="C"> Position on Unity Space</param>
        /// <returns><see cref="Boolean"/> If "C" is between the "A" and "B"</returns>
        public static bool IsPointCBetweenAB(Vector3 A, Vector3 B, Vector3 C)
        {
            var AB = (B - A).normalized;
            var BC = (C - B).normalized;
            // C lies strictly between A and B only if it is behind B as seen from A and behind A
            // as seen from B. If C coincides with A or B, its normalized direction is zero, the
            // dot product is 0, and the test returns false.
            if (Vector3.Dot(AB, BC) < 0)
            {
                var BA = (A - B).normalized;
                var AC = (C - A).normalized;
                return Vector3.Dot(BA, AC) < 0;
            }
            return false;
        }

        public static bool IsPointCOnLineAB(Vector3 A, Vector3 B, Vector3 C, float distancePrecision = 0.0001f)
        {
            // B - A is passed as the direction. If A equals B, the result is simply the distance
            // from C to A.
            var nearestPointOnLineDistance = Vector3.Distance(C, NearestPointOnLine(A, B - A, C));
            return nearestPointOnLineDistance <= distancePrecision;
        }

        public static float SignedAngleBetween(Vector3 a, Vector3 b, Vector3 normalVector)
        {
            var angle = Vector3.Angle(a, b);          
            var sign = Mathf.Sign(Vector3.Dot(normalVector, Vector3.Cross(a, b)));
            return angle * sign;
        }

        /// <summary>
        /// Maps the signed range from -180 to 180 into 0 to 360 by shifting. For example, -90
        /// becomes 90 and 90 becomes 270, so 0 degrees maps to 180.
        /// </summary>
        public static float AngleBetween(Vector3 a, Vector3 b, Vector3 normalVector)
        {
            var signed_angle = SignedAngleBetween(a, b, normalVector);
            return (signed_angle + 180) % 360;
        }

        public static float DistanceAlongDirectionBetweenAB(Vector3 Direction, Vector3 fromVector_A, Vector3 toVector_B)
        {
            var fromVectorToVector = toVector_B - fromVector_A;
            return Vector3.Dot(Direction, fromVectorToVector);
        }

        /// <summary>
        /// Algorithm for finding intersections of 2 segments is founded
        /// (https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/)
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static bool onSegment(List<int> p, List<int> q, List<int> r)
        {
            if (q[0] <= Math.Max(p[0], r[0]) &&
                q[0] >= Math.Min(p[0], r[0]) &&
                q[1] <= Math.Max(p[1], r[1]) &&
                q[1] >= Math.Min(p[1], r[1]))
                return true;
            return false;
        }

        //  To find orientation of ordered triplet (p, q, r).
        // The function returns following values
        // 0 --> p, q and r are collinear
        // 1 --> Clockwise
        // 2 --> Counterclockwise
        public static int orientation(List<int> p, List<int> q, List<int> r)
        {
            // This is the z-component of the cross product (q-p)×(r-q), with its sign flipped.
            // Values are ints, so very large coordinates can overflow.
            int val = (q[1] - p[1]) * (r[0] - q[0]) -
                     (q[0] - p[0]) * (r[1] - q[1]);

            if (val == 0) return 0;  // collinear
            return (val > 0) ? 1 : 2; // clock or counterclock wise
        }

        /// <summary>
        /// points[s][e] is endpoint e of segment s, and each point is an [x, y] list.
        /// </summary>
        public static bool doIntersect(List<List<List<int>>> points)
        {
            // Find the four orientations needed for
            // general and special cases
            int o1 = orientation(points[0][0], points[0][1], points[1][0]);
            int o2 = orientation(points[0][0], points[0][1], points[1][1]);
            int o3 = orientation(points[1][0], points[1][1], points[0][0]);
            int o4 = orientation(points[1][0], points[1][1], points[0][1]);

            // General case
            if (o1 != o2 && o3 != o4)
                return true;

            // Special Cases
            // p1, q1 and p2 are collinear and
            // p2 lies on segment p1q1
            if (o1 == 0 && onSegment(points[0][0], points[1][0],
                                        points[0][1])) return true;

            // p1, q1 and q2 are collinear and
            // q2 lies on segment p1q1
            if (o2 == 0 && onSegment(points[0][0], points[1][1],
                                        points[0][1])) return true;

            // p2, q2 and p1 are collinear and
            // p1 lies on segment p2q2
            if (o3 == 0 && onSegment(points[1][0], points[0][0],
                                        points[1][1])) return true;

            // p2, q2 and q1 are collinear and
            // q1 lies on segment p2q2
            if (o4 == 0 && onSegment(points[1][0], points[0][1],
                                        points[1][1])) return true;

            return false; // Doesn't fall in any of
                          // the above cases
        }



        private float getDistanceTwoLine(Vector3 A, Vector3 B,Vector3 C,Vector3 D)
        {
            var AB = A - B;
            var CD = C - D;
            var AC = A - C;

            var cross = Vector3.Cross(AB, CD);
            // Distance between the infinite lines AB and CD. When the lines are parallel the cross
            // product is zero and the division gives NaN or infinity.
            return Mathf.Abs(Vector3.Dot(AC, cross)) / cross.magnitude;
        }

        private Vector3 getContactPoint(Vector3 normal, Vector3 planeDot, Vector3 A,Vector3 B)
        {
            var direction  = (B - A).normalized;
            // Moves from A along AB to the plane through planeDot with the given normal. If the
            // line is parallel to the plane, the denominator is zero.
            return A + (direction) * (Vector3.Dot(normal, (planeDot - A)) / Vector3.Dot(normal, direction));
        }

        private (Vector3,Vector3) getShortestPath(Vector3 A, Vector3 B, Vector3 C, Vector3 D)
        {
            var AB = A - B;
            var CD = C - D;

            var cross = Vector3.Cross(AB, CD);

            var normal_ABperCD = Vector3.Cross(cross, AB);
            var normal_CDperAB = Vector3.Cross(cross,CD);

            return (getContactPoint(normal_ABperCD,A,C,D),getContactPoint(normal_CDperAB,C,A,B));
        }

        private bool checkDotInLine(Vector3 a ,Vector3 b, Vector3 dot)
        {
            //Chenh lech voi float.
            var offset = 0.00001f; 

            var abDistance = Vector3.Distance(a,b);

            var adDistance = Vector3.Distance(a,dot);
            var edDistance = Vector3.Distance(b, dot);

            // With the triangle inequality, the sum of distances equals |ab| only when the point
            // lies on the segment. The offset absorbs float error.
            return (abDistance + offset >= adDistance + edDistance);
        }

        /// <summary>
        /// Check intersection of 2 lines, return true if they intersect.
        /// </summary>
        /// <param name="intersection"></param>
        /// <param name="linePoint1"></param>
        /// <param name="lineVec1"></param>
        /// <param name="linePoint2"></param>
        /// <param name="lineVec2"></param>
        /// <returns></returns>
        public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
        {

            Vector3 linePoint = linePoint2 - linePoint1;
            Vector3 lineVec = lineVec2;

            Vector3 lineVecN1 = Vector3.Cross(lineVec1, lineVec); //cross product of line vectors

            Vector3 vecToLine2 = Vector3.Cross(linePoint, lineVec); 

            // The first test requires the lines to be coplanar, and the second rejects parallel
            // lines. Both thresholds are absolute, so the result depends on the lengths of the
            // input vectors.
            if (Mathf.Abs(Vector3.Dot(linePoint, lineVecN1)) < 0.0001f && lineVecN1.sqrMagnitude > 0.0001f)
            {
                float dot = Vector3.Dot(vecToLine2, lineVecN1) / lineVecN1.sqrMagnitude;
                intersection = linePoint1 + (lineVec1 * dot);
                return true;
            }
            intersection = Vector3.zero;
            return false;
        }
    }
}
