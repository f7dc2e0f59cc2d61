using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Bubbles_ME_UI;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;
using UnityEngine.Networking;

namespace Bubbles_ME {
/// <summary>
///     Handles all the wall editor logic
/// </summary>
public class WallTracing : MyMonoBehaviour {
  //CONSTANTS=====
  public const float InchToMeter = 0.0254f;
  public const float SixInchesToMeter = 0.1524f;

  //REFERENCES====
  public static WallTracing Instance;

  [Header("GameObject References")]
  [SerializeField]
  private GameObject PoleModel; //the prefab of a pole

  [SerializeField]
  private GameObject WallModel; //the prefab of a wall

  [SerializeField]
  private GameObject DoorModel; //the prefab of a door

  [SerializeField]
  private GameObject WindowModel; //the prefab of a window

  [SerializeField]
  private GameObject
      PolesParent; //the parent object that keeps all the poles

  [SerializeField]
  private GameObject
      WallsParent; //the parent object that keeps all the walls

  [SerializeField]
  private GameObject
      FloorPlanObject; //the parent object that keeps all the floor

  [SerializeField]
  private GameObject WallProps; //the parent object that keeps chain, single

  [SerializeField]
  private GameObject WallMeasurementUI; //the parent of the canvas for wall -

  [SerializeField]
  private Transform
      DeleteParent; // the garbage where walls get pushed to for deletion

  [Header("Materials")]
  [SerializeField]
  private Material BlueMat; //Blue material for poles

  [SerializeField]
  private Material GreenMat; //Green material for poles

  [SerializeField]
  private Material GrayMat; //Gray for non selected button

  [SerializeField]
  private Material UIMat; //UI material for poles

  [SerializeField]
  private Material
      LightGrayMat; //Light gray material for poles - multiwall wall selection

  [SerializeField]
  private Material PoleDeselect; //white material with strokes

  [SerializeField]
  private Material HighlightSelectionWall; //highlighted material for walls

  [SerializeField]
  private Material
      HighlightSelectionWindow; // highlighted material for windows

  [SerializeField]
  private Material HighlightSelectionDoor; // highlighted material for doors

  [SerializeField]
  private Material HighlightSelectionPole; // highlighted material for poles

  //STATES=========
  [Header("Modes")]
  public int Curr_Mode; //the current mode the wall editor is in

  public bool NewChain = true; //bool denoting if this is a new chain
  public bool ChainWall; //true if a chain wall toggle is active
  public bool SingleWall; //true if a single wall toggle is active
  public bool SingleBubble; //true if a single bubble toggle is active
  private bool PolesHighlighted; //true if the poles are highlighted

  private
      int SelectedWallCount; //number of selected walls used to count walls and keep data safe

  public NodeModel
      SelectedMesurementWallNode; //Wall node where the measurement UI is shown

  private WallMeasurementButton
      SelectedMeasurement; //where the measurement button stores stuff

  public float CurrentMeasurementScale = 1;

  private NodeModel
      CurrLocalSelectedPole; //current selected pole to detect if the previous pole is the same

  private float
      Tolerance_Angle =
          5; //number of degrees the wall can be off after the orthosnap (user Snapping must be on)

  private Color userOutlineColor = Color.white;
  public bool MovingCamera;

  private eME_Modes ME_Modes;

  //PRIVATE VARIABLES==============
  [SerializeField]
  private Transform
      WallMeasurementButtonsParent; //Parent of Buttons that will change their color with camera rotation

  //==============
  public override void Awake() {
    base.Awake();
    //=====
    Instance = this;
  }

  //==============
  private TouchManager TM => TouchManager.Instance;

  //==============
  private void Start() {
  }

  // ==
  // User UI functions

  // region UserUIFunctions
  /// <summary>
  ///     Select Wall.
  /// </summary>
  public void SelectWall(string filter, object[] parameters) {
    if (parameters == null || parameters.Length < 2) {
      return;
    }

    eME_Modes mode = (eME_Modes)parameters[1];
    SetModes(mode);
  }

  /// <summary>
  ///     Deselect Wall.
  /// </summary>
  public void DeselectWalls(string filter, object[] parameters) {
    SetModes(eME_Modes.End);
  }

  //==============
  public void SetModes() {
    // The mode value is read from CallbackObject.Value and cast to eME_Modes.
    eME_Modes eME_Mode = (eME_Modes)CallbackObject.Value;
    SetModes(eME_Mode);
  }

  //==============
  public void SetModes(eME_Modes mode) {
    ME_Modes = mode;
    
    Debug.Log($"Active_Toggle: {mode}");

    ResetModes();

    // The End check is redundant; the current pole is cleared only for Floor.
    if (mode != eME_Modes.End && mode == eME_Modes.Floor) {
      CurrLocalSelectedPole = null;
    }

    switch (mode) {
      case eME_Modes.Bubble_Single:
        ModeChange(7);
        SingleBubble = true;

        break;
      case eME_Modes.Bubble_Multi:
        ModeChange(7);
        SingleBubble = false;

        break;
      case eME_Modes.Wall_Chain:
        ModeChange(1);
        ChainWall = true;

        break;
      case eME_Modes.Wall_Single:
        ModeChange(1);
        SingleWall = true;

        break;
      case eME_Modes.Wall_Curved:
        ModeChange(1);
        SingleWall = true;

        break;
      case eME_Modes.Windows_36:
      case eME_Modes.Windows_48:
      case eME_Modes.Windows_60:
        ModeChange(8);
        SingleWall = true;

        break;
      case eME_Modes.Doors_24:
      case eME_Modes.Doors_32:
      case eME_Modes.Doors_60:
        ModeChange(9);
        SingleWall = true;

        break;
      case eME_Modes.Floor:
        aja.SendMessage("ME_TOGGLE_CAT_OFF",
                        new object[] { eME_UICategory.End.ToString() });
        Bubbles_ME_Data.MEData.ClearSelectedNodes();
        break;
      case eME_Modes.End:
        ModeChange(0);

        aja.SendMessage("ME_TOGGLE_CAT_OFF",
                        new object[] {
                          eME_UICategory.End.ToString()
                        });
        Bubbles_ME_Data.MEData.ClearSelectedNodes();

        break;
    }
  }

  //==============
  public void ShowWallMeasurements() {
    bool showWallMeasurements = bool.Parse(CallbackObject.PassThruData);
  }

  //==============
  public void AddWallTypeObject() {
    NewChain = false;
    eME_Modes eME_Mode = (eME_Modes)CallbackObject.Value;
    SetModes(eME_Mode);
  }

  //==============
  public void SetCurrentObjectToNull() {
    OutlineObjects.Instance.RemoveAllOutlines(userOutlineColor);
  }

  /// <summary>
  ///     Delete Selected Walls.
  /// </summary>
  public void DeleteAllSelectedWalls(string filter, object[] parameters) {
    List<NodeModel> selectedWallNodes = new List<NodeModel>();

    // Walls are deleted first, then every pole and wall is reset to unhighlighted.
    if (Bubbles_ME_Data.MEData.SelectedNodes != null) {
      // first we copy the list because when we delete some walls it's going to change list's content and everything's messed up.
      selectedWallNodes =
          new List<NodeModel>(Bubbles_ME_Data.MEData.SelectedNodes.Values);

      //===== Delete Walls
      DeleteMultipleWalls(selectedWallNodes);

      //===== Clear the selected nodes
      Bubbles_ME_Data.MEData.ClearSelectedNodes();
    }

    HideAllPoles();
    ShowAllPoleMarkers(false);
    HideAllWalls();
  }

  /// <summary>
  ///     Deselect a wall.
  /// </summary>
  public void DeselectWall() {
    string wallId = CallbackObject.PassThruData;
    NodeModel wallNode = null;

    // If no wall matches the id, the last child's node is used.
    for (int i = 0; i < WallsParent.transform.childCount; ++i) {
      wallNode =
          WallsParent.transform.GetChild(i).GetComponent<NodeSync>().Node;
      if (wallNode.UuId == wallId) {
        break;
      }
    }

    HideWallAndPolesIfNecessary(wallNode);
  }

  // endregion
  //==============
  //
  /// <summary>
  ///     Managing Walls functions
  /// </summary>

