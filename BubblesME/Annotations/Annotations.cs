/*
 * Draws length annotations for the walls of a room built from pole markers that are children of
 * assetParent. ToggleAnnotations either rebuilds everything through DoScaleTreeCalculation or
 * tears it down through DestroyScaleTree. The rebuild first resets the static poles and
 * WallSegments state. It then walks each pole's neighbors and extends each wall run through
 * collinear poles until a conjoined wall ends it, marking the poles it passes. Each run's length
 * is sent as a "ScaleCalculated" message. A second pass sends the segments that WallSegments
 * yields, one layer further out along the wall normal.
 */
using Bubbles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bubbles_ME;
using Bubbles_ME_UI;
using UnityEngine;


namespace Annotations {
    public class Annotations : MyMonoBehaviour {
        /// <summary>
        /// Poles already walked, keyed by pole name; it stays null until DoScaleTreeCalculation or
        /// DestroyScaleTree creates it, so FindRoomWall must not run before one of them.
        /// </summary>
        static Dictionary<string, FendaTo.Framework.BaseMorphMarkerNodeController> poles = null;
        /// <summary>
        /// Its LogConnection result gates every send, and its FindWallSegment feeds the
        /// second-layer pass.
        /// </summary>
        static Connections WallSegments = null;
        /// <summary>
        /// Reference point for FindOutwardNormal, so every wall normal is oriented relative to the
        /// world origin in the XZ plane.
        /// </summary>
        static Vector2 MapOrigin = new Vector2(0, 0);
        /// <summary>
        /// Its direct children are scanned for poles, and its x local scale divides every measured
        /// length.
        /// </summary>
        [SerializeField] GameObject assetParent;

        // Constants
        const float layerOffset = 0.5f;
        /// <summary>
        /// Layer 0 gives a zero offset, so the first pass puts the dimension points on the wall
        /// ends, while layer 1 shifts them 0.5 units along the normal.
        /// </summary>
        const int layerStart = 0;
        /// <summary>
        /// Compared in feet when UIManager.IsInches is set, otherwise in the unprinted unit that
        /// MeasurementToPrint shows as metres.
        /// </summary>
        const float minWallLength = 3;
        bool visible = false;

        /// <summary>
        /// Keeps the collisions whose TemplateName is "Wall" or that carry a marker, maps each to
        /// its wall through GetWall and deduplicates them, since several colliders can resolve to
        /// one wall.
        /// </summary>
        private List<FendaTo.Framework.BaseNodeController> GetWalls(FendaTo.Framework.BaseMorphMarkerNodeController morphMarker, bool includeMyWall=true)
        {
            List<FendaTo.Framework.BaseNodeController> walls = morphMarker.GetAllCollisions();
            List<FendaTo.Framework.BaseNodeController> returnWalls = new List<FendaTo.Framework.BaseNodeController>();

            foreach (FendaTo.Framework.BaseNodeController wall in walls) {
                if (wall.TemplateName == "Wall" || wall.TryGetComponent<FendaTo.Framework.BaseMorphMarkerNodeController>(out _)) {
                    returnWalls.Add(AnnotationHelperFunctions.GetWall(wall));
                }
            }
            returnWalls = returnWalls.Distinct(FendaTo.Framework.BaseNodeController.EqualityComparer).ToList();
            var myWall = AnnotationHelperFunctions.GetWall(morphMarker);

            // Remove returns false once no copy of the marker's own wall remains, which ends the
            // loop.
            if (!includeMyWall) while (returnWalls.Remove(myWall));

            // The log line lists the walls found, or NONE when there are none, then the marker's
            // own wall.
            string debugString = "Morph marker " + morphMarker.name + " has wall(s): ";

            if (returnWalls.Count > 0) {
                foreach (FendaTo.Framework.BaseNodeController wall in returnWalls) {
                    debugString += wall.name + ", ";
                }
            }
            else {
                debugString += "NONE, ";
            }
            debugString += "my wall: " + myWall.name;

            Debug.Log(debugString);
            return returnWalls;
        }

