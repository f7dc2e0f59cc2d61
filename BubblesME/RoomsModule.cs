/*
 * Finds closed rooms in a graph of wall ends whose connections are walls. A breadth-first search
 * builds a child-to-parent spanning forest and collects non-tree edges as loop edges, and each
 * loop edge seeds one room slot. CreateRooms climbs parent links from both ends of a loop edge
 * until the two chains meet or touch an existing room, then joins them into a ring.
 * SearchAndSegment then replaces overlapping rooms with smaller ones. A shared map from wall-end
 * id to room indices links these steps and must be updated whenever a room is stored or replaced.
 */
using System.Collections.Generic;
using System.Linq;
using Bubbles_ME;
using static Bubbles_ME.RoomsUtils;
using Bubbles_ME_Data;
using UnityEngine;


public static class RoomsModule
{
    /// <summary>
    /// Runs the room checking algorithm on the loaded furnishings in the current level
    /// </summary>
    /// <param name="wallEndsDict"></param>
    /// <returns></returns>
    public static Room[] GetClosedSpaces(ref Dictionary<string, WallEnd> wallEndsDict)
    {
        // Init the room data
        MEData.ResetRoomData();

        // Set up and run the custom Bread First Search (BFS)
        ( List<string[]> LoopPts, Dictionary<string, string> Parents ) = RunCustomBFS(wallEndsDict);


        // Assign colors to the wallends to each room's wall ends (used to clear a room)
            // assigning random color for separate rooms.
        var rand   = new System.Random();
        // Each channel falls in [0.5, 1.0), for example NextDouble 0.4 gives 0.7, so room tints
        // stay light.
        var random = new System.Func<float>(() => (float)(rand.NextDouble() * 0.5) + 0.5f );
        foreach (var loop in LoopPts)
        {
            var color = new Color(random(), random(), random());
            // Only the two ends of each loop edge are tinted; an end shared by several loops keeps
            // the color written last.
            wallEndsDict[loop[0]].color = color;
            wallEndsDict[loop[1]].color = color;
        }


        // Create the rooms and return
        return CreateRooms(LoopPts, Parents, wallEndsDict);
    }

    /// <summary>
    /// With symmetric connections, the loop edge count equals walls minus wall ends plus connected
    /// groups. A square of 4 ends and 4 walls gives 1, and a rectangle split by one inner wall (6
    /// ends, 7 walls) gives 2, one per room.
    /// </summary>
    private static ( List<string[]> LoopPts, Dictionary<string, string> Parents ) RunCustomBFS(Dictionary<string, WallEnd> wallEndsDict)
    {
        // Roots have no entry, which is how CreateRooms knows a chain has reached the top of its
        // tree.
        Dictionary<string, string> parents  = new Dictionary<string, string>();  // Child as key, Parent as Value
        List<string>               visited  = new List<string>();
        Queue<string>              queue    = new Queue<string>();
        List<string[]>             LoopPts  = new List<string[]>();

        string curr_walend_id   = "",
               curr_conn_id     = "";

        // Restarting from each unvisited key gives every disconnected group of walls its own tree.
        foreach (string key in wallEndsDict.Keys)
        {
            if(visited.Contains(key)) continue;

            queue.Enqueue(key);
            while (queue.Count > 0)
            {
                curr_walend_id = queue.Dequeue();
                if (visited.Contains(curr_walend_id)) continue;

                visited.Add(curr_walend_id);

                // Isolated wall ends are marked visited but add nothing.
                if (wallEndsDict[curr_walend_id].ConnectionCount == 0) continue;

                foreach(string conn in wallEndsDict[curr_walend_id].GetConnectedWallEndIds())
                {
                    curr_conn_id = conn;
                    if (visited.Contains(curr_conn_id))
                    {
                        // A visited neighbor other than the parent closes a cycle, so the pair is
                        // a non-tree edge, stored as (later-visited end, earlier-visited end).
                        if(curr_conn_id != parents[curr_walend_id])
                        {
                            string[] tempConn = {curr_walend_id, curr_conn_id};
                            LoopPts.Add(tempConn);
                        }
                    } else
                    {
                        // A neighbor already waiting in the queue is skipped here; their shared
                        // wall is recorded as a loop edge when the later of the two is dequeued.
                        if (!queue.Contains(curr_conn_id))
                        {
                            queue.Enqueue(curr_conn_id);
                            // The first node to discover a neighbor becomes its parent, giving
                            // every node a fewest-hops path to its root.
                            parents.Add(curr_conn_id, curr_walend_id);
                        }
                    }
                }
            }
        }
        return (LoopPts, parents);
    }

