/*
 * Builds a graph of walls and wall ends from the wall controllers in the scene, then repairs it.
 * Ends within mergeDetectionRadius of each other are fused, and walls are cut where another wall
 * crosses them or ends on them. After reading the scene, rounds run on a background task; each
 * round merges, then splits, and the surviving ends it touched become the next round's search
 * list. This repeats until a round touches nothing or maxUpdates rounds have run. Every step edits
 * the same two dictionaries, wall id to Wall and end id to WallEnd, and keeps each end's links in
 * step with the walls.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using BubblesUtil;
using FendaTo.Framework;

namespace Bubbles_ME
{
    public static partial class RoomsUtils
    {
        #region Main Rooms Utilities

        /// <summary>
        /// Reads scene transforms before Task.Run, so it is called from Unity's main thread; only
        /// the two dictionaries are handed to the worker. Returns (walls by id, ends by id).
        /// Progress reaches 0.2 after reading, and the rounds share the rest.
        /// </summary>
        public static async Task<(Dictionary<string, Wall>, Dictionary<string, WallEnd>)> GenerateWallEndsAsync(float mergeDetectionRadius = 0.1524f, int maxUpdates = 10, IProgress<float> progress = null, CancellationToken cToken = default)
        {
            var wallEndsDict = new Dictionary<string, WallEnd>();
            var wallDict = new Dictionary<string, Wall>();

            GetWallDataFromAssets(ref wallDict, ref wallEndsDict);

            IProgress<float> taskProgress = null;
            if (progress != null)
            {
                progress.Report(0.2f);
                // Rescales the worker's 0..1 into 0.2..1, so a worker value of 0.5 is reported as
                // 0.6.
                taskProgress = new Progress<float>(p => {
                    float actualProgress = 0.2f + 0.8f * p;
                    progress.Report(actualProgress);
                });
            }
             
            try
            {
                // The lambda captures the local dictionaries and edits them in place, so the tuple
                // returned below holds the worker's results.
                await Task.Run(() => GenerateWallRelations(mergeDetectionRadius, ref wallDict, ref wallEndsDict, maxUpdates, taskProgress, cToken), cToken);
            }
            finally
            {
                // Raises OperationCanceledException here once the token is cancelled, even if the
                // worker returned normally.
                if (cToken.IsCancellationRequested)
                    cToken.ThrowIfCancellationRequested();
            }

            return (wallDict, wallEndsDict);
        }

        /// <summary>
        /// Creates a separate pair of ends for every controller whose ControllerType is "Wall", so
        /// walls that touch in the scene start out unlinked and are joined only by the merge
        /// rounds. The ends lie half of localScale.x either side of localPosition along the
        /// transformed right axis, raised by half of localScale.y. An unrotated wall at the origin
        /// with scale (4, 3, any) gets ends (-2, 1.5, 0) and (2, 1.5, 0).
        /// </summary>
        private static void GetWallDataFromAssets(ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            List<BaseWallController> baseNodes = BaseNodeController.GetBaseNodes<BaseWallController>();

            foreach (var basenode in baseNodes)
            {
                if (basenode.ControllerType != "Wall")
                    continue;

                Wall wall = new Wall() { ParentNode = basenode };

                Vector3 basenodePosition = wall.ParentNode.transform.localPosition;
                Vector3 offset = (Vector3.right * (wall.ParentNode.transform.localScale.x / 2));

                Vector3 leftEndPoint = basenodePosition - wall.ParentNode.transform.TransformDirection(offset) + Vector3.up * (wall.ParentNode.transform.localScale.y / 2);
                Vector3 rightEndPoint = basenodePosition + wall.ParentNode.transform.TransformDirection(offset) + Vector3.up * (wall.ParentNode.transform.localScale.y / 2);

                WallEnd leftEnd = new WallEnd() { Position3D = leftEndPoint };
                WallEnd rightEnd = new WallEnd() { Position3D = rightEndPoint };
                // Links both directions so that either end can find the other end and the wall.
                leftEnd.AddConnection(rightEnd.Id, wall.Id);
                rightEnd.AddConnection(leftEnd.Id, wall.Id);

                wallEndsDict.Add(leftEnd.Id, leftEnd);
                wallEndsDict.Add(rightEnd.Id, rightEnd);

                wall.LeftEnd = leftEnd;
                wall.RightEnd = rightEnd;

                wallDict.Add(wall.Id, wall);
            }
        }

        /// <summary>
        /// The first round searches every end; each later round searches only what the previous
        /// round returned. With maxUpdates 10, progress after the third round is 0.3.
        /// </summary>
        private static void GenerateWallRelations(float mergeDetectionRadius, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict, int maxUpdates, IProgress<float> progress = null, CancellationToken cToken = default)
        {
            if (cToken.IsCancellationRequested)
                cToken.ThrowIfCancellationRequested();

            IEnumerable<WallEnd> searchList = new List<WallEnd>(wallEndsDict.Values);

            int i;
            for (i = 0; i < maxUpdates; i++)
            {
                searchList = UpdateWallRelations(mergeDetectionRadius, searchList, ref wallDict, ref wallEndsDict, cToken);

                if (progress != null)
                {
                    float updateProgress = (float)(i + 1) / maxUpdates;
                    progress.Report(updateProgress);
                }

                // An empty list means no merged or split end survived the last round, so another
                // round would have nothing to search.
                if (searchList == null || searchList.Count() == 0)
                    break;

                if (cToken.IsCancellationRequested)
                    cToken.ThrowIfCancellationRequested();
            }

            Debug.Log($"Update relations {i + 1} times");
        }

        /// <summary>
        /// Merging runs before splitting, on the same search list. Merging may delete ends, so the
        /// combined result is filtered to ends still in wallEndsDict. Union keeps one copy of an
        /// end that both steps return.
        /// </summary>
        private static IEnumerable<WallEnd> UpdateWallRelations(float mergeDetectionRadius, IEnumerable<WallEnd> searchList, ref Dictionary<string, Wall> wallsDict, ref Dictionary<string, WallEnd> wallEndsDict, CancellationToken cToken = default)
        {
            var mergedWallEnds = MergeWallEndsToWallsEnds(mergeDetectionRadius, searchList, ref wallsDict, ref wallEndsDict, cToken);
            var splitEnds = SplitWalls(mergeDetectionRadius, searchList, ref wallsDict, ref wallEndsDict, cToken);

            var searchEnds = mergedWallEnds.Union(splitEnds);

            List<WallEnd> newSearchList = new List<WallEnd>();

            foreach (var searchEnd in searchEnds)
                if (wallEndsDict.ContainsKey(searchEnd.Id))
                    newSearchList.Add(searchEnd);

            return newSearchList;
        }

        #endregion

        #region Wall Merging Utilities

        /// <summary>
        /// Groups ends into clusters by chaining. Each search end is compared in the ground plane
        /// with every live end, and any pair within the radius (inclusive) joins one cluster,
        /// fusing two clusters when needed. With radius 0.1, ends at x = 0, 0.08 and 0.16 form one
        /// cluster although the outer two are 0.16 apart. Each cluster is then collapsed to one
        /// end, and idle ends are removed.
        /// </summary>
        private static List<WallEnd> MergeWallEndsToWallsEnds(float mergeDetectionRadius, IEnumerable<WallEnd> searchList, ref Dictionary<string, Wall> wallsDict, ref Dictionary<string, WallEnd> wallEndsDict, CancellationToken cToken = default)
        {
            List<string> idsToIgnore = new List<string>();
            // KeyValuePairsList maps a cluster key to its members, and DictItemIndex maps each
            // member back to its key; the two are always updated together.
            Dictionary<int, List<WallEnd>> KeyValuePairsList = new Dictionary<int, List<WallEnd>>();
            Dictionary<WallEnd, int> DictItemIndex = new Dictionary<WallEnd, int>();
            int newItemIndex = -1;
            foreach (var firstWallEnd in searchList)
            {
                // Marked before the inner loop, so an end is never paired with itself and a pair
                // of two search ends is checked only once.
                idsToIgnore.Add(firstWallEnd.Id);
                foreach (var secondWallEnd in wallEndsDict.Values)
                {
                    if (cToken.IsCancellationRequested)
                        cToken.ThrowIfCancellationRequested();

                    if (idsToIgnore.Contains(secondWallEnd.Id))
                        continue;

                    if (Vector2.Distance(firstWallEnd.Position2D, secondWallEnd.Position2D) <= mergeDetectionRadius)
                    {
                        if (!DictItemIndex.ContainsKey(firstWallEnd))
                        {
                            newItemIndex++;
                            DictItemIndex.Add(firstWallEnd, newItemIndex);
                            KeyValuePairsList.Add(newItemIndex, new List<WallEnd>() { firstWallEnd });
                        }

                        int firstWallEndKey = DictItemIndex[firstWallEnd];

                        if (!DictItemIndex.ContainsKey(secondWallEnd))
                        {
                            DictItemIndex.Add(secondWallEnd, firstWallEndKey);
                            KeyValuePairsList[firstWallEndKey].Add(secondWallEnd);

                        }
                        else
                        {
                            int secondWallEndKey = DictItemIndex[secondWallEnd];

                            if (secondWallEndKey != firstWallEndKey)
                            {
                                // The second cluster is moved into the first, its members are
                                // re-pointed, and its key is dropped, so every end keeps exactly
                                // one key.
                                var wallEndsToCombine = KeyValuePairsList[secondWallEndKey];

                                KeyValuePairsList[firstWallEndKey].AddRange(wallEndsToCombine);
                                KeyValuePairsList[firstWallEndKey] = KeyValuePairsList[firstWallEndKey].Distinct().ToList();

                                foreach (var wallEnd in wallEndsToCombine)
                                    DictItemIndex[wallEnd] = firstWallEndKey;

                                KeyValuePairsList.Remove(secondWallEndKey);
                            }
                        }
                    }
                }
            }

            List<WallEnd> mergedWallEnds = new List<WallEnd>();
            foreach (var mergeWallEnds in KeyValuePairsList.Values)
            {
                WallEnd mergedWallEnd = MergeWallEnds(mergeWallEnds, ref wallsDict, ref wallEndsDict);
                if (mergedWallEnd != null)
                    mergedWallEnds.Add(mergedWallEnd);
            }

            CleanIdleWallEnds(ref wallEndsDict, cToken);

            return mergedWallEnds;
        }

        /// <summary>
        /// Keeps the first member still in wallEndsDict, at its own position, and folds every other
        /// live member into it. Returns null if no member is live. The keeper is removed from the
        /// passed list.
        /// </summary>
        private static WallEnd MergeWallEnds(List<WallEnd> mergeWallEnds, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            WallEnd mergeWallEnd = null;

            foreach (var wallEnd in mergeWallEnds)
            {
                if (wallEndsDict.ContainsKey(wallEnd.Id))
                {
                    mergeWallEnd = wallEnd;
                    break;
                }
            }

            if (mergeWallEnd == null)
                return null;

            mergeWallEnds.Remove(mergeWallEnd);

            foreach (var wallEnd in mergeWallEnds)
            {
                if (wallEndsDict.ContainsKey(wallEnd.Id))
                    ReplaceWallEnd(wallEnd, mergeWallEnd, ref wallDict, ref wallEndsDict);
            }

            return mergeWallEnd;
        }

        #endregion

        #region Wall Splitting Utilities

        /// <summary>
        /// A wall is tested only if one of its ends is in searchList (or always when searchList is
        /// null), but it is tested against every other wall. splitWallsToSplitEndsDict records, for
        /// each wall to cut, the end where each other wall meets it. Originals and overlapped walls
        /// are removed, and new pieces added, only after all walls are examined, so wallDict stays
        /// unchanged while it is iterated.
        /// </summary>
        private static List<WallEnd> SplitWalls(float mergeDetectionRadius, IEnumerable<WallEnd> searchList, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict, CancellationToken cToken = default)
        {
            Dictionary<Wall, Dictionary<Wall, WallEnd>> splitWallsToSplitEndsDict = new Dictionary<Wall, Dictionary<Wall, WallEnd>>();

            List<WallEnd> allSplitEnds = new List<WallEnd>();
            List<Wall> addWalls = new List<Wall>();
            List<string> ignoreWalls = new List<string>();

            foreach (var firstWall in wallDict.Values)
            {
                if (searchList != null
                    && !searchList.Contains(firstWall.LeftEnd) && !searchList.Contains(firstWall.RightEnd))
                    continue;

                if (ignoreWalls.Contains(firstWall.Id))
                    continue;

                foreach (var secondWall in wallDict.Values)
                {
                    if (cToken.IsCancellationRequested)
                        cToken.ThrowIfCancellationRequested();

                    if (secondWall == firstWall)
                        continue;

                    WallEnd intersectionWallEnd = null;

                    // If the reverse pair was already computed, its end is reused so both walls
                    // are cut at the same WallEnd; no new test is made.
                    if (splitWallsToSplitEndsDict.ContainsKey(secondWall))
                    {
                        if (splitWallsToSplitEndsDict[secondWall].ContainsKey(firstWall))
                            intersectionWallEnd = splitWallsToSplitEndsDict[secondWall][firstWall];
                    }
                    else
                    {
                        (intersectionWallEnd, bool firstSecondOverlapping) = CreateWallIntersectionIfAny(firstWall, secondWall, mergeDetectionRadius, ref wallDict, ref wallEndsDict);

                        // Both ends of secondWall lie on firstWall within the radius, so
                        // secondWall is queued for removal and its ends go to the next round.
                        if (firstSecondOverlapping)
                            ignoreWalls.Add(secondWall.Id);
                    }

                    // A meeting point that is already one of firstWall's own ends needs no cut.
                    if (intersectionWallEnd != null
                        && firstWall.LeftEnd != intersectionWallEnd
                        && firstWall.RightEnd != intersectionWallEnd)
                    {
                        if (!splitWallsToSplitEndsDict.ContainsKey(firstWall))
                            splitWallsToSplitEndsDict.Add(firstWall, new Dictionary<Wall, WallEnd>());
                        splitWallsToSplitEndsDict[firstWall].Add(secondWall, intersectionWallEnd);
                    }
                }

                if (splitWallsToSplitEndsDict.ContainsKey(firstWall))
                {
                    // Sorting by distance from LeftEnd lets the pieces chain from left to right:
                    // cuts 3 and 1 metres along the wall give L-1, 1-3 and 3-R.
                    var sortedWallEnds = splitWallsToSplitEndsDict[firstWall].Values.OrderBy(wallEnd => Vector2.Distance(firstWall.LeftEnd.Position2D, wallEnd.Position2D)).ToArray();
                    var fractWalls = SplitWallAtWallEnds(firstWall, sortedWallEnds, ref ignoreWalls);

                    allSplitEnds.AddRange(sortedWallEnds);
                    addWalls.AddRange(fractWalls);
                }
            }

            // Covers overlapped walls and every wall SplitWallAtWallEnds flagged as already
            // joining points along a cut wall, including the cut wall itself. Their live ends join
            // the next round's search.
            foreach (var ignoreWallId in ignoreWalls)
            {
                if (!wallDict.ContainsKey(ignoreWallId))
                    continue;

                var ignoreWall = wallDict[ignoreWallId];
                allSplitEnds.Add(ignoreWall.LeftEnd);
                allSplitEnds.Add(ignoreWall.RightEnd);

                RemoveWall(ignoreWall.Id, ref wallDict);
            }

            // New pieces carry new ids, so they are added unless they are already present.
            foreach (var addWall in addWalls)
                if (!wallDict.ContainsKey(addWall.Id) && !ignoreWalls.Contains(addWall.Id))
                    wallDict.Add(addWall.Id, addWall);

            // Removes each cut wall's original, plus any second wall that was met at an interior
            // point rather than at one of its own ends. Removal uses the original ids, so the
            // pieces added above stay.
            foreach (var intersectingWall in splitWallsToSplitEndsDict)
            {
                RemoveWall(intersectingWall.Key.Id, ref wallDict);

                foreach (var keyValuePair in intersectingWall.Value)
                {
                    var secondWall = keyValuePair.Key;
                    var wallEnd = keyValuePair.Value;
                    if (secondWall.LeftEnd != wallEnd && secondWall.RightEnd != wallEnd)
                    {
                        RemoveWall(secondWall.Id, ref wallDict);
                    }
                }
            }

            // Drops ends left without links, such as ends of removed walls that had no other wall.
            CleanIdleWallEnds(ref wallEndsDict, cToken);

            List<WallEnd> allValidSplitEnds = new List<WallEnd>();
            foreach (var splitEnd in allSplitEnds)
                if (!allValidSplitEnds.Contains(splitEnd) && wallEndsDict.ContainsKey(splitEnd.Id))
                    allValidSplitEnds.Add(splitEnd);

            return allValidSplitEnds;
        }

        #endregion

        #region WallEnd to Wall management

        /// <summary>
        /// Projects each end of wall2 onto wall1's infinite line. An end is moved onto the line,
        /// keeping its height, and returned when its projection lies inside wall1's padded box and
        /// it is within the radius of the line. For example, with wall1 from (0,0) to (4,0) and
        /// radius 0.1, an end at (2, 0.05) projects to (2, 0) at distance 0.05 and snaps there. The
        /// move happens here, before the caller decides what to do.
        /// </summary>
        private static List<WallEnd> GetAnyWallEndsAsSplitEnds(Wall wall1, Wall wall2, float mergeDetectionRadius, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            Vector2 firstWallOrthogonalProjectionOfLeftEnd = GetOthrogonalProjectionOf2DPointOnLine(wall2.LeftEnd.Position2D, wall1.Eqn);
            Vector2 firstWallOrthogonalProjectionOfRightEnd = GetOthrogonalProjectionOf2DPointOnLine(wall2.RightEnd.Position2D, wall1.Eqn);

            // -1 marks a projection outside the box, which then fails the range test below.
            float leftEndIntersectionLength = wall1.IsPointWithinDiagSquare(firstWallOrthogonalProjectionOfLeftEnd, mergeDetectionRadius)
                ? Vector2.Distance(wall2.LeftEnd.Position2D, firstWallOrthogonalProjectionOfLeftEnd) : -1f;

            float rightEndIntersectionLength = wall1.IsPointWithinDiagSquare(firstWallOrthogonalProjectionOfRightEnd, mergeDetectionRadius)
                ? Vector2.Distance(wall2.RightEnd.Position2D, firstWallOrthogonalProjectionOfRightEnd) : -1f;

            List<WallEnd> wallEndsToReturn = new List<WallEnd>();

            if (leftEndIntersectionLength >= 0 && leftEndIntersectionLength <= mergeDetectionRadius)
            {
                wall2.LeftEnd.Position3D = new Vector3(firstWallOrthogonalProjectionOfLeftEnd.x, wall2.LeftEnd.Position3D.y, firstWallOrthogonalProjectionOfLeftEnd.y);
                wallEndsToReturn.Add(wall2.LeftEnd);
            }

            if (rightEndIntersectionLength >= 0 && rightEndIntersectionLength <= mergeDetectionRadius)
            {
                wall2.RightEnd.Position3D = new Vector3(firstWallOrthogonalProjectionOfRightEnd.x, wall2.RightEnd.Position3D.y, firstWallOrthogonalProjectionOfRightEnd.y);
                wallEndsToReturn.Add(wall2.RightEnd);
            }

            return wallEndsToReturn;
        }


        private static void CleanIdleWallEnds(ref Dictionary<string, WallEnd> wallEndsDict, CancellationToken cToken = default)
        {
            // Iterates a copy because matching ends are removed from the dictionary being scanned.
            foreach (var wallEnd in new List<WallEnd>(wallEndsDict.Values))
            {
                if (cToken.IsCancellationRequested)
                    cToken.ThrowIfCancellationRequested();

                if (wallEnd.ConnectionCount == 0)
                    RemoveWallEnd(wallEnd, ref wallEndsDict);
            }
        }

        /// <summary>
        /// Folds oldWallEnd into newWallEnd. A wall joining the two directly is deleted first, and
        /// old is simply dropped if that leaves it with no links. For each other link, a wall to a
        /// neighbour that new already reaches is a duplicate and is deleted; otherwise that wall's
        /// end is swapped to new. The links are read from a copy because migrating them changes
        /// old's map. Finally old leaves the dictionary.
        /// </summary>
        private static void ReplaceWallEnd(WallEnd oldWallEnd, WallEnd newWallEnd, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            if (oldWallEnd.IsWallEndConnected(newWallEnd.Id))
            {
                RemoveWall(oldWallEnd.GetConnectedWallId(newWallEnd.Id), ref wallDict);

                if (oldWallEnd.ConnectionCount == 0)
                {
                    RemoveWallEnd(oldWallEnd, ref wallEndsDict);
                    return;
                }
            }

            foreach (var wallIdEndId in oldWallEnd.GetConnectedWallEndsAndWalls())
            {
                var connectedEndId = wallIdEndId.Key;
                var connectedWallId = wallIdEndId.Value;

                // Skips links whose wall has already been deleted from wallDict.
                if (!wallDict.ContainsKey(connectedWallId))
                    continue;

                if (newWallEnd.IsWallEndConnected(connectedEndId))
                {
                    RemoveWall(connectedWallId, ref wallDict);
                    continue;
                }

                Wall wall = wallDict[connectedWallId];

                if (wall.LeftEnd == oldWallEnd)
                {
                    MigrateWallConnections(wall, oldWallEnd, newWallEnd, wall.RightEnd, ref wallDict);
                    wall.LeftEnd = newWallEnd;
                    continue;
                }

                if (wall.RightEnd == oldWallEnd)
                {
                    MigrateWallConnections(wall, oldWallEnd, newWallEnd, wall.LeftEnd, ref wallDict);
                    wall.RightEnd = newWallEnd;
                    continue;
                }
            }

            RemoveWallEnd(oldWallEnd, ref wallEndsDict);
        }
        /// <summary>
        /// Removes the end only from the dictionary and leaves its links untouched; an absent end
        /// is ignored.
        /// </summary>
        private static void RemoveWallEnd(WallEnd wallEnd, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            if (!wallEndsDict.ContainsKey(wallEnd.Id))
                return;

            wallEndsDict.Remove(wallEnd.Id);
        }
        /// <summary>
        /// Moves connWall's link at otherConnWallEnd from old to new. If new is already joined to
        /// that end, connWall would duplicate the link, so it is deleted instead. Either way,
        /// otherConnWallEnd no longer points at old afterwards.
        /// </summary>
        private static void MigrateWallConnections(Wall connWall, WallEnd oldWallEnd, WallEnd newWallEnd, WallEnd otherConnWallEnd, ref Dictionary<string, Wall> wallDict)
        {
            if (!newWallEnd.IsWallEndConnected(otherConnWallEnd.Id))
            {
                newWallEnd.AddConnection(otherConnWallEnd.Id, connWall.Id);
                otherConnWallEnd.AddConnection(newWallEnd.Id, connWall.Id);
            }
            else
            {
                RemoveWall(connWall.Id, ref wallDict);
                oldWallEnd.RemoveConnection(otherConnWallEnd.Id);
            }

            if (otherConnWallEnd.IsWallEndConnected(oldWallEnd.Id))
            {
                otherConnWallEnd.RemoveConnection(oldWallEnd.Id);
            }
        }

        #endregion

        #region Create WallEnds and create new walls from WallEnds

        /// <summary>
        /// Builds one wall for each consecutive pair in the chain LeftEnd, sorted cut ends,
        /// RightEnd. Each piece is linked on both ends and shares splitWall's ParentNode, so cuts P
        /// and Q give L-P, P-Q and Q-R. Before each piece, any existing wall from the current start
        /// to this or a later point is listed in redundantWalls; this is how splitWall itself,
        /// joining L to R, gets listed. Logs an error and returns null for a null wall or no cuts.
        /// </summary>
        private static List<Wall> SplitWallAtWallEnds(Wall splitWall, WallEnd[] sortedSplitEnds, ref List<string> redundantWalls)
        {
            if (splitWall == null || sortedSplitEnds == null || sortedSplitEnds.Length == 0)
            {
                Debug.LogError("Wall or Sorted Split Wall Ends can't be null or empty.");
                return null;
            }

            List<Wall> newWalls = new List<Wall>();

            var currentCutStartWallEnd = splitWall.LeftEnd;

            for (int i = 0; i < sortedSplitEnds.Length + 1; i++)
            {
                WallEnd currentCutEndWallEnd;
                if (i == sortedSplitEnds.Length)
                    currentCutEndWallEnd = splitWall.RightEnd;
                else
                    currentCutEndWallEnd = sortedSplitEnds[i];

                // Skips a zero-length piece when a cut end is the same as the current start.
                if (currentCutStartWallEnd == currentCutEndWallEnd)
                    continue;

                for (int j = i; j < sortedSplitEnds.Length + 1; j++)
                {
                    WallEnd connectedWallEnd;
                    if (j == sortedSplitEnds.Length)
                        connectedWallEnd = splitWall.RightEnd;
                    else
                        connectedWallEnd = sortedSplitEnds[j];

                    if (currentCutStartWallEnd.IsWallEndConnected(connectedWallEnd.Id))
                    {
                        string redundentWallId = connectedWallEnd.GetConnectedWallId(currentCutStartWallEnd.Id);
                        if (!redundantWalls.Contains(redundentWallId))
                            redundantWalls.Add(redundentWallId);
                    }

                    if (connectedWallEnd.IsWallEndConnected(currentCutStartWallEnd.Id))
                    {
                        string redundentWallId = connectedWallEnd.GetConnectedWallId(currentCutStartWallEnd.Id);
                        if (!redundantWalls.Contains(redundentWallId))
                            redundantWalls.Add(redundentWallId);
                    }
                }

                var newWall = new Wall() { LeftEnd = currentCutStartWallEnd, RightEnd = currentCutEndWallEnd, ParentNode = splitWall.ParentNode };

                currentCutStartWallEnd.AddConnection(currentCutEndWallEnd.Id, newWall.Id);
                currentCutEndWallEnd.AddConnection(currentCutStartWallEnd.Id, newWall.Id);

                newWalls.Add(newWall);

                currentCutStartWallEnd = currentCutEndWallEnd;
            }

            return newWalls;
        }

        /// <summary>
        /// Returns the end at which wall1 should be cut for wall2, and whether wall2 lies along
        /// wall1. The cases are checked in order. If one end of wall2 is on wall1, that end is the
        /// cut point; if both ends are, wall2 overlaps wall1. Otherwise the cut is where the two
        /// lines cross, if that point falls inside both padded boxes. A crossing within the radius
        /// of one of wall1's ends moves that end onto it and makes no cut. Any other crossing gets
        /// a new, still unlinked end, which is added to wallEndsDict.
        /// </summary>
        private static (WallEnd, bool) CreateWallIntersectionIfAny(Wall wall1, Wall wall2, float mergeDetectionRadius, ref Dictionary<string, Wall> wallDict, ref Dictionary<string, WallEnd> wallEndsDict)
        {
            List<WallEnd> wallEndsWithinRangeOfAnyInSecondWall = GetAnyWallEndsAsSplitEnds(wall1, wall2, mergeDetectionRadius, ref wallDict, ref wallEndsDict);

            if (wallEndsWithinRangeOfAnyInSecondWall.Count == 1)
            {
                return (wallEndsWithinRangeOfAnyInSecondWall[0], false);
            }

            if (wallEndsWithinRangeOfAnyInSecondWall.Count == 2)
            {
                return (null, true);
            }

            (bool intersects, Vector2 intersectionPt) = GetIntersectionPt(wall1.Eqn, wall2.Eqn);

            if (!intersects || !wall1.IsPointWithinDiagSquare(intersectionPt, mergeDetectionRadius) || !wall2.IsPointWithinDiagSquare(intersectionPt, mergeDetectionRadius))
                return (null, false);

            float firstWallIntersectEndLength = Vector2.Distance(wall1.LeftEnd.Position2D, intersectionPt);
            if (firstWallIntersectEndLength >= 0 && firstWallIntersectEndLength <= mergeDetectionRadius)
            {
                // Only x and z come from the crossing; the height is taken from one of wall2's
                // ends.
                wall1.LeftEnd.Position3D = new Vector3(intersectionPt.x, wall2.LeftEnd.Position3D.y, intersectionPt.y);
                return (null, false);
            }
            float firstWallInterSectRightLength = Vector2.Distance(wall1.RightEnd.Position2D, intersectionPt);
            if (firstWallInterSectRightLength >= 0 && firstWallInterSectRightLength <= mergeDetectionRadius)
            {
                wall1.RightEnd.Position3D = new Vector3(intersectionPt.x, wall2.RightEnd.Position3D.y, intersectionPt.y);
                return (null, false);
            }

            WallEnd wallIntersectionTouch = new WallEnd() { Position3D = new Vector3(intersectionPt.x, wall1.LeftEnd.Position3D.y, intersectionPt.y) };
            wallEndsDict.Add(wallIntersectionTouch.Id, wallIntersectionTouch);

            return (wallIntersectionTouch, false);
        }

        #endregion

        #region Remove Walls

        /// <summary>
        /// Unlinks the wall's ends only where the link still names this wall, so a newer wall that
        /// has since taken over the same pair keeps its link; that happens when AddConnection
        /// overwrote the stored id. Unknown ids are ignored.
        /// </summary>
        private static void RemoveWall(string wallId, ref Dictionary<string, Wall> wallDict)
        {
            if (!wallDict.ContainsKey(wallId))
                return;

            var wall = wallDict[wallId];
            if (wall.LeftEnd != wall.RightEnd)
            {
                if (wall.LeftEnd.GetConnectedWallId(wall.RightEnd.Id) == wall.Id)
                    wall.LeftEnd.RemoveConnection(wall.RightEnd.Id);

                if (wall.RightEnd.GetConnectedWallId(wall.LeftEnd.Id) == wall.Id)
                    wall.RightEnd.RemoveConnection(wall.LeftEnd.Id);
            }

            wallDict.Remove(wallId);
        }

        #endregion

        #region Math Helpers


        /// <summary>
        /// Intersects two lines in Wall.Eqn form and returns false for parallel lines. For two
        /// sloped lines, x = (b1 c2 - c1 b2) / (a1 b2 - b1 a2), and y is taken from the first line.
        /// For example, y = x [-1, 1, 0] and y = 2 - x [1, 1, -2] give bx = -2 and by = -2, so the
        /// point is (1, 1). The exact zero tests match the exact zeros that Eqn writes.
        /// </summary>
        private static (bool, Vector2) GetIntersectionPt(float[] lineEqn1, float[] lineEqn2)
        {
            float x;
            float y;

            // Vertical line
            if (lineEqn1[1] == 0)
            {
                // Parallel lines
                if (lineEqn2[1] == 0)
                {
                    return (false, Vector2.zero);
                }

                x = -lineEqn1[2] / lineEqn1[0];
                y = -(lineEqn2[2] + lineEqn2[0] * x) / lineEqn2[1];
            }

            // Horizontal line
            else if (lineEqn1[0] == 0)
            {
                // Parallel lines
                if (lineEqn2[0] == 0)
                {
                    return (false, Vector2.zero);
                }

                y = -lineEqn1[2] / lineEqn1[1];
                x = -(lineEqn2[2] + lineEqn2[1] * y) / lineEqn2[0];
            }

            // Slanted line
            else
            {
                // If second line is not vertical or horizontal, check for slope difference
                if (lineEqn2[0] != 0 && lineEqn2[1] != 0)
                {
                    float m1 = -lineEqn1[0] / lineEqn1[1];
                    float m2 = -lineEqn2[0] / lineEqn2[1];

                    // Parallel lines
                    if (Mathf.Abs(m1 - m2) < 0.01f) // Dangerous if the slope is rather large
                    {
                        return (false, Vector2.zero);
                    }
                }

                float bx = lineEqn1[1] * lineEqn2[2] - lineEqn1[2] * lineEqn2[1];
                float by = lineEqn1[0] * lineEqn2[1] - lineEqn1[1] * lineEqn2[0];

                x = bx / by;
                y = -(lineEqn1[2] + lineEqn1[0] * x) / lineEqn1[1];
            }

            return (true, new Vector2(x, y));
        }

        /// <summary>
        /// Returns S + ((P - S)·d / d·d) d for a point S on the line and a direction d. It reads -c
        /// as the x or y intercept, which holds for Eqn's form: a = 1 on vertical lines and b = 1
        /// otherwise. For a sloped line, d is (1, m) and S is (0, -c).
        /// </summary>
        private static Vector2 GetOthrogonalProjectionOf2DPointOnLine(Vector2 point, float[] lineEqn)
        {
            Vector2 lineDir;
            Vector2 lineS;

            if (lineEqn[1] == 0)
            {
                lineDir = new Vector2(0, 1);
                lineS = new Vector2(-lineEqn[2], 0);
            }
            else if (lineEqn[0] == 0)
            {
                lineDir = new Vector2(1, 0);
                lineS = new Vector2(0, -lineEqn[2]);
            }
            else
            {
                lineDir = new Vector2(1, -lineEqn[0] / lineEqn[1]);
                lineS = new Vector2(0, -lineEqn[2]);
            }

            Vector2 projection = Vector2.Dot(point - lineS, lineDir) / Vector2.Dot(lineDir, lineDir) * lineDir + lineS;
            return projection;
        }
        #endregion
    }
}
