/*
 * Places bubble markers, which are SmartIcon nodes, on the floor plan through BaseFactory's sync
 * pipeline. Init first rebuilds the bubbles stored in UserData and makes sure a golden bubble
 * exists. After that, each click goes to the Create override, which builds a SmartIcon model and
 * passes it to NetworkSyncAndCreateAssetNode. That call lands in CreateAssetNode, which
 * instantiates the marker prefab. Single mode closes the bubble menu after one placement. Multi
 * mode closes it after MaxBubble_MulitCount placements, tracked in BubbleCount, which the
 * "ResetBubbleCount" message also clears.
 */
using System.Linq;
using FendaTo.Framework;
using Bubbles;
using Bubbles_ME;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;

public class BubbleFactory : BaseFactory
{
	public static BubbleFactory Instance;

	//ToolBars
	[Header("Bubble Toolobar Objects")]
	public GameObject FloorPlanPlane;
	public Transform BubbleMarkersParent;
	public GameObject BubbleMarkerPrefab;
	public Transform GoldenBubbleParent;
	public GameObject GoldenBubblePrefab;
	public GameObject FloorPlanCenter;
	public float GoldenBubbleScale;

	public BubbleMarker GoldenBubble;

	//Current Bubble Used for Comment Creation Path.
	public BubbleMarker CurrentBubbleMarker;

	public bool IsSingleBubble = true;
	public int MaxBubble_MulitCount = 5;

	/// <summary>
	/// Placements in the current multi-bubble session. It is compared with MaxBubble_MulitCount and
	/// goes back to zero at the limit or on reset.
	/// </summary>
	protected int BubbleCount;

	protected TouchManager TM;

	protected bool SingleBubble;

	protected bool ShowBubbles = false;