    /// <summary>
    /// Reverse traversal algorithm.
    /// </summary>
    /// <param name="LoopPts"></param>
    /// <param name="Parents"></param>
    /// <param name="wallEndsDict"></param>
    /// <returns></returns>
    private static Room[] CreateRooms(
            List<string[]>             LoopPts, 
            Dictionary<string, string> Parents, 
            Dictionary<string, WallEnd> wallEndsDict
        )
    {
        // One slot per loop edge. Room_Idx advances only when a room is stored, so a failed loop
        // leaves its slot to the next one, and unfilled slots stay null.
        Room[] Rooms = new Room[LoopPts.Count];
        int Room_Idx = 0;
        // Rooms built or merged while handling the current loop edge; they are passed as a
        // blacklist so the chains do not match them again.
        List<int> Connected_Rooms = new List<int>();
        // Kept in step with Rooms by AddRoomRef and ReplaceRoom.
        Dictionary<string, List<int>> Ref = new Dictionary<string, List<int>>();    //Key : Pole_id -> Rooms Index in 'Rooms'

        foreach (string[] start in LoopPts)
        {
            // Both chains start at the loop edge's ends and climb one parent per pass; joined
            // through the loop edge, they form a ring.
            var SearchChain = new List<string>() { start[0] };
            var LoopChain   = new List<string>() { start[1] };
            Connected_Rooms.Clear();

            bool C1_Done = false, C2_Done = false;
            while (true)
            {
                string CurrPt1 = SearchChain[SearchChain.Count-1];  // lastPoint 
                string CurrPt2 = LoopChain[LoopChain.Count-1];

                // Case 1: Loop CLOSED -> can form a room
                if (LoopChain.Contains(CurrPt1))
                {
                    int index = LoopChain.IndexOf(CurrPt1);
                    // Take a square A-B-C-D rooted at A with loop edge (C, D). SearchChain grows
                    // C,B,A and LoopChain grows D,A. A is found at index 1 of LoopChain, so the
                    // prefix [D] is kept and the room becomes C,B,A,D.
                    var tempChain = LoopChain.GetRange(0,index);

                    CreateAndOptimizeRoom(SearchChain, tempChain, ref Room_Idx, ref Rooms, ref Ref, LoopPts, ref Connected_Rooms, wallEndsDict);
                    break;
                }

                // Mirror case. The roles swap, so the chain whose tip is the meeting point goes
                // first and the other chain's prefix is appended reversed.
                if (SearchChain.Contains(CurrPt2))
                {
                    int index = SearchChain.IndexOf(CurrPt2);
                    var tempChain = SearchChain.GetRange(0, index);

                    CreateAndOptimizeRoom(LoopChain, tempChain, ref Room_Idx, ref Rooms, ref Ref, LoopPts, ref Connected_Rooms, wallEndsDict);
                    break;
                }

                // Case 2 : Found an existing room
                int[] Rooms_Found = GetAnyConnectedRoom(CurrPt1, CurrPt2, in Ref, Connected_Rooms);

                // Both tips lie on a room not yet used for this loop edge, so the new room can
                // reuse that room's wall between them instead of climbing further.
                if (Rooms_Found != null && Rooms_Found.Length != 0)
                {
                    int Conn_Room_ID = Rooms_Found[0];
                    List<string> Conn_Pole = Rooms[Conn_Room_ID].GetRoomPoles();
                    
                    (string PtMatch1, string PtMatch2) = CleanMatchingPoints(ref SearchChain, ref LoopChain, Conn_Pole, inplace: true);

                    // The chains were trimmed back to where they first touch that room. The
                    // shorter way round the room, running from PtMatch1 to PtMatch2, is spliced in
                    // so the ring stays in order.
                    List<string> ShortestConnection = GetShortestConnectionInChain(Conn_Pole, PtMatch1, PtMatch2);

                    SearchChain.AddRange(ShortestConnection);

                    CreateAndOptimizeRoom(SearchChain, LoopChain, ref Room_Idx, ref Rooms, ref Ref, LoopPts, ref Connected_Rooms, wallEndsDict);
                    break;
                }

                //Case 3 : Couldn't Find Another Connetion, what should have been the best connection
                if (C1_Done && C2_Done)
                {
                    // Both chains reached a root without meeting, so no room is stored for this
                    // loop edge.
                    Debug.LogError("[Rooms Module] Chain 1 & 2 are done but, the connection couldn't be found.");
                    break;
                }

                // A chain that has reached its root stops while the other keeps climbing, so
                // chains of unequal depth can still meet.
                if (Parents.ContainsKey(CurrPt1)) {
                    SearchChain.Add(Parents[CurrPt1]);
                } else C1_Done = true;
                
                if (Parents.ContainsKey(CurrPt2)) {
                    LoopChain.Add(Parents[CurrPt2]);
                } else C2_Done = true;
                
            }
        }
        return Rooms;
    }