        /// <summary>
        /// In inches mode the value is rounded before the feet are taken: 137.6 gives 11 feet and
        /// RoundToInt(5.6) = 6, so 11'6"; 143.7 rounds to 144, giving 12 feet and RoundToInt(-0.3)
        /// = 0, so 12'0". In metric, 2.5 prints as "2.50 m".
        /// </summary>
        static string MeasurementToPrint(float measurement) {
            if (UIManager.IsInches) {
                int feet = Mathf.FloorToInt(Mathf.Round(measurement) / 12);
                int inches = Mathf.RoundToInt(measurement - (feet*12));
                return $"{feet}'{inches}\"";
            }
            else return measurement.ToString("F2") + " m";
        }
        /// <summary>
        /// Looks up both poles by name and builds four points: the two wall ends, then the same
        /// ends pushed outward by the layer offset. It measures the run and sends it only when the
        /// length passes the minimum. LogConnection is the left operand, so it runs for every
        /// segment, and short runs are recorded even though nothing is sent.
        /// </summary>
        void SendAndLogWallSegment(Tuple<string, string> endPoleNames, int layer) {
            Vector2 wallNormal = AnnotationHelperFunctions.FindOutwardNormal(MapOrigin, AnnotationHelperFunctions.GetPoleByName(endPoleNames.Item1).transform.position, AnnotationHelperFunctions.GetPoleByName(endPoleNames.Item2).transform.position);
            Vector3[] pointsARCoords = new Vector3[] {
                AnnotationHelperFunctions.GetPoleByName(endPoleNames.Item1).transform.position,
                AnnotationHelperFunctions.GetPoleByName(endPoleNames.Item2).transform.position
            };
            Vector3 delta = pointsARCoords[1] - pointsARCoords[0];

            // With zero padding delta is zero and the ends stay put; a positive value would pull
            // both ends inward by that distance along the wall.
            float paddingDistance = 0.0f;

            delta = delta.normalized*paddingDistance;
            pointsARCoords[0]+=delta;
            pointsARCoords[1]-=delta;

            // The 2D normal's y maps to world z; the offset is 0.5 times the layer, so it is zero
            // for layer 0 and 0.5 for layer 1.
            Vector3 offset = new Vector3(wallNormal.x, 0, wallNormal.y);
            offset *= layerOffset*layer;

            float pobblesHeight = 0.1f;
            // Both ends are flattened to the same height before the distance is taken, so the
            // measured length ignores any vertical difference between the poles.
            pointsARCoords[0].y = pobblesHeight;
            pointsARCoords[1].y = pobblesHeight;


            Vector3[] point3Ds = new Vector3[] {pointsARCoords[0],
                pointsARCoords[1],
                pointsARCoords[0]+offset,
                pointsARCoords[1]+offset};

            // For example, a horizontal distance of 2 with all three scales at 1 and a parent x
            // scale of 0.5 yields 4.
            float distance = UIManager.MeasurementScale * BubblesAppManager.CurrentWorldScale * WallTracing.Instance.CurrentMeasurementScale / assetParent.transform.localScale.x * Vector3.Distance(pointsARCoords[0], pointsARCoords[1]);

            string fmtString = MeasurementToPrint(distance);
            float comparison = distance;
            // Converts inches to feet for the threshold: 30 inches becomes 2.5, which is below 3,
            // so nothing is sent.
            if (UIManager.IsInches) comparison /= 12;
            if (WallSegments.LogConnection(endPoleNames.Item1, endPoleNames.Item2, wallNormal) && comparison >= minWallLength) {
                //NOTE: Renders 2 dimensionators from end of pole for each connection
                //because we only have pole world space coords at each end
                aja.SendMessageImmediate("ScaleCalculated", "", point3Ds, fmtString, wallNormal);
            }
        }

