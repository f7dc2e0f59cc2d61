// The editor's part of the scenes: opening a floor from the navigator (the NewFloor popup and the card factory that
// loads the editor scene), and what the editor scene (TBubbles_ME) holds.
using System.Linq;
using Bubbles_ME;
using Common.Manager;
using FendaTo.Framework;
using UnityEngine;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Editor(Area area)
		{
			// The navigator's area may hold these already.
			foreach (var popup in new[] { ("NewFloor", typeof(PopupNewFloor)), ("MeAccountMenu", typeof(PopupMEAccountMenu)) })
				if (!area.Popups.Any(p => p.name == popup.Item1)) area.Popups.Add(popup);
			// The floor's plans, opened from the menu bar.
			area.Popups.Add(("FloorPlans", typeof(FloorPlanPopup)));
			area.Main += () =>
			{
				// The popup's blank plan, a sprite asset.
				foreach (var popup in PopupManager.GetPopup("NewFloor").TabletPrefab.GetComponentsInChildren<PopupNewFloor>(true))
				{
					Set(popup, "blankImage", BlankSprite());
					// Its image button takes the cropper's result.
					Set(popup.GetComponentInChildren<Bubbles_UI.UploadImage>(true), "UseUpdateNodeImage", true);
				}
				// The plans' list: a row for each plan (its toggle, name field and delete buttons), its delete and export pages (hidden).
				var row = Part<NewFloorPlanPrefab>(null, "FloorPlanRow", r => Child(r, "Toggle").gameObject.AddComponent<UnityEngine.UI.Toggle>());
				PopupScript<FloorPlanPopup>("FloorPlans", popup =>
				{
					Set(popup, "FloorPlanObjectPrefab", row.gameObject);
					foreach (var (page, script) in new[] { ("DeletePageContainer", typeof(DeletePage)), ("ExportPageContainer", typeof(ExportPage)) })
					{
						var container = (GameObject)FieldOf(popup, page).GetValue(popup);
						Wire(container.AddComponent(script), 0);
						container.SetActive(false);
					}
				});
				// The node image cache, with its blank folder and project images.
				Create<TextureManager>("TextureManager", t => { Set(t, "DefaultFolder", BlankSprite()); Set(t, "DefaultProject", BlankSprite()); });
				// The main scene's UI manager: it hides the scene's camera and canvas while the editor or AR is open, and shows the help after account setup.
				Create<Bubbles_DoozyUI.UIManager>("UIManager", u => { u.MainCamera = Camera.main.gameObject; u.SceneCamera = Create<Camera>("SceneCamera").gameObject; u.MasterCanvas = Create<Canvas>("MasterCanvas").gameObject; });
			};
			area.ME += () =>
			{
				Create<DynamicPropsManager>("DynamicProps");
				Create<WallTracing>("WallTracing", w =>
				{
					foreach (var model in new[] { "Pole", "Wall", "Door", "Window" }) Set(w, model + "Model", Model(model));
				});
				Create<FurnishingFactory>("FurnishingFactory", f =>
				{
					// Walls, windows and doors extruded from a plan or a capture are scaleable assets.
					var wall = Model("Wall", true, typeof(BaseWallController));
					// Assets snap to its faces.
					wall.GetComponent<CollisionEffects>().IsSnapPoint = true;
					// Its end markers, which its controller finds by name (the burn-in sizes the plan from them), between its widget and its overlay.
					foreach (var end in new[] { "MorphMarkerL", "MorphMarkerR" })
					{
						var marker = Child(wall.transform, end);
						marker.SetSiblingIndex(1);
						// A trigger, as a touch hits only triggers; twice the radius its controller gives it hidden (about a metre at the scale it sets).
						var collider = marker.gameObject.AddComponent<SphereCollider>();
						collider.isTrigger = true;
						collider.radius = 0.25f;
						marker.gameObject.AddComponent<SpriteRenderer>();
					}
					// Its model: a unit box, which the wall's scale sizes; its length follows the floor's scale.
					wall.AddComponent<MeshFilter>().mesh = Box();
					wall.GetComponent<CollisionEffects>().ScaleWithWorld = true;
					Set(f, "Wall", wall);
					Set(f, "Window", Model("Window", true, typeof(BaseWindowController)));
					Set(f, "Door", Model("Door", true, typeof(BaseDoorController)));
					Set(f, "Default_Asset", Model("DefaultAsset_WithBubble"));
				});
				Create<BubbleFactory>("BubbleFactory");
				Create<RoomsFactory>("RoomsFactory", r =>
				{
					var room = Prefab<RoomController>("RoomObj");
					room.gameObject.AddComponent<RestIntegration.NodeSync>();
					Set(room, "RoomMeshMat", new Material(Shader.Find("Universal Render Pipeline/Lit")));
					Set(r, "RoomObjPrefab", room.gameObject);
				});
				Create<Bubbles_ME_UI.UIManager>("UIManager");
				// The top-down camera that renders the plan's images: it draws the walls (among the factory's scaleable assets) and the poles.
				Create<Camera>("BurnIn", c =>
				{
					var burnIn = c.gameObject.AddComponent<BurnIn>();
					Set(burnIn, "AssetParent", FurnishingFactory.Instance.ScaleableParent);
					Set(burnIn, "PolesParent", FieldOf(WallTracing.Instance, "PolesParent").GetValue(WallTracing.Instance));
					// The symbols it draws over doors and windows, models sized to each opening.
					foreach (var symbol in new[] { "WindowSymbol", "DoorSymbol" })
					{
						var model = new GameObject(symbol);
						model.transform.SetParent(s_Prefabs, false);
						model.AddComponent<MeshFilter>().mesh = Box();
						Set(burnIn, symbol, model);
					}
					Wire(burnIn, 0);
				});
				Create<FloorManager>("FloorManager");
				// The view: its camera rig (pivot, rotation, camera) and the touch manager that turns input into selections and drags.
				Create<TouchManager>("TouchManager", t =>
				{
					t.CamPivot = Child(t, "CamPivot").gameObject;
					t.CamRot = Child(t.CamPivot.transform, "CamRot").gameObject;
					t.ViewCam = Child(t.CamRot.transform, "ViewCam").gameObject;
					t.ViewCam.AddComponent<Camera>();
				});
				// The walk-through: a figure the furnishing factory places, whose camera (and its device parts) the head-mounted display
				// takes over, and the camera settings panel it shows (made as the wiring area makes it, which then uses this one).
				var figure = Furnishing("Figure");
				figure.GetComponent<CollisionEffects>().VR = true;
				Part<VRCam>(figure.transform, "VRCam").Post.profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
				FurnishingFactory.Instance.Furnishings.Add(figure);
				var panel = Create<CameraViewSettings>("CameraViewSettings", CameraSliders);
				Create<HeadMountedDisplay>("HeadMountedDisplay", h => h.CameraSettingsPanel = panel);
			};
			// The AR and LiDAR scenes: the capture that hands its walls over.
			area.AR += () =>
			{
				if (Object.FindObjectOfType<ExperienceHandler>() == null) Create<ExperienceHandler>("ExperienceHandler");
			};
		}

		/// <summary>A model prefab the editor places for a node: its collider, renderer and node sync, its controller if it has its own, its measurement widget (first child, hidden) and its structure overlay (last child).</summary>
		static GameObject Model(string name, bool scaleable = false, System.Type controller = null)
		{
			var root = new GameObject(name);
			root.transform.SetParent(s_Prefabs, false);
			Hidden(Child(root.transform, "Measurement"));
			Child(Child(root.transform, "Structure"), "Overlay").gameObject.AddComponent<MeshRenderer>();
			root.AddComponent<BoxCollider>();
			root.AddComponent<MeshRenderer>();
			var effects = root.AddComponent<CollisionEffects>();
			effects.Scaleable = scaleable;
			effects.AssetTypeId = "";
			effects.StaticBubbles = new BubbleMarker[0];
			root.AddComponent<RestIntegration.NodeSync>();
			if (controller != null) root.AddComponent(controller);
			return root;
		}

		/// <summary>A model the first commit doesn't ship: a unit box (its corners, and a normal pointing out of each).</summary>
		static Mesh Box()
		{
			var corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray();
			return new Mesh
			{
				vertices = corners,
				normals = corners.Select(c => c.normalized).ToArray(),
				triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 },
			};
		}

		/// <summary>Art the first commit doesn't ship: a blank white image.</summary>
		static Sprite BlankSprite(int width = 64, int height = 64)
		{
			var texture = new Texture2D(width, height);
			texture.SetPixels(Enumerable.Repeat(Color.white, width * height).ToArray());
			return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		}
	}
}