    // ==========================================================================================
    // UTILS FOR CREATEROOMS
    // ==========================================================================================
    private static void AddRoomRef(Dictionary<string, List<int>> RoomRef, string Pole_id, int room_id) {
        // Keeps each pole's room list free of duplicates and creates the list on first use.
        if (RoomRef.ContainsKey(Pole_id))
        {
            if (!RoomRef[Pole_id].Contains(room_id))
                    RoomRef[Pole_id].Add(room_id);
        } else
        {
            List<int> RoomList = new List<int>();
            RoomList.Add(room_id);
            RoomRef.Add(Pole_id, RoomList);
        }
    }
    private static int[] GetAnyConnectedRoom(string CurrPt1, string CurrPt2, in Dictionary<string, List<int>> RoomRef, in List<int> RoomBlackList) {
        // Returns rooms that contain both points, minus blacklisted ones. For example, lists [0,2]
        // and [2,3] with blacklist [0] give [2]. Returns null when either point has no rooms or
        // nothing remains.
        if (RoomRef.ContainsKey(CurrPt1) && RoomRef.ContainsKey(CurrPt2))
        {
            var Room1 = RoomRef[CurrPt1];
            var Room2 = RoomRef[CurrPt2];
            var common = Room1.Intersect(Room2);
            common = common.Except(RoomBlackList);

            if (common.Count() != 0)
            {
                return common.ToArray();
            }
        }
        return null;
    }

    /// <summary>
    /// Creates a room and assigns it. It also updates the reference list of rooms, and such.
    /// Will also check for even smaller rooms
    /// </summary>
    /// <param name="searchChain"></param>
    /// <param name="loopChain"></param>
    /// <param name="roomIdx"></param>
    /// <param name="rooms"></param>
    /// <param name="RoomRef"></param>
    /// <param name="LoopPts"></param>
    /// <param name="Connected_Rooms"></param>
    private static void CreateAndOptimizeRoom(List<string> searchChain, List<string> loopChain, ref int roomIdx, ref Room[] rooms, ref Dictionary<string, List<int>> RoomRef, List<string[]> LoopPts, ref List<int> Connected_Rooms, Dictionary<string, WallEnd> wallEndsDict)
    {
        // The ring is searchChain up to the meeting area followed by loopChain backwards to its
        // loop edge end, and the loop edge itself closes it.
        List<string> reversedLoopChain = new List<string>(loopChain);
        reversedLoopChain.Reverse();

        List<string> tempChain = new List<string>(searchChain);
        tempChain.AddRange(reversedLoopChain);

        // An empty title makes CreateNewRoom draw a fresh name.
        rooms[roomIdx] = CreateNewRoom(in tempChain, in wallEndsDict, ""); ;
        
        foreach(string wallend in tempChain)
        {
            AddRoomRef(RoomRef, wallend, roomIdx);
        }
        // Added before SearchAndSegment so the new room never matches itself as a neighbor.
        Connected_Rooms.Add(roomIdx);

        SearchAndSegment(roomIdx, ref Connected_Rooms, ref RoomRef, ref rooms, LoopPts, wallEndsDict);
        
        // Incremented last because SearchAndSegment works on the room at the current index.
        roomIdx++;
    }

