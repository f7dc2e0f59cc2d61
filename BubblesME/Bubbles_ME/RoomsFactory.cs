using System.Collections.Generic;
using RestIntegration;
using Bubbles_ME_Data;
using Bubbles_ME_UI;
using Estimates;
using DraraVel;
using DraraVel.Eventing;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using NodeModel = RestIntegration.NodeModel;

namespace Bubbles_ME
{
    public class RoomsFactory : MyMonoBehaviour
    {
        #region Public Variables
        public Transform RoomsParent;

        public static bool Quitting { get; private set; }
        public enum RoomType
        {
            Unspecified,
            Kitchen,
            Dining_Room,
            Pantry,
            Family_or_Living_Room,
            Bathroom,
            Bedroom,
            Office,
            Closet,
            Laundry_Room,
            Garage,
            Utility_Room,
            Other
        }
        #endregion

        #region Private Variables
        [SerializeField]
        private GameObject RoomObjPrefab;
        [SerializeField]
        private RoomDetails RoomSettings;

        public const string DefaultRoomName = "Room";
        private List<RoomController> CurrRoomsList = null;
        private static readonly object Lock = new object();
        private Dictionary<string, RoomsUtils.Wall> CurrWallsDict = null;
        private Dictionary<string, RoomsUtils.WallEnd> CurrWallEndsDict = null;
        
        // async task for walls ends data update
        private Task<(Dictionary<string, RoomsUtils.Wall>, Dictionary<string, RoomsUtils.WallEnd>)> UpdateTask = null;
        // single CancellationTokenSource for wall end data for interruption
        private CancellationTokenSource AsyncCancellationTokenSource = null;
        
        private static RoomsFactory instance;
        private bool WallsMoved = true; //set as true so that rooms can be calculated/updated the first time the user shows rooms
        private bool showingRooms;
        #endregion

        #region Properties
        public static RoomsFactory Instance
        {
            get
            {
                // Returns null during shutdown, so a call made late does not create a new
                // GameObject while the scene is being torn down.
                if (Quitting)
                {
                    Debug.LogWarning($"[{nameof(RoomsFactory)}<{typeof(MonoBehaviour)}>] " +
                        $"Instance will not be returned because the application is quitting.");

                    return null;
                }

                // Lock the thread to prevent concurrency
                lock (Lock)
                {
                    // Check if instance exists
                    if (instance != null)
                    {
                        return instance;
                    }

                    // Check if instance exists in the scene
                    RoomsFactory[] roomsFactories = FindObjectsOfType<RoomsFactory>();
                    int amount = roomsFactories.Length;
                    if (amount > 0)
                    {
                        if (amount != 1)
                        {
                            Debug.LogWarning($"[{nameof(RoomsFactory)}<{typeof(MonoBehaviour)}>] " +
                                $"There should never be more than one {nameof(RoomsFactory)} of type {typeof(MonoBehaviour)} in the scene, " +
                                $"but {amount} were found. " +
                                $"The first instance found will be used, and all others will be destroyed.");

                            // Only the extra RoomsFactory components are destroyed; their
                            // GameObjects remain.
                            for (int i = 1; i < roomsFactories.Length; i++)
                            {
                                Destroy(roomsFactories[i]);
                            }
                        }

                        return instance = roomsFactories[0];
                    }

                    // Create new singleton
                    Debug.Log($"[{nameof(RoomsFactory)}<{typeof(MonoBehaviour)}>] " +
                        $"An instance is needed in the scene and no existing instances were found, so a new instance will be created.");

                    // Created only when no instance is cached and none exists in the scene.
                    return instance = new GameObject(nameof(RoomsFactory)).AddComponent<RoomsFactory>();
                }
            }
        }
        #endregion

        #region Private Functions

        #region Callbacks
        private void OnApplicationQuit()
        {
            Quitting = true;
        }