        /// <summary>
        /// A null marker reports "UNDEFINED" and false; otherwise the pole's name is looked up in
        /// poles. Each call is logged.
        /// </summary>
        private bool IsPoleLogged(FendaTo.Framework.BaseMorphMarkerNodeController bmmnc, out string poleNameLogged) {
            bool result = false;
            if (bmmnc == null) poleNameLogged = "UNDEFINED";
            else {
                poleNameLogged = AnnotationHelperFunctions.GetPoleName(bmmnc);
                result = poles.ContainsKey(poleNameLogged);
            }
            Debug.Log($"Tried to log pole {poleNameLogged}, result: {result}");
            return result;
        }

        private bool LogPole(FendaTo.Framework.BaseMorphMarkerNodeController bmmnc) {
            return LogPole(bmmnc, out _);
        }

        /// <summary>
        /// Adds the pole only if its name is not already present, returning true when newly added;
        /// a null marker would be stored under "UNDEFINED".
        /// </summary>
        private bool LogPole(FendaTo.Framework.BaseMorphMarkerNodeController bmmnc, out string poleNameLogged) {
            return !IsPoleLogged(bmmnc, out poleNameLogged) && poles.TryAdd(poleNameLogged, bmmnc);
        }

        /// <summary>
        /// Gathers the dominant poles touching any of the marker's walls and drops the marker's own
        /// name. For each remaining pole it keeps the nearest pole lying in roughly the same
        /// direction, within the angle tolerance. For example, with B at 2 and C at 5 in one
        /// direction and D at 3 opposite, B and C both resolve to B, leaving B and D.
        /// </summary>
        private List<FendaTo.Framework.BaseMorphMarkerNodeController> FindAllNeighborMarkers(FendaTo.Framework.BaseMorphMarkerNodeController morphMarker)
        {
            string myPoleName = AnnotationHelperFunctions.GetPoleName(morphMarker);
            List<FendaTo.Framework.BaseMorphMarkerNodeController> neighborDominantPoles = new List<FendaTo.Framework.BaseMorphMarkerNodeController>();
            List<FendaTo.Framework.BaseNodeController> myWalls = GetWalls(morphMarker);
            List<FendaTo.Framework.BaseMorphMarkerNodeController> neighborPoles = new List<FendaTo.Framework.BaseMorphMarkerNodeController>();

            // Find Neighbor poles
            foreach (FendaTo.Framework.BaseNodeController wall in myWalls) {
                foreach (FendaTo.Framework.BaseNodeController neighbor in wall.GetAllCollisions()) {
                    if (neighbor.TryGetComponent<FendaTo.Framework.BaseMorphMarkerNodeController>(out var bmmnc)) {
                        FendaTo.Framework.BaseMorphMarkerNodeController dominantPole = AnnotationHelperFunctions.GetDominantPole(bmmnc);
                        if (myPoleName != dominantPole.name) {
                            neighborPoles.Add(dominantPole);
                        }
                    }
                }
            }
            neighborPoles = neighborPoles.Distinct(FendaTo.Framework.BaseMorphMarkerNodeController.Comparer).ToList();

            // For each neighbor, find the closest matching neighbor on the other side of the target pole
            // this yields directly-left/right wall segment ends
            foreach (FendaTo.Framework.BaseMorphMarkerNodeController neighbor in neighborPoles) {
                FendaTo.Framework.BaseMorphMarkerNodeController bestNeighbor = neighbor;
                Vector3 bestDistanceVector = neighbor.transform.position - morphMarker.transform.position;
                float minScore = bestDistanceVector.magnitude;

                foreach (FendaTo.Framework.BaseMorphMarkerNodeController other in neighborPoles) {
                    if (other.name == neighbor.name) continue;

                    Vector3 otherDistanceVector = other.transform.position - morphMarker.transform.position;
                    float thisScore = otherDistanceVector.magnitude;

                    // The angle is truncated toward zero before comparison, and unlike
                    // FindNextWallSegmentNode no absolute value is taken.
                    float angle = (int)AnnotationHelperFunctions.AngleBetween(otherDistanceVector, bestDistanceVector);
                    if (angle < AnnotationHelperFunctions.angleToleranceDegrees && thisScore < minScore) {
                        bestDistanceVector = otherDistanceVector;
                        minScore = thisScore;
                        bestNeighbor = other;
                    }
                }
                neighborDominantPoles.Add(bestNeighbor);
            }

            // Several neighbors can collapse onto the same nearest pole, so the result is
            // deduplicated again.
            return neighborDominantPoles.Distinct(FendaTo.Framework.BaseMorphMarkerNodeController.Comparer).ToList();
        }