    /// <summary>
    /// This method removes any intersecting points between two chains with the roomChain.
    /// </summary>
    /// <param name="chain1"></param>
    /// <param name="chain2"></param>
    /// <param name="roomChain"></param>
    /// <returns></returns>
    private static (string PtMatch1, string PtMatch2) CleanMatchingPoints(ref List<string> chain1, ref List<string> chain2, List<string> roomChain, bool inplace=false) {
        // init values
        //==================//
        string PtMatch1 = "",
               PtMatch2 = "";

        // The copies let trimming read the original lists while removing items from the copies.
        List<string> Chain1Clean = new List<string>(chain1);
        List<string> Chain2Clean = new List<string>(chain2);
        //=======================//
        

        // remove the matching endings
        for (int i = chain1.Count-1; i > -1; --i) {
            // Strips only the unbroken run of trailing points that lie on the room, and PtMatch
            // ends as the earliest point of that run. For example, [C,B,A] with A and B on the
            // room becomes [C] with PtMatch1 B.
            if(!roomChain.Contains(chain1[i])) break;

            PtMatch1 = chain1[i];
            Chain1Clean.RemoveAt(i);
        }

        for (int i = chain2.Count-1; i > -1; --i) {
            if(!roomChain.Contains(chain2[i])) break;

            PtMatch2 = chain2[i];
            Chain2Clean.RemoveAt(i);
        }

        // When a tail is not on the room, its match stays empty; the error is logged and execution
        // continues.
        if (string.IsNullOrEmpty(PtMatch1) || string.IsNullOrEmpty(PtMatch2))
        {
            Debug.LogError($"[RoomsModule] Given chains do not have any matching points in the room chain");
        }
        
        if (inplace)
        {
            // Clear and AddRange change the caller's own list objects, so CreateRooms sees the
            // trimmed chains.
            chain1.Clear();
            chain1.AddRange(Chain1Clean);
            chain2.Clear();
            chain2.AddRange(Chain2Clean);
        }
        

        return (PtMatch1, PtMatch2);
    }

    /// <summary>
    /// This method returns the shortest path betwwen two end points.
    /// </summary>
    /// <param name="chain"></param>
    /// <param name="end1"></param>
    /// <param name="end2"></param>
    /// <returns>returns list of wallend ids that are the shortest path between the end points</returns>
    private static List<string> GetShortestConnectionInChain(List<string> chain, string end1, string end2)
    {
        int startIdx= chain.IndexOf(end1);
        int endIdx  = chain.IndexOf(end2);

        // Reversing the passed list in place puts end1 before end2, and the indices are mirrored;
        // for example, in 6 items index 4 becomes 1.
        if (startIdx > endIdx) {
            chain.Reverse();
            startIdx = chain.Count - startIdx - 1;
            endIdx   = chain.Count - endIdx   - 1;
        }

        int option1_count = ( endIdx - startIdx ) + 1;
        // The way round the ring shares both ends with the direct slice, hence +2. A ring of 6
        // with ends at 1 and 4 gives 4 and 4.
        int option2_count = chain.Count - option1_count + 2;

        // Option 1:: uses the search chain of the chain.
        if(option1_count < option2_count)
        {
            // The direct slice wins only when strictly shorter; a tie goes the other way round.
            return chain.GetRange(startIdx, option1_count);
        }
        else
        {
            // Option 2:: Goes the other way around the chain
            var searchChain  = chain.GetRange(0, startIdx+1);
            // Option 2 walks from end1 down to index 0, wraps to the last item and comes back to
            // end2. For the ring above, [P1,P0] is followed by [P5,P4], so the result still starts
            // at end1.
            var reversedLoop = chain.GetRange(endIdx, chain.Count - endIdx);

            searchChain.Reverse();
            reversedLoop.Reverse();

            searchChain.AddRange(reversedLoop);
            return searchChain;
        }

    }

