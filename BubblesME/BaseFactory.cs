/*
 * Turns toolbar selections and pointer clicks into new asset nodes, and keeps those nodes in step
 * across peers over the message bus. Ribbon messages switch the factory on and off and choose its
 * NodeTemplate. A pointer-up on a floor, wall or room plane then passes through Create, which
 * builds node models and calls NetworkSyncAndCreateAssetNode for each. That method broadcasts the
 * node and builds it locally, and remote copies arrive through OnNetworkSyncAndCreateAssetNode.
 * Subclasses supply GetNodeTemplateByName and CreateAssetNode, and CreateAssetNode must set
 * CurrentCreatedNode, which both sync paths read afterwards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DraraVel.Context;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;

public class BaseFactory : MyMonoBehaviour
{
    /// <summary>
    /// Tags this factory's network events, and OnNetworkSyncAndCreateAssetNode only handles events
    /// whose type equals this value.
    /// </summary>
    public string FactoryIdentifier = "Node";

	//Public Vars
	public bool IsFactoryActive { get; set; }
    public GameObject NodeTemplate { get; protected set; }

    /// <summary>
    /// Last GameObject built by CreateAssetNode, read straight after that call to announce and
    /// activate the node.
    /// </summary>
    protected GameObject CurrentCreatedNode;
    protected Transform DynamicNodeParent;

    public GameObject CurrentAsset;

    public string ButtonCategory;
    public string ToolBarMode;

    public override void Awake()
    {
        base.Awake();
        LoadDynamicRibbons();
    }
    private void LoadDynamicRibbons()
    {
    }
    /// <summary>
    /// Selecting a sub-ribbon activates the factory. Any other ribbon selection or deselection, or
    /// the room settings toggle, deactivates it.
    /// </summary>
    protected override void RegisterMessageListeners()
    {
        base.RegisterMessageListeners();
        AddMessageListener(OnActivate, "MESubRibbonSelected");
        AddMessageListener(OnDeactivate, "MESubRibbonDeSelected");
        AddMessageListener(OnDeactivate, "MERibbonSelected");
        AddMessageListener(OnDeactivate, "MERibbonDeSelected");

        AddMessageListener(OnDeactivate, "ROOM_SETTINGS_ACTIVE", "TOGGLE");

        AddMessageListener(OnNetworkSyncAndCreateAssetNode, "NetworkSyncAndCreateAssetNode");
        // The extra filter limits pointer-up handling to floor, wall and room plane hits.
        AddMessageListener(OnSelectObjectUp, "SELECT_OBJECT_UP", "Floor,Wall,RoomPlane");
    }
    public virtual GameObject GetNodeTemplateByName(string name)
    {
        return null;
    }
    /// <summary>
    /// Called when creation tool is chosen from toolbar.
    /// signals Factory is active
    /// </summary>
    public virtual void OnActivate(string filter, object[] p)
    {
        if (p == null || p.Length < 2)
            return;

        // Parameter 0 is the button category and parameter 1 the mode. The mode's string form
        // doubles as the template name for GetNodeTemplateByName when no template GameObject is
        // passed as parameter 2.
        ButtonCategory = p.ParseParam<string>(0);
        ToolBarMode = p.ParseParam<eME_Modes>(1).ToString();

        var nodeTemp = p.ParseParam<GameObject>(2);
        if (nodeTemp != null)
        {
            NodeTemplate = nodeTemp;
            return;
        }

        NodeTemplate = GetNodeTemplateByName(ToolBarMode);
    }
    /// <summary>
    /// called when any on/off function is chosen from toollbar.
    /// Signals the Factory is no Longer active.
    /// </summary>
    public void OnDeactivate(string filter, object[] parameters)
    {
        NodeTemplate = null;
        // Clearing the flag makes Create and OnSelectObjectUp do nothing until a later activation
        // sets it again.
        IsFactoryActive = false;
    }
    /// <summary>
    /// This function is custom and will vary between factories. Bubbles are different than Ribbon Assets, so make a custom Create function per Factory.
    /// </summary>
    public virtual NodeSync CreateAssetNode(NodeModel templateNode, bool initNode = false, float budget = 0f)
    {
        return null;
    }
    /// <summary>
    /// This function is custom and will vary between factories. Bubbles are different than Ribbon Assets, so make a custom Create function per Factory.
    /// </summary>
    public virtual NodeSync CreateDynamicAssetNode(NodeModel templateNode, bool initNode = false, float budget = 0f)
    {
        return null;
    }
    protected virtual void OnNetworkSyncAndCreateAssetNode(string eventFilter, params object[] p)
    {
        // The event filter carries both the sender and the event type, which are split out here.
        string senderID = eventFilter.ParseEventSender();
        string evenType = eventFilter.ParseEventType();

        // Own broadcasts are skipped because the sender already built the node locally. Events
        // tagged with another factory's identifier are skipped as well.
        if (!BasicContext.IsMessageSenderMe(senderID) && (evenType == FactoryIdentifier))
        {
            // The payload at index 0 is the JSON written by NetworkSyncAndCreateAssetNode and is
            // converted back into a NodeModel.
            global::RestIntegration.NodeModel n = JsonConvert.DeserializeObject<NetworkNodeModel>(p.ParseParam<string>(0)).NetworkNodeToNodeModel();
            CreateAssetNode(n, true);

            // Remote creations are announced with selection off, so a peer's new node never
            // becomes selected here.
            SendMessageImmediate("ME_FACTORY_CREATED_NODE", FactoryIdentifier, CurrentCreatedNode, false);
            App.SendMessage("UpdateJustTheBubbleCount");
            CurrentCreatedNode.SetActive(true);
        }
    }
    /// <summary>
    /// Sends first and then builds locally. The returned object is whatever the CreateAssetNode
    /// override stored in CurrentCreatedNode.
    /// </summary>
    protected virtual GameObject NetworkSyncAndCreateAssetNode(NodeModel n, bool selectNewNode = true)
    {
        string nString = JsonConvert.SerializeObject(new NetworkNodeModel(n));
        SendNetworkMessage("NetworkSyncAndCreateAssetNode", FactoryIdentifier, nString);
        CreateAssetNode(n, true);

        SendMessageImmediate("ME_FACTORY_CREATED_NODE", FactoryIdentifier, CurrentCreatedNode, selectNewNode);
        App.SendMessage("UpdateJustTheBubbleCount");
        CurrentCreatedNode.SetActive(true);

        return CurrentCreatedNode;
    }
    public GameObject CreateDynamicAsset(string attributes = "")
    {
        // Builds a standalone asset under the current floor with a fresh UUID, then syncs it
        // without selecting it.
        NodeModel node = NodeFactory.CreateLocalNode(NodeType.Asset, "Dynamic-Asset", UserData.CurrentFloorNode.UuId, NodeType.Floor, Encode.GetNewUUID(), "");
        node.PrefabName = "Dynamic-Asset";
        node.attributesString = attributes;

        return NetworkSyncAndCreateAssetNode(node, false);
    }
    /// <summary>
    /// Works only while the factory is active. When several models are built, the return value is
    /// the last node created.
    /// </summary>
    public virtual GameObject Create(GameObject nodeTemplate, Point3 worldHitPos, Quaternion rot, Vector3 scale , string attributes = "", bool selectNewNode = true)
    {
        GameObject result = null;
        if (IsFactoryActive)
        {
            if (nodeTemplate != null)
                worldHitPos.y = nodeTemplate.transform.position.y;

            List<NodeModel> newTemplateModels = CreateObjectNodeModels(nodeTemplate, worldHitPos, rot, UserData.CurrentFloorNode.UuId, NodeType.Floor);
            foreach (var newNodeModel in newTemplateModels)
            {
                // A zero scale means "keep the model's scale". For example, OnSelectObjectUp
                // passes Vector3.zero, so the template's scale stays.
                newNodeModel.Scale = (scale != Vector3.zero) ? new Point3(scale) : newNodeModel.Scale;
                newNodeModel.attributesString = attributes;
                result = NetworkSyncAndCreateAssetNode(newNodeModel, selectNewNode);
            }
            // In "End" mode the toolbar button is named after the template. In every other mode it
            // is named after the mode string.
            App.SendMessage("DeactivateToolbarButton", "", "", ToolBarMode == "End" && nodeTemplate != null ? nodeTemplate.name : ToolBarMode);
        }
        return result;
    }
    public virtual GameObject Create(string ObjectTemplate, Point3 worldHitPos, Quaternion rot, Vector3 scale, string attributes = "", bool selectNewNode = true)
    {
        // Forces the factory active just for this call, so a scripted create works without a
        // toolbar selection. The flag is left false afterwards, whatever its earlier value.
        IsFactoryActive = true;
        ToolBarMode = ObjectTemplate;
        NodeTemplate = GetNodeTemplateByName(ToolBarMode);
        // Virtual dispatch sends this call to a subclass override of the GameObject overload when
        // one exists.
        GameObject result = Create(NodeTemplate, worldHitPos, rot, scale, attributes, selectNewNode);
        IsFactoryActive = false;
        return result;
    }

    /// <summary>
    /// Returns an empty list when the factory is inactive or the template is null, and null when
    /// the position is null.
    /// </summary>
    protected List<NodeModel> CreateObjectNodeModels(GameObject nodeTemplate, Point3 createPosition, Quaternion? rot, string parentID, NodeType parentType, float budget = 0f)
    {
        List<NodeModel> returnList = new List<NodeModel>();
        if (IsFactoryActive && nodeTemplate != null)
        {
            if (createPosition == null)
                return null;

            createPosition.y = nodeTemplate.transform.position.y;
            FurnishingGroup fGroup;
            // A furnishing-group template gives one asset node per item. All of them share the
            // click position and keep each item's own rotation, so a group of three items gives
            // three nodes.
            if (nodeTemplate.TryGetComponent(out fGroup))
            {
                var names = new List<string>();
                var positions = new List<Point3>();
                var rotations = new List<Point4>();
                for (int i = 0; i < fGroup.Items.Count; i++)
                {
                    names.Add(fGroup.Items[i].Name);
                    positions.Add(new Point3(fGroup.Items[i].Position));
                    rotations.Add(new Point4(fGroup.Items[i].Rotation));
                    var itemName = fGroup.Items[i].Name;
                    var itemRot = fGroup.Items[i].Rotation;
                    var node = NodeFactory.CreateLocalNode(NodeType.Asset, itemName, parentID, parentType, Encode.GetNewUUID(), "");
                    node.PrefabName = itemName;
                    node.Position = createPosition;
                    node.Rotation = new Point4(itemRot);
                    AddChildNodesToNodeModel(node, nodeTemplate);
                    returnList.Add(node);
                }
            }
            else
            {
                var node = NodeFactory.CreateLocalNode(NodeType.Asset, nodeTemplate.name, parentID, parentType, Encode.GetNewUUID(), "");
                // The budget is truncated to an int, so 2.9 becomes 2.
                node.Budget = (int)budget;
                node.PrefabName = nodeTemplate.name;
                node.Position = createPosition;
                node.Rotation = Point4.identity;
                AddChildNodesToNodeModel(node, nodeTemplate);
                returnList.Add(node);
            }
        }
        return returnList;
    }
    protected void AddChildNodesToNodeModel(NodeModel n, GameObject nodeTemplate = null)
    {
        // Without a template, the prefab name stored on the node is used to look one up.
        if(nodeTemplate == null)
            nodeTemplate = GetNodeTemplateByName(n.PrefabName);

        // Adds one SmartIcon child, with a new UUID, for each static bubble on the first
        // CollisionEffects component under the template. Three static bubbles give three children.
        foreach (var item in nodeTemplate.GetComponentInChildren<Bubbles_ME.CollisionEffects>().StaticBubbles)
        {
            n.AddChild(NodeType.SmartIcon, Encode.GetNewUUID());
        }
    }

    public void OnSelectObjectUp(string messageName, params object[] p)
    {
        if (IsFactoryActive)
        {
            // Reads parameter 0 as the ray, 3 as the placement rotation and 5 as a value passed
            // with the 3D hit mask into the world-position lookup.
            var ray = p.ParseParam<Ray>(0);
            var pref = p.ParseParam<Quaternion>(3);
            var hitmask = p.ParseParam<float>(5);

            Point3 worldHitPos = SpacialFunctions.GetWorldPosition(ray, Bubbles_ME_Data.MEData.All3DHitMask, hitmask);

            // A null position means nothing was hit, so nothing is created.
            if (worldHitPos == null) { return; }
            Create(this.NodeTemplate, worldHitPos, pref, Vector3.zero);
        }
    }


}
