/*
 * Produces floor-plan images from a top-down camera and records them as floor plans on the current
 * floor. CamCapture measures the walls' bounding box, recolors walls black, places window and door
 * symbols, and moves non-wall assets away. It then renders one image per requested type through
 * CapturePhoto and restores materials and positions. The images go to SendCreatedFpToDatabase,
 * which builds the floor-plan record, updates the floor and posts a create request whose reply
 * arrives as the CreateFloorPlanResult message. SetColors must come before RemoveColors, and
 * HideClutter before ShowClutter, because each pair shares the fields and offsets that the second
 * one undoes.
 */
using FendaTo.Services;
using Bubbles_ME;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class BurnIn : MyMonoBehaviour
{
	#region ENUM
	public enum BurnInType
	{
		Floorplan,
		Annotated,
		Clean
	}
	/// <summary>
	/// Lowercase labels passed along with each stored image in SendCreatedFpToDatabase.
	/// </summary>
	public static Dictionary<BurnInType, string> TypeNames = new Dictionary<BurnInType, string>
	{
		{ BurnInType.Floorplan, "floorplan" },
		{ BurnInType.Annotated, "annotated" },
		{ BurnInType.Clean, "clean" }
	};

	#endregion ENUM

	Camera Cam;

	const int RenderTextureDepth = 24;
	const float ImageBaseDimension = 1024;
	RenderTexture RenderTextureImage;
	[SerializeField] GameObject AssetParent;

	[SerializeField] GameObject PolesParent;
	[SerializeField] GameObject ScaleTreeParent;

	[SerializeField] List<GameObject> ThingsToHide;
	
	[SerializeField] GameObject WindowSymbol;
	[SerializeField] GameObject DoorSymbol;

	[SerializeField] Annotations.Annotations ScaleTree;

	/// <summary>
	/// Distance added to, or taken from, each axis of every object in ThingsToHide to move it out
	/// of the camera's view.
	/// </summary>
	readonly float hidingOffset = 10000;
	
	[SerializeField] GameObject NodeSyncBase;
	[SerializeField] GameObject FloorPlanNodeSyncContainer;

	Material WallMaterial;

	/// <summary>
	/// Window and door symbols created by SetColors and destroyed by RemoveColors.
	/// </summary>
	List<GameObject> symbols;

	/// <summary>
	/// Original material of each recolored object, filled by SetColors and consumed by
	/// RemoveColors, which then sets the field to null.
	/// </summary>
	Dictionary<GameObject, Material> previousWallColors;

	RestIntegration.NodeModel CurrentFloorPlan;

	private void Start()
	{
		aja.AddMessageListener(CamCapture, "INITIATE_BURN_IN");

		Cam = GetComponent<Camera>();

		// CapturePhoto replaces this texture with one sized to each capture's aspect.
		RenderTextureImage = new RenderTexture(1024, 1024, RenderTextureDepth);
		Cam.targetTexture = RenderTextureImage;

		// Single black material shared by every recolored wall; RemoveColors finds recolored
		// renderers by comparing their material against this reference.
		WallMaterial = new Material(Shader.Find("Universal Render Pipeline/Simple Lit"));

		WallMaterial.color = Color.black;

		aja.AddMessageListener(CreateFloorPlanObjects, "CreateFloorPlan");
		aja.AddMessageListener(UploadOriginalFloorplan, "UploadOriginalFloorPlan");
		aja.AddMessageListener(CreateFloorPlanResult, "CreateFloorPlanResult");
		aja.AddMessageListener(PatchFloorPlan, "PatchFloorPlan");
		aja.AddMessageListener(PatchFloorPlanResult, "PatchFloorPlanResult");
		aja.AddMessageListener(DeleteFloorPlan, "DeleteFloorPlan");

		// The camera stays off except inside CapturePhoto, so it does not render every frame.
		Cam.enabled = false;
	}

	/// <summary>
	/// Expects exactly two parameters, a texture and the floor's scale; any other count is ignored.
	/// The scale is divided by the world scale, as CamCapture does, and the texture is stored as a
	/// Floorplan-type image.
	/// </summary>
	private void UploadOriginalFloorplan(string n, object[] p)
	{
		if(p.Length == 2)
		{
			Texture2D tex = (Texture2D)p[0];
			Vector3 floorScale = (Vector3)p[1];

			floorScale /= Bubbles.BubblesAppManager.CurrentWorldScale;

			SendCreatedFpToDatabase(new List<Texture2D>{ tex }, new List<BurnInType> { BurnInType.Floorplan }, floorScale, "Original Floor Plan");
		}
	}

	/// <summary>
	/// True moves each listed object by +hidingOffset on all three axes, false by -hidingOffset.
	/// For example, hiding moves (1, 0, 2) to (-9999, -10000, -9998), and showing brings it back.
	/// Null entries are skipped.
	/// </summary>
	void SetClutterState(bool state)
	{
		float offset = state ? hidingOffset : hidingOffset * -1;
		foreach (var clutter in ThingsToHide)
		{
			if (clutter == null)
				continue;
			Vector3 pos = clutter.transform.position;
			pos.x += offset;
			pos.y += offset;
			pos.z += offset;
			clutter.transform.position = pos;
		}
	}
	void ShowClutter()
	{
		SetClutterState(true);
	}

	/// <summary>
	/// Adds to ThingsToHide every direct child of AssetParent whose NodeSync node is not a wall,
	/// window or door, then moves the whole list away. Children without a NodeSync node are left in
	/// place.
	/// </summary>
	void HideClutter()
	{
		for (int i = 0; i < AssetParent.transform.childCount; i++)
		{
			var child = AssetParent.transform.GetChild(i);
			var NodeModel = child.GetComponentInChildren<RestIntegration.NodeSync>()?.Node;
			if (NodeModel != null && !NodeModel.IsWall && !NodeModel.IsWindow && !NodeModel.IsDoor)
			{
				ThingsToHide.Add(child.gameObject);
			}
		}
		SetClutterState(false);
	}

	/// <summary>
	/// Instantiates the window or door prefab at the node's x and z, one unit below the camera, and
	/// stretches it to the node's footprint. The footprint is the largest size per axis over the
	/// node's meshes, skipping any mesh whose name contains "boolean". The node's z extent sets the
	/// symbol's x scale and its x extent sets the z scale, matching the extra 90-degree turn about
	/// y applied last. For example, node meshes 1.2 by 0.2 in x and z against a 1 by 1 symbol give
	/// a scale of (0.2, 1, 1.2).
	/// </summary>
	void CreateSymbol(out GameObject symbol, RestIntegration.NodeModel node)
	{
		symbol = Instantiate(node.IsWindow ? WindowSymbol : DoorSymbol, new Vector3(node.NodeSync.transform.position.x, Cam.transform.position.y - 1, node.NodeSync.transform.position.z), node.NodeSync.transform.rotation);

		Bounds symbolBounds = symbol.GetComponentInChildren<MeshFilter>().mesh.bounds;

		Vector3 symbolSize = symbolBounds.size;

		var mfs = node.NodeSync.GetComponentsInChildren<MeshFilter>();

		var actualDimensions = new Vector3(0, 0, 0);

		foreach (var mesh in mfs)
		{
			if (ContainsCaseInsensitive(mesh.gameObject.name, "boolean"))
				continue;

			symbolBounds = mesh.mesh.bounds;

			// Size is taken as the local mesh bounds times the accumulated scale; the mesh's
			// rotation is not applied.
			Vector3 actualSize = Vector3.Scale(symbolBounds.size, mesh.transform.lossyScale);

			actualDimensions.x = Mathf.Max(actualDimensions.x, actualSize.x);
			actualDimensions.y = Mathf.Max(actualDimensions.y, actualSize.y);
			actualDimensions.z = Mathf.Max(actualDimensions.z, actualSize.z);
		}

		symbol.transform.localScale = new Vector3(actualDimensions.z / symbolSize.x, 1, actualDimensions.x / symbolSize.z);

		Quaternion q = symbol.transform.localRotation;
		Vector3 euler = q.eulerAngles;
		euler.y += 90;
		q.eulerAngles = euler;

		symbol.transform.localRotation = q;
	}

	/// <summary>
	/// False when either string is null; otherwise an ordinal, case-insensitive substring test.
	/// </summary>
	private static bool ContainsCaseInsensitive(string a, string b)
	{
		return a != null && b != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Recolors every direct child of PolesParent, using the renderer on the child itself, and
	/// every wall node under AssetParent, using the first renderer found in its children. Each
	/// original material is recorded first. Window and door nodes get a symbol instead.
	/// Dictionary.Add throws if the same object is recorded twice.
	/// </summary>
	void SetColors()
	{
		previousWallColors = new Dictionary<GameObject, Material>();
		symbols = new List<GameObject>();
		for (int i = 0, wallsCount = PolesParent.transform.childCount; i < wallsCount; i++)
		{
			var wall = PolesParent.transform.GetChild(i);
			var renderer = wall.GetComponent<Renderer>();
			previousWallColors.Add(wall.gameObject, renderer.sharedMaterial);
			renderer.sharedMaterial = WallMaterial;
		}

		List<RestIntegration.NodeModel> Nodes = new List<RestIntegration.NodeModel>();
		foreach (var node in AssetParent.transform.GetComponentsInChildren<RestIntegration.NodeSync>())
		{
			Nodes.Add(node.Node);
		}
		foreach (var NodeModel in Nodes)
		{
			if (NodeModel != null)
			{
				if (NodeModel.IsWall)
				{
					var renderer = NodeModel?.NodeSync?.GetComponentInChildren<Renderer>();
					if (renderer == null)
						continue;
					previousWallColors.Add(NodeModel.NodeSync.gameObject, renderer.sharedMaterial);
					renderer.sharedMaterial = WallMaterial;
				}
				else if (NodeModel.IsWindow || NodeModel.IsDoor)
				{
					GameObject symbol;
					CreateSymbol(out symbol, NodeModel);
					symbols.Add(symbol);
				}
			}
		}
	}

	/// <summary>
	/// Must follow SetColors: it iterates symbols and previousWallColors and then sets both to
	/// null, so a second call without SetColors in between throws.
	/// </summary>
	void RemoveColors()
	{
		foreach (var symb in symbols)
		{
			Destroy(symb);
		}
		symbols = null;

		foreach (var wall in previousWallColors)
		{
			foreach (var rend in wall.Key.GetComponentsInChildren<Renderer>())
			{
				// Restores only the first renderer carrying the wall material, the one that was recolored.
				if (rend.sharedMaterial != WallMaterial)
					continue;
				rend.sharedMaterial = wall.Value;
				break;
			}
		}
		previousWallColors = null;
	}
	
	/// <summary>
	/// Computes the x-z bounding box of the morph markers of wall nodes directly under AssetParent;
	/// such walls need a BaseNodeController on the same object. Both corners start at (0, 0), so
	/// the box always contains the world origin, and the y components hold world z. For example,
	/// markers spanning x 2..6 and z 1..3 give min (0, 0), max (6, 3), ImageDim (6, 3) and Origin
	/// (3, 1.5). With no markers, all outputs are zero.
	/// </summary>
	void GetImageDimensions(out Vector2 ImageDim, out Vector2 Origin, out Vector2 MinImgCornerPos, out Vector2 MaxImgCornerPos)
	{
		MaxImgCornerPos = new Vector2(0, 0);
		MinImgCornerPos = new Vector2(0, 0);

		int childCount = AssetParent.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			var child = AssetParent.transform.GetChild(i);
			var NodeModel = child.GetComponent<RestIntegration.NodeSync>()?.Node;
			if (NodeModel != null && NodeModel.IsWall)
			{
				var markers = child.GetComponent<FendaTo.Framework.BaseNodeController>().MorphMarkers;

				foreach (var marker in markers)
				{
					if (marker != null)
					{
						MaxImgCornerPos.x = Mathf.Max(marker.transform.position.x, MaxImgCornerPos.x);
						MaxImgCornerPos.y = Mathf.Max(marker.transform.position.z, MaxImgCornerPos.y);
						MinImgCornerPos.x = Mathf.Min(marker.transform.position.x, MinImgCornerPos.x);
						MinImgCornerPos.y = Mathf.Min(marker.transform.position.z, MinImgCornerPos.y);
					}
				}
			}
		}
		ImageDim = new Vector2();
		ImageDim.x = MaxImgCornerPos.x - MinImgCornerPos.x;
		ImageDim.y = MaxImgCornerPos.y - MinImgCornerPos.y;

		Origin = new Vector2();
		Origin.x = (MaxImgCornerPos.x + MinImgCornerPos.x) / 2;
		Origin.y = (MaxImgCornerPos.y + MinImgCornerPos.y) / 2;
	}

	/// <summary>
	/// Renders one frame centred on Origin and returns it as a new texture whose longer side is
	/// ImageBaseDimension pixels. For example, ImageSize (6, 3) gives targetSize (1, 0.5) and a
	/// 1024 by 512 texture. A buffer of 2 then gives orthographicSize 2.5, so the view is 5 units
	/// high and, at that aspect, 10 units wide.
	/// </summary>
	Texture2D CapturePhoto(Vector2 ImageSize, Vector2 Origin, float ImageBuffer)
	{
		Cam.enabled = true;

		Vector2 targetSize;

		if (ImageSize.x > ImageSize.y)
		{
			targetSize = new Vector2(1, ImageSize.y / ImageSize.x);
		}
		else
		{
			targetSize = new Vector2(ImageSize.x / ImageSize.y, 1);
		}

		RenderTextureImage = new RenderTexture(Mathf.CeilToInt(ImageBaseDimension * targetSize.x), Mathf.CeilToInt(ImageBaseDimension * targetSize.y), RenderTextureDepth);
		Cam.targetTexture = RenderTextureImage;
		// add a buffer around the image; this is the half height of the ortho cam
		Cam.orthographicSize = (ImageSize.y + ImageBuffer) * 0.5f;

		// ReadPixels reads from the active render texture, so the camera's target is made active
		// for the read and the previous one is restored afterwards.
		RenderTexture currentRT = RenderTexture.active;
		RenderTexture.active = Cam.targetTexture;
		transform.position = new Vector3(Origin.x, transform.position.y, Origin.y);

		Cam.Render();

		Texture2D Image = new Texture2D(Cam.targetTexture.width, Cam.targetTexture.height);
		
		Image.ReadPixels (new Rect(0, 0, Cam.targetTexture.width, Cam.targetTexture.height), 0, 0);
		Image.Apply ();
		RenderTexture.active = currentRT;

		// Deactivate the camera so the current AR scene is not affected.
		Cam.enabled = false;   

		return Image;
	}

	/// <summary>
	/// Message handler: parameter 0 is the BurnInType array, parameter 1 the floor-plan name.
	/// </summary>
	public void CamCapture(string eventName, object[] eventParams)
	{
		CamCapture((BurnInType[])eventParams[0], (string)eventParams[1]);
	}

	/// <summary>
	/// True when the scale tree currently has any child objects.
	/// </summary>
	bool AnnotationsVisible => ScaleTreeParent.transform.childCount > 0;

	/// <summary>
	/// Captures top-down images of the walls for each requested type and stores them as a new floor plan.
	/// </summary>
	public void CamCapture(BurnInType[] types, string name)
	{
		Bubbles_ME.WallTracing.Instance.DeSelectAllWalls();

		Vector2 ImageDim;
		Vector2 Origin;
		Vector2 MinImgCornerPos;
		Vector2 MaxImgCornerPos;

		// Measured before SetColors and HideClutter change the scene; the same box serves every
		// capture below.
		GetImageDimensions(out ImageDim, out Origin, out MinImgCornerPos, out MaxImgCornerPos);

		SetColors();

		// Clutter is moved away once for the whole loop, so inside the loop includeClutter only
		// chooses the framing.
		HideClutter();

		// Remembered so that a scale tree which appears during the captures can be removed
		// afterwards.
		bool scaleTreeWasVisible = AnnotationsVisible;

		List<Texture2D> captures = new List<Texture2D>();
		List<BurnInType> formats = new List<BurnInType>();

		// Default scale from the wall box; only a Floorplan capture replaces it, and with several
		// Floorplan entries the last one wins.
		Vector3 floorScale = new Vector3(ImageDim.x / 10, 1, ImageDim.y / 10);

		floorScale /= Bubbles.BubblesAppManager.CurrentWorldScale;

		foreach (var type in types)
		{
			bool includeClutter, includeAnnotations, addToMenu;

			// Annotated keeps annotations and Clean drops them. Floorplan, and any unknown value,
			// uses the origin-centred framing and also updates the floor's sprite and scale.
			switch (type)
			{
				case BurnInType.Annotated:
					includeClutter = true;
					includeAnnotations = true;
					addToMenu = false;
					break;
				case BurnInType.Clean:
					includeClutter = true;
					includeAnnotations = false;
					addToMenu = false;
					break;
				case BurnInType.Floorplan:
				default:
					includeClutter = false;
					includeAnnotations = false;
					addToMenu = true;
					break;
			}

			var newImageSize = ImageDim;

			var newOrigin = Origin;

			// Frames a box centred on the world origin, twice the largest distance from the origin
			// on each axis. Since the wall box contains the origin, this always covers it. For
			// example, min (0, 0) and max (6, 3) give size (12, 6) around (0, 0).
			if (!includeClutter)
			{
				newOrigin = new Vector2(0, 0);

				newImageSize = new Vector2(Mathf.Max(Mathf.Abs(MinImgCornerPos.x), Mathf.Abs(MaxImgCornerPos.x)), Mathf.Max(Mathf.Abs(MinImgCornerPos.y), Mathf.Abs(MaxImgCornerPos.y)));

				newImageSize *= 2;
			}
			
			// Annotations are hidden whenever they are not wanted, and shown when wanted only if
			// the scale tree has children; the parent is reactivated after each capture.
			if(AnnotationsVisible || !includeAnnotations)
			{
				if (!includeAnnotations)
				{
					ScaleTreeParent.SetActive(false);
				}
				else
				{
					ScaleTreeParent.SetActive(true);
				}
			}

			// World units that CapturePhoto adds to the image height, also counted in the floor
			// scale below.
			float bufferFactor = 2;

			var capture = CapturePhoto(newImageSize, newOrigin, bufferFactor);
			captures.Add(capture);
			formats.Add(type);

			ScaleTreeParent.SetActive(true);

			if (addToMenu)
			{
				// The pivot is normalized, placing it at the centre of the sprite.
				var sprite = Sprite.Create(capture, new Rect(0, 0, capture.width, capture.height), new Vector2(0.5f, 0.5f));

				Bubbles_ME.FloorManager.Instance.SetSprite(sprite);

				// Matches the area CapturePhoto rendered: the height plus the buffer, and the
				// width scaled by the same aspect. For example, size (12, 6) with buffer 2 gives
				// (12 + 2*2)/10 = 1.6 by (6 + 2)/10 = 0.8, before dividing by the world scale.
				floorScale = new Vector3((newImageSize.x + bufferFactor * newImageSize.x/newImageSize.y) / 10, 1, (newImageSize.y + bufferFactor) / 10);
				floorScale /= Bubbles.BubblesAppManager.CurrentWorldScale;

				Bubbles_ME.FloorManager.Instance.SetFloorScale(floorScale);
			}
		}

		// A scale tree that had no children before the captures but has some now is destroyed.
		if (!scaleTreeWasVisible && AnnotationsVisible)
		{
			ScaleTree.DestroyScaleTree();
		}

		RemoveColors();
		ShowClutter();

		SendCreatedFpToDatabase(captures, formats, floorScale, name);
	}

	/// <summary>
	/// Each parameter is cast to NodeModel; a parameter of any other type throws
	/// InvalidCastException.
	/// </summary>
	void CreateFloorPlanObjects(string filter, object[] parameters)
	{
		foreach (RestIntegration.NodeModel FloorPlan in parameters)
		{
			InstantiateFloorPlan(FloorPlan);
		}
	}

	/// <summary>
	/// Only floor-plan nodes that have no NodeSync yet get one: a copy of NodeSyncBase under
	/// FloorPlanNodeSyncContainer, initialised with the node. Null and other nodes are ignored.
	/// </summary>
	public void InstantiateFloorPlan(RestIntegration.NodeModel floorPlan)
	{
		if(floorPlan == null)
		{
			return;
		}
		
		if(floorPlan.Type == RestIntegration.NodeType.FloorPlan && floorPlan.NodeSync == null)
		{
			GameObject o = Instantiate(NodeSyncBase, FloorPlanNodeSyncContainer.transform);
			if (o.GetComponentInChildren<RestIntegration.NodeSync>() != null)
				o.GetComponentInChildren<RestIntegration.NodeSync>().Init(floorPlan);
		}
	}

	private bool IsImageEntityCreated(RestIntegration.ImageEntity image)
	{
		return image != null && !string.IsNullOrEmpty(image.ImageURL);
	}

	/// <summary>
	/// True only when the floor plan's main image and each of its other images have a non-empty
	/// URL.
	/// </summary>
	private bool IsFloorplanCreated(string nodeId)
	{
		var node = RestIntegration.UserData.GetNode(RestIntegration.NodeType.FloorPlan, nodeId);

		bool result = IsImageEntityCreated(node.MyImageEntity);

		foreach(var img in node.MyOtherImages)
		{
			result &= IsImageEntityCreated(img);
		}

		return result;
	}

	/// <summary>
	/// Coroutine: shows the progress popup if the floor plan is not yet created, checks again every
	/// frame, and hides the popup once all image URLs are present.
	/// </summary>
	private IEnumerator PlayLoadingAnim(string nodeId)
	{
		if (!IsFloorplanCreated(nodeId))
		{
			aja.SendMessageImmediate("ShowPopup", "ProgressBar");

			while (!IsFloorplanCreated(nodeId))
			{
				yield return null;
			}

			aja.SendMessageImmediate("HidePopup", "ProgressBar");
		}
	}

	/// <summary>
	/// Builds a floor-plan record for the current floor with a new id, the given name, the current
	/// time, and the floor scale's x and z as spacing. Only captures of type Floorplan are passed
	/// to the main image entity.
	/// </summary>
	async Task<bool> SendCreatedFpToDatabase(List<Texture2D> captures, List<BurnInType> type, Vector3 floorScale, string name)
	{
		RestIntegration.NodeModel floor = RestIntegration.UserData.CurrentFloorNode;

		var newFp = new RestIntegration.FloorPlan()
		{
			id = Encode.GetNewUUID(),
			displayName = name,
			uploadTime = DateTime.Now,
			widthSpacing = floorScale.x,
			heightSpacing = floorScale.z,
			floorId = floor.UuId,
			image = new RestIntegration.ImageEntity(),
			otherImages = new List<RestIntegration.ImageEntity>()
		};
		

		for (int i = 0; i < captures.Count; i++)
		{
			var texture = captures[i];

			byte[] data = texture.EncodeToPNG();

			if (type[i] == BurnInType.Floorplan)
			{
				await newFp.image.SetNewImage(data, TypeNames[type[i]]);
			}
		}
		// The record is added to the floor and selected. The floor is then saved through its
		// NodeSync, or with a PatchFloor message when it has none.
		floor.DateTimeStamp = newFp.uploadTime.ToString();
		floor.MyFloorPlans ??= new List<RestIntegration.FloorPlan>();
		floor.MyFloorPlans.Add(newFp);

		floor.SelectedFloorPlanId = newFp.id;

		if(floor.NodeSync != null)
		{
			floor.NodeSync.UpdateNodeData();
		}
		else
		{
			aja.SendMessage("PatchFloor", "", "", floor, "PatchFloorResult");
		}

		aja.SendMessage("SetFloorImageScale", "", "", newFp.widthSpacing, newFp.heightSpacing);
		
		// Local node mirroring the new record. Spacings are written with InvariantCulture, so the
		// decimal separator is a point in any locale. It becomes the current floor-plan node that
		// CreateFloorPlanProcess reads when the create request returns.
		CurrentFloorPlan = new RestIntegration.NodeModel()
		{
			Type = RestIntegration.NodeType.FloorPlan,
			IsLocal = true,
			UuId = newFp.id,
			Title = newFp.displayName,
			DateTimeStamp = newFp.uploadTime.ToString(),
			Scale = new RestIntegration.Point3(newFp.widthSpacing, 1, newFp.heightSpacing, 0.00001f),
			ParentUuId = newFp.floorId,
			ParentType = RestIntegration.NodeType.Floor,
			MyImageEntity = newFp.image,
			MyOtherImages = newFp.otherImages,
			widthSpacing = newFp.widthSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture),
			heightSpacing = newFp.heightSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture)
		};

		RestIntegration.UserData.CurrentFloorPlanNode = CurrentFloorPlan;
		// CreateFloorPlan posts the node to the server; InstantiateFloorPlan then gives it a
		// NodeSync in the scene.
		CreateFloorPlan(CurrentFloorPlan);
		InstantiateFloorPlan(CurrentFloorPlan);

		return true;
	}

	/// <summary>
	/// Posts the node's id, name, spacings, floor id and timestamp to the create endpoint, with the
	/// workspace and floor ids substituted into its URL. The reply is tied to the
	/// CreateFloorPlanResult event name, which Start listens for.
	/// </summary>
	public void CreateFloorPlan(RestIntegration.NodeModel node)
	{
		string callbackEventName = "CreateFloorPlanResult";
		var endpoint = RestService.NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPICreateFloorPlan");
		var replacements = new Dictionary<string, string>();
		replacements.Add("{CAPI_WorkspaceID}", RestIntegration.UserData.CurrentWorkspaceNode.id);
		replacements.Add("{CAPI_FloorID}", node.parentUuId);

		var data = new RestService.FloorPlanData()
		{
			id = node.id,
			name = node.name,
			widthSpacing = node.widthSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture),
			heightSpacing = node.heightSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture),
			floorId = node.parentUuId,
			uploadTime = node.DateTimeStamp
		};

		FendaTo.Services.APIService.BackgroundProcessAPIRequest(RestService.CAPINA.BuildWebRequest(endpoint, RestService.Method.POST, RestIntegration.UserData.User.id, replacements, BuildData.GetClientInfo, 0, null, 
			Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented, Newtonsoft.Json.JSONHelper.GetDefaultJSONSetting)), callbackEventName);
	}

	/// <summary>
	/// On success, starts CreateFloorPlanProcess without awaiting it, so the progress popup may be
	/// hidden before that processing finishes. Unsuccessful results are ignored.
	/// </summary>
	public void CreateFloorPlanResult(string filter, object[] p)
	{
		RestService.SimpleWebResult result = aja.ParseParam<RestService.SimpleWebResult>(p, 0);

		if(result.isSuccess)
		{
			CreateFloorPlanProcess(result);
			aja.SendMessageImmediate("HidePopup", "ProgressBar");
		}
	}
	
	/// <summary>
	/// After the result is processed, looks up the stored floor-plan node by the current floor-plan
	/// id and copies over the local image entity. It then uploads the image if the entity has a new
	/// cached one. The dictionary lookup throws if no node with that id is stored.
	/// </summary>
	public async void CreateFloorPlanProcess(RestService.SimpleWebResult result)
	{
		await RestIntegration.REST.ProcessResult(result, RestIntegration.RequestType.PatchEntity, null);

		if (RestIntegration.UserData.CurrentFloorPlanNode != null)
		{
			RestIntegration.NodeModel floorPlan = RestIntegration.UserData.MENodes[RestIntegration.NodeType.FloorPlan][RestIntegration.UserData.CurrentFloorPlanNode.id];

			floorPlan.MyImageEntity = RestIntegration.UserData.CurrentFloorPlanNode.MyImageEntity;

			if (floorPlan.MyImageEntity.HasNewCachedImage)
			{
				await RestIntegration.REST.UploadEntityImage(floorPlan);
			}
		}
	}

	/// <summary>
	/// Parameter 0 is the floor-plan node, parameter 1 the event name for the reply. Only the name
	/// is sent in the body, with the workspace, floor and floor-plan ids in the URL.
	/// </summary>
	public void PatchFloorPlan(string filter, object[] p)
	{
		RestIntegration.NodeModel floorPlan = aja.ParseParam<RestIntegration.NodeModel>(p, 0);
		string callBack = aja.ParseParam<string>(p, 1);
		var endpoint = RestService.NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIPatchFloorPlan");
		var replacements = new Dictionary<string, string>();
		replacements.Add("{CAPI_WorkspaceID}", RestIntegration.UserData.CurrentWorkspaceNode.id);
		replacements.Add("{CAPI_FloorID}", floorPlan.parentUuId);
		replacements.Add("{CAPI_FloorPlanID}", floorPlan.id);

		var data = new RestService.FloorPlanData()
		{
			name = floorPlan.name
		};

		FendaTo.Services.APIService.BackgroundProcessAPIRequest(RestService.CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, RestIntegration.UserData.User.id, replacements, BuildData.GetClientInfo, 0, null,
			Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented, Newtonsoft.Json.JSONHelper.GetDefaultJSONSetting)), callBack);
	}

	public void PatchFloorPlanResult(string filter, object[] p)
	{
		RestService.SimpleWebResult result = aja.ParseParam<RestService.SimpleWebResult>(p, 0);

		if (result.isSuccess)
		{
			
		}
	}

	/// <summary>
	/// Takes the same parameters as PatchFloorPlan; the request carries no body.
	/// </summary>
	public void DeleteFloorPlan(string filter, object[] p)
	{
		RestIntegration.NodeModel floorPlan = aja.ParseParam<RestIntegration.NodeModel>(p, 0);
		string callBack = aja.ParseParam<string>(p, 1);
		var endpoint = RestService.NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteFloorPlan");
		var replacements = new Dictionary<string, string>();
		replacements.Add("{CAPI_WorkspaceID}", RestIntegration.UserData.CurrentWorkspaceNode.id);
		replacements.Add("{CAPI_FloorID}", floorPlan.parentUuId);
		replacements.Add("{CAPI_FloorPlanID}", floorPlan.id);

		FendaTo.Services.APIService.BackgroundProcessAPIRequest(RestService.CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, RestIntegration.UserData.User.id, replacements, BuildData.GetClientInfo, 0, null,
			null), callBack);
	}
}