    /// <summary>
    /// Searches and connects walls of rooms that may have not been connected from the first X / Y attempt
    /// </summary>
    /// <param name="Curr_Room"></param>
    /// <param name="Connected_Rooms"></param>
    /// <param name="RoomRef"></param>
    /// <param name="rooms"></param>
    /// <param name="LoopPts"></param>
    private static void SearchAndSegment(int Curr_Room, ref List<int> Connected_Rooms, ref Dictionary<string, List<int>> RoomRef, ref Room[] rooms, List<string[]> LoopPts, Dictionary<string, WallEnd> wallEndsDict) {
        // Each pass links the current room to one more neighbor and blacklists it, so the loop
        // runs at most once per room. Poles are re-read each pass because SegmentRooms may have
        // replaced the current room.
        while(true) {
            List<string> room_pole = rooms[Curr_Room].GetRoomPoles();
            string firstPole = "";
            string secPole = "";
            int foundRoomIdx = -1;

            // Picks the first pair of the room's poles, in list order, that another
            // non-blacklisted room also contains.
            for (int i = 0; i < room_pole.Count; i++)
            {
                firstPole = room_pole[i];
                
                for (int j = i+1; j < room_pole.Count; j++)
                {
                    secPole = room_pole[j];

                    int[] indexes = GetAnyConnectedRoom(firstPole, secPole, in RoomRef, in Connected_Rooms);
                    if (indexes != null && indexes.Length != 0)
                    {
                        foundRoomIdx = indexes[0];
                        break;
                    }
                }

                if(foundRoomIdx != -1) break;
            }

            if(foundRoomIdx == -1) break;

            int  fp_index        = room_pole.IndexOf(firstPole),
                 sp_index        = room_pole.IndexOf(secPole);
            List<string> minConn = null;
            if ( fp_index == -1 
              || sp_index == -1) {
                Debug.LogError("Connection points were found, but the TempChain does not have them");
                return;
            }

            // The shared stretch is the inclusive slice between the two poles in list order;
            // downstream only its first and last entries are used.
            if (fp_index < sp_index) {
                minConn = room_pole.GetRange(fp_index, (sp_index - fp_index) + 1);
            } else {
                minConn = room_pole.GetRange(sp_index, (fp_index - sp_index) + 1);
            }

            SegmentRooms(foundRoomIdx, Curr_Room, minConn, ref RoomRef, ref rooms, LoopPts, wallEndsDict);
            // Blacklisting the found room makes the next pass look for a different neighbor.
            Connected_Rooms.Add(foundRoomIdx);
        }
    }

    /// <summary>
    /// Segments the rooms based on their intersection. Creates newer smaller rooms 
    /// that makes more sense, and replaces old for the new.
    /// </summary>
    /// <param name="Conn_Room"></param>
    /// <param name="Curr_Room"></param>
    /// <param name="unionChain"></param>
    /// <param name="RoomRef"></param>
    /// <param name="rooms"></param>
    /// <param name="LoopPts"></param>
    private static void SegmentRooms(
            int Conn_Room,
            int Curr_Room,
            in List<string> unionChain,
            ref Dictionary<string, List<int>> RoomRef,
            ref Room[] rooms,
            in List<string[]> LoopPts,
            Dictionary<string, WallEnd> wallEndsDict
        ) {
        
        int      currRoomId   = Curr_Room;
        int      connRoomId   = Conn_Room;
        Room     currRoomInfo = rooms[currRoomId];
        Room     connRoomInfo = rooms[connRoomId];
        // Reads the loop edge at the same index as each room, to tell which room a candidate ring
        // still belongs to.
        string[] currBaseA    = LoopPts[currRoomId];
        string[] connBaseA    = LoopPts[connRoomId];

        List<string> CurrRoomChain = currRoomInfo.GetRoomPoles();
        List<string> ConnRoomChain = connRoomInfo.GetRoomPoles();

        // Ends of the shared stretch, where both rings are cut and rejoined.
        string point1 = unionChain.First(),
               point2 = unionChain.Last();


        // creating a new chain
        // for now, basically it's biased in favor of the new chain being built
        //  Basically, it's the old one, but chopped up
        List<string> tempChain = GetCombinedRoomPoles(CurrRoomChain, ConnRoomChain, point1, point2);
        
        // Remove left overs
        List<string> cleanedTempChain = RemoveCollapsedRoomLeftovers(tempChain, currBaseA);
        // A null here also covers GetCombinedRoomPoles finding no usable ring, since
        // RemoveCollapsedRoomLeftovers passes null through.
        if (cleanedTempChain == null)
        {
            Debug.LogWarning("[RoomsModule] Problem with removing collapsed leftover poles. Skipping this room.");
            return;
        }

        // allows a flexible approach, but prioritizes the intended chain
        bool isCurrChain = 
                tempChain.Contains(currBaseA[0]) && tempChain.Contains(currBaseA[1]);
        // Both flags test the uncleaned chain: a candidate counts for a room only if it still
        // holds both ends of that room's loop edge.
        bool isConnChain = 
                tempChain.Contains(connBaseA[0]) && tempChain.Contains(connBaseA[1]);


        // create the room
        Room newRoomInfo = CreateNewRoom(in cleanedTempChain, in wallEndsDict);
        float areaCurrRoom = currRoomInfo.GetRoomAreaInMeters();
        float areaConnRoom = connRoomInfo.GetRoomAreaInMeters();
        float areaNewRoom  = newRoomInfo.GetRoomAreaInMeters();


        // A candidate tied to neither loop edge is dropped. Otherwise it replaces the current room
        // if smaller than it, or else the connected room if smaller than that, so rooms only
        // shrink.
        if(!isCurrChain && !isConnChain) {
            return;
        }
        else if (areaCurrRoom > areaNewRoom) {
            ReplaceRoom(currRoomId, newRoomInfo, ref rooms, ref RoomRef);
        }
        else if (areaConnRoom > areaNewRoom) {
            ReplaceRoom(connRoomId, newRoomInfo, ref rooms, ref RoomRef);
        }
        
    }