        // Make sure to always have this in mind:
        //"Awake" is called when the script instance is being loaded and due to this, methods should never be called on
        //other Awake functions as it cannot be guaranteed that the other script instance has already awakened or not.
        //OnEnable is the recommended space to make references across scripts, unless we are sure nothing will execute in Awake before it.
        private void OnEnable()
        {
            // Re-enabling clears the flag set by OnDisable or OnApplicationQuit, so Instance works
            // again.
            Quitting = false;

            AddMessageListener(UpdateRoomCardOnScale, "RoomFactoryUpdateRoomCardOnScale");
            AddMessageListener(OnNodeDeleted, "NodeDeleted", "", "NodeSync");
        }

        private void OnNodeDeleted(string eventFilter, params object[] p)
        {
            NodeModel node = p.ParseParam<NodeModel>(0);
            // Only deleted wall nodes invalidate the rooms; other node types are ignored.
            if (node != null && node.PrefabName == "Wall")
            {
                Instance.WallsUpdated();
            }
        }

        private void OnDisable()
        {
            // Disabling counts as quitting, so Instance returns null until OnEnable runs again.
            Quitting = true;
        }

        protected override void OnDestroy()
        {
            // stop async functions from running
            if (AsyncCancellationTokenSource != null)
            {
                // Stops any wall-end generation that is still running, so its results are not
                // applied after this object is destroyed.
                AsyncCancellationTokenSource.Cancel();
            }
            
            aja.Destroy();
            base.OnDestroy();
            Quitting = true;
        }
        #endregion
        #endregion

        #region Public Functions
        public void WallsUpdated()
        {
            // Marks the room data as stale and cancels any running generation, then hides rooms.
            // They are rebuilt on the next ShowRooms(true).
            WallsMoved = true;
            // stop async functions from running
            if (AsyncCancellationTokenSource != null)
            {
                AsyncCancellationTokenSource.Cancel();
            }
            // If rooms are already hidden, this call returns at once and only the stale flag and
            // cancellation take effect.
            ShowRooms(/*status=*/false, /*showUI=*/true);
        }
        public async void ShowRooms(bool status, bool showUI = true)
        {
            // Asking for the state already shown does nothing, including the UI refresh below.
            if (status == this.showingRooms)
            {
                return;
            }

            // Rooms are recomputed when walls changed and rooms are being shown, or whenever
            // either dictionary is missing or empty. In that case hiding rooms can also trigger an
            // update.
            if (((WallsMoved && status) || CurrWallEndsDict == null || CurrWallsDict == null || 
                 CurrWallEndsDict.Count == 0 || CurrWallsDict.Count == 0))
            {
                // added catch for task interruption from too many consecutive door/window creations
                try
                {
                    await UpdateRooms();
                }
                catch (OperationCanceledException)
                {
                    Debug.LogWarning("Rooms update task cancelled.");
                    // On cancellation, showingRooms and the meshes stay as they were, so a later
                    // call with the same status is not skipped.
                    return;
                }
                catch (Exception e)
                {
                    throw e; // re-raise exception
                }
            }

            // This is set only after the update finishes, so room objects created during the
            // update are activated with the previous visibility and then switched by
            // EnableAllRoomMeshes.
            this.showingRooms = status;

            EnableAllRoomMeshes(status);
            if (showUI)
            {
                ShowRoomDetails(status);
            }
            UIManager.Instance.ForceSetRoomsToggle(status);
            
            // used for updating measurements card and title when ShowRooms button
            // is clicked, before or after Rooms are generated.
            if (status == false)
            {
                EstimateData.ClearSelectedRoom();
                SendMessage("PropertiesUpdate");
            }
            else if (status && MEData.CurrentRoomNodeController == null)
            {
                EstimateData.SetNoRoomDetected(true);
                SendMessage("PropertiesUpdate");
            }
        }