        /// <summary>
        /// Skips poles already walked. For each direct neighbor it takes the normal of the
        /// marker-to-neighbor line, extends the run past both ends and sends it at layer 0.
        /// </summary>
        public void FindRoomWall(FendaTo.Framework.BaseMorphMarkerNodeController morphMarker) {
            if (IsPoleLogged(morphMarker, out var poleName)) return;

            List<FendaTo.Framework.BaseMorphMarkerNodeController> endPoleNeighbors = FindAllNeighborMarkers(morphMarker);
            // each end pole is the ortho pole in the wall normal direction on each wall end. the walls on each pole are...
            foreach (FendaTo.Framework.BaseMorphMarkerNodeController endPoleNeighbor in endPoleNeighbors) {

                Vector2 wallNormal = AnnotationHelperFunctions.FindOutwardNormal(MapOrigin, morphMarker.transform.position, endPoleNeighbor.transform.position);
                var endPoleNames = FindWallSegmentEnd(morphMarker, endPoleNeighbor, wallNormal);
                SendAndLogWallSegment(endPoleNames, layerStart);
            };
        }

        /// <summary>
        /// Only direct children of assetParent are scanned, in child order. The second block relies
        /// on the connections logged by the first, draining them until FindWallSegment returns
        /// false or hands back null.
        /// </summary>
        public void DoScaleTreeCalculation() {
            poles = new Dictionary<string, FendaTo.Framework.BaseMorphMarkerNodeController>();
            WallSegments = new Connections();

            {
                int numPoles = assetParent.transform.childCount;
                for (int i = 0; i < numPoles; ++i) {
                    if (assetParent.transform.GetChild(i).gameObject.TryGetComponent<FendaTo.Framework.BaseMorphMarkerNodeController>(out var poleAsBMMNC)) {
                        FindRoomWall(poleAsBMMNC);
                    }
                }
            }

            {
                Tuple<MorphMarker, MorphMarker> wallSegment = null;
                while (WallSegments.FindWallSegment(ref wallSegment)) {
                    if (wallSegment == null) break;
                    Tuple<string, string> endPoleNames = new Tuple<string, string>(wallSegment.Item1.Name, wallSegment.Item2.Name);
                    SendAndLogWallSegment(endPoleNames, layerStart + 1);
                }
            }
        }

        /// <summary>
        /// Each call extends past its second argument: the first element is the far end beyond
        /// second, and the second element is the far end beyond first.
        /// </summary>
        private Tuple<string, string> FindWallSegmentEnd(FendaTo.Framework.BaseMorphMarkerNodeController first, FendaTo.Framework.BaseMorphMarkerNodeController second, Vector2 wallNormal)
        {
            // ensures optimal result at the expense of a second top-level iteration of the alg
            string other = FindEndPoleOnWallSegment(first, second, wallNormal);
            string top = FindEndPoleOnWallSegment(second, first, wallNormal);
            return new Tuple<string, string>(other, top);
        }