  // region ManageWallsFunctions
  /// <summary>
  ///     Set up most wall manipulations distinguishes between chain, single and
  ///     curved
  /// </summary>
  /// <param name="wallType">
  ///     type of wall to set as str
  ///     (wall, door, window)
  /// </param>
  public void ManageWalls(WallType wallType) {
    if (TM.MovingTap) {
      return; //if the touch is moving it's not tap
    }

    if (!ChainWall && !SingleWall) {
      return; //if you don't have single or chain wall on then you don't get to do stuff
    }

    if (TM.DoubleTapInfo.TouchTag != "Floor" &&
        TM.DoubleTapInfo.TouchTag != "Wall" &&
        TM.DoubleTapInfo.TouchTag != "Pole" &&
        TM.DoubleTapInfo.TouchTag != "RoomPlane") {
      return; //you need to touch the floor or a wall or pole to draw
    }

    Point3 currPoint = SpacialFunctions.GetWorldPosition(
        TM.ViewingCamera.ScreenPointToRay(TM.DoubleTapInfo.TouchPosition),
        Bubbles_ME_Data.MEData.AllHitMask);

    if (currPoint == null) {
      return;
    }

    //===== Set up a vector3 with the current point
    Vector3 curPosition = currPoint.ToVector3();

    // Continuing a chain: the tap adds a pole and a wall from the current pole.
    if (!NewChain) {
      // Make sure the pole isn't the same position as an existing pole
      //===========
      //This will check for collisions with Pole.  Beware of spaghetti
      int layer = 1 << LayerMask.NameToLayer("Pole");
      float polesize = 0.0508f; // meters (2 inches)
      Collider[] hitColliders =
          Physics.OverlapSphere(curPosition, polesize, layer);
      if (hitColliders.Length >= 1) {
        foreach (Collider hitCollider in hitColliders) {
          if (hitCollider ==
              CurrLocalSelectedPole.NodeSync.gameObject.GetComponent<Collider>())
            return;
        }
      }

      //===== Create a new node for the new pole from the current pole
      NodeModel newPoleNode = NodeFactory.CreateLocalNode(
          NodeType.Pole, Bubbles_ME_Data.MEData.GetNewPoleName(),
          UserData.CurrentFloorNode.UuId, NodeType.Floor);
      // Point3's fourth argument is passed as 0.00001 here and in the new-chain branch.
      newPoleNode.Position = new Point3(curPosition.x, curPosition.y,
                                        curPosition.z, 0.00001f);

      //===== Create a new node for the wall to be created
      NodeModel newWallNode = CreateNewWallNode(wallType);

      //===== Create the wall between the poles
      LoopPole(CurrLocalSelectedPole, newPoleNode, newWallNode);

      CurrLocalSelectedPole = newPoleNode;
      SelectWall(newWallNode);

      // Merges the new pole into nearby poles or walls within one inch and then snaps it.
      CheckNearbyWallsAndPoles(CurrLocalSelectedPole,
                               InchToMeter);
      
      if (UIManager.Instance.smMode  == UIManager.ScaleMeasurementsMode.wall_height) {
        newWallNode.NodeSync.transform.GetChild(0).gameObject.SetActive(true);
      }

      if (ME_Modes != eME_Modes.Wall_Chain) {
        aja.SendMessage("DeactivateToolbarButtonWall", "", ME_Modes);
      }

    }

    else{
      // NewChain
      NodeModel newPoleNode = NodeFactory.CreateLocalNode(
          NodeType.Pole, Bubbles_ME_Data.MEData.GetNewPoleName(),
          UserData.CurrentFloorNode.UuId, NodeType.Floor);
      newPoleNode.Position = new Point3(curPosition.x, curPosition.y,
                                        curPosition.z, 0.00001f);

      // The first pole of a chain gets no wall; NewChain turns false so the next tap draws from
      // it.
      StartNewPole(newPoleNode);
      CurrLocalSelectedPole = newPoleNode;
      NewChain = false;
      CheckNearbyWallsAndPoles(CurrLocalSelectedPole,
                               InchToMeter);
      //===== Display Pole without wall
      HideAllPoles();
      HideAllWalls();
      ShowPole(newPoleNode);
    }
  }

  /// <summary>
  ///     Create a new wall node.
  /// </summary>
  private NodeModel CreateNewWallNode(WallType wallType) {
    string newNodeName;

    if (wallType == WallType.Door) {
      newNodeName = Bubbles_ME_Data.MEData.GetNewDoorName();
    } else if (wallType == WallType.Window) {
      newNodeName = Bubbles_ME_Data.MEData.GetNewWindowName();
    } else {
      newNodeName = Bubbles_ME_Data.MEData.GetNewWallName();
    }

    NodeModel newWallNode = NodeFactory.CreateLocalNode(
        NodeType.Wall, newNodeName, UserData.CurrentFloorNode.UuId,
        NodeType.Floor);
    newWallNode.WallType = wallType;
    newWallNode.IsNewlyCreated = true;

    return newWallNode;
  }

  /// <summary>
  ///     first pole in chain.
  /// </summary>
  public void StartNewPole(NodeModel poleNode) {
    if (poleNode.NodeSync != null) {
      // That means this pole is existing pole, just get its NodeModelNode. Return and no need to create a new pole.
      return;
    }

    CreatePole(poleNode);
  }

  /// <summary>
  ///     subsequent poles in the chain.
  /// </summary>
  public void LoopPole(NodeModel pole1Node, NodeModel pole2Node,
                       NodeModel wallNode) {
    // An existing pole is reused; if it is already linked to pole1 no second wall is created
    // between them.
    if (pole2Node.NodeSync != null) {
      // That means this pole is existing pole, just get its NodeModelNode. So the existing pole becomes pole 2.
      // if the new pole node is connect with it's previous pole. return to avoid spliting wall in half
      if (pole2Node.ConnectedWallsandPoles.ContainsValue(pole1Node.UuId)) {
        return;
      }
    } else {
      CreatePole(pole2Node, wallNode);
    }

    switch (wallNode.WallType) {
      case WallType.Door:
        CreateWall(pole1Node, pole2Node, DoorModel, wallNode);
        break;
      case WallType.Window:
        CreateWall(pole1Node, pole2Node, WindowModel, wallNode);
        break;
      case WallType.Wall:
      default:
        CreateWall(pole1Node, pole2Node, WallModel, wallNode);
        break;
    }

    // Single-wall mode ends after one wall; chain mode keeps adding.
    SingleWall = false;

    // SCENARIO: deactivates Pole toggle if Wall toggle is active since pole
    // is automatically made only deactivate if wall is a new wall
    // and if its a single wall mode since chain wall creates more than one
    // wall
    if (wallNode.IsNewlyCreated && !ChainWall) {
      // The UI category is parsed by the WallType's name, so each WallType name must exist in
      // eME_UICategory or Enum.Parse throws.
      eME_UICategory wallToggle =
          (eME_UICategory)System.Enum.Parse(
              typeof(eME_UICategory),
              wallNode.WallType.ToString()); // = eME_UICategory.Door...
      string deactivateModeString = $"{wallToggle},{ME_Modes}";
      aja.SendMessageImmediate("ME_DEACTIVATE_SUB_MENU",
                               new object[] { deactivateModeString });
    }
  }

  public static Vector3 GetPolePositionBasedOnWallHeight(NodeModel poleNode,
      float wallHeight) {
    // The pole's centre is raised to half the wall height plus 1 mm; a 2.4 m wall gives y = 1.201.
    return new Vector3(poleNode.Position.x,
                       wallHeight / 2f + 1f / 1000, // adds a y offset of 1 mm to fix floor clipping
                       poleNode.Position.z);
  }

  /// <summary>
  /// Width is divided by the floor scale so the pole keeps its 0.1524 m (6 inch) footprint; at
  /// scale 2 the local x and z are 0.0762. Unity cylinders are 2 units tall, so a y scale of
  /// height/2 gives the full wall height.
  /// </summary>
  public static Vector3 GetPoleScaleBasedOnWallHeight(NodeModel poleNode, float wallHeight) {
    // 6" tall x 6" wide cylinder
    return new Vector3(SixInchesToMeter / UserData.CurrentFloorNode.MEScaleFactor,
                       wallHeight / 2f,
                       SixInchesToMeter / UserData.CurrentFloorNode.MEScaleFactor);
  }

  /// <summary>
  ///     Creates a pole for wall at coordinate specified, and add this pole to the specified wall
  /// </summary>
  public void CreatePole(NodeModel poleNode, NodeModel wallNode = null) {
    // PoleHeight of 0 means unset, so the wall's height, or the default when no wall is given, is
    // used instead.
    float defaultWallHeight = wallNode == null? Bubbles_ME_Data.MEData.DefaultWallHeightinMeter : wallNode.WallHeight;
    float wallHeight =  poleNode.PoleHeight == 0f ? defaultWallHeight : poleNode.PoleHeight;

    Vector3 polePosition = GetPolePositionBasedOnWallHeight(poleNode, wallHeight); //where the pole gets plopped;
    GameObject poleObj = Instantiate(
        PoleModel, polePosition, Quaternion.identity, PolesParent.transform) as
      GameObject;
    NodeSync poleSync = poleObj.GetComponent<NodeSync>();

    // Keep the size of a pole not disturbed by Room's scaling.
    poleObj.transform.localScale = GetPoleScaleBasedOnWallHeight(poleNode, wallHeight);

    poleObj.name =
        poleNode.UuId; // use UUID as GameObject's name so that i don't need to get NodeModel at runtime.

    poleSync.Init(poleNode);
  }