        public async Task UpdateRooms(float mergeDetectionRadius = 0.1524f, int maxUpdates = 10)
        {
            if (!WallsMoved)
            {
                return;
            }
            // disable user input during update
            UIManager.Instance.ForceRoomsToggleInteraction(false);
            UIManager.Instance.ForceSetRoomsToggle(false);
            UIManager.Instance.ForceDesignBoardButtonInteraction(false);
            
            UIManager.Instance.SetRoomsProgressBar(true, 0.05f);
            UIManager.Instance.ActivateDesignBoardSyncIcon(true);

            try
            {
                // entering section using async functions
                // initiate the CancellationTokenSource just before async functions get called
                // updates progress bar from async function
                IProgress<float> progress = new Progress<float>((float p) => { UIManager.Instance.SetRoomsProgressBar(true, 0.8f * (p)); });

                // start wall ends update data task
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // initiate task if called first or existing task completed
                if (UpdateTask == null || UpdateTask.IsCompleted || UpdateTask.IsCanceled)
                {
                    // A task that is still running is reused and awaited rather than started
                    // again, together with the token source that was created for it.
                    AsyncCancellationTokenSource = new CancellationTokenSource();
                    UpdateTask = RoomsUtils.GenerateWallEndsAsync(mergeDetectionRadius, maxUpdates, progress, AsyncCancellationTokenSource.Token); // generate dictionaries (do not await yet)
                }
                CancellationTokenSource tokenSource = AsyncCancellationTokenSource;
                
                try
                {
                    (Dictionary<string, RoomsUtils.Wall> walls, Dictionary<string, RoomsUtils.WallEnd> wallEnds) = await UpdateTask; // wait to generate dictionaries
                    CurrWallsDict = walls;
                    CurrWallEndsDict = wallEnds;
                }
                catch (Exception e)
                {
                    throw e; // re-raise exception
                }
                finally
                {
                    // The source is disposed and cleared on success, failure and cancellation
                    // alike. A later WallsUpdated therefore has nothing to cancel until the next
                    // update creates a new source.
                    if (AsyncCancellationTokenSource == tokenSource)
                    {
                        AsyncCancellationTokenSource = null;
                    }
                    tokenSource?.Dispose();
                }
                
                watch.Stop();
                Debug.Log($"GenerateWallEnds(): {watch.ElapsedMilliseconds} ms");
                
                // finding and creating rooms (done in a separate task to prevent UI blockers)
                List<RoomsUtils.Room> roomsList = await CreateAndFilterRoomsAsync(CurrWallsDict, CurrWallEndsDict);
                
                ////Create visual representation of the rooms from data
                CreateRoomObjects(ref roomsList);
                
                UIManager.Instance.SetRoomsProgressBar(true, 0.9f);
                
                RoomAssigner.UpdateAllAssetsWithRooms();
                
                UIManager.Instance.SetRoomsProgressBar(true, 0.99f);
                
                ////Update current room card from UI if exists
                UpdateRoomDetailsCard(ref roomsList);
                // This is cleared only after every step succeeds. If a step throws or is
                // cancelled, the flag stays set and the next ShowRooms(true) recomputes the rooms.
                WallsMoved = false;
            }
            finally
            {
               // reenable user input after update
                UIManager.Instance.ForceRoomsToggleInteraction(true);
                // showingRooms has not been changed yet by the calling ShowRooms, so the toggle
                // goes back to the state it had before the update.
                UIManager.Instance.ForceSetRoomsToggle(showingRooms);
                UIManager.Instance.ForceDesignBoardButtonInteraction(true);
                // hide progress bar and sync desing icons to initial state after task
                UIManager.Instance.SetRoomsProgressBar(false, 0.05f);
                UIManager.Instance.ActivateDesignBoardSyncIcon(false);
            }
        }
        
        // finds closed spaces in a background task and returns the rooms that do not have controllers yet
        private async Task<List<RoomsUtils.Room>> CreateAndFilterRoomsAsync(Dictionary<string, RoomsUtils.Wall> wallsDict,
            Dictionary<string, RoomsUtils.WallEnd> wallEndsDict)
        {
            if (CurrRoomsList == null)
            {
                CurrRoomsList = new List<RoomController>();
            }
            // GetClosedSpaces runs on the thread pool to keep the UI responsive. Border walls are
            // filled in after the await, before old rooms are filtered.
            RoomsUtils.Room[] results = await Task.Run(() => RoomsModule.GetClosedSpaces(ref wallEndsDict));
            foreach (var newRoom in results)
            {
                //this is where wall references are stored for the walls within the room!
                newRoom.UpdateBorderWalls(in wallsDict);
            }

            return FilterOldRooms(results);
        }

