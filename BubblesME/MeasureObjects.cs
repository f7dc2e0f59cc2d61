/*
 * Draws four distance lines from the selected node toward its front, right, back and left while
 * distance markers are switched on. Node selection, deselection and marker-toggle messages set
 * SelectedObject and IsVisible, and they activate the GameObject only when both allow it.
 * FixedUpdate runs only while the GameObject is active. It then re-measures on every physics step
 * and passes the end points to the MeasuringLine components.
 */
using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using Bubbles_ME;
using Bubbles_ME_UI;
using FendaTo.Framework;


public class MeasureObjects : MonoBehaviour
{
	#region Variables

	protected ODD_Messenger Messenger = new ODD_Messenger();
	float InchesScale = 39.37008f;

	public BaseNodeController SelectedObject = null;

	public MeasuringLine[] LineMeasurements = new MeasuringLine[4];

	#endregion
	#region Properties

	private static MeasureObjects LocalInstance;
	/// <summary>
	/// When no instance exists, first access creates a GameObject named MeasureUI and adds this
	/// component to it. The new component's Awake also registers it and deactivates it.
	/// </summary>
	public static MeasureObjects Instance
	{
		get
		{
			if (LocalInstance == null)
			{
				GameObject managerGameObject = new GameObject("MeasureUI");
				LocalInstance = managerGameObject.AddComponent<MeasureObjects>();
			}

			return LocalInstance;
		}
	}

	private bool IsVisible;

	public LayerMask layerMask;

	#endregion
	
	
	void OnDestroy()
	{
		Messenger.Destroy();
	}

	void Awake()
	{
		LocalInstance = this;
		DontDestroyOnLoad(this);

		// Lines assigned in the inspector are kept. Otherwise four MeasuringLine components are
		// added to this GameObject, one per direction.
		if (LineMeasurements[0] == null)
		{
			LineMeasurements[0] = gameObject.AddComponent<MeasuringLine>();
			LineMeasurements[1] = gameObject.AddComponent<MeasuringLine>();
			LineMeasurements[2] = gameObject.AddComponent<MeasuringLine>();
			LineMeasurements[3] = gameObject.AddComponent<MeasuringLine>();
		}


		Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED", "", "");
		Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED", "", "");
		Messenger.AddMessageListener(OnToggleMarkerVisibility, "ToggleWallHeightTabs", "distance", "");

		// Starts inactive, so FixedUpdate does no measuring until a message enables it.
		gameObject.SetActive(false);
	}

	void OnToggleMarkerVisibility(string messageName, params object[] p)
	{
		string eventType = BasicContext.EventManager.ParseEventType(messageName);
		bool visible = Messenger.ParseParam<bool>(p, 0);

		// Markers are visible only for the distance event with a true flag, and any other event
		// type hides them.
		IsVisible = (eventType == "distance") && visible;

		gameObject.SetActive(IsVisible);

		if (SelectedObject != null)
		{
			foreach (MeasuringLine li in LineMeasurements)
				li.Show(IsVisible);
		}

	}

	void OnNodeDeSelection(string messageName, params object[] p)
	{
		string eventType = Messenger.ParseEventType(messageName);

		// Deselection of any node other than the current one is ignored, because the event type
		// must match the current node's UniqueId.
		if (SelectedObject != null && eventType == SelectedObject.UniqueId)
		{
			SelectedObject = null;
			foreach (MeasuringLine li in LineMeasurements)
				li.Show(false);

			gameObject.SetActive(false);
		}

	}


	void OnNodeSelection(string messageName, params object[] p)
	{
		SelectedObject = Messenger.ParseParam<BaseNodeController>(p, 0);

		// If the parameter yields null, SelectedObject is cleared, but the lines and active state
		// stay as they were.
		if (SelectedObject != null)
		{
			foreach (MeasuringLine li in LineMeasurements)
				li.Show(IsVisible);

			gameObject.SetActive(IsVisible);
		}

	}

	void FixedUpdate()
	{
		if (SelectedObject != null && IsVisible)
			MeasureCardinalDistances();
	}


	void MeasureCardinalDistances()
	{
		if (SelectedObject != null)
		{
			Bubbles_ME.CollisionEffects.EdgeType edgeType = Bubbles_ME.CollisionEffects.EdgeType.Front;

			for (int i = 0; i < LineMeasurements.Length; ++i)
			{
				// Each line is hidden first, so it stays hidden when no distance is found.
				LineMeasurements[i].Show(false);

				switch (i)
				{
					case 0: edgeType = CollisionEffects.EdgeType.Front; break;
					case 1: edgeType = CollisionEffects.EdgeType.Right; break;
					case 2: edgeType = CollisionEffects.EdgeType.Back; break;
					case 3: edgeType = CollisionEffects.EdgeType.Left; break;
				}

				Vector3 point1 = Vector3.zero;
				Vector3 point2 = Vector3.zero;

				// get the measured distance
				float measuredDistance = SelectedObject.MeasureVectorDistance(edgeType, layerMask, out point1, out point2);

				// show or hide it
				if (measuredDistance <= 0)
				{
					LineMeasurements[i].Show(false);
				}
				else
				{
					// Vertically aligned nodes push the label 0.25 along their forward axis and
					// other nodes push it 0.25 upward. MeasuringLine then adds another 0.25
					// upward, so a label for midpoint (1,0,2) on a flat node lands at (1,0.5,2).
					Vector3 offset = new Vector3(0f, 0f, 0f);
					if (SelectedObject.VerticalAligned)
					{
						offset = SelectedObject.transform.forward.normalized * 0.25f;
					}
					else
					{
						offset.y = 0.25f;
					}
					LineMeasurements[i].Show(point1, point2, offset);
				}
			}
		}
	}
}