  /// <summary>
  ///     Creates a wall in between pole1 and pole2. Also adds the wall to the
  ///     poles connected walls
  /// </summary>
  public void CreateWall(NodeModel pole1Node, NodeModel pole2Node,
                         GameObject InstantiateObj,
                         NodeModel wallNode) {
    float scale =
        UserData
            .CurrentFloorNode.MEScaleFactor; //scaling for up and down scaling of room
    // The end point is flattened to pole1's height so the distance and angle are horizontal only.
    Vector3 newCoord = new Vector3(
        pole2Node.NodeSync.transform
            .position.x, // - Pole1.transform.position.x (this gets the starting point where 0,0,0 is the new pole
        wallNode.WallHeight / 2,
        pole2Node.NodeSync.transform.position.z); // - Pole1.transform.position.z
    newCoord.y = pole1Node.NodeSync.transform.position.y;
    float distance = Vector3.Distance(
        newCoord, pole1Node.NodeSync.transform.position); //distance formula
    Vector3 spawnPosition = (pole1Node.NodeSync.transform.position + newCoord) /
                            2; //this sets the spawn position as the midpoint between the two spawning poles
    spawnPosition.y = wallNode.WallHeight / 2;
    // 57.29578 converts radians to degrees. The atan2 arguments go from pole2 to pole1, setting
    // the wall's local z axis along the span.
    float angle = 57.29578f * Mathf.Atan2(pole1Node.NodeSync.transform.position
                                              .x - // this sets the angle of the wall object to fit in between the two poles
                                          newCoord.x,
                                          pole1Node.NodeSync.transform.position
                                              .z - newCoord.z);
    Quaternion spawnRotation =
        Quaternion.Euler(new Vector3(0, angle, 0)); // converts angle to quaternions

    //Instantiate wall
    GameObject wallObj = Instantiate(
        InstantiateObj, spawnPosition, spawnRotation,
        WallsParent.transform) as
      GameObject; // instantiates a new wall object that spawns in between the 2 poles


    //Add wall node to pole
    wallNode.StartPole = pole1Node.UuId;
    wallNode.EndPole = pole2Node.UuId;
    pole1Node.AddConnectedWall(wallNode.UuId, pole2Node.UuId);
    pole2Node.AddConnectedWall(wallNode.UuId, pole1Node.UuId);

    NodeSync wallSync = wallObj.GetComponent<NodeSync>();
    // New walls are sized in the scaled parent's space, so width and length are divided by the
    // floor scale; at scale 2 a 3 m span gives local z 1.5. Existing walls are not divided.
    if (wallNode.IsNewlyCreated) {
      wallObj.transform.localScale = new Vector3(wallObj.transform.localScale.x / scale,
                                                 wallNode.WallHeight, //wallNode.WallHeight stores the existing height of the linked wall.
                                                 distance / scale);
    } else {
      wallObj.transform.localScale = new Vector3(wallObj.transform.localScale.x,
                                                 wallNode.WallHeight, //wallNode.WallHeight stores the existing height of the linked wall.
                                                 distance);
    }
    Vector3 oPos = wallObj.transform.position;  // Grab hold of current position
    // The height is local scale y, so the wall's base sits on the floor.
    oPos.y = wallObj.transform.localScale.y / 2; // we use localscale because scale is effected by parent object scaling.
    wallObj.transform.position = oPos;

    wallObj.name = wallNode.UuId; //use the uuid as the name so we don't need to search for the associated nodemodel

    // Only local nodes record their poles as dependencies.
    if (wallNode.IsLocal) {
      wallNode.AddDependency(pole1Node);
      wallNode.AddDependency(pole2Node);
    }

    wallSync.Init(wallNode);
    // Structure colors apply only in the 2D view.
    if (TM.Two_D) {
      SetStructureColors(wallObj.transform, wallNode.WallType, true); // turn on the structure overlay colors
    }
  }

  //==============
  private void ShowWallPoles(NodeModel wallNode) {
    try {
      if (wallNode == null) {
        return;
      }

      // Setting this flag, so that HighlightPole() knows how to construct the actual material.
      if (!PolesHighlighted) {
        ShowAllPoles();
      }

      PolesHighlighted = true;

      Transform poleTransform;

      // highlight start pole.
      poleTransform = wallNode.GetStartPole().NodeSync.transform;
      SetObjMaterial(poleTransform, HighlightSelectionPole);

      // highlight end pole.
      poleTransform = wallNode.GetEndPole().NodeSync.transform;
      SetObjMaterial(poleTransform, HighlightSelectionPole);
    } catch (Exception e) {
    }
  }

  //==============
  private bool IsHighlightMaterial(Material material) {
    // Materials are matched by main texture name, so highlight materials sharing a texture with a
    // normal material count as highlighted.
    string materialTexture = material.mainTexture.name;

    return materialTexture ==
           HighlightSelectionWall.mainTexture.name ||
           materialTexture ==
           HighlightSelectionWindow.mainTexture.name ||
           materialTexture ==
           HighlightSelectionDoor.mainTexture.name ||
           materialTexture ==
           HighlightSelectionPole.mainTexture.name;
  }

  //==============
  private bool IsPoleTouchingSelectedWall(NodeModel Pole) {
    NodeModel wallNode;

    foreach(KeyValuePair<string, string> wallData in Pole.ConnectedWallsandPoles) {
      // Get the wall node accordingly.
      wallNode = UserData.GetNode(NodeType.Wall, wallData.Key);

      // Check if it's highlighted.
      Material[] materials = GetObjMaterial(wallNode.NodeSync.gameObject.transform);

      foreach (Material material in materials) {
        if (IsHighlightMaterial(material)) {
          // Yes, this pole is touching a selected wall.
          return true;
        }
      }
    }

    // No highlighted wall material found.
    return false;
  }

  //==============
  private void UnhighlightPole(Transform Pole) {
    // Reset the material 
    // If all walls are deselected and poles are already highlighted, revert the material with PoleDeselect.
    // if all walls are deselected, but Poles are not highlighted, revert the material with GrayMat.
    if (PolesHighlighted) {
      SetObjMaterial(Pole, PoleDeselect);
    } 
    else {
      SetObjGray(Pole);
    }
  }

  //==============
  private void HidePole(NodeModel poleNode) {
    // A cached node with no scene object is removed from the cache rather than hidden.
    if (poleNode.NodeSync == null) {
      Debug.LogWarning($"Pole [{poleNode.UuId}] is deleted but it still exists in cache. Deleting it from the local cache and remote db.");

      NodeSync.DeleteNode(poleNode);

      return;
    }

    // Unhighlight the pole
    UnhighlightPole(poleNode.NodeSync.transform);    

    // Hide its label the pole
    SetPoleMarkerStatus(poleNode, false);
  }

  //==============
  private void HidePoleIfNecessary(NodeModel Pole) {
    // Check if pole is touching a highlighted wall
    if (!IsPoleTouchingSelectedWall(Pole)) {
      HidePole(Pole);
    }
  }

  //==============
  private void HideWallAndPolesIfNecessary(NodeModel wallNode) {
    if (wallNode == null) {
      return;
    }

    // Deselect the wall
    HideWall(wallNode);

    // For each of poles of the wall, deselect it if needed.
    HidePoleIfNecessary(wallNode.GetStartPole());
    HidePoleIfNecessary(wallNode.GetEndPole());
  }

  //==============
  private void SetObjGray(Transform Obj) {
    SetObjMaterial(Obj, GrayMat);
  }

  //==============
  private void SetObjBlue(Transform Obj) {
    SetObjMaterial(Obj, BlueMat);
  }

  //==============
  private Material[] GetObjMaterial(Transform Obj) {
    if (Obj != null) {
      MeshRenderer[] mrs = Obj.GetComponentsInChildren<MeshRenderer>();
      Material[] mats = new Material[mrs.Length];

      for (int i = 0; i < mats.Length; i++)
        mats[i] = mrs[i].sharedMaterial;

      return mats;
    }

    return null;
  }

  //==============
  // Set the color of a pole
  private void SetObjMaterial(Transform Obj, Material material) {
    MeshRenderer[] mrs;

    if (Obj != null && material != null) {
      // Get all the renders from the object.
      mrs = Obj.GetComponentsInChildren<MeshRenderer>();

      // Interate and set each of these renderers with new material.
      for (int i = 0; i < mrs.Length; ++i) {
        mrs[i].sharedMaterial = material;
      }
    }
  }

