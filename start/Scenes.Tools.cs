// The floor editor's tools: the floor a tap lands on, the templates the factories place, the ribbons and their
// creation tools, the menu bar, the rotation gizmo, the tools' popups (layers, annotations, properties, measurements)
// and the AR drawing UI.
using System;
using System.Collections.Generic;
using System.Linq;
using Bubbles.UI.ME;
using Bubbles.UI.ME.Managers;
using Bubbles_ME;
using FendaTo.Framework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Tools(Area area)
		{
			area.Popups.Add(("Layers", typeof(Layers.Layers)));
			area.Popups.Add(("Create Layer Popup", typeof(Layers.PopupCreateLayer)));
			area.Popups.Add(("Annotations", typeof(Annotations.PopupAnnotations)));
			area.Popups.Add(("Properties", typeof(Properties.Properties)));
			area.Popups.Add(("ME-Measurements", typeof(PopupMeasurements)));
			area.Main += () =>
			{
				// The layers panel lists each layer with an item made from a prefab.
				var item = Prefab<Layers.LayerItem>("LayerItem").gameObject;
				foreach (var toggle in item.GetComponentsInChildren<UnityEngine.UI.Toggle>(true))
				{
					toggle.targetGraphic = toggle.gameObject.AddComponent<UnityEngine.UI.Image>();
					toggle.graphic = Child(toggle, "Checkmark").gameObject.AddComponent<UnityEngine.UI.Image>();
				}
				foreach (var layers in PopupManager.GetPopup("Layers").TabletPrefab.GetComponentsInChildren<Layers.Layers>(true)) Set(layers, "LayerPrefab", item);
				// The properties panel's name field renames the selected node.
				foreach (var properties in PopupManager.GetPopup("Properties").TabletPrefab.GetComponentsInChildren<Properties.Properties>(true))
				{
					Part<AttributeInput>(properties.transform, "NameInput", a => { Set(a, "Key", "Name"); Set(a, "PropertiesField", true); });
					// A door's frame: its opening attributes (the single door's keyed side, a dropdown) and the handing panel of its mechanism.
					Properties.Handing handing = null;
					var openings = Part<Properties.Openings>(properties.transform, "Openings", o =>
					{
						Set(o, "Properties", properties);
						Set(o, "Handing", handing = Part<Properties.Handing>(o.transform, "Handing", h =>
						{
							Set(h, "Key", Taxonomy.TaxonomyHelper.Door_HandingMechanismId);
							Set(h, "Properties", properties);
							Set(h, "OpeningMechanisms", new Properties.OpeningMechanism[0]);
							Set(h, "FooterButtons", new[] { Hidden(Child(h, "Footer0")), Hidden(Child(h, "Footer1")) });
						}));
					});
					// Its door is the panel's selection, taken when it starts.
					Object.DestroyImmediate(handing.Node.gameObject);
					handing.Node = null;
					Set(Part<AttributeInput>(openings.transform, "Keyed", a => Set(a, "Key", Taxonomy.TaxonomyHelper.Door_HandingSingleKeyedId)), "TextValue", null);
					UIFrame(properties, openings);
				}
				// The create popup closes through its own view.
				foreach (var create in PopupManager.GetPopup("Create Layer Popup").TabletPrefab.GetComponentsInChildren<Layers.PopupCreateLayer>(true)) Set(create, "UIPopup", create.GetComponent<UIPopup>());
			};
			// The AR drawing UI, on the capture that collects what it draws.
			area.AR += () =>
			{
				var capture = Object.FindObjectOfType<ExperienceHandler>();
				if (capture == null || Object.FindObjectOfType<AR_UI.UIManager>() != null) return;
				var ui = Create<AR_UI.UIManager>("ARUIManager", u => { u.ExperienceHandler = capture; u.AnchorPoint = Object.FindObjectOfType<AnchorPoint>(); });
				// The finish button's title: grey while disabled, white once enabled.
				ui.ButtonFinishedDrawing.colors = new[] { Color.gray, Color.white };
			};
			area.ME += () =>
			{
				// The floor's collider: taps on the 3D view land on it (the touch counts what is tagged Floor).
				var floor = new GameObject("Floor");
				floor.layer = LayerMask.NameToLayer("Floor");
				floor.tag = "Floor";
				floor.AddComponent<BoxCollider>().size = new Vector3(200, 0, 200);

				// The furnishings the factory places by name, each a node with its collision settings.
				var factory = Object.FindObjectOfType<FurnishingFactory>();
				var chair = Furnishing("Chair");
				factory.Furnishings.Add(chair);
				// A badge scanner (it blinks its tapped icon), a security camera (its controller keeps its view settings), a Wi-Fi
				// access point (its controller scales its coverage sphere) and a JumboTron screen (it keeps its mounting height).
				var devices = new List<METoggleSubRibbon>();
				foreach (var (name, controller) in new[] { ("BadgeScanner", typeof(BadgeScanner)), ("SecurityCamera", typeof(BaseCameraController)),
					("WifiAccessPoint", typeof(BaseWifiController)), ("JumboTron", typeof(BaseJumboTronController)) })
				{
					var furnishing = Furnishing(name);
					Wire(furnishing.AddComponent(controller), 0);
					factory.Furnishings.Add(furnishing);
					devices.Add(Tool(name, eME_Modes.End, furnishing));
				}
				// The factory's door: its controller keeps its configuration and draws its swing and key icons; the properties panel's own openings frame shows it.
				var door = factory.GetNodeTemplateByName("Door").GetComponent<BaseDoorController>();
				Wire(door, 0);
				door.PropertiesUI = null;
				// A table, which the scale handles resize.
				var table = Furnishing("Table");
				table.GetComponent<CollisionEffects>().Scaleable = true;
				factory.Furnishings.Add(table);
				// A text annotation: a furnishing whose controller is the annotation's.
				var note = Furnishing("AnnotationText");
				Wire(note.AddComponent<BaseAnnotationController>(), 0);
				factory.Furnishings.Add(note);
				// Its frame's background and border, a drawn box each, opaque or see-through.
				var frame = note.GetComponentInChildren<Annotations.AnnotationFrame>(true);
				var background = (Annotations.AnnotationBackground)FieldOf(frame, "Background").GetValue(frame);
				foreach (var material in new[] { "OpaqueMaterial", "TransparentMaterial" }) Set(background, material, new Material(Shader.Find("Universal Render Pipeline/Lit")));
				foreach (var filter in new[] { background.Background, background.Border })
				{
					filter.mesh = Box();
					filter.gameObject.AddComponent<MeshRenderer>();
				}
				// Its object toolbar's button, which opens it for editing.
				note.GetComponent<CollisionEffects>().MenuController.MenuItems = new[] { new DynamicMenu.DynamicMenuItem { IsEnabled = false, StateButtonInfo = new DynamicMenu.MenuStateButtonInfo { EnabledStateChangeMessage = "EditAnnotation" } } };

				// The smart-icon bubbles the bubble factory places, their markers tagged for a tap to open them; its golden bubble is a
				// marker with its node as they are, its current marker is set as it places them.
				var bubbles = Object.FindObjectOfType<BubbleFactory>();
				bubbles.BubbleMarkerPrefab = Part<BubbleMarker>(null, "BubbleMarker", b =>
				{
					b.gameObject.AddComponent<RestIntegration.NodeSync>();
					b.tag = "BubbleMarker";
					// Its marker, and under it the trigger collider a touch hits, tagged as the marker is (a touch takes the marker two levels up).
					b.Marker = Child(b.transform, "Marker");
					var collider = Child(b.Marker, "Collider").gameObject.AddComponent<SphereCollider>();
					collider.isTrigger = true;
					collider.tag = "BubbleMarker";
					b.MarkerCol = collider;
				}).gameObject;
				bubbles.GoldenBubble.gameObject.AddComponent<RestIntegration.NodeSync>();
				Object.DestroyImmediate(bubbles.CurrentBubbleMarker.gameObject);
				bubbles.CurrentBubbleMarker = null;
				// The camera rig a marker's view request centres on it, its camera zoomed in.
				Create<TaskTracker.TaskTrackerMoveCamera>("CameraRig", r => Set(r, "ZoomIn", -8f));

				// The wall-length dimensions: the calculator walks the chain tool's poles (whose mesh gives their radius) and its labels,
				// each three two-point lines and a text, are drawn under the dimensionator.
				var poles = (GameObject)FieldOf(WallTracing.Instance, "PolesParent").GetValue(WallTracing.Instance);
				var pole = (GameObject)FieldOf(WallTracing.Instance, "PoleModel").GetValue(WallTracing.Instance);
				pole.AddComponent<MeshFilter>().mesh = Box();
				// Its marker, its first child, which the wall tool shows and hides, and which a touch takes by its tag to drag the pole.
				var poleMarker = Child(pole.transform, "Marker");
				poleMarker.SetSiblingIndex(0);
				poleMarker.tag = "PoleMarker";
				poleMarker.gameObject.AddComponent<SphereCollider>().isTrigger = true;
				Create<ScaleCalculator>("ScaleCalculator", c => Set(c, "PolesParent", poles));
				var label = new GameObject("Dimensionator");
				label.transform.SetParent(s_Prefabs, false);
				foreach (var line in new[] { "Primary", "Left", "Right" }) Child(label.transform, line).gameObject.AddComponent<LineRenderer>().positionCount = 2;
				Part<TMPro.TextMeshPro>(label.transform, "Text");
				Create<ScaleTreeDimensionator>("ScaleTree", d => Set(d, "DimensionatorPrefab", label));

				// The smart-icons button beside the ribbon: it opens its panel of the single and multiple bubble tools, and turns them off
				// when the bubble factory closes the tool.
				var smartIcons = Create<MEPanelSmartIcons>("PanelSmartIcons", p => Set(p, "Panel", p.GetComponent<RectTransform>()));
				Create<METoggleSmartIcons>("SmartIcons", t =>
				{
					var open = t.gameObject.AddComponent<OpenPanelButton>();
					Set(open, "TargetPanel", new[] { smartIcons.gameObject });
					t.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(open.ClickOpenPanelButton);
					Set(t, "PanelSmartIcons", smartIcons.gameObject);
					Set(t, "OpenPanelButton", open);
					Set(t, "ToolbarButtons", new List<METoggleSubRibbon> { Tool("Bubble", eME_Modes.Bubble_Single, null, smartIcons.transform), Tool("Bubbles", eME_Modes.Bubble_Multi, null, smartIcons.transform) });
				});

				// The editor's toolbar: the Edit ribbon, whose buttons open sub-ribbons of creation tools.
				Create<PanelsManager>("PanelsManager", p => Set(p, "Panels", new List<GameObject> { smartIcons.gameObject }));
				var ribbon = Part<MERibbon>(null, "EditRibbon", r => Set(r, "ItemsPrefabs", new List<GameObject>
				{
					RibbonButton("Furniture", Tool("Chair", eME_Modes.End, chair), Tool("Table", eME_Modes.End, table)),
					RibbonButton("Openings", Tool("Door", eME_Modes.Doors_24), Tool("Window", eME_Modes.Windows_36)),
					RibbonButton("Annotations", Tool("Text", eME_Modes.AnnotationText, note)),
					RibbonButton("Devices", devices.ToArray()),
					RibbonButton("WalkThrough", Tool("Figure", eME_Modes.End, factory.GetNodeTemplateByName("Figure"))),
				}));
				Create<ToolbarManager>("ToolbarManager", t => Set(t, "RibbonPrefabs", new List<MERibbonPrefab> { new MERibbonPrefab { Type = eME_UIMode.Edit, Prefab = ribbon.gameObject } }));

				// The layers button fades while its panel is open.
				var layersButton = Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().transform.Find("LayersButton");
				layersButton.GetComponent<UnityEngine.UI.Button>().targetGraphic = layersButton.gameObject.AddComponent<UnityEngine.UI.Image>();

				// The rotation gizmo: its snap buttons each sit under a parent facing 0, 90, 180 or 270 degrees.
				Create<RotateObjects>("RotateObjects", r =>
				{
					var buttons = new[] { 0, 90, 180, 270 }.Select(angle =>
					{
						var heading = Child(r, "Snap" + angle);
						heading.rotation = Quaternion.Euler(0, angle, 0);
						return Child(heading, "SnapButton").gameObject.AddComponent<SpriteRenderer>();
					}).ToArray();
					Set(r, "SnapButtons", buttons);
				});

				// The asset settings frame: four tabs (height, camera, Wi-Fi, multi-node) over five pages, sliding up for the selection.
				Create<AssetSettingsFrame>("AssetSettingsFrame", a =>
				{
					Set(a, "TabButtons", Enumerable.Range(0, 4).Select(i => Child(a, "Tab" + i).gameObject.AddComponent<UnityEngine.UI.Image>()).ToArray());
					Set(a, "UIFrames", new[] { "Height", "Camera", "Wifi", "MultiNode", "PathSegment" }.Select(n => Child(a, n).gameObject).ToArray());
					Set(a, "Frame", Child(a, "Frame").gameObject.AddComponent<RectTransform>());
					foreach (var (field, y) in new[] { ("HideYPosition", -300f), ("ShowHeightYPosition", 100f), ("ShowDualHeightYPosition", 150f), ("ShowCameraYPosition", 200f), ("ShowWifiYPosition", 150f) }) Set(a, field, y);
					Set(a, "StepTime", 0.2f);
					Set(a, "OnColor", Color.white);
					Set(a, "OffColor", Color.gray);
				});

				// The scale handles around a selected scaleable asset, and the object buttons that turn them on.
				Create<ScaleObjects>("ScaleObjects", s => Set(s, "ScaleLines", Enumerable.Range(0, 4).Select(i => Child(s, "ScaleLine" + i)).ToArray()));
				Create<ObjectUI_BottomRight>("ObjectUI_BottomRight");

				// The menu bar: what a selected node's tools (delete, move locks, scale, multi-select) act on; its transparency control,
				// a slider for each orientation, each knowing both.
				var menuBar = Create<MenuBar>("MenuBar", m =>
				{
					var sliders = new[] { "VerticalTransparency", "HorizontalTransparency" }.Select(n => Child(m, n).gameObject.AddComponent<TransparencySlider>()).ToArray();
					foreach (var slider in sliders)
					{
						Set(slider, "VerticalSlider", sliders[0]);
						Set(slider, "HorizontalSlider", sliders[1]);
						Wire(slider, 1);
					}
					Set(m, "Transparency", sliders[0]);
				});
				// It is the one the UI manager shows and hides.
				var ui = Object.FindObjectOfType<Bubbles_ME_UI.UIManager>();
				Object.DestroyImmediate(((MenuBar)FieldOf(ui, "MenuBar").GetValue(ui)).gameObject);
				Set(ui, "MenuBar", menuBar);
				// The object toolbar that slides up for a selected node: a button for each of the node's menu items (made from a hidden
				// button), and its delete button.
				Create<MenuBarToolBarMovesUp>("MenuBarToolBarMovesUp", t =>
				{
					var bar = new DynamicMenu.DynamicToolBar();
					Wire(bar, t, 1);
					foreach (var button in new[] { bar.DynamicButton, bar.ButtonDelete }) button.image = button.gameObject.AddComponent<UnityEngine.UI.Image>();
					bar.DynamicButton.gameObject.SetActive(false);
					Set(t, "DynamicToolBar", bar);
				});
				// The wall-length label that the measurement mode's scale toggle shows over the selected wall; a tap on it opens the
				// measurement popup.
				var scale = Child(ui, "scale").gameObject.AddComponent<UnityEngine.UI.Toggle>();
				scale.onValueChanged.AddListener(_ => ui.ToggleMeasurementMode(scale));
				var length = Part<WallMeasurementButton>(null, "WallMeasurementButton", l => { l.tag = "WallMeasurementButton"; l.buttonCollider = l.gameObject.AddComponent<BoxCollider>(); });
				Object.DestroyImmediate(length.WallNode.gameObject);
				length.WallNode = null;
				Set(ui, "WallMeasurementUI", length.gameObject);
				// Its viewable-asset, camera and Wi-Fi menus, each opened by its toggle, their button frames sliding up.
				ViewableMenu<ViewableAssetsMenu>("ToggleAssetButtons", menuBar.OnToggleViewableAssetsMenu);
				ViewableMenu<ViewableCameraMenu>("ToggleCameraButtons", menuBar.OnToggleViewableCameraMenu);
				ViewableMenu<ViewableWifiMenu>("ToggleCameraButtons", menuBar.OnToggleViewableWifiMenu);
			};
		}

		/// <summary>A ribbon button and the sub-ribbon it opens, whose toggles are its only children: the panel lays itself out.</summary>
		static GameObject RibbonButton(string name, params METoggleSubRibbon[] tools)
		{
			var subRibbon = Part<MEPanelSubRibbon>(null, name + "SubRibbon", p =>
			{
				p.gameObject.AddComponent<CanvasGroup>();
				p.HorizontalGroup = p.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
				Set(p, "Panel", p.GetComponent<RectTransform>());
			});
			foreach (var tool in tools) tool.transform.SetParent(subRibbon.transform, false);
			return Part<METoggleRibbon>(null, name, b => Set(b, "AssociatedSubRibbonPrefab", subRibbon.gameObject)).gameObject;
		}

		/// <summary>The Edit ribbon's buttons, which the other areas add their tools to.</summary>
		static List<GameObject> EditRibbon()
		{
			var ribbon = ((List<MERibbonPrefab>)FieldOf(ToolbarManager.Instance, "RibbonPrefabs").GetValue(ToolbarManager.Instance)).Single(r => r.Type == eME_UIMode.Edit).Prefab;
			return (List<GameObject>)FieldOf(ribbon.GetComponent<MERibbon>(), "ItemsPrefabs").GetValue(ribbon.GetComponent<MERibbon>());
		}

		/// <summary>A creation tool (in a prefab, or under a panel): its mode, or a template for a tool without one.</summary>
		static METoggleSubRibbon Tool(string name, eME_Modes mode, GameObject template = null, Transform parent = null)
		{
			var tool = Part<METoggleSubRibbon>(parent, name, t => { Set(t, "Mode", mode); Set(t, "ToolPrefab", template); });
			Set(tool, "ToolPrefab", template);
			return tool;
		}

		/// <summary>A furnishing template: its node, its collision settings and a box collider on the Appliance layer.</summary>
		static GameObject Furnishing(string name)
		{
			var fx = Part<CollisionEffects>(null, name, c =>
			{
				c.gameObject.layer = LayerMask.NameToLayer("Appliance");
				c.SelfCol = c.gameObject.AddComponent<BoxCollider>();
				c.StaticBubbles = new BubbleMarker[0];
			});
			fx.gameObject.AddComponent<RestIntegration.NodeSync>();
			return fx.gameObject;
		}

		/// <summary>A menu the menu bar opens: its toggle wired to the menu bar's handler, its button frame 60 high, shown 80 up.</summary>
		static void ViewableMenu<T>(string toggleField, Action<UnityEngine.UI.Toggle> handler) where T : Component => Create<T>(typeof(T).Name, m =>
		{
			var toggle = Child(m, toggleField).gameObject.AddComponent<UnityEngine.UI.Toggle>();
			toggle.onValueChanged.AddListener(_ => handler(toggle));
			Set(m, toggleField, toggle);
			var frame = (RectTransform)Child(m, "ButtonFrame");
			frame.sizeDelta = new Vector2(300, 60);
			Set(m, "ButtonFrame", frame);
			Set(m, "ShowYPosition", 80f);
			Set(m, "StepTime", 0.2f);
		});

		/// <summary>A frame of the properties panel: hidden until the panel shows it for the selection.</summary>
		static void UIFrame(Properties.Properties properties, Component frame) => ((List<GameObject>)FieldOf(properties, "UIFrames").GetValue(properties)).Add(Hidden(frame.transform));

		/// <summary>A prefab part: a component on a new object under a parent (or the prefab root), set up, then wired.</summary>
		static T Part<T>(Transform parent, string name, Action<T> setup = null) where T : Component
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent ?? s_Prefabs, false);
			var c = go.AddComponent<T>();
			setup?.Invoke(c);
			Wire(c, 0);
			return c;
		}
	}
}