    private static void ReplaceRoom(int oldRoomIdx, Room newRoom, ref Room[] rooms, ref Dictionary<string, List<int>> RoomRef) {
        // Drops the old index from each old pole before adding it for the new poles, so Ref does
        // not point a pole at a room that no longer contains it.
        foreach(string poleId in rooms[oldRoomIdx].GetRoomPoles())
        {
            if(RoomRef.ContainsKey(poleId))
            {
                RoomRef[poleId].Remove(oldRoomIdx);
            }
        }

        rooms[oldRoomIdx] = newRoom;
        foreach(string poleId in rooms[oldRoomIdx].GetRoomPoles())
        {
            AddRoomRef(RoomRef, poleId, oldRoomIdx);
        }      
    }
    

    private static List<string> RemoveCollapsedRoomLeftovers(List<string> chain, string[] baseAPts) {
        // In the case where the walls did no build correctly...
        // lets just see what stays and what just doesn't make sense.

        if(chain == null) return null;
        // At pass i, cleanedChain is the suffix after position i; listCopy is what remains once a
        // doubled-back stretch is cut out.
        var cleanedChain = new List<string>(chain);
        var listCopy     = new List<string>(chain);

        for(int i = 0; i < chain.Count; ++i) {
            string curr = chain[i];
            cleanedChain.RemoveAt(0);

            // Only the first pole that appears twice is handled. In [A,B,C,B,D] the leftover at B
            // is [C,B], and cutting it leaves [A,B,D]. The part holding both loop edge ends is
            // kept, the main part first, else null.
            if(cleanedChain.Contains(curr)) {
                int matching_idx = cleanedChain.IndexOf(curr);
                var leftover     = cleanedChain.GetRange(0, matching_idx+1);

                listCopy.RemoveRange(i + 1, leftover.Count);

                if (listCopy.Contains(baseAPts[0]) && listCopy.Contains(baseAPts[1]))
                    return listCopy;
                if (leftover.Contains(baseAPts[0]) && leftover.Contains(baseAPts[1]))
                    return leftover;
                return null;
            }
        }

        // With no repeated pole, the chain is returned unchanged.
        return chain;
    }