	#region Init
	public override void Awake()
	{
		base.Awake();
		// Set after base.Awake so that network events tagged "Bubble" reach this factory.
		FactoryIdentifier = "Bubble";

		Instance = this;
	}
    public override void OnActivate(string filter, object[] parameters)
    {
        base.OnActivate(filter, parameters);
		IsSingleBubble = ToolBarMode == "Bubble_Single";
		// Only the two bubble modes activate the factory. Any other mode leaves it inactive, so
		// clicks are ignored.
		IsFactoryActive = IsSingleBubble || ToolBarMode == "Bubble_Multi";
    }
    public void Init()
	{
		CreateFloorBubbles();

		AddMessageListener(ResetBubbleCount, "ResetBubbleCount");
	}
	#endregion
	public void CreateFloorBubbles()
	{
		bool hasGoldenBubble = false;
		if (UserData.MENodes != null && UserData.MENodes.ContainsKey(NodeType.SmartIcon))
		{
			// Works on a copy of the values, so creating nodes inside the loop cannot change the
			// collection being enumerated.
			foreach (NodeModel bubble in UserData.MENodes[NodeType.SmartIcon].Values.ToList())
			{
				bool hasAssetNode = false;
				if (UserData.MENodes.ContainsKey(NodeType.Asset))
				{
					// Bubbles whose parent is a stored asset node are skipped here, and only
					// free-standing floor bubbles are restored.
					hasAssetNode = UserData.MENodes[NodeType.Asset].ContainsKey(bubble.ParentUuId);
				}

				if (!hasAssetNode)
				{
					if (bubble.MyBubbleType == SmartIconType.Golden)
					{
						CreateGoldenBubble(bubble);
						hasGoldenBubble = true;
					}
					else
					{
						// Called with newNode false, which counts as a restore.
						CreateAssetNode(bubble);
					}
				}
			}
		}

		if (!hasGoldenBubble)
		{
			// The fallback golden bubble goes at the floor plan centre's x and z, with a fixed
			// height of -2.72.
			Vector3 templatePos = new Vector3(FloorPlanCenter.transform.position.x, -2.72f, FloorPlanCenter.transform.position.z);//Model To Pos
			var goldenBubble = CreateNewBubbleNode("GoldenBubble", templatePos, Quaternion.identity, UserData.CurrentFloorNode.UuId, NodeType.Floor, SmartIconType.Golden);
			CreateGoldenBubble(goldenBubble);

		}
		App.SendMessage("UpdateJustTheBubbleCount");
	}
	#region Bubble Creation
	/// <summary>
	/// Ignores the template and scale and does not check IsFactoryActive. Each call builds one
	/// Design bubble at the hit point.
	/// </summary>
	public override GameObject Create(GameObject nodeTemplate, Point3 worldHitPos, Quaternion rot, Vector3 scale, string attributes = "", bool selectNewNode = true)
	{
		ShowBubbles = true;
		GameObject result = null;
		Vector3 wHP = worldHitPos.ToVector3();

		// This will Translate the asset for the proper location for image based methods. 
		wHP += rot * (Vector3.up * 0.02f); 
		// The point is moved 0.02 along the rotated up axis. With an identity rotation, y goes up
		// by 0.02.
		var node = CreateNewBubbleNode("Misc_Bubble", wHP, rot, UserData.CurrentFloorNode.UuId, NodeType.Floor, SmartIconType.Design);
        node.attributesString = attributes;
        result = NetworkSyncAndCreateAssetNode(node, selectNewNode);
        if (IsSingleBubble)
		{
			App.SendMessage("ME_DEACTIVATE_SUB_MENU", $"{eME_UICategory.Bubble},{eME_Modes.Bubble_Single}");
			App.SendMessage("ME_TOGGLE_CAT_OFF", eME_UICategory.End.ToString());
			Bubbles_ME_Data.MEData.ClearSelectedNodes();
			if(selectNewNode)
				App.SendMessageImmediate("ToggleShowBubbles", true);
		}
		else
		{
			BubbleCount++;
			// With the default limit of 5, the fifth placement closes the menu and sets the count
			// back to zero.
			if (BubbleCount >= MaxBubble_MulitCount)
			{
				App.SendMessage("ME_DEACTIVATE_SUB_MENU", $"{eME_UICategory.Bubble},{eME_Modes.Bubble_Multi}");
				App.SendMessage("ME_TOGGLE_CAT_OFF", eME_UICategory.End.ToString());
				Bubbles_ME_Data.MEData.ClearSelectedNodes();
				BubbleCount = 0;
			}
		}
		return result;
	}
	/// <summary>
	/// newNode decides if we need to enterscope and rampup the new asset
	/// when restoring there is a lot of node, therefore we should not enterscpoe it because it will gonna take sometime that will block the whole process(createrssprints).
	/// </summary>
	public override NodeSync CreateAssetNode(NodeModel bubbleNode, bool newNode = false, float budget = 0f)
	{
		Vector3 pos = bubbleNode.Position.ToVector3();
		Quaternion rot = bubbleNode.Rotation.ToQuaternion();
		GameObject go = Instantiate(BubbleMarkerPrefab,
			pos,
			rot,
			BubbleMarkersParent);
		go.name = bubbleNode.Title ?? "";
		go.transform.localScale = go.transform.localScale;

		BubbleMarker bubble = go.GetComponent<BubbleMarker>();
		// The second argument hides the marker while bubbles are hidden app-wide. The third is
		// true only for restored nodes.
		bubble.Init(bubbleNode, !BubblesAppManager.ShowBubbles, !newNode);

		bubble.Node.BubbleLocationCategory = bubbleNode.BubbleLocationCategory;

		BaseNodeController.GetInstance<BaseBubbleNodeController>(bubble.gameObject, this, "", bubbleNode.PrefabName, newNode);

		// Both fields are set here because NetworkSyncAndCreateAssetNode and
		// OnNetworkSyncAndCreateAssetNode read CurrentCreatedNode right after this call returns.
		CurrentCreatedNode = go;
		CurrentBubbleMarker = bubble;

		App.SendMessage("SmartIconCreated", bubbleNode, ShowBubbles);

		return bubble.Node.NodeSync;
	}
	public void ResetBubbleCount(string messageName, params object[] p)
	{
		BubbleCount = 0;
	}
	#endregion

	public void CreateGoldenBubble(NodeModel node)
	{
	}
	public NodeModel CreateNewBubbleNode(string title, Vector3 position, Quaternion rotation, string parentUUID, NodeType parentType, SmartIconType bubbleType = SmartIconType.Design)
	{
		// The UUID is left to NodeFactory. Text fields and budget are reset to blank or zero, and
		// the location category to None.
		var node = NodeFactory.CreateLocalNode(NodeType.SmartIcon, title, parentUuId: parentUUID, parentType: parentType);
		node.MyBubbleType = bubbleType;
		node.Position = new Point3(position);
		node.Rotation = new Point4(rotation);
		node.BubbleLocationCategory = SmartIconLocationCategory.None;
		node.Description = "";
		node.Notes = "";
		node.Budget = 0;
		return node;
	}
}