        /// <summary>
        /// Accepts a candidate when the vector from the candidate to currentPole points the same
        /// way as the vector from currentPole to previousPole, meaning the line continues past
        /// current. For example, with previous at x=0 and current at x=2, a candidate at 5 passes
        /// and one at 1 fails. The nearest passing candidate is returned, or null if none passes.
        /// </summary>
        private FendaTo.Framework.BaseMorphMarkerNodeController FindNextWallSegmentNode(FendaTo.Framework.BaseNodeController nextWall, FendaTo.Framework.BaseMorphMarkerNodeController currentPole, FendaTo.Framework.BaseMorphMarkerNodeController previousPole) {
            string current = AnnotationHelperFunctions.GetPoleName(currentPole);
            string previous = AnnotationHelperFunctions.GetPoleName(previousPole);
            Vector3 distanceVector = previousPole.transform.position - currentPole.transform.position;
            FendaTo.Framework.BaseMorphMarkerNodeController bestCandidate = null;
            Vector3 bestDistance = new Vector3();

            foreach (FendaTo.Framework.BaseMorphMarkerNodeController candidate in nextWall.MorphMarkers) {
                string candidateName = AnnotationHelperFunctions.GetPoleName(candidate);
                if (candidateName == current || candidateName == previous) {
                    continue;
                }
                Vector3 comparisonTerm = currentPole.transform.position - candidate.transform.position;

                float angle = AnnotationHelperFunctions.AngleBetween(comparisonTerm, distanceVector);
                if (Mathf.Abs(angle) > AnnotationHelperFunctions.angleToleranceDegrees) continue;

                // bestDistance starts as a zero vector, but the null check ensures the first
                // passing candidate always replaces it.
                if (bestCandidate == null || comparisonTerm.magnitude < bestDistance.magnitude) {
                    bestCandidate = candidate;
                    bestDistance = currentPole.transform.position - candidate.transform.position;
                }
            }

            return bestCandidate;
        }

        /// <summary>
        /// Recursive walk along one wall direction. It stops at the end marker without marking it
        /// when any of that marker's walls forms a Conjoined joint with wallNormal. Otherwise it
        /// steps to the next collinear pole and recurses with end as the new start. When no step
        /// exists, it marks the end and returns its name.
        /// </summary>
        private string FindEndPoleOnWallSegment(FendaTo.Framework.BaseMorphMarkerNodeController startMarkerController, FendaTo.Framework.BaseMorphMarkerNodeController endMarkerController, Vector2 wallNormal, string debugNameOfStartWall = "") {
            string startName = AnnotationHelperFunctions.GetPoleName(startMarkerController);
            string endName = AnnotationHelperFunctions.GetPoleName(endMarkerController);

            List<FendaTo.Framework.BaseNodeController> walls = GetWalls(endMarkerController);

            foreach (FendaTo.Framework.BaseNodeController wall in walls) {
                if (AnnotationHelperFunctions.GetJointType(AnnotationHelperFunctions.AngleBetween(AnnotationHelperFunctions.FindWallNormal(wall), wallNormal)) == Joint.Type.Conjoined) {
                    return endName;
                }
            }

            // NOTE: this is just a re-expression of the above algorithm; only first iteration is imperfect; it should stop at (A) equivalence of first/second end, (B) equivalence of wallnormal at start, or (C) same walls and only one option
            foreach (FendaTo.Framework.BaseNodeController wall in walls) {
                FendaTo.Framework.BaseMorphMarkerNodeController candidate = FindNextWallSegmentNode(wall, endMarkerController, startMarkerController);
                if (candidate == null) continue;

                // endMarkerController is always skipped by the name check, so only the candidate
                // can trigger the recursion.
                foreach (FendaTo.Framework.BaseMorphMarkerNodeController node in new FendaTo.Framework.BaseMorphMarkerNodeController[]{endMarkerController, candidate}) {
                    string nodeName = AnnotationHelperFunctions.GetPoleName(node);
                    if (nodeName == endName) continue;
                    if (nodeName == startName) continue;

                    // Marking the intermediate pole makes FindRoomWall skip it later, so one run
                    // is not measured again from its middle.
                    LogPole(endMarkerController);
                    return FindEndPoleOnWallSegment(endMarkerController, node, wallNormal, debugNameOfStartWall);
                }
            }

            LogPole(endMarkerController, out endName);
            return endName;
        }
        // Clear out the annotations
        public void DestroyScaleTree() {
            aja.SendMessageImmediate("DestroyTheDimensionators");
            poles = new Dictionary<string, FendaTo.Framework.BaseMorphMarkerNodeController>();
            WallSegments = new Connections();
        }

        /// <summary>
        /// Each show recomputes every annotation from scratch rather than reusing earlier results.
        /// </summary>
        public void ToggleAnnotations() {
            visible = !visible;
            if (visible) DoScaleTreeCalculation();
            else DestroyScaleTree();
        }
    }
}
