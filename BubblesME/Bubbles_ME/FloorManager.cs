/*
 * Loads a floor into the editor scene, keeps its floor plan image and white canvas sized to the
 * world, and handles leaving the editor. Start registers message listeners. A new-floor or
 * edit-floor message reaches Init or InitEdit, which read the image size from the floor's
 * extrusion JSON, set the floor texture and scale, and start a coroutine that creates one asset
 * node per frame while showing a loading percentage. After ExtrusionDelay, an Invoke activates the
 * assets and initialises floor data, bubbles and the floor base controller. Wall, window and door
 * nodes are rebuilt from node data through their poles, and a small state machine checks whether
 * the floor, its parent and its workspace still exist to pick an exit path. State is shared
 * through static UserData, Instance, FloorBaseNode and FloorLoadedAndReady.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DraraVel.Eventing;
using RestIntegration;
using Bubbles;
using Bubbles_ME_Data;
using System.Linq;
using Newtonsoft.Json;
using RestService;
using FendaTo.Framework;
using static BurnIn;
using Layers;

namespace Bubbles_ME
{
    /// <summary>
    /// MonoBehaviour that owns the floor plan and white canvas renderers and coordinates floor
    /// setup through message listeners; only the instance that ran Awake last is reachable through
    /// Instance.
    /// </summary>
    public class FloorManager : MyMonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the static SetFloorImage and SetFloorPlanImage dereference it, so a
        /// FloorManager must have woken before they are called.
        /// </summary>
        public static FloorManager Instance;
        /// <summary>
        /// Turned on after floor plans are created in CreateFloorPlansListener and turned off in
        /// ButtonExit when the existence check confirmed the floor.
        /// </summary>
        public static bool FloorLoadedAndReady = false;

        /// <summary>
        /// Shown from Start until PostInit; toggling it also sends the BatchTaskStarted or
        /// BatchTaskEnded message.
        /// </summary>
        [SerializeField]
        GameObject TransparentOverlay;

        [SerializeField]
        int MinAssetsForLoadingMessage;
        /// <summary>
        /// Seconds that Invoke waits after the last asset is created before the completion handler
        /// runs.
        /// </summary>
        [SerializeField]
        float ExtrusionDelay;

        [Header("Subclass Fields")]
        public bool CreateDefaultRoom = false;
        /// <summary>
        /// Shows the floor image; the white canvas renderer below is kept at WhiteCanvasScale times
        /// its x and z size.
        /// </summary>
        [SerializeField] MeshRenderer FloorPlanMeshRenderer;
        [SerializeField] MeshRenderer WhiteCanvasMeshRenderer;

        private string ProgressMessage;
        private float Progress;
        /// <summary>
        /// Exposed read-only through the My properties below; NewFloorMode is true only from Init
        /// until PostInit resets it.
        /// </summary>
        private int PostWallWindowDoorCount = 0;
        private bool NewFloorMode = false;

        public bool Ready = false;
        protected bool ARFloor = false;
        protected bool ME_FloorUISelect = false;
        protected bool SaveOnCreate = false;
        protected bool ExitToUI = false;
        /// <summary>
        /// Scale passed to SetFloorScale multiplied by the world scale at that moment; sent along
        /// with the original image upload in CreateFloorPlans.
        /// </summary>
        protected Vector3 OrignalScale;

        /// <summary>
        /// Image width and height read from the floor's extrusion JSON; a zero size switches
        /// SetImage to aspect-ratio sizing and stops CreateFloorPlans from uploading the original
        /// image.
        /// </summary>
        Vector2 ImgSize;
        public bool OnFloorEditInit = false;

        /// <summary>
        /// Set in InitEdit and reloaded by UpdateFloorImage.
        /// </summary>
        static NodeModel SelectedFloorPlan;

        /// <summary>
        /// Step of the existence check: Original asks about the floor, Parent about its parent,
        /// Workspace about its workspace.
        /// </summary>
        eNodeExistsState NodeExsitsState;
        /// <summary>
        /// Floor captured by InitNodeExists; it keeps the floor after exits clear
        /// UserData.CurrentFloorNode, so removal messages can still name it.
        /// </summary>
        NodeModel FloorNode;
        /// <summary>
        /// Scratch node used as the target of the next existence request and for the personal
        /// workspace lookup.
        /// </summary>
        NodeModel CurrentNode;
        /// <summary>
        /// Set by the existence check; ButtonExit saves nodes and ExitToProjectView requests
        /// project floors only when it is true.
        /// </summary>
        bool FloorExists = false;

        /// <summary>
        /// Floor base controller found or created by InitFloorDynamicBaseController once assets are
        /// loaded.
        /// </summary>
        public static BaseFloorController FloorBaseNode;

        /// <summary>
        /// Maps a pole position to the UuId of the pole first created there, so walls that share an
        /// endpoint reuse one pole instead of creating a duplicate.
        /// </summary>
        private Dictionary<Vector3, string> UniquePoleList = new Dictionary<Vector3, string>();
        protected List<NodeSync> toBePut = new List<NodeSync>();

        /// <summary>
        /// Canvas multiplier on x and z; a floor scale of (30,1,20) gives a canvas of (60,1,40).
        /// </summary>
        const float WhiteCanvasScale = 2;

        /// <summary>
        /// Registers this object as Instance and listens for ShowLayer before Start runs; the
        /// remaining listeners are added in Start.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            Instance = this;
            aja.AddMessageListener(OnShowLayer, "ShowLayer");
        }

        /// <summary>
        /// Shorthand for the wall tracing singleton, read on each access.
        /// </summary>
        private WallTracing WT
        {
            get
            {
                return WallTracing.Instance;
            }
        }

        public string MyProgressMessage
        {
            get { return ProgressMessage; }
        }

        public float MyProgress
        {
            get { return Progress; }
        }

        public int MyPostWallWindowDoorCount
        {
            get { return PostWallWindowDoorCount; }
        }

        public bool MyNewFloorMode
        {
            get { return NewFloorMode; }
        }

        public bool MyRescalingFloor { get; set; }

        public bool MyRescalePostFloorLinesSuccess { get; set; }

        public int MyRescalePutAssetsCount { get; set; }

        // Use this for initialization
        void Start()
        {
            // Asks for asset types and shows the overlay, which stays up until PostInit hides it
            // after the floor plans are created.
            aja.SendMessage("GetAssetTypes", "", "", "GetAssetTypesResult");
            ShowTransparentOverlay(true);

            aja.SendMessage("SceneActive");

            ExperienceHandler.LiDarMode = false;
            // MELoadedAndReady triggers floor plan creation; the listeners that follow are message
            // entry points handled further down.
            aja.AddMessageListener(CreateFloorPlansListener, "MELoadedAndReady");
            aja.AddMessageListener(OnWorldScaleUpdated, "WorldScaleUpdated");

            aja.AddMessageListener(ToggleWallProps, "ToggleWallProps");
            aja.AddMessageListener(SetFloorImageScale, "SetFloorImageScale");

            aja.AddMessageListener(FloorManagerCreateRooms, "FloorManagerCreateRooms");
            // The "FloorManager" filter matches the reply routing that NodeExists and
            // NodeDoesNotExist pass with each PostNodeExists request, so every answer comes back
            // here.
            aja.AddMessageListener(CheckNodeExists, "CheckNodeExists", "FloorManager");
            // A new floor is set up by Init and an existing one by InitEdit.
            aja.AddMessageListener(Init, "FloorManagerNewFloor");
            aja.AddMessageListener(InitEdit, "FloorManagerEditFloor");
        }

        protected override void OnDestroy()
        {
            // Makes every layer visible again so layers hidden through ShowLayer do not stay
            // hidden after the scene ends.
            Layer.ShowAllLayers(true);
            base.OnDestroy();
        }

        private void OnShowLayer(string eventFilter, object[] p)
        {
            // The layer name is carried in the event filter and the visibility flag in the first
            // parameter.
            string layerName = aja.ParseEventType(eventFilter);
            bool if_shown = aja.ParseParam<bool>(p, 0);
            Layer.ShowLayer(layerName, if_shown);
        }

        private void ShowTransparentOverlay(bool show)
        {
            // Each show sends BatchTaskStarted and each hide sends BatchTaskEnded, so shows and
            // hides need to be paired.
            TransparentOverlay.SetActive(show);
            if (show)
            {
                aja.SendMessage("BatchTaskStarted");
            }
            else
            {
                aja.SendMessage("BatchTaskEnded");
            }
        }


        void OnWorldScaleUpdated(string eventFilter, object[] p)
        {
            // The floor is rescaled by the ratio of the new scale to the old one, without the grow
            // setup.
            float oldScale = aja.ParseParam<float>(p, 0);
            float newScale = aja.ParseParam<float>(p, 1);
            SetFloorPlanScale(oldScale, newScale, false);
        }

        public void FloorManagerCreateRooms(string filter, object[] p)
        {
            CreateRoomsFromData();
        }

        /// <summary>
        /// Coroutine that creates extrusion assets one per frame. The percentage is computed before
        /// count increments, so four assets show 25%, 50%, 75% and 100%. If the list is null or
        /// skipExtrusion is set, it yields a single frame; a non-null empty list yields none. It
        /// then schedules OnExtrusionCompleted.
        /// </summary>
        IEnumerator CreateExtrusionAssets(bool skipExtrusion)
        {
            float count = 1f;
            List<NodeModel> ExtrusionAssets = ExtrusionToAssets.GetExtrusionAssets();
            if (ExtrusionAssets != null && !skipExtrusion)
            {
                float total = ExtrusionAssets.Count;
                if (ExtrusionAssets.Count > 0)
                {
                    DesignWithBubblesService.Instance.ShowLoadingMessage = true;
                    foreach (NodeModel node in ExtrusionAssets)
                    {
                        float pc = count / total;
                        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading scene (" + pc.ToString("P0") + ")";
                        count++;
                        FurnishingFactory.Instance.CreateAssetNode(node);
                        yield return null;
                    }
                    // Marked only when at least one extrusion asset was created.
                    UserData.CurrentFloorNode.IsWallAssets = true;
                }
            }
            else
            {
                // force at least 1 visual frame
                yield return null;
            }

            aja.SendMessageImmediate("HidePopup", "", "", "ProgressBar");
            // Invoke looks the method up by name on this component and runs it after
            // ExtrusionDelay seconds.
            Invoke("OnExtrusionCompleted", ExtrusionDelay);
        }

        /// <summary>
        /// Finishes the new-floor path: activates and announces the assets, drops the extrusion
        /// list so it is not created again, initialises floor data and bubbles, makes the floor the
        /// current node, then finds or creates the floor base controller.
        /// </summary>
        void OnExtrusionCompleted()
        {
            aja.SendMessageImmediate("ActivateAssets");
            aja.SendMessage("AssetCreationComplete");

            ExtrusionToAssets.SetExtrusionAssetToNull();

            InitFloorData();
            InitOtherObjs();
            UserData.CurrentNode = UserData.CurrentFloorNode;
            InitFloorDynamicBaseController();
        }

        /// <summary>
        /// The loading message is cleared here unless this is a new floor with a known image size.
        /// NewFloorMode ends, the first-use popup is checked only when a workspace is set, and the
        /// overlay from Start is hidden.
        /// </summary>
        void PostInit()
        {
            if (!NewFloorMode || ImgSize.magnitude == 0)
            {
                DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            }

            NewFloorMode = false;

            if (UserData.CurrentWorkspaceNode != null)
                CheckFTUX();

            ShowTransparentOverlay(false);
        }

        void CreateFloorPlansListener(string filter, object[] p)
        {
            // Read but not passed on; the burn-in step depends only on BubblesAppManager.
            bool initCameraAndWalls = aja.ParseParam<bool>(p, 0);

            // When burn-in applies, shows the progress bar and asks for the floorplan, annotated
            // and clean burn-in outputs.
            if (BubblesAppManager.ShouldDoBurnIn())
            {
                aja.SendMessage("ShowPopup", "ProgressBar");
                BurnInType[] burnInTypes = { BurnInType.Floorplan, BurnInType.Annotated, BurnInType.Clean };
                aja.SendMessageImmediate("INITIATE_BURN_IN", burnInTypes, "Scanned Floor Plan");
            }

            // CreateFloorPlans is async void, so PostInit and the ready flag run as soon as it
            // reaches its first await, not after the image upload finishes.
            CreateFloorPlans();
            PostInit();
            FloorLoadedAndReady = true;
        }

        /// <summary>
        /// Sends the floor's floor plan nodes to the CreateFloorPlan handler. A floor with no plans
        /// but a known image size first uploads its own image with OrignalScale, and then expects
        /// the immediate upload to have added MyFloorPlans[0], which becomes the selected plan on
        /// both the working floor and its UI copy.
        /// </summary>
        async void CreateFloorPlans()
        {
            if (UserData.CurrentFloorNode == null) return;

            int count = 0;
            if (UserData.CurrentFloorNode.MyFloorPlans != null)
            {
                count = UserData.CurrentFloorNode.MyFloorPlans.Count;
            }


            if (count == 0 && ImgSize.x != 0 && ImgSize.y != 0)
            {
                aja.SendMessageImmediate("UploadOriginalFloorPlan", (await UserData.CurrentFloorNode.GetImage()).texture, OrignalScale);
                count++;
                UserData.CurrentFloorNode.SelectedFloorPlanId = UserData.CurrentFloorNode.MyFloorPlans[0].id;
                UserData.UINodes[NodeType.Floor][UserData.CurrentFloorNode.id].SelectedFloorPlanId = UserData.CurrentFloorNode.SelectedFloorPlanId;
            }

            // One slot per plan id; an entry stays null when its plan reference is null, for
            // example two plans give a two-element array of FloorPlan nodes.
            NodeModel[] floorPlanModels = new NodeModel[count];
            for (int i = 0; i < count; i++)
            {
                if (UserData.CurrentFloorNode.MyFloorPlans[i] != null)
                {
                    floorPlanModels[i] = UserData.GetNode(NodeType.FloorPlan, UserData.CurrentFloorNode.MyFloorPlans[i].id);
                }
            }
            aja.SendMessageImmediate("CreateFloorPlan", floorPlanModels);
        }

        /// <summary>
        /// Rebuilds structures in the order walls, windows, doors. CleanPoles runs after all of
        /// them, because it deletes poles whose connection list is still empty. Proximity cleanup
        /// runs only when cleanStructures is requested.
        /// </summary>
        void CreateWallsFromData(bool cleanStructures)
        {
            if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Wall)) return;

            // Iterating a copied list keeps the loops independent of any change
            // UserData.RemoveNode makes to the wall dictionary.
            List<NodeModel> WallData = UserData.MENodes[NodeType.Wall].Values.ToList();
            List<NodeModel> Walls = WallData.Where(x => x.WallType == WallType.Wall).ToList();
            List<NodeModel> Windows = WallData.Where(x => x.WallType == WallType.Window).ToList();
            List<NodeModel> Doors = WallData.Where(x => x.WallType == WallType.Door).ToList();


            foreach (NodeModel wallNode in Walls)
            {
                CreateStructureFromData(wallNode);
            }

            foreach (NodeModel windowNode in Windows)
            {
                CreateStructureFromData(windowNode);
            }

            foreach (NodeModel doorNode in Doors)
            {
                CreateStructureFromData(doorNode);
            }

            CleanPoles();

            if (cleanStructures)
                CleanStructures();
        }

        /// <summary>
        /// Gives a zero height the default 2.7432 and hands the structure to wall tracing with both
        /// pole nodes. A structure with a missing pole is dropped instead: non-local nodes are
        /// flagged IsDelete and pushed through NodeSync before the local removal, while local nodes
        /// are only removed.
        /// </summary>
        void CreateStructureFromData(NodeModel structureNode)
        {
            NodeModel start = structureNode.GetStartPole();
            NodeModel end = structureNode.GetEndPole();

            structureNode.WallHeight = structureNode.WallHeight == 0 ? 2.7432f : structureNode.WallHeight;

            if (start == null)
            {
                Debug.Log("Missing Pole - [" + structureNode.StartPole + "] on wall. Deleting the wall [" + structureNode.UuId + "]");
                if (!structureNode.IsLocal)
                {
                    structureNode.IsDelete = true;
                    NodeSync.UpdateNodeData(structureNode);
                }
                UserData.RemoveNode(structureNode);
                return;
            }

            if (end == null)
            {
                Debug.Log("Missing Pole - [" + structureNode.EndPole + "] on wall. Deleting the wall [" + structureNode.UuId + "]");
                if (!structureNode.IsLocal)
                {
                    structureNode.IsDelete = true;
                    NodeSync.UpdateNodeData(structureNode);
                }
                UserData.RemoveNode(structureNode);
                return;
            }

            WT.AddWallWithData(structureNode, start, end);
        }

        /// <summary>
        /// Removes every pole with a null or empty ConnectedWallsandPoles, syncing the deletion for
        /// non-local poles the same way missing-pole structures are handled.
        /// </summary>
        void CleanPoles()
        {
            if (!UserData.MENodes.ContainsKey(NodeType.Pole) || UserData.MENodes[NodeType.Pole] == null) return;

            List<NodeModel> poleNodes = UserData.MENodes[NodeType.Pole].Values.ToList();

            foreach (NodeModel poleNode in poleNodes)
            {
                if (poleNode.ConnectedWallsandPoles == null || poleNode.ConnectedWallsandPoles.Count == 0)
                {
                    Debug.Log("Deleting abandoned pole - [" + poleNode.UuId + "]");
                    if (!poleNode.IsLocal)
                    {
                        poleNode.IsDelete = true;
                        NodeSync.UpdateNodeData(poleNode);
                    }
                    UserData.RemoveNode(poleNode);
                }
            }
        }

        /// <summary>
        /// For every wall, window and door not flagged IsDelete, runs the nearby wall and pole
        /// check on both end poles with radius 0.3048 and a false flag.
        /// </summary>
        void CleanStructures()
        {
            if (!UserData.MENodes.ContainsKey(NodeType.Wall) || UserData.MENodes[NodeType.Wall] == null) return;

            List<NodeModel> WallData = UserData.MENodes[NodeType.Wall].Values.ToList();
            List<NodeModel> Walls = WallData.Where(x => x.WallType == WallType.Wall).ToList();
            List<NodeModel> Windows = WallData.Where(x => x.WallType == WallType.Window).ToList();
            List<NodeModel> Doors = WallData.Where(x => x.WallType == WallType.Door).ToList();

            foreach (NodeModel wall in Walls)
            {
                if (!wall.IsDelete)
                {
                    NodeModel start = wall.GetStartPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(start, 0.3048f, false);
                    NodeModel end = wall.GetEndPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(end, 0.3048f, false);
                }
            }

            foreach (NodeModel wall in Windows)
            {
                if (!wall.IsDelete)
                {
                    NodeModel start = wall.GetStartPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(start, 0.3048f, false);
                    NodeModel end = wall.GetEndPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(end, 0.3048f, false);
                }
            }

            foreach (NodeModel wall in Doors)
            {
                if (!wall.IsDelete)
                {
                    NodeModel start = wall.GetStartPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(start, 0.3048f, false);
                    NodeModel end = wall.GetEndPole();
                    WallTracing.Instance.CheckNearbyWallsAndPoles(end, 0.3048f, false);
                }
            }
        }

        /// <summary>
        /// Clears the selection, places the floor-growing start point, marks Ready and broadcasts
        /// FloorInitialized with the current floor.
        /// </summary>
        protected void InitFloorData()
        {
            MEData.ClearSelectedNodes();
            SetUpForFloorGrowingAnimation();
            Ready = true;

            aja.SendMessage("FloorInitialized", UserData.CurrentFloorNode);
        }

        /// <summary>
        /// The start point is the image centre scaled by MEScaleFactor with z negated; an 1000x800
        /// image at factor 1 gives (500, -2.75, -400).
        /// </summary>
        void SetUpForFloorGrowingAnimation(float rotation = 0)
        {
            Vector3 floorCenter = new Vector3(ImgSize.x / 2 * UserData.CurrentFloorNode.MEScaleFactor, -2.75f, -(ImgSize.y / 2 * UserData.CurrentFloorNode.MEScaleFactor));
            DynamicPropsManager.Instance.SetStartPos(floorCenter, rotation, true);
        }

        /// <summary>
        /// Counters that only build unique node names; they are reset to zero after each
        /// ConvertExtrusionDataToNodes call.
        /// </summary>
        int PoleNo = 0, WallNo = 0;
        /// <summary>
        /// Replaces the Wall and Pole entries of OutDict with empty dictionaries, then creates
        /// nodes for each non-null wall, window and door pair list through CreateNodesFromWallData,
        /// which registers the nodes with UserData.
        /// </summary>
        void ConvertExtrusionDataToNodes(Extruded_Json rawData, Dictionary<NodeType, Dictionary<string, NodeModel>> OutDict, bool CleanWalls = false)
        {


            if (OutDict == null)
                OutDict = new Dictionary<NodeType, Dictionary<string, NodeModel>>();

            if (!OutDict.ContainsKey(NodeType.Wall))
                OutDict.Add(NodeType.Wall, new Dictionary<string, NodeModel>());

            if (!OutDict.ContainsKey(NodeType.Pole))
                OutDict.Add(NodeType.Pole, new Dictionary<string, NodeModel>());

            OutDict[NodeType.Wall] = new Dictionary<string, NodeModel>();
            OutDict[NodeType.Pole] = new Dictionary<string, NodeModel>();

            Action<List<WallPairs>, WallType> createNode = (list, type) =>
            {
                if (list != null)
                {
                    foreach (WallPairs wp in list)
                    {
                        CreateNodesFromWallData(wp, type);
                    }
                }
            };

            createNode(rawData.WallPosition, WallType.Wall);
            createNode(rawData.WindowPosition, WallType.Window);
            createNode(rawData.DoorPosition, WallType.Door);

            PoleNo = 0;
            WallNo = 0;
        }
        /// <summary>
        /// Turns one 2D pair into a wall and two poles. The x coordinate is negated and 2D y
        /// becomes z, so points (1,2) and (4,6) give (-1,0,2) and (-4,0,6), which are 5 apart and
        /// kept; pairs closer than 0.1524 are dropped. Poles sit at half the wall height, for
        /// example y 1.5 for height 3.
        /// </summary>
        void CreateNodesFromWallData(WallPairs wp, WallType wallType)
        {

            Vector3 startPosition = new Vector3(-wp.WallPair.Points[0].x, 0, wp.WallPair.Points[0].y);
            Vector3 endPosition = new Vector3(-wp.WallPair.Points[1].x, 0, wp.WallPair.Points[1].y);

            if (Vector3.Distance(startPosition, endPosition) < 0.1524f)
            {
                return;
            }

            // PoleNo advances even when a pole is later replaced by an existing one, so pole names
            // can skip numbers.
            NodeModel newStartPoleNode = NodeFactory.CreateLocalNode(NodeType.Pole, string.Format("ExtrusionPole_{0}", PoleNo++), UserData.CurrentFloorNode.UuId, NodeType.Floor);
            NodeModel newEndPoleNode = NodeFactory.CreateLocalNode(NodeType.Pole, string.Format("ExtrusionPole_{0}", PoleNo++), UserData.CurrentFloorNode.UuId, NodeType.Floor);

            NodeModel newWallNode = NodeFactory.CreateLocalNode(NodeType.Wall, string.Format("Extrusion{0}_{1}", wallType.ToString(), WallNo++), UserData.CurrentFloorNode.UuId, NodeType.Floor);
            newWallNode.StartPole = newStartPoleNode.UuId;
            newWallNode.EndPole = newEndPoleNode.UuId;

            newWallNode.WallType = wallType;
            newWallNode.WallHeight = wp.WallPair.WallHeight == 0 ? Bubbles_ME_Data.MEData.DefaultWallHeightinMeter : wp.WallPair.WallHeight;

            startPosition.y = newWallNode.WallHeight / 2;
            endPosition.y = newWallNode.WallHeight / 2;

            newStartPoleNode.Position = new Point3(startPosition, 0.00001f);
            newEndPoleNode.Position = new Point3(endPosition, 0.00001f);
            // The lookup key is the position read back through ToVector3, the same value that is
            // stored, so an existing pole is found only at that exact converted position.
            bool startPoleExists = UniquePoleList.ContainsKey(newStartPoleNode.Position.ToVector3());
            bool endPoleExists = UniquePoleList.ContainsKey(newEndPoleNode.Position.ToVector3());

            // A reused pole replaces the freshly made node, which is then never registered.
            if (startPoleExists)
            {
                newWallNode.StartPole = UniquePoleList[newStartPoleNode.Position.ToVector3()];
                newStartPoleNode = newWallNode.GetStartPole();
            }
            else UniquePoleList.Add(newStartPoleNode.Position.ToVector3(), newStartPoleNode.UuId);

            if (endPoleExists)
            {
                newWallNode.EndPole = UniquePoleList[newEndPoleNode.Position.ToVector3()];
                newEndPoleNode = newWallNode.GetEndPole();
            }
            else UniquePoleList.Add(newEndPoleNode.Position.ToVector3(), newEndPoleNode.UuId);


            // The wall becomes a child of the floor; only poles that were new are added as ME
            // nodes.
            UserData.CurrentFloorNode.AddChild(newWallNode);

            if (!startPoleExists)
                UserData.AddMENode(newStartPoleNode);
            if (!endPoleExists)
                UserData.AddMENode(newEndPoleNode);

            UserData.AddMENode(newWallNode);
        }


        /// <summary>
        /// A null sprite leaves the renderer unchanged and hidden state untouched.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            if (sprite != null)
            {
                FloorPlanMeshRenderer.material.mainTexture = sprite.texture;
                FloorPlanMeshRenderer.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Multiplies the given scale, y included, by the world scale; (30,1,20) at world scale 2
        /// gives a floor of (60,2,40) and a canvas of (120,1,80).
        /// </summary>
        public void SetFloorScale(Vector3 scale)
        {
            float worldScale = BubblesAppManager.CurrentWorldScale;

            Debug.Log(string.Format("<color=whtie>FloorManager.SetFloorScale Floor [{0}] Scale [{1}]</color>", UserData.CurrentFloorNode.name, worldScale));

            OrignalScale = scale * worldScale;

            FloorPlanMeshRenderer.gameObject.transform.localScale = OrignalScale;
            WhiteCanvasMeshRenderer.gameObject.transform.localScale = new Vector3(OrignalScale.x * WhiteCanvasScale, 1, OrignalScale.z * WhiteCanvasScale);

        }
        /// <summary>
        /// Sizes the floor from the sprite at one unit per ten pixels, so 1200x900 gives
        /// (120,1,90), unless the selected floor plan supplies widthSpacing and heightSpacing. It
        /// then starts asset creation, which leads into OnEditExtrusionComplete; with a null sprite
        /// neither step runs.
        /// </summary>
        public static void SetFloorImage(Sprite sprite)
        {

            Instance.SetSprite(sprite);

            if (sprite != null)
            {
                Vector3 updatedScaled = new Vector3(sprite.rect.width / 10f, 1, sprite.rect.height / 10f);

                if (UserData.CurrentFloorNode?.MyFloorPlans != null)
                {
                    foreach (var floorPlan in UserData.CurrentFloorNode?.MyFloorPlans)
                    {
                        if (UserData.CurrentFloorNode.SelectedFloorPlanId == floorPlan?.id)
                        {
                            updatedScaled = new Vector3(floorPlan.widthSpacing, 1, floorPlan.heightSpacing);
                        }
                    }
                }
                Instance.SetFloorScale(updatedScaled);
                Instance.StartCoroutine(Instance.CreateAssetFromData());
            }
        }

        /// <summary>
        /// Same sizing as SetFloorImage but without starting asset creation.
        /// </summary>
        public static void SetFloorPlanImage(Sprite sprite)
        {

            Instance.SetSprite(sprite);

            if (sprite != null)
            {
                Vector3 updatedScaled = new Vector3(sprite.rect.width / 10f, 1, sprite.rect.height / 10f);

                if (UserData.CurrentFloorNode?.MyFloorPlans != null)
                {
                    foreach (var floorPlan in UserData.CurrentFloorNode?.MyFloorPlans)
                    {
                        if (UserData.CurrentFloorNode.SelectedFloorPlanId == floorPlan?.id)
                        {
                            updatedScaled = new Vector3(floorPlan.widthSpacing, 1, floorPlan.heightSpacing);
                        }
                    }
                }
                Instance.SetFloorScale(updatedScaled);
            }
        }

        /// <summary>
        /// Reloads the image of the plan chosen in InitEdit and applies it through SetFloorImage,
        /// which also recreates assets.
        /// </summary>
        public async void UpdateFloorImage()
        {
            SetFloorImage(await SelectedFloorPlan.GetImage());
        }

        /// <summary>
        /// With no known image size, the floor is 3 deep and 3 times the aspect ratio wide, so a
        /// 1600x800 sprite gives (6,1,3). With a known size it is one unit per ten pixels, so
        /// 1000x800 gives (100,1,80).
        /// </summary>
        public void SetImage(Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }

            SetSprite(sprite);

            float z = 3;
            float x = 3;
            float imgsize = 3;

            if (ImgSize == Vector2.zero)
            {
                imgsize = (float)sprite.rect.width / (float)sprite.rect.height;
                x *= imgsize;
            }
            else
            {
                x = ImgSize.x / 10f;
                z = ImgSize.y / 10f;
            }

            Vector3 scale = new Vector3(x, 1, z);
            SetFloorScale(scale);
        }

        /// <summary>
        /// Edit-path counterpart of CreateExtrusionAssets: creates every non-null asset node one
        /// per frame with a loading percentage, skipping null nodes without advancing the count. A
        /// missing Asset entry yields one frame, and an empty one yields none. It then schedules
        /// OnEditExtrusionComplete.
        /// </summary>
        public IEnumerator CreateAssetFromData()
        {
            if (UserData.MENodes.ContainsKey(NodeType.Asset))
            {
                float count = 1f;
                List<NodeModel> assetData = UserData.MENodes[NodeType.Asset].Values.ToList();
                float total = assetData.Count;
                DesignWithBubblesService.Instance.ShowLoadingMessage = true;
                foreach (NodeModel node in assetData)
                {
                    if (node != null)
                    {
                        float pc = count / total;
                        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading scene (" + pc.ToString("P0") + ")";
                        count++;
                        FurnishingFactory.Instance.CreateAssetNode(node);
                        yield return null;
                    }
                }
            }
            else
            {
                // force at least 1 visual frame
                yield return null;
            }

            aja.SendMessageImmediate("HidePopup", "", "", "ProgressBar");
            Invoke("OnEditExtrusionComplete", ExtrusionDelay);
        }

        /// <summary>
        /// Finishes the edit path: activates the assets and moves the current node's Members onto
        /// the floor before the floor becomes the current node, since after that assignment both
        /// refer to the floor. It then initialises bubbles and floor data, clears the edit flag,
        /// sets up the base controller, hides the loading message and builds rooms last.
        /// </summary>
        void OnEditExtrusionComplete()
        {
            aja.SendMessage("ActivateAssets");
            aja.SendMessage("AssetCreationComplete");

            UserData.CurrentFloorNode.Members = UserData.CurrentNode.Members;
            UserData.CurrentNode = UserData.CurrentFloorNode;

            InitOtherObjs();
            InitFloorData();
            OnFloorEditInit = false;
            InitFloorDynamicBaseController();
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;

            CreateRoomsFromData();
        }
        /// <summary>
        /// Creates a room object for each room node; rooms with no border walls are removed from
        /// the dictionary, which is allowed because the loop walks a copied list.
        /// </summary>
        void CreateRoomsFromData()
        {
            if (UserData.MENodes == null) return;
            if (UserData.MENodes.ContainsKey(NodeType.Room))
            {
                List<NodeModel> roomData = UserData.MENodes[NodeType.Room].Values.ToList();

                foreach (NodeModel roomNode in roomData)
                {
                    if (roomNode.borderWalls == null || roomNode.borderWalls.Length == 0)
                    {
                        UserData.MENodes[NodeType.Room].Remove(roomNode.UuId);
                    }

                    RoomsFactory.Instance.CreateRoomObj(roomNode);
                }
            }
        }

        void InitOtherObjs()
        {
            BubbleFactory.Instance.Init();
        }

        /// <summary>
        /// Competition workspaces always show their own popup and leave the user flag alone. Other
        /// users see the first-use popup once, chosen by whether the product index is 0, after
        /// which the flag is saved to the user record.
        /// </summary>
        void CheckFTUX()
        {
            if (UserData.CurrentWorkspaceNode.IsCompetition)
            {
                aja.SendMessage("ShowPopup", "CompetitionFTUX");
                return;
            }

            UserEntity user = UserData.GetUserRecord();
            if (!user.FTUXME)
            {
                if (RoleData.GetProductIndex(BuildData.ProductKeyProduct) == 0)
                    aja.SendMessage("ShowPopup", "MeFTUX");
                else
                    aja.SendMessage("ShowPopup", "MeFTUXCS3D");

                user.FTUXME = true;
                UserData.SetUserRecord();
            }
        }

        protected void AR_InitFloorData()
        {
        }

        /// <summary>
        /// Clears selections and places the growing start point from the raw image size and given
        /// rotation, without MEScaleFactor, then yields true once.
        /// </summary>
        protected IEnumerator<bool> AR_CreateFloorData(Extruded_Json floorWallData)
        {
            MEData.ClearSelectedNodes();

            WallTracing.Instance.DeSelectAllWalls();

            Vector3 floorCenter = new Vector3(floorWallData.ImgWidth / 2, -2.75f, -(floorWallData.ImgHeight / 2));
            DynamicPropsManager.Instance.SetStartPos(floorCenter, floorWallData.Rotation, true);

            yield return true;
        }

        public void SaveFloor_AfterExtrusionAllAssetsSaved()
        {
            SaveOnCreate = true;
        }

        /// <summary>
        /// Clears the floor's lineZJson, flushes its image texture from TextureManager and runs
        /// Exit; every exit path below reaches Exit this way.
        /// </summary>
        public void SaveFloorPlan()
        {
            FloorNode.lineZJson = "";
            TextureManager.FlushExclusive(FloorNode.ImageUUID);
            Exit();
            GlobalButtonFrame.Instance.Deactivate();
        }


        /// <summary>
        /// Exits after 0.33 seconds only when ExitToUI is set, which ExitToFloorViewOnError sets
        /// just before calling this.
        /// </summary>
        public void ForceExit()
        {
            if (ExitToUI)
                Invoke(nameof(Exit), 0.33f);
        }

        /// <summary>
        /// Without an app manager the application quits. Otherwise it sends the messages that close
        /// the editor UI and clears estimate wall and room selections.
        /// </summary>
        public void Exit()
        {
            if (BubblesAppManager.Instance == null)
            {
                // force quit app 
                Application.Quit();
                return;
            }

            aja.SendMessage("CloseMe");
            aja.SendMessageImmediate("HidePopup", "", "", "ProductMain");
            aja.SendMessage("HidePopup", "MeAccountMenu");
            aja.SendMessage("ShowVersionNumber", "", "", true);

            Estimates.EstimateData.ClearSelectedWalls();
            Estimates.EstimateData.ClearSelectedRoom();
        }

        /// <summary>
        /// Saves all nodes only when the existence check found the floor accessible, then leaves to
        /// the project view.
        /// </summary>
        public void ButtonExit()
        {
            if (FloorExists)
            {
                aja.SendMessageImmediate("SaveAllNodes");
                FloorLoadedAndReady = false;
            }

            ExitToProjectView();
        }

        /// <summary>
        /// Points the current node at the project and saves and exits the floor. When a project is
        /// set and the floor exists, it requests the project's floors; otherwise it clears folder
        /// and project UI nodes and switches to the shared-with-me view.
        /// </summary>
        public void ExitToProjectView()
        {
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            UserData.CurrentNode = UserData.CurrentProjectNode;
            Progress = 0;
            ExitToUI = true;
            SaveFloorPlan();
            aja.SendMessage("ExitedME", UserData.CurrentProjectNode);
            UserData.UINodes[NodeType.Floor].Clear();

            if (UserData.CurrentProjectNode != null && FloorExists)
            {
                aja.SendMessage("GetProjectFloors", "", "", UserData.CurrentProjectNode.id, "GetProjectFloorsResult");
            }
            else
            {
                ClearUINodes();
                aja.SendMessage("SharedWithMeDeleteSharedCards");
                aja.SendMessage("CardViewIsEmpty", false);
                aja.SendMessage("SharedWithMeButtonClicked");
            }
        }

        /// <summary>
        /// Clears only the folder and project UI lists that are present.
        /// </summary>
        private void ClearUINodes()
        {
            if (UserData.UINodes.ContainsKey(NodeType.Folder))
            {
                UserData.UINodes[NodeType.Folder].Clear();
            }

            if (UserData.UINodes.ContainsKey(NodeType.Project))
            {
                UserData.UINodes[NodeType.Project].Clear();
            }
        }

        /// <summary>
        /// Used when the floor is gone but its workspace is accessible: it saves and exits, clears
        /// the current folder, project and floor, reloads the workspace UI and projects, and
        /// reports the removal using FloorNode, which still holds the floor.
        /// </summary>
        private void ExitToCurrentWorkspaceView()
        {
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            SaveFloorPlan();
            UserData.CurrentNode = UserData.CurrentWorkspaceNode;
            ExitToUI = true;
            aja.SendMessage("ExitedME", UserData.CurrentWorkspaceNode);
            ClearUINodes();
            UserData.UINodes[NodeType.Floor].Clear();
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;
            aja.SendMessage("SetTitle", "", "", UserData.CurrentWorkspaceNode, true);
            aja.SendMessage("RevertBreadcrumbs");
            aja.SendMessage("InitUI");
            aja.SendMessage("GetWorkspaceProjectsUser", "", "", UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard");

            string message = string.Format("The {0} {1} has been removed", FloorNode.Type, FloorNode.name);
            message += "\n\nShowing the Workspace";
            aja.SendMessage("ShowPopup", "", "", "CommonMessage", message);
        }

        /// <summary>
        /// Reports the removed workspace and switches to the first UI workspace of type "Personal";
        /// if none matches, CurrentNode keeps the node set by the previous existence step. The rest
        /// mirrors ExitToCurrentWorkspaceView without the floor removal message.
        /// </summary>
        private void ExitToPersonalWorkspaceView()
        {
            string message = string.Format("Workspace ") + UserData.CurrentWorkspaceNode.name + " has been removed";
            message += "\n\nShowing your Personal Workspace";
            aja.SendMessage("ShowPopup", "", "", "CommonMessage", message);

            foreach (KeyValuePair<string, NodeModel> workSpacePair in UserData.UINodes[NodeType.Workspace])
            {
                if (workSpacePair.Value.type == "Personal")
                {
                    CurrentNode = workSpacePair.Value;
                    break;
                }
            }

            UserData.CurrentWorkspaceNode = CurrentNode;

            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            SaveFloorPlan();
            UserData.CurrentNode = UserData.CurrentWorkspaceNode;
            ExitToUI = true;
            aja.SendMessage("ExitedME", UserData.CurrentWorkspaceNode);
            ClearUINodes();
            UserData.UINodes[NodeType.Floor].Clear();
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;
            aja.SendMessage("SetTitle", "", "", UserData.CurrentWorkspaceNode, true);
            aja.SendMessage("RevertBreadcrumbs");
            aja.SendMessage("InitUI");
            aja.SendMessage("GetWorkspaceProjectsUser", "", "", UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard");
        }

        /// <summary>
        /// Clears the current node, sets a saving message with the floor title, and saves and
        /// exits; ExitToUI records whether the caller wants to return to the UI.
        /// </summary>
        public void ExitToFloorView(bool exitToUI)
        {
            aja.SendMessage("ShowPopup", "ProgressBar");
            UserData.CurrentNode = null;
            ProgressMessage = "Saving Floor " + UserData.CurrentFloorNode.Title;
            Progress = 0;
            ExitToUI = exitToUI;
            SaveFloorPlan();
        }

        /// <summary>
        /// Shows the progress bar and leaves through ForceExit, so no save runs and nothing happens
        /// unless exitToUI is true.
        /// </summary>
        public void ExitToFloorViewOnError(bool exitToUI)
        {
            aja.SendMessage("ShowPopup", "ProgressBar");
            ProgressMessage = "Exiting To Floor View";
            Progress = 0;
            ExitToUI = exitToUI;
            ForceExit();
        }


        /// <summary>
        /// Scales the floor by newScale over oldScale, so old 1 and new 2 doubles it, and keeps the
        /// canvas at WhiteCanvasScale. The start point uses the image size times newScale, so
        /// 1000x800 at 0.5 gives (250, y, -200). The current floor height is kept unless grow
        /// forces -2.75.
        /// </summary>
        public void SetFloorPlanScale(float oldScale, float newScale, bool grow = false)
        {
            FloorPlanMeshRenderer.gameObject.transform.localScale *= newScale / oldScale;
            Vector3 currentScale = FloorPlanMeshRenderer.gameObject.transform.localScale;
            WhiteCanvasMeshRenderer.gameObject.transform.localScale = new Vector3(currentScale.x * WhiteCanvasScale, 1, currentScale.z * WhiteCanvasScale);

            float floorOffset = (FloorPlanMeshRenderer.gameObject.transform.localPosition.y);

            if (grow)
            {
                floorOffset = -2.75f;
            }

            Vector3 floorCenter = new Vector3(ImgSize.x * newScale / 2, floorOffset, -(ImgSize.y * newScale / 2));
            DynamicPropsManager.Instance.SetStartPos(floorCenter, 0, grow);

            aja.SendMessageImmediate("RoomFactoryUpdateRoomCardOnScale");
        }

        /// <summary>
        /// Reads the extrusion JSON from the data/Json folder beside the application data. The
        /// stored name gains an Assets suffix, so "Floor.json" and "Floor" both become
        /// "FloorAssets.json". It returns null when the resulting name equals Prefs.Default.
        /// </summary>
        public Extruded_Json LoadWallExtrusion()
        {
            string filepath = Application.dataPath + "/../data/Json/";
            string filename = Prefs.GetStringPref("NORMETO_FloorName", false);

            if (!filename.Contains(".json"))
                filename += "Assets.json";
            else
                filename = filename.Replace(".json", "Assets.json");

            if (filename != Prefs.Default)
                return (Extruded_Json)FileHelper.Read<Extruded_Json>(filepath, filename);

            return null;
        }

        public void ToggleWallProps(string filter, object[] p)
        {
            // The first parameter shows or hides wall props through wall tracing.
            bool on = aja.ParseParam<bool>(p, 0);
            WT.ShowWallProps(on);
        }

        /// <summary>
        /// Sets the floor to the given x and z times MEScaleFactor, without the world scale used by
        /// SetFloorScale; 50 and 40 at factor 1 give (50,1,40) and a canvas of (100,1,80).
        /// </summary>
        public void SetFloorImageScale(string filter, object[] p)
        {
            float x = aja.ParseParam<float>(p, 0);
            float z = aja.ParseParam<float>(p, 1);
            x *= UserData.CurrentFloorNode.MEScaleFactor;
            z *= UserData.CurrentFloorNode.MEScaleFactor;
            FloorPlanMeshRenderer.gameObject.transform.localScale = new Vector3(x, 1, z);
            WhiteCanvasMeshRenderer.gameObject.transform.localScale = new Vector3(x * WhiteCanvasScale, 1, z * WhiteCanvasScale);
        }

        /// <summary>
        /// Restarts the existence check at the floor step and assumes the floor missing until a
        /// reply says otherwise; called at the end of Init and InitEdit.
        /// </summary>
        private void InitNodeExists()
        {
            FloorNode = UserData.CurrentFloorNode;

            NodeExsitsState = eNodeExistsState.Original;
            FloorExists = false;
        }

        /// <summary>
        /// Handles each existence reply: failed, empty or unparsable results are ignored, and
        /// userCanAccess selects the branch. Each branch may send another PostNodeExists whose
        /// reply returns here to advance the state.
        /// </summary>
        public void CheckNodeExists(string filter, object[] p)
        {
            SimpleWebResult swResult = aja.ParseParam<SimpleWebResult>(p, 0);

            if (swResult == null || !swResult.isSuccess)
                return;

            if (string.IsNullOrEmpty(swResult.Message))
                return;

            PostNodeExistsResponse nodeExistsResponse = JsonConvert.DeserializeObject<PostNodeExistsResponse>(swResult.Message);

            if (nodeExistsResponse == null)
                return;

            if (nodeExistsResponse.userCanAccess)
                NodeExists();
            else
                NodeDoesNotExist();
        }

        /// <summary>
        /// Accessible branch. In the floor step it closes the editor when on shared-with-me, and,
        /// if the parent is known, marks the floor as existing, asks about the parent and moves to
        /// the parent step. In the parent step it warns only when the floor was not found, then
        /// closes. In the workspace step it exits to that workspace.
        /// </summary>
        private void NodeExists()
        {
            if (FloorNode == null)
                return;

            string message;

            switch (NodeExsitsState)
            {
                case eNodeExistsState.Original:

                    if (NavUI.Instance.IsOnSharedWithMe)
                    {
                        CloseME();
                    }

                    if (UserData.NodeExists(FloorNode.ParentType, FloorNode.ParentUuId))
                    {
                        FloorExists = true;
                        CurrentNode = UserData.GetNode(FloorNode.ParentType, FloorNode.ParentUuId);
                        if (CurrentNode == null)
                            return;
                        aja.SendMessage("PostNodeExists", new string[] { CurrentNode.id, CurrentNode.typeId, "FloorManager", "CheckNodeExists" });
                        NodeExsitsState = eNodeExistsState.Parent;
                    }
                    break;

                case eNodeExistsState.Parent:

                    if (!FloorExists)
                    {
                        message = string.Format("The {0} {1} has been removed", FloorNode.Type, FloorNode.name);
                        aja.SendMessage("ShowPopup", new string[] { "CommonMessage", message });
                    }
                    CloseME();
                    break;

                case eNodeExistsState.Workspace:

                    ExitToCurrentWorkspaceView();
                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// Inaccessible branch. In the floor step it warns and closes when shared-with-me is
        /// involved, then, if the parent is known, asks about the parent with the floor marked
        /// missing. A failed parent check moves on to asking about the floor's workspace, and a
        /// failed workspace check exits to the personal workspace.
        /// </summary>
        private void NodeDoesNotExist()
        {
            if (FloorNode == null)
                return;

            string message;

            switch (NodeExsitsState)
            {
                case eNodeExistsState.Original:

                    if (NavUI.Instance.IsOnSharedWithMe || NavUI.Instance.FromSharedWithMe)
                    {
                        message = string.Format("The {0} {1} has been removed", FloorNode.Type, FloorNode.name);
                        aja.SendMessage("ShowPopup", new string[] { "CommonMessage", message });

                        CloseME();
                    }

                    if (UserData.NodeExists(FloorNode.ParentType, FloorNode.ParentUuId))
                    {
                        FloorExists = false;
                        CurrentNode = UserData.GetNode(FloorNode.ParentType, FloorNode.ParentUuId);
                        if (CurrentNode == null)
                            return;
                        aja.SendMessage("PostNodeExists", new string[] { CurrentNode.id, CurrentNode.typeId, "FloorManager", "CheckNodeExists" });
                        NodeExsitsState = eNodeExistsState.Parent;
                    }
                    break;

                case eNodeExistsState.Parent:

                    CurrentNode = UserData.GetNode(NodeType.Workspace, FloorNode.workspaceId);
                    if (CurrentNode == null)
                        return;
                    aja.SendMessage("PostNodeExists", new string[] { CurrentNode.id, CurrentNode.typeId, "FloorManager", "CheckNodeExists" });
                    NodeExsitsState = eNodeExistsState.Workspace;
                    break;

                case eNodeExistsState.Workspace:

                    ExitToPersonalWorkspaceView();
                    break;

                default:

                    break;
            }
        }
        /// <summary>
        /// Sends ExitME and then runs the same path as the exit button.
        /// </summary>
        public void CloseME()
        {
            aja.SendMessage("ExitME");
            ButtonExit();
        }

        /// <summary>
        /// Sets up a new floor at scale factor 1 and copies the workspace type and id from the
        /// current node. ImgSize changes only when extrusion data is present, and the image is
        /// applied only for a positive width. SkipExtrusion is read before the floor replaces the
        /// current node, then extrusion assets are created and the existence check is reset.
        /// </summary>
        public async void Init(string filter, object[] p)
        {
            PopupManager.NoMouseZoom = false;
            OnFloorEditInit = false;

            NewFloorMode = true;
            UserData.CurrentFloorNode.MEScaleFactor = 1f;
            UserData.CurrentFloorNode.workspaceType = UserData.CurrentNode.workspaceType;
            UserData.CurrentFloorNode.workspaceId = UserData.CurrentNode.workspaceId;

            if (!string.IsNullOrEmpty(UserData.CurrentFloorNode.ExtrusionData))
            {
                Extruded_Json extrusionData = JsonConvert.DeserializeObject<Extruded_Json>(UserData.CurrentFloorNode.ExtrusionData, JSONHelper.GetDefaultJSONSetting);
                ImgSize = new Vector2(extrusionData.ImgWidth, extrusionData.ImgHeight);
            }

            Sprite sprite = await UserData.CurrentFloorNode.GetImage();
            if (ImgSize.x > 0)
                SetImage(sprite);

            bool skipExtrusion = UserData.CurrentNode.SkipExtrusion;
            UserData.CurrentNode = UserData.CurrentFloorNode;

            aja.SendMessage("SetRibbonLibrary");

            StartCoroutine(CreateExtrusionAssets(skipExtrusion));

            InitNodeExists();
        }

        /// <summary>
        /// Sets up an existing floor: it reloads the node by id and always parses its extrusion
        /// data for the image size. A UuId of "N/A" marks an AR floor, whose walls are rebuilt and
        /// cleaned from data with no image or asset loading. Otherwise the selected plan's image,
        /// or the floor image if that is null, goes through SetFloorImage. Without a selected plan,
        /// the stored texture is applied when the width is positive and assets are created
        /// directly.
        /// </summary>
        public async void InitEdit(string filter, object[] p)
        {
            PopupManager.NoMouseZoom = false;
            Debug.Log("<color=red>Init Edit</color>");

            OnFloorEditInit = true;

            UserData.CurrentFloorNode = UserData.GetNode(NodeType.Floor, UserData.CurrentFloorNode.id);

            NewFloorMode = false;

            Extruded_Json extrusionData = JsonConvert.DeserializeObject<Extruded_Json>(UserData.CurrentFloorNode.ExtrusionData, JSONHelper.GetDefaultJSONSetting);
            ImgSize = new Vector2(extrusionData.ImgWidth, extrusionData.ImgHeight);

            if (UserData.CurrentFloorNode.UuId == "N/A")
            {
                ARFloor = true;
                CreateWallsFromData(cleanStructures: true);
            }
            else
            {
                SelectedFloorPlan = UserData.GetNode(NodeType.FloorPlan, UserData.CurrentFloorNode.SelectedFloorPlanId);

                if (SelectedFloorPlan != null)
                {
                    Sprite spriteFloorPlan = await SelectedFloorPlan.GetImage();
                    if (spriteFloorPlan == null)
                        spriteFloorPlan = await UserData.CurrentFloorNode.GetImage();

                    SetFloorImage(spriteFloorPlan);
                }
                else
                {
                    Sprite sprite = TextureManager.Read(UserData.CurrentFloorNode.ImageUUID);
                    if (extrusionData.ImgWidth > 0) SetImage(sprite);
                    StartCoroutine(CreateAssetFromData());
                }
            }


            InitNodeExists();
        }


        /// <summary>
        /// Uses the first base node whose ObjectType is "FloorBase", or null so that one is
        /// created.
        /// </summary>
        private void InitFloorDynamicBaseController()
        {
            List<BaseNodeController> baseNodes = BaseNodeController.GetBaseNodes<BaseNodeController>();
            BaseNodeController baseController = null;
            foreach (BaseNodeController nodeBase in baseNodes)
            {
                if (nodeBase.ObjectType == "FloorBase")
                {
                    baseController = nodeBase;
                    break;
                }
            }

            FloorBaseNode = CreateDynamicBaseFloorController(baseController);
        }

        /// <summary>
        /// When no controller is passed, it creates a FloorBase asset through FurnishingFactory and
        /// marks its sync data. It then converts the controller into a BaseFloorController keyed by
        /// its UniqueId, or an empty string, moves it to y -300 while keeping x and z, and both
        /// stores and returns the result.
        /// </summary>
        private BaseFloorController CreateDynamicBaseFloorController(BaseNodeController baseController = null)
        {
            Vector3 baseControllerPosition;

            if (baseController == null)
            {
                BaseNodeController newBaseController = new BaseNodeController();
                newBaseController.ObjectType = "FloorBase";

                baseController = FurnishingFactory.Instance.CreateDynamicAsset(BaseNodeController.SerializeNodeAttributes(newBaseController.objectProperties)).GetComponent<BaseNodeController>();
                baseController.ObjectType = "FloorBase";
                baseController.UpdateSyncData(true);
            }

            if (baseController != null)
            {
                FloorBaseNode = BaseNodeController.MutateObjectType<BaseFloorController>(baseController, baseController.UniqueId ?? "");
            }
            baseControllerPosition = FloorBaseNode.transform.position;
            baseControllerPosition.y = -300f;
            FloorBaseNode.transform.position = baseControllerPosition;
            return FloorBaseNode;
        }
    }
}