        // run on main thread
        private void CreateRoomObjects(ref List<RoomsUtils.Room> roomsList)
        {
            foreach (var room in roomsList)
            {
                // A room without border walls is logged and skipped, and no node is created for
                // it.
                if (room.BorderWalls.Count == 0)
                {
                    Debug.LogError("Room has zero walls: " + room.DebugTitle);
                    continue;
                }

                // create room node module from generated room
                NodeModel roomNode = NodeFactory.CreateLocalNode(NodeType.Room, DefaultRoomName, UserData.CurrentFloorNode.UuId, NodeType.Floor);
                roomNode.RoomData = room;
            
                CreateRoomObj(roomNode);
            }
        }

        // run on main thread
        private void UpdateRoomDetailsCard(ref List<RoomsUtils.Room> roomsList)
        {
            // With no room controllers, the card is cleared and no room is selected.
            if (CurrRoomsList.Count == 0)
            {
                RoomSettings.ClearRoomDetailsCard();
                return;
            }

            if (roomsList.Count == 0)
            {
                if (CurrRoomsList.Count > 0)
                {
                    MEData.CurrentRoomNodeController = CurrRoomsList[0];  // When none o the rooms are selected, we select the first room
                    UpdateRoomEstimatesConfig();
                    UpdateRoomCard();
                }
                return;
            }
            
            // Whether or not new rooms were created, the first controller becomes the current
            // room.
            MEData.CurrentRoomNodeController = CurrRoomsList[0];  // When none o the rooms are selected, we select the first room
            UpdateRoomEstimatesConfig();
            UpdateRoomCard();
        }

        /// <summary>
        /// Remove old room objects that match a room in the passed array, and return cleaned list of rooms that do not yet have controllers
        /// </summary>
        /// <param name="newRooms"></param>
        /// <returns></returns>
        private List<RoomsUtils.Room> FilterOldRooms(RoomsUtils.Room[] newRooms) {
            var currRoomsList = new List<RoomController>(CurrRoomsList);
            var remainingRooms = new List<RoomsUtils.Room>(newRooms);

            // create dictionary of rooms to keep
            // rooms are kept if either their walls stay the same, or they are updated (and there is another new room with matching walls)
            Dictionary<string, NodeModel> roomsToKeep = new Dictionary<string, NodeModel>();
            foreach (RoomController controller in currRoomsList)
            {
                // Walks a copy of the controller list because matched and unmatched controllers
                // are removed from CurrRoomsList inside this loop.
                if (CurrRoomsList.Contains(controller))
                {
                    // This stays true only when no new room has exactly the same set of border
                    // walls; true means the controller's room node is deleted below.
                    bool matched = true;
                    // Controllers loaded without room data get a Room built from the node's stored
                    // wall ids, so they can be compared like freshly computed rooms.
                    if (controller.RoomNode.RoomData == null) {
                        controller.RoomNode.RoomData = new RoomsUtils.Room {BorderWalls = controller.RoomNode.borderWalls.ToList() };
                    }
                    RoomsUtils.Room oldRoom = controller.RoomNode.RoomData;
                    foreach (RoomsUtils.Room newRoom in newRooms)
                    {
                        // Same count plus an empty difference both ways means the two rooms have
                        // the same wall ids. For example, walls {A,B,C} against {C,A,B} match, but
                        // {A,B,C} against {A,B,D} do not.
                        if (oldRoom.BorderWalls.Count == newRoom.BorderWalls.Count &&
                            (oldRoom.BorderWalls.Except(newRoom.BorderWalls).Count() <= 0) &&
                            newRoom.BorderWalls.Except(oldRoom.BorderWalls).Count() <= 0)
                        {
                            // The existing controller takes over the new room, so no duplicate
                            // room object is created for it.
                            controller.UpdateRoom(newRoom);
                            matched = false;
                            break;
                        }
                    }

                    // if no matches, delete the room node
                    if (matched)
                    {
                        CurrRoomsList.Remove(controller);
                        NodeSync.DeleteNode(controller.RoomNode);
                    }
                    else
                    {
                        roomsToKeep.Add(controller.RoomNode.id, controller.RoomNode);
                        // Takes the kept room out of the list that is returned, so
                        // CreateRoomObjects only builds objects for rooms that have no controller.
                        remainingRooms.Remove(controller.RoomNode.RoomData);
                    }
                }
            }

            // delete room nodes in reality that should not exist
            if (UserData.MENodes.ContainsKey(NodeType.Room))
            {
                // Any room node whose id was not recorded as kept is deleted. This includes room
                // nodes that never had a controller in CurrRoomsList.
                foreach (NodeModel node in UserData.MENodes[NodeType.Room].Values.ToList()) // make a copy so no error being modified while traversing
                {
                    if (!roomsToKeep.ContainsKey(node.id))
                    {
                        NodeSync.DeleteNode(node);
                    }
                }
            }
            
            return remainingRooms;
        }
        