  //==============
  private void HideAllPoles()
  {
    List<NodeModel> poles;
    
    if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Pole) ||
        UserData.MENodes[NodeType.Pole] == null) {
      return;
    }

    PolesHighlighted = false;
    poles = UserData.MENodes[NodeType.Pole].Values.ToList();
    poles.ForEach(poleNode => HidePole(poleNode));
  }

  //==============
  private void HideAllWalls() {
    List<NodeModel> walls;
    
    if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Wall) ||
        UserData.MENodes[NodeType.Wall] == null) {
      return;
    }

    walls = UserData.MENodes[NodeType.Wall].Values.ToList();
    walls.ForEach(wallNode => HideWall(wallNode));
  }

  //==============
  private void ShowAllPoles()
  {
    List<NodeModel> poles;
    
    if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Pole) ||
        UserData.MENodes[NodeType.Pole] == null) {
      return;
    }

    poles = UserData.MENodes[NodeType.Pole].Values.ToList();
    poles.ForEach(poleNode => ShowPole(poleNode));
  }

  //==============
  private void ShowAllWalls() {
    List<NodeModel> walls;
    
    if (UserData.MENodes == null || !UserData.MENodes.ContainsKey(NodeType.Wall) ||
        UserData.MENodes[NodeType.Wall] == null) {
      return;
    }

    walls = UserData.MENodes[NodeType.Wall].Values.ToList();
    walls.ForEach(wallNode => ShowWall(wallNode));
  }

  //==============
  // Sets the color of wall to highlighting material.
  private void ShowWall(NodeModel wallNode) {

    // Make sure the data is valid.
    if (wallNode == null) {
      return;
    }

    if (wallNode.NodeSync == null) {
      // The node is actually deleted, but it still exists in cache.
      Debug.LogWarning($"Wall [{wallNode.UuId}] is deleted but it still exists in cache. Deleting it from the local cache and remote db.");

      NodeSync.DeleteNode(wallNode);
      
      return;
    }

    // The count goes up on each call, including repeats on an already shown wall, so it tracks
    // calls rather than distinct walls.
    SelectedWallCount++;

    Debug.Log($"HideWall::ShowWall: {SelectedWallCount}");

    if (Bubbles.BubblesAppManager.AppIs3D) {
      SetObjMaterial(wallNode.NodeSync.transform, HighlightSelectionWall);
    } else {
      if (wallNode.WallType == WallType.Door) {
        SetObjMaterial(wallNode.NodeSync.transform, HighlightSelectionDoor);
      } else if (wallNode.WallType == WallType.Window) {
        SetObjMaterial(wallNode.NodeSync.transform, HighlightSelectionWindow);
      } else {
        SetObjMaterial(wallNode.NodeSync.transform, HighlightSelectionWall);
      }
    }
  }

  //==============
  // Reverts wall back its original color material.
  private void HideWall(NodeModel wallNode) {
    if (wallNode == null) {
      return;
    }

    if (wallNode.NodeSync == null) {
      Debug.LogWarning($"Wall [{wallNode.UuId}] is deleted but it still exists in cache. Deleting it from the local cache and remote db.");

      NodeSync.DeleteNode(wallNode);

      return;
    }

    // Clamped at zero because hide calls can exceed show calls, such as when clearing all walls.
    SelectedWallCount--;
    SelectedWallCount = Mathf.Max(SelectedWallCount, 0);

    Debug.Log($"HideWall::SelectedWallCount: {SelectedWallCount}");

    // Hide all poles if it's the last one being deselected.
    if (SelectedWallCount == 0) {
      HideAllPoles();
    }

    if (Bubbles.BubblesAppManager.AppIs3D) {
      SetObjGray(wallNode.NodeSync.transform);
    } else {
      if (wallNode.WallType == WallType.Door) {
        SetObjMaterial(wallNode.NodeSync.transform, GreenMat);
      } else if (wallNode.WallType == WallType.Window) {
        SetObjMaterial(wallNode.NodeSync.transform, BlueMat);
      } else {
        SetObjGray(wallNode.NodeSync.transform);
      }
    }
  }

  //==============
  // Sets the color of wall to highlighting material.
  private void ShowPole(NodeModel poleNode) {
    if (poleNode.NodeSync == null) {
      Debug.LogWarning($"Pole [{poleNode.UuId}] is deleted but it still exists in cache. Deleting it from the local cache and remote db.");

      NodeSync.DeleteNode(poleNode);

      return;
    }

    SetObjMaterial(poleNode.NodeSync.transform, PoleDeselect);
  }

  //==============
  // Show the marker of the given wall's poles.
  private void ShowWallPoleMarkers(NodeModel wallNode) {
    SetPoleMarkerStatus(wallNode.GetStartPole(), true);
    SetPoleMarkerStatus(wallNode.GetEndPole(), true);
  }

  //==============
  // Hide the marker of the given wall's poles.
  private void HideWallPoleMarkers(NodeModel wallNode) {
    SetPoleMarkerStatus(wallNode.GetStartPole(), false);
    SetPoleMarkerStatus(wallNode.GetEndPole(), false);
  }

  //==============
  private void SetPoleMarkerStatus(NodeModel poleNode, bool status) {
    // The "Marker" is the child of the pole, label. (Actual 3D model is not the child of the pole node).
    if (poleNode.NodeSync == null || 
        (!string.IsNullOrEmpty(poleNode.Notes) && 
         poleNode.Notes.Contains("Cabinet_Pole"))) {
      return;
    }

    poleNode.NodeSync.transform.GetChild(0).gameObject.SetActive(status);
  }

  //==============
  private void ShowAllPoleMarkers(bool status) {
    if (UserData.MENodes.ContainsKey(NodeType.Pole)) {
      foreach (NodeModel poleNode in UserData.MENodes[NodeType.Pole].Values) {
        SetPoleMarkerStatus(poleNode, status);
      }
    }
  }

  //==============
  ///<summary>
  ///    Used when pole gets a position edit to keep the walls attached to it
  ///</summary>
  public static void AdjustTouchingWalls(NodeModel editPoleNode) {
    GameObject EditPole = editPoleNode.NodeSync.gameObject;

    // foreach connected wall
    foreach (KeyValuePair<string, string> wallData in editPoleNode
                 .ConnectedWallsandPoles) {
      NodeModel wallNode = UserData.GetNode(NodeType.Wall, wallData.Key);
      NodeModel poleNode = UserData.GetNode(NodeType.Pole, wallData.Value);

      if (poleNode is null || wallNode is null ||
          poleNode.NodeSync == null || wallNode.NodeSync == null) {
        continue;
      }

      GameObject wallObject = wallNode.NodeSync.gameObject;
      GameObject poleObject = poleNode.NodeSync.gameObject;

      float wallHeight = wallObject.transform.localScale.y;

      Vector3 newCoord = poleObject.transform.position;
      // The neighbour is flattened to the edited pole's height so only horizontal distance counts.
      newCoord.y = EditPole.transform.position.y;
      float distance = Vector3.Distance(newCoord, EditPole.transform.position);

      Vector3 bubblePosition =
          (newCoord + EditPole.transform.position) / 2; //this sets the spawn position as the midpoint between the two spawning poles
      bubblePosition.y = wallHeight / 2;
      // The atan2 argument order is reversed compared with CreateWall, from the edited pole to the
      // neighbour.
      float angle = 57.29578f * Mathf.Atan2(
          newCoord.x -
          EditPole.transform.position
              .x, // this sets the angle of the wall object to fit in between the two poles
          newCoord.z - EditPole.transform.position.z);
      wallObject.transform.position = bubblePosition;
      wallObject.transform.rotation = Quaternion.Euler(new Vector3(0, angle, 0));

      float scale = UserData.CurrentFloorNode.MEScaleFactor;
      wallObject.transform.localScale = new Vector3(wallObject.transform.localScale.x,
                                                    wallHeight,
                                                    distance / scale);
    }
  }

  /// <summary>
  ///     Called when pole gets position is edited and saves the undo stack for
  ///     pole positions
  /// </summary>
  public static void CreateUndo(NodeModel pole) {
    if (NodeSync.UndoStack is null) {
      NodeSync.UndoStack = new Stack<UndoableAction>();
    }

    if (pole != null) {
      // A movement is pushed only when the top entry does not belong to this pole, so a continuous
      // drag records one undo step.
      if (NodeSync.UndoStack.Count == 0 ||
          NodeSync.UndoStack.Count > 0 &&
          NodeSync.UndoStack.Peek().NodeName != pole.NodeSync.name) {
        NodeSync.UndoStack.Push(new UndoableMovement(pole));
      }
    }
  }

  //==============--
  /// Called when a pole is edited
  /// present a message dialog if the wall is too close to other walls
  public void EditPole(NodeModel editPoleNode, bool EndTouch = false) {
    if (editPoleNode != null) {
      // Uses Unity's null check, so a destroyed NodeSync is skipped.
      if (editPoleNode.NodeSync) {
        aja.SendMessage("EditPole");
        CreateUndo(editPoleNode);
        AdjustTouchingWalls(editPoleNode);

        // Merging, snapping and saving the position run only when the touch ends, not on every
        // drag frame.
        if (EndTouch) {
          CurrLocalSelectedPole = editPoleNode;
          CreateUndo(CurrLocalSelectedPole);

          CheckNearbyWallsAndPoles(editPoleNode,
                                   InchToMeter);
          editPoleNode.NodeSync.UpdatePosition(
              editPoleNode.NodeSync.transform.localPosition, true);
          aja.SendMessage("WallUpdate");
        }
      }
    }
  }

  /// <summary>
  ///     Checks a poles nearby walls and poles. If its close enough will
  ///     automatically merge poles or split walls
  /// </summary>
  public void CheckNearbyWallsAndPoles(NodeModel poleNode,
                                       float scanRadius = InchToMeter,
                                       bool snapping = true) {
    //==========
    if (poleNode == null ||
        poleNode.ConnectedWallsandPoles == null ||
        poleNode.NodeSync == null) {
      return;
    }

    //==========
    Physics.SyncTransforms();
    GameObject pole = poleNode.NodeSync.gameObject;

    int polesLayer = 1 << LayerMask.NameToLayer("Pole");

    //==========
    //This will check for collisions with Pole.  Beware of spaghetti
    Collider[] nearbyPoles =
        Physics.OverlapSphere(pole.transform.position, scanRadius, polesLayer);

    // OverlapSphere includes the pole's own collider, so more than one hit is needed before any
    // other pole is close enough.
    if (nearbyPoles.Length > 1) {
      ProcessNearbyPoles(poleNode, nearbyPoles);
    }

    //==========
    //This will check for collisions with walls
    Collider[] nearbyWalls = Physics.OverlapSphere(pole.transform.position,
                                                   scanRadius, Bubbles_ME_Data.MEData.StructureMask);

    // More than one hit is required, which lets the wall attached to this pole be among the
    // results without triggering a split by itself.
    if (nearbyWalls.Length > 1) {
      ProcessNearbyWalls(poleNode, nearbyWalls);
    }

    //==========
    // Check for orthogonal angle
    if (snapping) {
      SnapPolesToOrtho(poleNode, true);
    }

    // The checked pole becomes the chain's current pole even when nothing was merged or split.
    CurrLocalSelectedPole = poleNode;
  }

  //==============
  private void ProcessNearbyPoles(NodeModel poleNode,
                                  Collider[] nearbyPoles) {
    bool found = false;
    NodeSync otherPoleNode = null;

    for (int index = 0; index < nearbyPoles.Length; index++) {
      // Poles already moved under DeleteParent are pending deletion and must not be merged into.
      if (nearbyPoles[index].transform.parent == DeleteParent)
        continue; //this poll has already been flagged for deletion so we skip it

      otherPoleNode = nearbyPoles[index].GetComponent<NodeSync>();
      if (otherPoleNode.Node.UuId != poleNode.UuId) {
        found = true;
        break;
      }
    }

    if (!found) {
      return;
    }

    // Moving onto the other pole first means the merged walls are redrawn from the surviving
    // position.
    poleNode.NodeSync.transform.position =
        otherPoleNode.transform
            .position; // if we find the poll, position ourselves in the same spot

    EditPole(poleNode);
    CurrLocalSelectedPole = poleNode;
    // newPole keeps its identity; the other pole's walls are moved onto it and that pole is
    // deleted.
    MergePoles(poleNode, otherPoleNode.Node,
               false); // We would rather NOT do snapping for an overlapping
                       // pole than try to guess.
  }

  //==============
  private void ProcessNearbyWalls(NodeModel poleNode,
                                  Collider[] nearbyWalls) {
    bool found = false;
    NodeSync otherWallNode = null;

    for (int index = 0; index < nearbyWalls.Length; index++) {
      if (nearbyWalls[index].transform.parent == DeleteParent)
        continue; //this wall has already been flagged for deletion so we skip it
      otherWallNode = nearbyWalls[index].GetComponent<NodeSync>();

      // Is the temp pole already been connected to this wall?
      if (!poleNode.ConnectedWallsandPoles.ContainsKey(otherWallNode.Node.UuId)) {
        found = true;
        break;
      }
    }

    // Not found any invalid walls
    if (!found || otherWallNode == null) {
      return;
    }

    // This checks for the angle to see if the pole is close to orthogonal (90 deg.)
    if (poleNode.ConnectedWallsandPoles.Count == 1) // to insert between walls||
    {
      NodeModel otherWallStartPole = otherWallNode.Node.GetStartPole();
      NodeModel otherWallEndPole = otherWallNode.Node.GetEndPole();

      NodeModel otherWallPole =
          UserData.GetNode(NodeType.Pole,
                           poleNode.ConnectedWallsandPoles.First().Value);
      Vector3 v_w1 = otherWallStartPole.NodeSync.transform.position -
                     otherWallEndPole.NodeSync.transform.position;
      Vector3 v_w2 =
          otherWallPole.NodeSync.transform.position - poleNode.NodeSync.transform.position;
      float angle = Vector3.SignedAngle(v_w1, v_w2, Vector3.up);

      // Snaps only when the angle is within Tolerance_Angle of 90 degrees (85 to 95 with the
      // default 5), and skips angles already within 0.1 degree of a multiple of 90 so an aligned
      // pole is not moved again.
      if (Mathf.Abs(angle % 180.0f) < 90.0f + Tolerance_Angle &&
          Mathf.Abs(angle % 180.0f) > 90.0f - Tolerance_Angle &&
          Mathf.Abs(angle % 90.0f) > 0.1f) {
        poleNode.NodeSync.transform.position =
            GetOrthoSnapPoint2D(otherWallStartPole.NodeSync.transform.position,
                                otherWallEndPole.NodeSync.transform.position,
                                otherWallPole.NodeSync.transform.position);
      }
    }

    // Attach the pole to the wall (split wall into 2)
    EditPole(poleNode);
    // EditPole runs first so the walls already on this pole follow its snapped position before the
    // target wall is cut at that spot.
    SplitWall(otherWallNode.Node, poleNode);
  }

  //==============
  // Given a line (LineStart & LineEnd) and a left out point (Ext_Pt), returns
  // the point on the line that make the new line (Ext_Pt and the result) the
  // shortest and orthogonal to the original line.
  private Vector3 GetOrthoSnapPoint2D(Vector3 LineStart, Vector3 LineEnd,
                                      Vector3 Ext_Pt) {
    Vector2 A = new Vector2(LineStart.x, LineStart.z);
    Vector2 B = new Vector2(LineEnd.x, LineEnd.z);
    Vector2 C = new Vector2(Ext_Pt.x, Ext_Pt.z);
    // Projection parameter of C onto line AB in the XZ plane: t = (AC·AB)/|AB|². Example: A=(0,0),
    // B=(4,0), C=(1,3) gives t=0.25 and the point (1,y,0). t is not clamped, so the result can lie
    // beyond either end of the segment; if A equals B the denominator is zero and t is not finite.
    float t = ((C.x - A.x) * (B.x - A.x) + (C.y - A.y) * (B.y - A.y)) /
              (Mathf.Pow(B.x - A.x, 2) + Mathf.Pow(B.y - A.y, 2));
    // The input's y is kept so the snapped pole stays at the same height; Vector2.y here carries
    // world z.
    return new Vector3(A.x + t * (B.x - A.x), Ext_Pt.y, A.y + t * (B.y - A.y));
  }

  //==============
  public void SplitWall(NodeModel wallNode, NodeModel splitPoleNode) {
    NodeModel startPoleNode =
        wallNode.GetStartPole(); //this gets the pole that starts this wall

    // No start half is built when the split pole is already a neighbour of the start pole, which
    // prevents a duplicate wall along that span.
    if (!startPoleNode.ConnectedWallsandPoles
            .ContainsValue(splitPoleNode.UuId)) {
      // If the split pole is the same as existing walls start pole, do not split, just return.
      NodeModel splitStartWallNode = CreateNewWallNode(wallNode.WallType);
      // Halves are always built from WallModel while keeping the original WallType, so a split
      // door or window gets wall geometry.
      CreateWall(startPoleNode, splitPoleNode,
                 WallModel, splitStartWallNode);

      // Select or deselect the newly created wall based on the status of original wall node.
      if (Bubbles_ME_Data.MEData.SelectedNodes != null
          && Bubbles_ME_Data.MEData.SelectedNodes.ContainsKey(wallNode.UuId)) {
        SelectWall(splitStartWallNode);
      }

      wallNode.AddDependency(splitStartWallNode);
    }

    NodeModel endPoleNode =
        wallNode.GetEndPole(); //this gets the pole that ends this wall
    if (!splitPoleNode.ConnectedWallsandPoles.ContainsValue(
            endPoleNode.UuId)) {
      // If the split pole is the same as existing walls end pole, do not split, just return.
      NodeModel splitEndWallNode = CreateNewWallNode(wallNode.WallType);
      CreateWall(
          splitPoleNode, endPoleNode, WallModel,
          splitEndWallNode);

      // Select or deselect the newly created wall based on the status of original wall node.
      if (Bubbles_ME_Data.MEData.SelectedNodes != null
          && Bubbles_ME_Data.MEData.SelectedNodes.ContainsKey(wallNode.UuId)) {
        SelectWall(splitEndWallNode);
      }

      wallNode.AddDependency(splitEndWallNode);
    }

    // The original is deleted only after both halves exist; otherwise its end poles, with only
    // this wall, would be deleted with it.
    DeleteSingleWall(
        wallNode, false); //after we have split the walls we can get rid of the starting wall
    // Refreshes the walls attached to the split pole after the rebuild.
    EditPole(splitPoleNode); // so they will be attached to the walls we made previously
  }

  /// <summary>
  ///     In case we need to merge a pole onto an existing pole this is the
  ///     function we would want
  /// </summary>
  private void MergePoles(NodeModel newPole, NodeModel oldPole,
                          bool snapping = true) {
    List<NodeModel> FindSameWalls = new List<NodeModel>();

    IList<string> oldPoleWalls =
        new List<string>(oldPole.ConnectedWallsandPoles.Keys);
    foreach (string wallId in oldPoleWalls) {
      NodeModel wall = UserData.GetNode(NodeType.Wall, wallId);
      // A wall already on newPole, or one whose other end is already a neighbour of newPole, would
      // become a duplicate or zero-length wall, so it is collected for deletion instead of being
      // reattached.
      if (!newPole.ConnectedWallsandPoles.ContainsKey(wallId)) {
        if (wall.StartPole == oldPole.UuId) {
          if (newPole.ConnectedWallsandPoles.Values.Contains(wall.EndPole)) {
            FindSameWalls.Add(wall);
            continue;
          } else {
            wall.SetStartPole(newPole);


            if (wall.NodeSync != null) {
              wall.NodeSync.UpdateNodeData();
            }
          }
        } else if (wall.EndPole == oldPole.UuId) {
          if (newPole.ConnectedWallsandPoles.Values.Contains(wall.StartPole)) {
            FindSameWalls.Add(wall);
            continue;
          } else {
            wall.SetEndPole(newPole);

            if (wall.NodeSync != null) {
              wall.NodeSync.UpdateNodeData();
            }
          }
        } else {
          Debug.LogError("This wall is not connected to OldPole");
        }
      } else {
        FindSameWalls.Add(wall);
        continue;
      }

      oldPole.AddDependency(wall);
    }

    // Duplicates are deleted only after the loop so the dictionaries being read above are not
    // changed mid-iteration.
    if (FindSameWalls.Count > 0) {
      for (int i = 0; i < FindSameWalls.Count; i++) {
        FindSameWalls[i].AddDependency(newPole);
        DeleteSingleWall(FindSameWalls[i], false);
      }
    }

    // The parent check keeps a pole already flagged for deletion from being deleted a second time.
    if (oldPole.NodeSync != null &&
        oldPole.NodeSync.transform.parent != DeleteParent) {
      oldPole.NodeSync.transform.parent = DeleteParent;
      oldPole.NodeSync.DeleteMe();
    }

    if (snapping) {
      SnapPolesToOrtho(newPole, false);
    }
  }

  /// <summary>
  ///     Snaps a pole or its neighbour so the connected walls meet at a right
  ///     angle when they are close to one
  /// </summary>
  private void SnapPolesToOrtho(NodeModel poleNode, bool notifyNetwork = false) {
    if (poleNode == null || poleNode.ConnectedWallsandPoles == null) {
      return;
    }

    // Only a pole with one or two connected walls is snapped; a pole with three or more walls is
    // left as it is.
    switch (poleNode.ConnectedWallsandPoles.Count) {
      case 1: {
        NodeModel otherPoleNode =
            UserData.GetNode(NodeType.Pole,
                             poleNode.ConnectedWallsandPoles.First().Value);
        if (otherPoleNode == null ||
            otherPoleNode.ConnectedWallsandPoles == null) {
          return;
        }

        foreach (KeyValuePair<string, string> walls in otherPoleNode
                     .ConnectedWallsandPoles) {
          // Skips the wall leading back to poleNode so the angle is measured against another wall
          // of the neighbour.
          if (walls.Value != poleNode.UuId) {
            NodeModel otherPoleNode2 =
                UserData.GetNode(NodeType.Pole, walls.Value);
            Vector3 v_w1 =
                otherPoleNode2.NodeSync.transform.position - otherPoleNode.NodeSync.transform.position;
            Vector3 v_w2 =
                poleNode.NodeSync.transform.position - otherPoleNode.NodeSync.transform.
                                                                     position;
            float angle = Vector3.SignedAngle(v_w1, v_w2, Vector3.up);

            // Same window as in ProcessNearbyWalls: between 85 and 95 degrees for a tolerance of
            // 5, excluding angles already square.
            if (Mathf.Abs(angle % 180.0f) < 90.0f + Tolerance_Angle &&
                Mathf.Abs(angle % 180.0f) > 90.0f - Tolerance_Angle &&
                Mathf.Abs(angle % 90.0f) > 0.1f) {
              otherPoleNode.NodeSync.transform.position =
                  GetOrthoSnapPoint2D(
                      otherPoleNode.NodeSync.transform.position, otherPoleNode2.NodeSync.transform.position
                      , poleNode.NodeSync.transform.position);
              // Returns after the first snap; EditPole moves the attached walls and records an
              // undo for the moved neighbour.
              EditPole(otherPoleNode);
              return;
            }
          }
        }

        break;
      }
      case 2: {
        List<string> walls =
            new List<string>(poleNode.ConnectedWallsandPoles.Values);

        // The dictionary values are pole ids, so these are the two neighbouring poles, looked up
        // as poles despite the variable names.
        NodeModel wallNode1 = UserData.GetNode(NodeType.Pole, walls[0]);
        NodeModel wallNode2 = UserData.GetNode(NodeType.Pole, walls[1]);

        Vector3 v_w1 = wallNode1.NodeSync.transform.position -
                       poleNode.NodeSync.transform.position;
        Vector3 v_w2 = wallNode2.NodeSync.transform.position -
                       poleNode.NodeSync.transform.position;
        float angle = Vector3.SignedAngle(v_w1, v_w2, Vector3.up);

        // Same right-angle window; the pole is then projected onto the line through the first
        // neighbour and itself, using the second neighbour as the external point.
        if (Mathf.Abs(angle % 180.0f) < 90.0f + Tolerance_Angle &&
            Mathf.Abs(angle % 180.0f) > 90.0f - Tolerance_Angle &&
            Mathf.Abs(angle % 90.0f) > 0.1f) {
          poleNode.NodeSync.transform.position =
              GetOrthoSnapPoint2D(wallNode1.NodeSync.transform.position,
                                  poleNode.NodeSync.transform.position,
                                  wallNode2.NodeSync.transform.position);
          EditPole(poleNode);
          return;
        }

        break;
      }
    }
  }

  /// <summary>
  ///     this is used when deleting a single wall ... it will properly merge
  ///     the poles as well
  /// </summary>
  public void DeleteSingleWall(NodeModel wallNode, bool updateRooms) {
    // Repeated deletes of the same wall, as from a merge and a split in one pass, return here.
    if (wallNode.NodeSync == null || wallNode.IsDelete) {
      return;
    }

    NodeModel startPoleNode = wallNode.GetStartPole();
    NodeModel endPoleNode = wallNode.GetEndPole();

    GameObject wallGameObject = wallNode.NodeSync.gameObject;

    bool startPoleHasOnlyOneWall;
    // A pole whose only wall is this one is deleted with it; otherwise just the connection is
    // dropped so the pole stays for its other walls.
    if (startPoleNode.ConnectedWallsandPoles.Count == 1 &&
        startPoleNode.ConnectedWallsandPoles.First().Key == wallNode.UuId) {
      startPoleHasOnlyOneWall = true;
    } else {
      startPoleNode.RemoveConnectedWall(wallNode.UuId);
      startPoleHasOnlyOneWall = false;
    }

    bool endPoleHasOnlyOneWall;
    if (endPoleNode.ConnectedWallsandPoles.Count == 1 &&
        endPoleNode.ConnectedWallsandPoles.First().Key == wallNode.UuId) {
      endPoleHasOnlyOneWall = true;
    } else {
      endPoleNode.RemoveConnectedWall(wallNode.UuId);
      endPoleHasOnlyOneWall = false;
    }

    // Reparenting under DeleteParent flags the object so the overlap scans skip it before its
    // destruction is complete.
    wallGameObject.transform.parent = DeleteParent;
    Bubbles_ME_Data.MEData.DeselectObject(wallNode);
    wallNode.NodeSync.DeleteMe();

    if (startPoleHasOnlyOneWall) {
      startPoleNode.NodeSync.transform
                  .parent = DeleteParent; //flags the pole for deletion
      startPoleNode.NodeSync.DeleteMe();
    }

    if (endPoleHasOnlyOneWall) {
      endPoleNode.NodeSync.transform.parent = DeleteParent;
      endPoleNode.NodeSync.DeleteMe();
    }

    SendSelectedWallDataToUIManager();
  }

  /// <summary>
  ///     delete multiple walls
  /// </summary>
  public void DeleteMultipleWalls(List<NodeModel> WallObjs) {
    if (WallObjs is null || WallObjs.Count == 0) {
      return;
    }

    foreach (NodeModel wall in WallObjs) {
      DeleteSingleWall(wall, false);
    }

    // The chain's current pole may have been deleted, so it is cleared and the next tap starts a
    // new chain.
    CurrLocalSelectedPole = null;
    NewChain = true;
  }

  //==============
  public void DeleteAllWallsDoorsWindows() {
    List<NodeModel> wallsToDelete =
        UserData.MENodes[NodeType.Wall].Values.ToList();
    DeleteMultipleWalls(wallsToDelete);
  }

  //==============
  public void AddWallWithData(NodeModel wallNode, NodeModel pole1Node, NodeModel pole2Node) {
    float wallHeight = wallNode.WallHeight;
    pole1Node.Position.y = wallHeight / 2f;
    pole2Node.Position.y = wallHeight / 2f;

    StartNewPole(pole1Node);
    LoopPole(pole1Node, pole2Node, wallNode);
  }

  //==============
  public List<WallPairs> GetWallDataInJson(WallType wallType) {
    List<WallPairs> WallJsonValues = new List<WallPairs>();

    foreach (NodeModel wallNode in UserData.MENodes[NodeType.Wall].Values) {
      if (wallNode.WallType == wallType) {
        WallPair wP = new WallPair();
        List<Point> pointList = new List<Point>();
        Point point = new Point(0f, 0f);

        NodeModel pole1Node = wallNode.GetStartPole();
        NodeModel pole2Node = wallNode.GetEndPole();

        point.x = -pole1Node.NodeSync.transform.localPosition
                            .x; //note this is oposite ... we need to figure out this offset issue
        point.y = pole1Node.NodeSync.transform.localPosition.z;
        pointList.Add(point);

        point = new Point(0f, 0f);

        point.x = -pole2Node.NodeSync.transform.localPosition.x;
        point.y = pole2Node.NodeSync.transform.localPosition.z;
        pointList.Add(point);

        wP.Points = pointList;
        wP.WallId = wallNode.UuId;
        wP.PoleId_1 = pole1Node.UuId;
        wP.PoleId_2 = pole2Node.UuId;

        wP.WallWidth = wallNode.NodeSync.transform.localScale.x;
        wP.WallHeight = wallNode.NodeSync.transform.localScale.y;

        WallPairs wPValues = new WallPairs();
        wPValues.WallPair = wP;
        WallJsonValues.Add(wPValues);
      }
    }

    return WallJsonValues;
  }

  //==============
  public void EnableDoorColors(bool enable) {
    if (enable && !TM.Two_D) { return; } // Only turn on structure overlay variations in 2'D

    foreach (Transform wall in WallsParent.transform) {
      if (wall.gameObject.tag == "Door") {
        SetStructureColors(wall, WallType.Door, enable);
      } else if (wall.gameObject.tag == "Window") {
        SetStructureColors(wall, WallType.Window, enable);
      }
    }
  }

  //==============
  public void SetStructureColors(Transform objTransform, WallType wallType, bool enable) {
    // The structure colored parts are the children of the last child of the wall object.
    foreach (Transform child in objTransform.GetChild(objTransform.childCount -
                                                       1)) {
      if (child.gameObject.TryGetComponent(out MeshRenderer mR)) {
        SetStructureColors(mR, wallType, enable);
      }
    }
  }

  //==============
  public void SetStructureColors(MeshRenderer mR, WallType wallType, bool enable) {
    Material mat;
    Material windowMat;

    // Selection is read from the material name containing SelectMaterial.
    bool selected =
      mR.sharedMaterial.name.Contains($"SelectMaterial");

    if (enable && !selected) {
      mat = GreenMat;
      windowMat = BlueMat;
    } else if (enable & selected) {
      mat = HighlightSelectionDoor;
      windowMat = HighlightSelectionWindow;
    } else if (!enable & selected) {
      mat = HighlightSelectionWall;
      windowMat = HighlightSelectionWall;
    } else {
      mat = GrayMat;
      windowMat = GrayMat;
    }

    switch (wallType) {
      case WallType.Wall:
        break;
      case WallType.Door:
        mR.sharedMaterial = mat;

        break;
      case WallType.Window:
        mR.sharedMaterial = windowMat;
        break;
    }
  }

  //==============
  public void SelectObjects(bool EndTouch = false) {
    if (PopupCreateBubble.Instance != null) { return; } // disable while creating new bubble

    if (ObjectUI_BottomRight.Instance != null &&
        ObjectUI_BottomRight.Instance
                            .Clicked) // hacky way to exit EndTouch early when a difference occures 
    {
      ObjectUI_BottomRight.Instance.Clicked = false;
      return;
    }

    if (TM.SingleTapInfo == null || !TM.SingleTapInfo.Info_IsSuccessful) {
      return;
    } //this skips the fact the your finger isn't down, the intial touch was't stored or a finger swipe or finger scrollin1

    string touchTag = TM.SingleTapInfo.TouchTag;

    if (Bubbles_ME_UI.UIManager.Instance
                               .isViewOnly)
    {
      return;
    }

    if (!TM.SelectTap) {
      return;
    }

    if (!TM.MovingTap) {
      return;
    } // we aren't moving our finger enough to warrent...

    if (TM.SelectTapInfo == null) {
      return;
    } //we dont have valid select info

    string tag = TM.SelectTapInfo.TouchTag;

    if (tag == "") {
      return;
    }

    if (tag == "PoleMarker" && TM.SelectTapInfo.RaycastedObject &&
        TM.SelectTapInfo.RaycastedObject.transform &&
        TM.SelectTapInfo.RaycastedObject.transform.parent &&
        TM.SelectTapInfo.RaycastedObject.transform.parent.gameObject) {
      GameObject PoleObj =
          TM.SelectTapInfo.RaycastedObject.transform.parent.gameObject;

      // The tap offset is subtracted so the pole does not jump to the finger on the first move.
      Point3 currPoint = SpacialFunctions.GetWorldPosition(
          TM.ViewingCamera.ScreenPointToRay(
              TM.MovingTapInfo.TouchPosition - TM.SingleTapInfo.TouchObjOffset),
          Bubbles_ME_Data.MEData.FloorMask);
      if (currPoint == null) {
        return;
      }

      Vector3 pos = currPoint.ToVector3();
      // The pole's y is set to its y scale, which for a cylinder is half its height, keeping the
      // base on the floor.
      pos.y = PoleObj.transform.localScale.y;

      // --- Moving Pole
      if (pos.x != 0) {
        PoleObj.transform.position = pos;
        EditPole(PoleObj.GetComponent<NodeSync>().Node, EndTouch);
      }
    }
  }

  /// <summary>
  ///     Activate a wall
  /// </summary>
  private void SelectWall(NodeModel wallNode) {
    // SelectObject's return value decides the branch: true shows the wall, and otherwise the same
    // call deselects it.
    if (Bubbles_ME_Data.MEData.SelectObject(wallNode)) {
      try {
        ShowWall(wallNode);
        ShowWallPoles(wallNode);
        ShowWallPoleMarkers(wallNode);
      } catch (Exception e) {
      }

      aja.SendMessage("WallSelected", true);
    } else {
      try {
        Bubbles_ME_Data.MEData.DeselectObject(wallNode);

        HideWallAndPolesIfNecessary(wallNode);
      } catch (Exception e) {
      }

      if (Bubbles_ME_Data.MEData.SelectedNodes == null ||
          Bubbles_ME_Data.MEData.SelectedNodes.Count == 0) {
        aja.SendMessage("WallSelected", false); //clear the wall selection UI
      }
    }
  }

  /// <summary> Select all walls </summary>
  ///     should have no parameters
  public void SelectAllWalls() {
    if (!UserData.MENodes.ContainsKey(NodeType.Wall) ||
        UserData.MENodes[NodeType.Wall] == null) {
      return;
    }

    List<NodeModel> wallNodes = UserData.MENodes[NodeType.Wall].Values.ToList();

    // Every wall is selected here and shown once by ShowAllWalls, which raises SelectedWallCount
    // once per wall.
    foreach (NodeModel wallNode in wallNodes) {
      Bubbles_ME_Data.MEData.SelectObject(wallNode);
    }

    ShowAllWalls();
    ShowAllPoleMarkers(true);
  }

  //==============
  /// <summary>  Deselect all walls </summary>
  /// should have no parameters
  public void DeSelectAllWalls() {
    if (Bubbles_ME_Data.MEData.SelectedNodes != null &&
        Bubbles_ME_Data.MEData.SelectedNodes.Count != 0) {
      NodeModel wallNode;
      // HideWall can delete a stale node; if that changes SelectedNodes during this loop the
      // enumeration throws.
      foreach (KeyValuePair<string, NodeModel> wallData in Bubbles_ME_Data.MEData.SelectedNodes) {
        wallNode = wallData.Value;
        HideWall(wallNode);
      }
    }

    Bubbles_ME_Data.MEData.ClearSelectedNodes();

    aja.SendMessage(
        "WallSelected",
        false);
  }

  //==============
  /// <summary>Send selected wall data to UI manager</summary>
  public void SendSelectedWallDataToUIManager() {
    if (Bubbles_ME_Data.MEData.SelectedNodes == null) {
      return;
    }

    // Send data to UI Manager
    string wallIds = "";

    foreach (NodeModel wallNode in Bubbles_ME_Data.MEData.SelectedNodes.Values) {
      wallIds += wallNode.UuId + ",";
    }

    if (wallIds.Length == 0) {
      return;
    }

    // string.Remove returns a new string and the result here is not stored.
    wallIds.Remove(wallIds.Length - 1); //removing the last comma
  }

  // endregion

    //==============
    public void UpdateScale(float oldScale, float newScale) {
        float yScale = 1;
        PolesParent.transform.localScale = new Vector3(newScale, yScale, newScale);
        foreach (Transform pole in PolesParent.transform) {
            // poles were originally at 6" wide and tall
            pole.localScale = new Vector3(SixInchesToMeter / newScale, pole.localScale.y, SixInchesToMeter / newScale);
        }


        WallsParent.transform.localScale = new Vector3(newScale, yScale, newScale);
        WallMeasurementButtonsParent.localScale = new Vector3(newScale, newScale, newScale);
        foreach (Transform wall in WallsParent.transform) {
            wall.localScale = new Vector3(SixInchesToMeter / newScale, wall.localScale.y, wall.localScale.z);
        }

        foreach (Transform wallmeasurementbutton in WallMeasurementButtonsParent) {
            wallmeasurementbutton.localScale = new Vector3(5f / newScale, 5f / newScale, 1);
        }

        // Bubbles
        BubbleFactory.Instance.BubbleMarkersParent.localScale = new Vector3(newScale, newScale, newScale);
        BubbleFactory.Instance.GoldenBubbleScale = newScale;
        foreach (Transform bubbleMarker in BubbleFactory.Instance.BubbleMarkersParent.transform) {
            bubbleMarker.localScale = Vector3.one / newScale;
        }
        
        // Furnishings
        FurnishingFactory.Instance.FurnishingParent.transform.localScale = new Vector3(newScale, newScale, newScale);
        foreach (Transform furnishing in FurnishingFactory.Instance.FurnishingParent.transform) {
            // Multiplying by the old scale and dividing by the new keeps the world size steady
            // when the parent scale changes; going from 1 to 2, a child of 1 becomes 0.5.
            furnishing.localScale = furnishing.localScale * oldScale;
            furnishing.localScale = furnishing.localScale / newScale;
        }

        // Scaleable
        FurnishingFactory.Instance.ScaleableParent.transform.localScale = new Vector3(newScale, newScale, newScale);
        foreach (Transform scaleable in FurnishingFactory.Instance.ScaleableParent.transform) {
            scaleable.localScale = scaleable.localScale * oldScale;
            scaleable.localScale = scaleable.localScale / newScale;
        }



        // Rooms
        RoomsFactory
            .Instance
            .RoomsParent.transform.localScale =
            new Vector3(newScale, newScale, newScale);

        // Floor
        FloorManager.Instance.SetFloorPlanScale(oldScale, newScale);
    }

    //==============
    public void ReScalePlan(float measurement) {
        FloorManager.Instance.MyRescalingFloor = true;
        FloorManager.Instance.MyRescalePostFloorLinesSuccess = false;
        FloorManager.Instance.MyRescalePutAssetsCount = 0;

        // New scale = measured length / (wall's local length × current measurement scale). A
        // measured 4 m for a local 2 m wall at measurement scale 1 gives 2.
        float newScale = measurement / ((SelectedMesurementWallNode.NodeSync.transform.localScale.z) * CurrentMeasurementScale);
        
        Debug.Log($"NewScale: {newScale}");

        // Runs before MEScaleFactor is overwritten so it still receives the old scale.
        UpdateScale(UserData.CurrentFloorNode.MEScaleFactor, newScale);
        UserData.CurrentFloorNode.MEScaleFactor = newScale;
        if (UserData.CurrentFloorNode.NodeSync != null) {
            UserData.CurrentFloorNode.NodeSync.UpdateNodeData(); // update data for this floor and send update to backend
        }
        aja.SendMessage("ME_ASSET_CLEAR_DIRTY");
    }


    //==============
    private void ResetModes() {
        DeSelectAllWalls();
        ChainWall = false;
        SingleWall = false;
    }



    //==============
    public void ModeChange(int Mode) {
        // The room settings menu is closed only when leaving an active mode for mode 0.
        if (Mode == 0 && Curr_Mode != 0) {
      aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE",
                      gameObject.name, false,
                      "close_all"); //the room menu goes away when the walls are editable and the walls go awayy when the room menu comes back
    }

    Curr_Mode = Mode;

    Debug.Log($"Curr_Mode: {Curr_Mode}");

    switch (Curr_Mode) {
      case 0: // turn off bubble creator)
        HideAllPoles();
        HideAllWalls();
        NewChain = true;

        if (CurrLocalSelectedPole is not null) {
          if (CurrLocalSelectedPole.NodeSync != null) {
            // A chain's first pole without walls is deleted when the editor turns off.
            if (CurrLocalSelectedPole.ConnectedWallsandPoles == null ||
                CurrLocalSelectedPole.ConnectedWallsandPoles.Count == 0) {
              CurrLocalSelectedPole.NodeSync.DeleteMe();
            }
          }
        }
        CurrLocalSelectedPole = null;

        break;

      case 1:
      case 8:
      case 9:
        if (NewChain) {
          ShowAllPoles();
          ShowAllWalls();
        } else {
          DeSelectAllWalls();
          // Continuing a chain requires CurrLocalSelectedPole with a live NodeSync here.
          SetObjMaterial(CurrLocalSelectedPole.NodeSync.transform, BlueMat);
        }

        break;
    }
  }

  //==============
  public void ResetEverything() {
    DeleteAllWallsDoorsWindows();
    SelectedMesurementWallNode = null;
    OutlineObjects.Instance.RemoveAllOutlines(userOutlineColor);
    WallProps.transform.position = Vector3.zero;
  }

  //==============
  public void ShowWallProps(bool show) {
    WallProps.SetActive(show);
  }

  //==============
  public void InitMeasurementPopup() { }

  //==============
  public void ToggleWallHeightTabs(string filter, object[] p) {
    string mode = aja.ParseParam<string>(p, 0);
    // The height tabs are child 0 of this object; nothing happens when there are no children.
    if (transform.childCount == 0)
      return;
    if (mode == "wall_height")
      transform.GetChild(0).gameObject.SetActive(true);
    else transform.GetChild(0).gameObject.SetActive(false);
  }

    public void AddChainWall() {
    }
    }
}