    private static List<string> GetCombinedRoomPoles(List<string> aChain, List<string> bChain, string intersectingEnd1, string intersectingEnd2) {
#region First Version of FusionChainRoom
        // Identical ends give no stretch to split on.
        if (intersectingEnd1 == intersectingEnd2)
        {
            return null;
        }

        List<string>[] aPtChainSplit = SplitChainAtSpecificEnds(aChain, intersectingEnd1, intersectingEnd2);
        List<string>[] bPtChainSplit = SplitChainAtSpecificEnds(bChain, intersectingEnd1, intersectingEnd2);

        // * The chain at vertices:: can be 0 if they happen to neighboring bordering walls

        if (aPtChainSplit == null || bPtChainSplit == null)
            return null;

        // Tries pairs made of one piece from each room; every piece runs from end1's side toward
        // end2's and excludes both ends.
        foreach (var aChainSplit in aPtChainSplit)
        {
            foreach (var bChainSplit in bPtChainSplit)
            {
                // Pairs with fewer than three points between them are skipped.
                if(aChainSplit.Count + bChainSplit.Count < 3) 
                {
                    continue;
                }
                // Pieces with the same poles describe the same path.
                if(ComparePoleList(aChainSplit, bChainSplit)) 
                {
                    continue;
                }

                List<string> currPiece = new List<string>(aChainSplit);
                List<string> connPiece = new List<string>(bChainSplit);
                // The ring is end1, the aChain piece, end2, then the bChain piece backwards toward
                // end1.
                currPiece.Insert(0, intersectingEnd1);
                connPiece.Reverse();
                connPiece.Insert(0, intersectingEnd2);

                List<string> FusionChain = new List<string>();
                FusionChain.AddRange(currPiece);
                FusionChain.AddRange(connPiece);

                // Check if the fusion chain is the same as previous chain
                if(ComparePoleList(FusionChain, aChain) || ComparePoleList(FusionChain, bChain))
                {
                    continue;
                }

                // The first ring that passes every check is used.
                return FusionChain;
            }
        }
        
        return null;
        #endregion
    }

    private static List<string>[] SplitChainAtSpecificEnds(List<string> chain, string end1, string end2)
    {
        // Chains with fewer than two poles cannot be split.
        if (chain.Count < 2)
        {
            return null;
        }
        
        List<string> tempChain = new List<string>(chain);
        int Pt1Idx = tempChain.IndexOf(end1),
            Pt2Idx = tempChain.IndexOf(end2);

        if (Pt1Idx > Pt2Idx) {
            tempChain.Reverse();
            Pt1Idx = tempChain.Count - Pt1Idx - 1;
            Pt2Idx = tempChain.Count - Pt2Idx - 1;
        }

        // Find points that neighbors the intersection
        int     Interval           = Pt2Idx - Pt1Idx - 1;

        List<string> searchChain = new List<string>();
        if (Pt1Idx != 0) {
            searchChain = tempChain.GetRange(0, Pt1Idx);
        }

        // branch is the stretch strictly between the ends. lastLoop runs from before end1 back to
        // the start, wraps to the end and comes back to just after end2. For example, [P,Q,R,S,T]
        // split at Q and S gives [R] and [P,T].
        List<string> branch      = tempChain.GetRange(Pt1Idx + 1, Interval);
        List<string> loopChain = new List<string>();

        if (Pt2Idx != tempChain.Count-1) {
            loopChain       = tempChain.GetRange(Pt2Idx + 1, tempChain.Count - Pt2Idx - 1);
        }
        
        searchChain.Reverse();
        loopChain.Reverse();
        List<string> lastLoop = new List<string>();
        lastLoop.AddRange(searchChain);
        lastLoop.AddRange(loopChain);

        List<string>[] spltPts = new List<string>[] { branch, lastLoop };

        return spltPts;
    }

    private static Room CreateNewRoom(in List<string> wallEndIds, in Dictionary<string, WallEnd> wallEndsDict, string title="")
    {
        // A null or empty title gets a new generated name.
        if (string.IsNullOrEmpty(title))
            title = MEData.GetNewRoomName();

        List<WallEnd> wallEnds = new List<WallEnd>();
        foreach(var id in wallEndIds)
        {
            // Border order follows the chain; the dictionary indexer throws for an id it lacks.
            wallEnds.Add(wallEndsDict[id]);
        }

        Room newRoom = new Room
        {
            DebugTitle = title,

            // Border Wall Ends
            BorderWallEnds = wallEnds
        };

        return newRoom;
    }

    public static bool ComparePoleList(List<string> list1, List<string> list2)
    {
        // Order is ignored: lists match when their counts are equal and every item of list1 is in
        // list2. A null list1 never matches.
        if ((object.Equals(list1, null)) || (list1.Count != list2.Count))
            return false;
        
        foreach (var item in list1)
        {
            if(!list2.Contains(item)) {
                return false;
            }
        }

        return true;
    }
}