        public void CreateRoomObj(NodeModel roomNode)
        {
            // Fewer than three walls cannot enclose a room, so such a node gets no object.
            if (roomNode.borderWalls == null || roomNode.borderWalls.Count() < 3)  // avoid incomplete referencing
            {
                return;
            }

            foreach (string id in roomNode.borderWalls)
            {
                // Every wall id must exist as an Asset node. If a single one is missing, the whole
                // room is rejected and nothing is added to CurrRoomsList.
                if (!UserData.MENodes.ContainsKey(NodeType.Asset) ||
                    !UserData.MENodes[NodeType.Asset].ContainsKey(id))
                {
                    //Reject room creation because it has a reference to a non-existing asset
                    return;
                }
            }

            if (CurrRoomsList == null)
            {
                CurrRoomsList = new List<RoomController>();
            }

            //Instantiate RoomObj prefab
            GameObject roomObj = Instantiate(RoomObjPrefab, RoomsParent);
            
            RoomController roomController = roomObj.GetComponent<RoomController>();
            roomController.Init(roomNode);
            
            CurrRoomsList.Add(roomController);
            // A new room object starts with the same visibility as the rooms already shown.
            roomObj.SetActive(showingRooms);

            return;
        }

        #region Room card methods
        //Show or Hide cards UI (Rooms will still be present and working)
        private void ShowRoomDetails(bool status)
        {
            switch (status)
            {
                case true:
                    RoomSettings.EnableCard();
                    break;
                case false:
                    RoomSettings.DisableCard();
                    break;
            }
        }
        #endregion

        //Update Estimates Models with new Room;
        public void UpdateRoomEstimatesConfig()
        {
            // Estimates are updated only while rooms are visible. The card may still be refreshed
            // by the caller.
            if (!showingRooms)
                return;

            EstimateData.SetRoom(MEData.CurrentRoomNodeController);
            SendMessage("PropertiesUpdate");
        }

        //Callback function of Scale and Bounciness component on Room
        private void UpdateRoomCardOnScale(string messageName, params object[] p)
        {
            WallsUpdated();
            
            //Check if we're on the mergeRoomCards path
            if (p == null || p.Length != 3)
            {
                UpdateRoomCard();
                
                return;
            }
            else if (p[2].GetType() != typeof(GameObject))
            {
                //Reject invalid updates from both Scale and Bounciness components
                UpdateRoomCard();
                return;
            }

            MEData.CurrentRoomNodeController = ((GameObject)p[2]).GetComponent<RoomController>();
            UpdateRoomEstimatesConfig();
            UpdateRoomCard();
        }

        //Update Room card details
        public void UpdateRoomCard()
        {
            // With no current room, the card is left as it is.
            if (MEData.CurrentRoomNodeController == null)
            {
                return;
            }

            RoomSettings.SetRoomDetailsCard();
        }

        private void UpdateRoomCardDetails(RoomController roomController)
        {
            MEData.CurrentRoomNodeController = roomController;
            RoomSettings.SetRoomDetailsCard();
        }

        private void EnableAllRoomMeshes(bool status)
        {
            foreach (RoomController roomController in CurrRoomsList)
            {
                roomController.gameObject.SetActive(status);
            }
        }
        #endregion

    }

}
