// Wiring, cameras, sensors and IoT: their popups, and the editor scene's toolbars, panels and managers.
using System;
using System.Linq;
using Bubbles_ME.Wiring;
using EvnoTra.SecuritySystems;
using EvnoTra.SecuritySystems.VLC;
using FendaTo.Framework;
using FendaTo.Wiring;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Wiring(Area area)
		{
			area.Popups.Add(("WiringToolbar", typeof(WiringToolbar)));
			area.Popups.Add(("CreateRunType", typeof(PopupCreateRunType)));
			area.Popups.Add(("CreatePath", typeof(PopupCreatePath)));
			area.Popups.Add(("ExtendPath", typeof(PopupExtendPath)));
			area.Popups.Add(("CreateRun", typeof(PopupCreateRun)));
			area.Popups.Add(("EditRun", typeof(PopupEditRun)));
			area.Popups.Add(("AddEditRun", typeof(ListRunAssignments)));
			area.Popups.Add(("WiringReport", typeof(Reports)));
			area.Popups.Add(("FullScreenCameraPopup", typeof(FullScreenCameraFeedPopup)));
			area.Popups.Add(("ListWiringData", typeof(WiringListManager)));
			area.Main += () =>
			{
				// What the popups' inspectors hold beyond plain references: the report's row prefab and frames, the feed's player.
				var row = Prefab<ReportItem>("ReportItem");
				Set(row, "Attributes", Enumerable.Range(0, 4).Select(i => Child(row, "Attribute" + i).gameObject.AddComponent<TextMeshProUGUI>()).ToArray());
				PopupScript<Reports>("WiringReport", r =>
				{
					Set(r, "RunTypeItemPrefab", row.gameObject);
					Set(r, "RunItemPrefab", row.gameObject);
					Set(r, "Frames", new[] { Child(r, "RunTypesFrame").gameObject, Child(r, "RunsFrame").gameObject });
				});
				// Their UIPopup reference is the popup's own.
				PopupScript<PopupCreatePath>("CreatePath", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				PopupScript<PopupCreateRun>("CreateRun", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				PopupScript<PopupEditRun>("EditRun", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				// The toolbar's panels slide in and out: paths (with the path tools), runs, extend, add path, connect path.
				PopupScript<WiringToolbar>("WiringToolbar", t =>
				{
					var panels = new[] { "Paths", "Runs", "Extend", "AddPath", "ConnectPath" }.Select(n => Hidden(Child(t, n + "SubUI")).GetComponent<RectTransform>()).ToArray();
					Set(t, "SubUITransform", panels);
					// The run type list holds its first entry before the workspace's types load.
					t.transform.Find("RunTypeDropdown").GetComponent<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData("All"));
					Wire(panels[0].gameObject.AddComponent<PathToolbar>(), 1);
				});
				// The path's runs and the runs on no path, one row each.
				var runRow = Prefab<RunItem>("RunItem").gameObject;
				PopupScript<ListRunAssignments>("AddEditRun", l => { Set(l, "RunItemPrefab", runRow); Set(l, "NonAssignedRunItemPrefab", runRow); });
				// The wiring lists, one frame each: paths, runs and run types, with their rows.
				var rows = new (string frame, Type list, string field, GameObject row)[]
				{
					("PathsFrame", typeof(ListPaths), "PathItemPrefab", Prefab<PathItem>("PathItem").gameObject),
					("RunsFrame", typeof(ListRuns), "RunItemPrefab", runRow),
					("RunTypesFrame", typeof(ListRunTypes), "RunTypeItemPrefab", Prefab<RunTypeItem>("RunTypeItem").gameObject),
				};
				PopupScript<WiringListManager>("ListWiringData", w =>
				{
					Set(w, "UIPopup", w.GetComponent<UIPopup>());
					foreach (var (frame, list, field, row) in rows)
					{
						var l = (Component)w.transform.Find(frame).gameObject.AddComponent(list);
						Set(l, field, row);
						Set(l, "UIPopup", w.GetComponent<UIPopup>());
						Wire(l, 1);
					}
					// The run types' colour picker waits hidden until a row opens it.
					Hidden(((GameObject)ShellField(w.GetComponentInChildren<ListRunTypes>(true), "ColorPickerFrame")).transform);
				});
				PopupScript<FullScreenCameraFeedPopup>("FullScreenCameraPopup", p => Set(p, "_vlcStream", Stream<CanvasVLCStream>(p)));
			};
			area.ME += () =>
			{
				Create<SecuritySystemManager>("SecuritySystemManager");
				// A smart icon's camera billboard: its feed plays on a screen in the view.
				var billboard = Object.FindObjectOfType<BubbleFactory>()?.BubbleMarkerPrefab?.GetComponent<Bubbles_ME.BubbleMarker>().CameraBillboard;
				if (billboard != null && FieldOf(billboard, "_vlcStream").GetValue(billboard) == null) Set(billboard, "_vlcStream", Stream<ObjectVLCStream>(billboard));
				// The path segment the furnishing factory places: a one-metre run between its two end markers.
				if (!FurnishingFactory.Instance.Furnishings.Any(f => f.name == "PathSegment")) FurnishingFactory.Instance.Furnishings.Add(PathSegment());
				// A Wi-Fi access point, and its range panel (a radius slider in feet, or metres), which the point's selection shows.
				if (!FurnishingFactory.Instance.Furnishings.Any(f => f.name == "WifiAccessPoint")) FurnishingFactory.Instance.Furnishings.Add(Asset<BaseWifiController>("WifiAccessPoint"));
				// A smart door lock: its info marker asks the IoT factory for a lock marker, which the IoT manager shows or hides.
				if (!FurnishingFactory.Instance.Furnishings.Any(f => f.name == "SmartDoorLock"))
				{
					var door = Asset<BaseNodeController>("SmartDoorLock");
					Wire(Child(door.transform, "InfoMarker").gameObject.AddComponent<Telnelia.InfoMarker>(), 1);
					FurnishingFactory.Instance.Furnishings.Add(door);
				}
				var lockMarker = Prefab<Telnelia.DoorLockUnlock>("DoorLockUnlock");
				lockMarker.gameObject.AddComponent<BoxCollider>();
				Hidden(lockMarker.transform.Find("Unlock"));
				Create<Telnelia.TelneliaFactory>("TelneliaFactory", f => Set(f, "InfoPrefabs", new[] { lockMarker.gameObject }));
				Create<Telnelia.TelneliaManager>("TelneliaManager");
				// A sensor, and the properties panel's list of its sensors (one row each, and a tolerance test row).
				if (!FurnishingFactory.Instance.Furnishings.Any(f => f.name == "Sensor"))
				{
					var sensor = Asset<Sensors.BaseSensorController>("Sensor");
					SensorIcon(Child(sensor.transform, "SensorIcon").gameObject.AddComponent<SensorIconAsset_Sensor>());
					FurnishingFactory.Instance.Furnishings.Add(sensor);
				}
				// The IoT devices' and the cable path's tools in the Edit ribbon.
				GameObject Template(string name) => FurnishingFactory.Instance.GetNodeTemplateByName(name);
				EditRibbon().Add(RibbonButton("IoT", Tool("SmartDoorLock", eME_Modes.End, Template("SmartDoorLock")), Tool("Sensor", eME_Modes.End, Template("Sensor"))));
				EditRibbon().Add(RibbonButton("Paths", Tool("PathSegment", eME_Modes.End, Template("PathSegment"))));
				// A door's sensor icon, which the properties panel's sensor toggle places on the door.
				var doorTemplate = FurnishingFactory.Instance.GetNodeTemplateByName("Door")?.GetComponent<BaseDoorController>();
				if (doorTemplate != null && (FieldOf(doorTemplate, "SensorPrefab").GetValue(doorTemplate) as GameObject)?.GetComponent<SensorIconAsset_Sensor>() == null)
				{
					var icon = Prefab<SensorIconAsset_Sensor>("DoorSensor");
					SensorIcon(icon);
					Set(doorTemplate, "SensorPrefab", icon.gameObject);
					// The door's placed icon, which the door makes from that prefab when its sensor is turned on.
					Object.Destroy(doorTemplate.SensorIcon);
					doorTemplate.SensorIcon = null;
				}
				if (Object.FindObjectOfType<PropertiesSensors>(true) == null) Create<PropertiesSensors>("PropertiesSensors", p =>
				{
					Set(p, "SensorPrefab", Prefab<PropertySensor>("PropertySensor").gameObject);
					// The enable-sensor toggle shows for doors only.
					Set(p, "EnableSensor", Hidden(Child(p, "EnableSensor")));
				});
				// A security camera, and its view settings panel, which the camera's selection shows.
				if (!FurnishingFactory.Instance.Furnishings.Any(f => f.name == "SecurityCamera")) FurnishingFactory.Instance.Furnishings.Add(Asset<BaseCameraController>("SecurityCamera"));
				if (Object.FindObjectOfType<CameraViewSettings>(true) == null) Create<CameraViewSettings>("CameraViewSettings", CameraSliders);
				if (Object.FindObjectOfType<WifiRange>(true) == null) Create<WifiRange>("WifiRange", r => Set(r, "RadiusSlider", Slider(r, SettingsControls.SettingType.Wifi, "Signal Range")));
				// A path segment's panel of its two end heights (feet), the second following the first while the sync toggle is on.
				if (Object.FindObjectOfType<DualHeightAdjust>(true) == null) Create<DualHeightAdjust>("DualHeightAdjust", d =>
				{
					Set(d, "AltitudeValue", Value(d, "AltitudeValue", "DualAltitude"));
					Set(d, "Altitude2Value", Value(d, "Altitude2Value", "DualAltitude2"));
					var sync = Child(d, "SyncToggle").gameObject.AddComponent<UnityEngine.UI.Toggle>();
					Set(d, "SyncToggle", sync);
					sync.onValueChanged.AddListener(_ => d.ToggleSyncHeightValues(sync));
				});
				// The access point's settings panel: its height, and its range.
				if (Object.FindObjectOfType<WifiSettings>(true) == null) Create<WifiSettings>("WifiSettings", w =>
				{
					Set(w, "RadiusSlider", Slider(w, SettingsControls.SettingType.Wifi, "Signal Range"));
					Set(w, "AltitudeValue", Value(w, "AltitudeValue", "Altitude"));
				});
				// The mounting height panel (feet) that a selected access point, camera, screen or sensor shows.
				if (Object.FindObjectOfType<HeightAdjust>(true) == null) Create<HeightAdjust>("HeightAdjust", h => Set(h, "AltitudeValue", Value(h, "AltitudeValue", "Altitude")));
			};
		}

		static GameObject PathSegment()
		{
			var segment = Prefab<RestIntegration.NodeSync>("PathSegment").gameObject;
			foreach (var (name, x) in new[] { ("MorphMarkerL", -0.5f), ("MorphMarkerR", 0.5f) })
			{
				var marker = Child(segment.transform, name);
				marker.localPosition = new Vector3(x, 0, 0);
				marker.gameObject.AddComponent<SphereCollider>();
				var fx = marker.gameObject.AddComponent<Bubbles_ME.CollisionEffects>();
				fx.StaticBubbles = new Bubbles_ME.BubbleMarker[0];
				Wire(fx, 1);
				Wire(marker.gameObject.AddComponent<BasePathSegmentPointController>(), 1);
			}
			var effects = segment.AddComponent<Bubbles_ME.CollisionEffects>();
			effects.StaticBubbles = new Bubbles_ME.BubbleMarker[0];
			Wire(effects, 1);
			effects.SelfCol = segment.AddComponent<BoxCollider>();
			effects.SelfCol.size = new Vector3(1, 0.1f, 0.1f);
			effects.Scaleable = effects.MultiSelect = true;
			Wire(segment.AddComponent<BasePathSegmentNodeController>(), 1);
			return segment;
		}

		/// <summary>An asset template the furnishing factory places: its node, collision settings and box collider, and its controller.</summary>
		static GameObject Asset<T>(string name) where T : BaseNodeController
		{
			var asset = Prefab<RestIntegration.NodeSync>(name).gameObject;
			var effects = asset.AddComponent<Bubbles_ME.CollisionEffects>();
			effects.StaticBubbles = new Bubbles_ME.BubbleMarker[0];
			Wire(effects, 1);
			effects.SelfCol = asset.AddComponent<BoxCollider>();
			Wire(asset.AddComponent<T>(), 1);
			return asset;
		}

		/// <summary>A sensor's icon on the plan: its type's sprite, units and current value, coloured in or out of tolerance.</summary>
		static void SensorIcon(SensorIconAsset_Sensor icon)
		{
			Set(icon, "SensorIcons", Enum.GetNames(typeof(Sensors.SensorType)).Select(n => Child(icon, n).gameObject.AddComponent<SpriteRenderer>()).ToArray());
			Set(icon, "InTolerance", Color.green);
			Set(icon, "OutTolerance", Color.red);
			Wire(icon, 1);
		}

		/// <summary>The camera settings' sliders: its field of view (degrees), focal length and the view's ceiling height.</summary>
		static void CameraSliders(CameraViewSettings panel)
		{
			foreach (var setting in new[] { "FOV", "FocalLength", "CeilingHeight" }) Set(panel, setting + "Slider", Slider(panel, SettingsControls.SettingType.Camera, setting));
		}

		/// <summary>A settings slider whose moves are sent as TYPE + NAME + "Changed" to the selected node.</summary>
		static SettingsControls.SettingsSlider Slider(Component panel, SettingsControls.SettingType type, string setting)
		{
			var go = Child(panel, setting.Replace(" ", "") + "Slider").gameObject;
			go.SetActive(false);
			var slider = go.AddComponent<SettingsControls.SettingsSlider>();
			Set(slider, "SettingTypeIdentifier", type);
			Set(slider, "SettingSymbolIdentifier", SettingsControls.SettingSymbol.Feet);
			slider.SettingName = setting;
			Set(slider, "SliderObject", go.GetComponent<UnityEngine.UI.Slider>() ?? go.AddComponent<UnityEngine.UI.Slider>());
			Wire(slider, 1);
			go.SetActive(true);
			return slider;
		}

		/// <summary>A settings value (typed, or stepped by its buttons) whose changes are sent as "Asset" + NAME + "Changed" to the selected node.</summary>
		static SettingsControls.SettingsValue Value(Component panel, string field, string setting)
		{
			var go = Child(panel, field).gameObject;
			go.SetActive(false);
			var value = go.AddComponent<SettingsControls.SettingsValue>();
			Set(value, "SettingTypeIdentifier", SettingsControls.SettingType.Asset);
			Set(value, "SettingSymbolIdentifier", SettingsControls.SettingSymbol.Feet);
			value.SettingName = setting;
			Wire(value, 1);
			go.SetActive(true);
			return value;
		}

		/// <summary>A video player object under the owner (on a UI image, or on a 3D object's renderer), with its loading icon.</summary>
		static T Stream<T>(Component owner) where T : BaseVLCStream
		{
			var screen = Child(owner, typeof(T).Name).gameObject;
			screen.AddComponent(typeof(T) == typeof(ObjectVLCStream) ? typeof(MeshRenderer) : typeof(UnityEngine.UI.RawImage));
			var stream = screen.AddComponent<T>();
			Wire(stream, 1);
			return stream;
		}
	}
}
