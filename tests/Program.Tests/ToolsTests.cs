using System;
using System.Linq;
using System.Text.Json.Nodes;
using Bubbles;
using Bubbles.UI.ME;
using Bubbles.UI.ME.Managers;
using Bubbles_ME;
using DraraVel.Context;
using FendaTo.Framework;
using RestIntegration;
using Taxonomy;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>What the tools' test classes share: a new user's floor open in the editor, the touches and tools, the server's view of the floor.</summary>
    public abstract class ToolsFloor
    {
        protected readonly AppHost m_App;

        protected ToolsFloor(AppHost app) { m_App = app; }

        /// <summary>A new user's new floor (or one captured in AR through the corners given), open in the editor (in a Pro workspace, when asked).</summary>
        protected NodeModel OpenFloor(bool pro = false, params Vector3[] captured)
        {
            // An earlier test's floor closed, and the project view it returns to loaded, before the next user logs in.
            EditorTests.CloseFloor();
            EngineLoop.RunUntil(() => false, 1);
            var floor = captured.Length == 0 ? EditorTests.OpenNewFloor(m_App, "Ground floor", null, pro) : EditorTests.Capture(m_App, "Captured", captured);
            Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            return floor;
        }

        /// <summary>The session's access token, as the app sent it after logging in.</summary>
        protected string Token;

        /// <summary>The floor's nodes on the server (the open floor's, or the one named by its id), of one kind (assets, smartIcons, rooms, ...), read with the session's access token.</summary>
        internal static JsonObject[] OnServer(AppHost app, string token, string kind, string floor = null) =>
            (app.Get($"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/floors/{floor ?? UserData.CurrentFloorNode.UuId}/descendants", token)[kind]?.AsArray() ?? new JsonArray())
                .Select(n => n.AsObject()).ToArray();

        protected JsonObject[] OnServer(string kind, string floor = null) => OnServer(m_App, Token, kind, floor);

        /// <summary>Waits for the server to hold a placed node (the app marks it sent before the server answers).</summary>
        protected void Saved(BaseNodeController node) => OnServerSoon(() => OnServer("assets").Any(a => (string)a["id"] == node.UniqueId));

        /// <summary>A vector as the app stores it on the server: three floats, Base64.</summary>
        protected static Vector3 Vector(string base64)
        {
            var b = Convert.FromBase64String(base64);
            return new Vector3(BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4), BitConverter.ToSingle(b, 8));
        }

        /// <summary>Waits for a condition on the server, asked once a second (the server's request log, which the tests read the session's token from, keeps the last 500 requests).</summary>
        internal static void OnServerSoon(Func<bool> condition, float seconds = 30)
        {
            for (var end = Time.time + seconds; !condition(); EngineLoop.RunUntil(() => false, 1)) Assert.True(Time.time < end, "timed out");
        }

        /// <summary>A node's attributes as stored: a Base64 JSON string of the Base64 of the serialized properties ("" before any, or before the node).</summary>
        internal static string Attributes(AppHost app, string token, BaseNodeController node, string kind = "assets")
        {
            var stored = (string)OnServer(app, token, kind).SingleOrDefault(a => (string)a["id"] == node.UniqueId)?["attributesString"];
            return string.IsNullOrEmpty(stored) ? "" : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(JsonNode.Parse(Convert.FromBase64String(stored)).GetValue<string>()));
        }

        protected static Quaternion Rotation(string base64)
        {
            var b = Convert.FromBase64String(base64);
            return new Quaternion(BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4), BitConverter.ToSingle(b, 8), BitConverter.ToSingle(b, 12));
        }

        /// <summary>What the touch manager sends on a release over the floor at a point: the ray down onto it.</summary>
        protected static void TapFloor(Vector3 at) =>
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "Floor", "TouchManager", new Ray(at + Vector3.up * 10, Vector3.down), at, false, Quaternion.identity, null);

        /// <summary>A creation tool (the first, or the one named) picked from its button's sub-ribbon in the Edit ribbon.</summary>
        protected static void PickTool(string button, string name = null)
        {
            var item = ToolbarManager.Instance.CurrentRibbon.Items.Single(i => i.name.StartsWith(button));
            if (item.IsOff) item.OnToggle();
            var tool = item.AssociatedSubRibbon.GetComponentsInChildren<METoggleSubRibbon>(true).First(t => name == null || t.name == name);
            Host.Run(() => tool.isActiveAndEnabled);
            tool.OnToggle();
        }

        /// <summary>A tool picked from a button's sub-ribbon, and a tap on the floor: the node placed.</summary>
        protected static BaseNodeController Place(string button, string tool, Vector3 at)
        {
            // The tool picked before is off.
            Host.Run(() => !FurnishingFactory.Instance.IsFactoryActive);
            PickTool(button, tool);
            Host.Run(() => FurnishingFactory.Instance.IsFactoryActive);
            var before = UnityEngine.Object.FindObjectsOfType<BaseNodeController>();
            TapFloor(at);
            return UnityEngine.Object.FindObjectsOfType<BaseNodeController>().Except(before).Single(n => n.GetComponent<NodeSync>()?.Node?.ParentUuId == UserData.CurrentFloorNode.UuId);
        }

        /// <summary>The Furniture sub-ribbon's chair tool, and a tap on the floor: the placed chair.</summary>
        protected static BaseNodeController PlaceChair(Vector3 at) => Place("Furniture", "Chair", at);

        /// <summary>The Annotations sub-ribbon's text tool, and a tap on the floor: the placed note.</summary>
        protected static BaseAnnotationController PlaceNote(Vector3 at) => (BaseAnnotationController)Place("Annotations", "Text", at);

        /// <summary>The smart-icons button beside the ribbon, its single bubble tool, and a tap on the floor: the placed icon's marker.</summary>
        internal static BubbleMarker PlaceBubble(Vector3 at)
        {
            UnityEngine.Object.FindObjectOfType<METoggleSmartIcons>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            METoggleSubRibbon single = null;
            Host.Run(() => (single = UnityEngine.Object.FindObjectsOfType<METoggleSubRibbon>().SingleOrDefault(t => t.name == "Bubble")) != null);
            single.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Host.Run(() => BubbleFactory.Instance.IsFactoryActive);
            TapFloor(at);
            return UnityEngine.Object.FindObjectsOfType<BubbleMarker>().Single(m => m.Node != null && m.Node.ParentUuId == UserData.CurrentFloorNode.UuId && m.Node.Title == "Misc_Bubble");
        }

        /// <summary>What the touch manager sends for a touch at a node's screen point and its release (after a drag to a point, when given):
        /// the object its ray hit, that object's tag, and the identifier the manager takes from them.</summary>
        internal static void Touch(BaseNodeController node, Vector3? dragTo = null)
        {
            var at = node.transform.position;
            var camera = TouchManager.Instance.ViewingCamera;
            var screen = camera.WorldToScreenPoint(at);
            var touch = new TouchInfo(0, new Vector2(screen.x, screen.y), camera);
            var hit = touch.RaycastedObject;
            var owner = hit.TryGetComponent(out BaseNodeController own) ? own : hit.GetComponentInParent<BaseNodeController>();
            var id = owner?.UniqueId ?? (string.IsNullOrEmpty(touch.TouchTag) || touch.TouchTag == "Untagged" ? touch.Obj_name : touch.TouchTag);
            BasicContext.SendMessageImmediate("SELECT_OBJECT", id, "TouchManager", "", touch.TouchTag, hit, at, Vector2.zero);
            if (dragTo != null) BasicContext.SendMessageImmediate("TOUCH_MOVING", id, dragTo.Value, hit, Vector2.zero, dragTo.Value, Vector2.zero);
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", id, "TouchManager", new Ray(at + Vector3.up * 10, Vector3.down), dragTo ?? at, dragTo != null, Quaternion.identity, owner);
        }
    }

    /// <summary>The floor editor's tools on an open floor: placing, selecting, moving, deleting, annotating, layers, measuring.</summary>
    public class ToolsTests : ToolsFloor, IClassFixture<AppHost>
    {
        public ToolsTests(AppHost app) : base(app) { }

        [Fact]
        public void TheRibbonsToolsAndATapOnTheFloorPlaceTheirAssetsOnTheServer()
        {
            OpenFloor();
            PlaceChair(new Vector3(2, 0, 3));
            Place("Openings", "Door", new Vector3(-2, 0, 3));
            Place("Devices", "BadgeScanner", new Vector3(0, 0, -3));
            PlaceNote(new Vector3(1, 0, 1));

            JsonObject[] placed = null;
            Host.Run(() => (placed = OnServer("assets").Where(a => (string)a["prefabName"] != "Dynamic-Asset").ToArray()).Length == 4, 20);
            Assert.Equal(new[] { ("AnnotationText", new Vector3(1, 0, 1)), ("BadgeScanner", new Vector3(0, 0, -3)), ("Chair", new Vector3(2, 0, 3)), ("Door", new Vector3(-2, 0, 3)) },
                placed.Select(a => ((string)a["prefabName"], Vector((string)a["position"]))).OrderBy(a => a.Item1));
            // Each tool is off once its asset is placed.
            Host.Run(() => ToolbarManager.Instance.CurrentRibbon.Items.All(i => i.AssociatedSubRibbon == null || i.AssociatedSubRibbon.GetComponentsInChildren<METoggleSubRibbon>().All(t => t.IsOff)));
        }

        [Fact]
        public void ATappedAssetIsSelectedDraggedToItsNewPlaceAndDeletedFromTheMenuBar()
        {
            OpenFloor();
            var chair = PlaceChair(new Vector3(2, 0, 3));
            var id = chair.UniqueId;
            // Created on the server.
            Saved(chair);

            Touch(chair);
            Assert.True(chair.IsSelected);
            Touch(chair, new Vector3(5, 0, 1));
            Host.Run(() => Vector((string)OnServer("assets").Single(a => (string)a["id"] == id)["position"]) == new Vector3(5, 0, 1), 20);

            UnityEngine.Object.FindObjectOfType<MenuBar>().OnClickedDelete();
            Host.Run(() => OnServer("assets").All(a => (string)a["id"] != id), 20);
            Assert.Null(UserData.GetNode(NodeType.Asset, id));
        }
    

        [Fact]
        public void ACustomLayerMadeInTheLayersPanelIsANodeOnTheServer()
        {
            OpenFloor();
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowLayers();
            Popup<Layers.Layers>().CreateCustomLayer();
            var create = Popup<Layers.PopupCreateLayer>();
            Type(create, "LayerName", "Cabling");
            create.OnCreateLayer();

            var layer = Layers.Layer.Instance.LayerList.Last();
            Host.Run(() => OnServer("assets").Any(a => (string)a["id"] == layer), 20);
            Assert.Equal("Cabling", Layers.Layer.LayerModelList.Single(l => l.id == layer).name);
            Assert.False(PopupManager.IsPopupVisible("Create Layer Popup"));
        }
    

        [Fact]
        public void HidingALayerFromItsRowHidesItsNodesAndTheFloorKeepsItsStateOnTheServer()
        {
            OpenFloor();
            var chair = PlaceChair(new Vector3(2, 0, 3));
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowLayers();
            var panel = Popup<Layers.Layers>();
            Layers.LayerItem row = null;
            Host.Run(() => (row = panel.GetComponentsInChildren<Layers.LayerItem>().FirstOrDefault(i => i.Model.itemType == Layers.Layer.ItemType.AutoLayer)) != null, 20);
            var nodes = Layers.Layer.GetNodesByLayer(row.Model.id);
            Assert.Contains(chair, nodes);
            // The row's hide toggle, tapped.
            Field<UnityEngine.UI.Toggle>(row, "HideToggle").isOn = true;
            row.OnShowItem();
            Assert.All(nodes, n => Assert.True(n.Hidden));
            OnServerSoon(() => Attributes(m_App, Token, FloorManager.FloorBaseNode).Contains(row.Model.id + "-ShowState"));
            PopupManager.HidePopup("Layers", true);
        }

        [Fact]
        public void ABubbleToolAndATapPlaceASmartIconOnTheServerTheToolTurnsOffAndTapsOnTheIconOpenIt()
        {
            OpenFloor();
            var marker = PlaceBubble(new Vector3(-1, 0, 4));

            JsonObject bubble = null;
            Host.Run(() => (bubble = OnServer("smartIcons").FirstOrDefault(b => (string)b["name"] == "Misc_Bubble")) != null, 20);
            Assert.Equal(new Vector3(-1, 0.02f, 4), Vector((string)bubble["position"]));
            Assert.Equal(UserData.CurrentFloorNode.UuId, (string)bubble["parentNodeId"]);
            // The single tool is off once its icon is placed.
            Host.Run(() => UnityEngine.Object.FindObjectsOfType<METoggleSubRibbon>().Single(t => t.name == "Bubble").IsOff && !BubbleFactory.Instance.IsFactoryActive);

            // A tap on the icon readies it, the next opens its popup.
            var icon = marker.GetComponent<BaseNodeController>();
            Touch(icon);
            EngineLoop.RunUntil(() => false, 0.5f);
            Touch(icon);
            Host.Run(() => PopupManager.IsPopupVisible("Bubble"));
        }
    

        [Fact]
        public void ATextAnnotationPlacedAndEditedInItsPopupKeepsItsTextOnTheServer()
        {
            OpenFloor();
            var note = PlaceNote(new Vector3(1, 0, 1));
            Saved(note);
            string Stored() => (string)OnServer("assets").Single(a => (string)a["id"] == note.UniqueId)["attributesString"];
            var before = Stored();

            // Its object toolbar's button, shown when it is tapped.
            Touch(note);
            var toolbar = UnityEngine.Object.FindObjectOfType<MenuBarToolBarMovesUp>();
            UnityEngine.UI.Button edit = null;
            Host.Run(() => (edit = toolbar.GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.name.StartsWith("DynamicButton"))) != null);
            edit.onClick.Invoke();
            var popup = Popup<Annotations.PopupAnnotations>();
            Type(popup, "InputText", "Mind the step");
            popup.OnAnnotationChange();
            popup.OnClick();

            Host.Run(() => Stored() != before, 20);
            Assert.Equal("Mind the step", note.GetObjectProperty<string>("AnnotationText", ""));
            Assert.False(PopupManager.IsPopupVisible("Annotations"));
        }
    

        [Fact]
        public void ASelectedAssetRenamedInThePropertiesPanelHasItsNewNameOnTheServer()
        {
            OpenFloor();
            var chair = PlaceChair(new Vector3(0, 0, 2));
            Saved(chair);
            Touch(chair);

            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowProperties();
            var name = Popup<Properties.Properties>().GetComponentInChildren<AttributeInput>();
            name.UpdateAttributeValue(Type(name, "TextValue", "Reading chair"));

            Host.Run(() => (string)OnServer("assets").Single(a => (string)a["id"] == chair.UniqueId)["name"] == "Reading chair", 20);
        }
    

        [Fact]
        public void ALengthTypedInTheMeasurementPopupOpenedFromAWallsLabelRescalesTheFloorOnTheServer()
        {
            OpenFloor(false, new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3));
            // A tap on a wall, and the measurement mode's scale toggle: the wall's length label shows over it (4 m, in the new user's feet).
            var wall = BaseNodeController.BaseNodes.Single(n => n.TemplateName == "Wall" && Math.Abs(n.transform.localScale.x - 4) < 0.01f);
            Touch(wall);
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().transform.Find("scale").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            WallMeasurementButton label = null;
            Host.Run(() => (label = UnityEngine.Object.FindObjectOfType<WallMeasurementButton>()) != null);
            Assert.Equal("13'1\"", label.TMPMeasurement.text);
            EngineLoop.RunUntil(() => false, 1);
            // What the touch manager sends for a tap on the label.
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "WallMeasurementButton", "TouchManager", new Ray(label.transform.position + Vector3.up * 10, Vector3.down), label.transform.position, false, Quaternion.identity, null);
            var popup = Popup<PopupMeasurements>();
            Assert.Equal("13.1", popup.InputFeetInches.text);

            // Typed as 26'3": twice as long.
            popup.InputFeetInches.text = "26.3";
            popup.UpdateScale();

            Host.Run(() => Math.Abs((double)m_App.Get($"/floors/{UserData.CurrentFloorNode.UuId}", Token)["floors"][0]["scaleFactor"] - 2) < 0.001, 20);
            Assert.Equal(2, BubblesAppManager.CurrentWorldScale, 3);
        }
    

        [Fact]
        public void ADoubleTapCopiesTheSelectedAssetAndBothAreMultiSelectedAndDeleted()
        {
            OpenFloor();
            var chair = PlaceChair(new Vector3(2, 0, 2));
            Host.Run(() => !chair.NodeSyncComponent.Node.IsLocal, 20);
            Touch(chair);

            // What the touch manager sends for a double tap on the floor.
            var at = new Vector3(-3, 0, 2);
            BasicContext.SendMessageImmediate("DoubleTap", "Floor", "TouchManager", "Floor", at, new Ray(at + Vector3.up * 10, Vector3.down));
            var copy = UnityEngine.Object.FindObjectsOfType<BaseNodeController>().Single(n => n != chair && n.TemplateName == "Chair" && n.NodeSyncComponent.Node.ParentUuId == UserData.CurrentFloorNode.UuId);
            Host.Run(() => OnServer("assets").Any(a => (string)a["id"] == copy.UniqueId && Vector((string)a["position"]).x == -3), 20);

            var menu = UnityEngine.Object.FindObjectOfType<MenuBar>();
            var multi = new GameObject("MultiSelect").AddComponent<UnityEngine.UI.Toggle>();
            multi.isOn = true;
            menu.OnToggleMultiSelect(multi);
            // The copy is selected; a tap on the first chair adds it.
            Assert.True(copy.IsSelected);
            Touch(chair);
            Assert.Equal(new[] { chair, copy }.OrderBy(n => n.UniqueId), BaseNodeController.MultiSelectList.OrderBy(n => n.UniqueId));
            menu.OnClickedDelete();
            Host.Run(() => !OnServer("assets").Any(a => (string)a["prefabName"] == "Chair"), 20);
            multi.isOn = false;
            menu.OnToggleMultiSelect(multi);
        }
    

        [Fact]
        public void ALayerWithoutANameIsNotMade()
        {
            OpenFloor();
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowLayers();
            Popup<Layers.Layers>().CreateCustomLayer();
            var create = Popup<Layers.PopupCreateLayer>();
            var layers = Layers.Layer.Instance.LayerList.Count;
            var assets = OnServer("assets").Length;

            Type(create, "LayerName", "");
            create.OnCreateLayer();

            for (int i = 0; i < 60; i++) EngineLoop.Step();
            Assert.Equal(layers, Layers.Layer.Instance.LayerList.Count);
            Assert.Equal(assets, OnServer("assets").Length);
            Assert.True(PopupManager.IsPopupVisible("Create Layer Popup"));
            create.OnClose();
        }
    

        [Fact]
        public void WallsAndAnOpeningDrawnInTheARUIWithAnUndoAndRedoAreHandedOverAsExtrusionData()
        {
            EditorTests.CloseFloor();
            m_App.SignedIn();
            BasicContext.SendMessage("LoadScene_AR");
            AR_UI.UIManager ui = null;
            Host.Run(() => (ui = UnityEngine.Object.FindObjectOfType<AR_UI.UIManager>()) != null);
            string drawn = null;
            BasicContext.AddMessageListener((f, p) => drawn = (string)p[0], "AR_DONE");

            // The device places the anchor; each Add button press takes a corner there.
            void Corner(float x, float z, Action add) { ui.AnchorPoint.transform.position = new Vector3(x, 0, z); add(); }
            Corner(0, 0, ui.AddWall);
            Corner(4, 0, ui.AddWall);
            Corner(4, 3, ui.AddWall);
            ui.Undo();
            Assert.True(ui.ButtonRedo.interactable);
            ui.Redo();
            Assert.False(ui.ButtonRedo.interactable);
            ui.AddOpening();
            Corner(0, 3, ui.AddWall);
            ui.ExtrudeDrawing();

            Host.Run(() => drawn != null);
            var extrusion = Newtonsoft.Json.JsonConvert.DeserializeObject<Extruded_Json>(drawn);
            Assert.Equal(2, extrusion.WallPosition.Count);
            Assert.Equal(new[] { 4f, 3f, 0f, 3f }, extrusion.WindowPosition.Single().WallPair.Points.SelectMany(p => new[] { p.x, p.y }));
            Host.Run(() => UnityEngine.Object.FindObjectOfType<AR_UI.UIManager>() == null);
        }
    

        [Fact]
        public void ASelectedAssetSnappedToNinetyDegreesKeepsItsRotationOnTheServer()
        {
            OpenFloor();
            var chair = PlaceChair(new Vector3(1, 0, -1));
            Saved(chair);
            // A tap on the floor drops the new chair's selection; a tap on the chair selects it, and the gizmo takes it.
            TapFloor(new Vector3(5, 0, 5));
            Touch(chair);
            var gizmo = UnityEngine.Object.FindObjectOfType<RotateObjects>();
            Host.Run(() => typeof(RotateObjects).GetField("RotationController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(gizmo) != null);

            gizmo.SnapRotation(gizmo.transform.Find("Snap90/SnapButton").gameObject);

            Assert.Equal(90f, chair.transform.eulerAngles.y, 1);
            Host.Run(() => Quaternion.Angle(Rotation((string)OnServer("assets").Single(a => (string)a["id"] == chair.UniqueId)["rotation"]), Quaternion.Euler(0, 90, 0)) < 0.1f, 20);
        }
    

        [Fact]
        public void ANewUsersEditsASecondApartAfterTheAccountSetupAreOnTheServerAndTheReopenedFloor()
        {
            EditorTests.CloseFloor();
            var floor = EditorTests.OpenNewFloor(m_App, "Ground floor", null, setUp: true);
            Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var chair = PlaceChair(new Vector3(1, 0, -1));
            var note = PlaceNote(new Vector3(-2, 0, -2));
            Host.Run(() => !chair.NodeSyncComponent.Node.IsLocal && !note.NodeSyncComponent.Node.IsLocal, 20);
            void ASecondLater() => EngineLoop.RunUntil(() => false, 1);

            // Dragged, turned with the gizmo's 90° snap, copied with a double tap on the floor; the note deleted from the menu bar.
            TapFloor(new Vector3(5, 0, 5));
            Touch(chair);
            Touch(chair, new Vector3(3, 0, 1));
            ASecondLater();
            var gizmo = UnityEngine.Object.FindObjectOfType<RotateObjects>();
            gizmo.SnapRotation(gizmo.transform.Find("Snap90/SnapButton").gameObject);
            ASecondLater();
            var at = new Vector3(-3, 0, 2);
            BasicContext.SendMessageImmediate("DoubleTap", "Floor", "TouchManager", "Floor", at, new Ray(at + Vector3.up * 10, Vector3.down));
            ASecondLater();
            Touch(note);
            UnityEngine.Object.FindObjectOfType<MenuBar>().OnClickedDelete();
            EditorTests.CloseFloor();

            var placed = new[] { ("Chair", new Vector3(-3, 0, 2), 90f), ("Chair", new Vector3(3, 0, 1), 90f) };
            OnServerSoon(() => OnServer("assets", floor.UuId).Where(a => (string)a["prefabName"] != "Dynamic-Asset").Select(a => ((string)a["prefabName"], Vector((string)a["position"]), Mathf.Round(Rotation((string)a["rotation"]).eulerAngles.y)))
                .OrderBy(a => a.Item2.x).SequenceEqual(placed));
            // The workspace's patch that the account setup flagged (its sync stamp alone) went out with them.
            Assert.Contains(m_App.Requests("PATCH", "/workspaces/" + UserData.CurrentWorkspaceNode.UuId), r => JsonNode.Parse((string)r["body"]).AsObject().Count == 1);
            EditorTests.OpenFromCard(floor);
            Host.Run(() => UnityEngine.Object.FindObjectsOfType<BaseNodeController>().Where(n => n.TemplateName == "Chair" || n is BaseAnnotationController)
                .Select(n => (n.TemplateName, n.transform.position, Mathf.Round(n.transform.eulerAngles.y))).OrderBy(n => n.position.x).SequenceEqual(placed));
        }

        [Fact]
        public void TheMenuBarsAnnotationsToggleHidesAndShowsTheNotes()
        {
            OpenFloor();
            var note = PlaceNote(new Vector3(-2, 0, -2));
            var text = note.GetComponentInChildren<TMPro.TextMeshPro>(true).gameObject;
            // Shown, and stored (a creation still on its way when the floor closes comes back into the next floor's nodes).
            Host.Run(() => text.activeSelf && !note.NodeSyncComponent.Node.IsLocal, 20);
            var menu = UnityEngine.Object.FindObjectOfType<MenuBar>();
            var toggle = new GameObject("Annotations").AddComponent<UnityEngine.UI.Toggle>();

            menu.OnToggleAnnotations(toggle);
            Host.Run(() => !text.activeSelf);
            toggle.isOn = true;
            menu.OnToggleAnnotations(toggle);
            Host.Run(() => text.activeSelf);
        }

        [Fact]
        public void TheDimensionsRule_ChainToolWallsAreLabelledWithTheirLengthsBetweenThePolesFaces()
        {
            OpenFloor();
            // A rule, not a job: nothing in the app starts the chain tool or calls the dimensions' toggle (README). Three walls, 6, 4
            // and 6 m between pole centres, drawn by double taps with the chain tool; the toggle turns the labels on, each the length
            // between the poles' faces in the new user's feet and inches.
            WallTracing.Instance.SetModes(eME_Modes.Wall_Chain);
            var touch = TouchManager.Instance;
            foreach (var at in new[] { new Vector3(-3, 0, -2), new Vector3(3, 0, -2), new Vector3(3, 0, 2), new Vector3(-3, 0, 2) })
            {
                var screen = touch.ViewingCamera.WorldToScreenPoint(at);
                touch.DoubleTapInfo = new TouchInfo(0, new Vector2(screen.x, screen.y), touch.ViewingCamera);
                WallTracing.Instance.ManageWalls(WallType.Wall);
            }
            UnityEngine.Object.FindObjectOfType<ScaleCalculator>().ToggleAnnotations();
            var labels = UnityEngine.Object.FindObjectOfType<ScaleTreeDimensionator>().GetComponentsInChildren<TMPro.TextMeshPro>().Select(t => t.text).ToList();
            Assert.Equal(new[] { "12'7\"", "19'2\"", "19'2\"" }, labels.OrderBy(t => t));
        }
    

        [Fact]
        public void APlacedBadgeScannerBlinksItsTappedIconAtTheTimesSet()
        {
            OpenFloor();
            var scanner = FurnishingFactory.Instance.Create("BadgeScanner", new Point3(new Vector3(0, 0, -3)), Quaternion.identity, Vector3.zero).GetComponent<BadgeScanner>();
            var tapped = scanner.transform.Find("IconTapped").gameObject;
            EngineLoop.Step();

            BasicContext.SendMessage("BadgeScannerSetOnTappedTime", 2);
            Host.Run(() => !tapped.activeSelf);
            var start = Time.time;
            Host.Run(() => tapped.activeSelf);
            Assert.InRange(Time.time - start, 1.8f, 2.2f);
            Host.Run(() => !tapped.activeSelf);
            Assert.InRange(Time.time - start, 2.8f, 3.2f);
        }
    

        [Fact]
        public void ASecurityCamerasFieldOfViewIsClampedAndSavedOnTheServer()
        {
            OpenFloor();
            var camera = FurnishingFactory.Instance.Create("SecurityCamera", new Point3(new Vector3(2, 0, -2)), Quaternion.identity, Vector3.zero).GetComponent<BaseCameraController>();
            Saved(camera);
            string Stored() => (string)OnServer("assets").Single(a => (string)a["id"] == camera.UniqueId)["attributesString"];
            var before = Stored();

            // What the camera settings' field-of-view control sends for the selected camera.
            BasicContext.SendMessage("CameraFOVChanged", camera.UniqueId, 200f);
            Host.Run(() => camera.FOV == 160);
            Assert.Equal(160f, camera.GetObjectProperty("FOV", 0f));
            // The app's timed save pushes it.
            Host.Run(() => Stored() != before, 30);
        }
    

        [Fact]
        public void ASelectedCamerasFocalLengthAndCeilingSlidersChangeItsViewAndAreSavedOnTheServer()
        {
            OpenFloor();
            var camera = (BaseCameraController)Place("Devices", "SecurityCamera", new Vector3(2, 0, -2));
            Host.Run(() => !camera.NodeSyncComponent.Node.IsLocal, 20);
            var frustum = camera.transform.Find("VisibleViewFrustum");
            var length = frustum.localScale.y;
            Touch(camera);
            var panel = UnityEngine.Object.FindObjectOfType<CameraViewSettings>(true);
            Host.Run(() => panel.transform.Find("FocalLengthSlider").GetComponent<UnityEngine.UI.Slider>().maxValue == 50);

            panel.transform.Find("FocalLengthSlider").GetComponent<UnityEngine.UI.Slider>().value = 30;
            panel.transform.Find("CeilingHeightSlider").GetComponent<UnityEngine.UI.Slider>().value = 12;
            Host.Run(() => camera.FocalLength == 30 && camera.FrustumCeilingHeight == 12);
            Assert.Equal(2 * length, frustum.localScale.y, 2);
            Assert.Equal((30f, 12f), (camera.GetObjectProperty("FocalLength", 0f), camera.GetObjectProperty("CeilingHeight", 0f)));
            OnServerSoon(() => Attributes(m_App, Token, camera).Contains("FocalLength") && Attributes(m_App, Token, camera).Contains("CeilingHeight"));
        }

        [Fact]
        public void AWifiAccessPointsRangeScalesItsCoverageIsClampedAndSaved()
        {
            OpenFloor();
            var wifi = FurnishingFactory.Instance.Create("WifiAccessPoint", new Point3(new Vector3(-2, 0, 3)), Quaternion.identity, Vector3.zero).GetComponent<BaseWifiController>();
            Saved(wifi);
            string Stored() => (string)OnServer("assets").Single(a => (string)a["id"] == wifi.UniqueId)["attributesString"];
            var before = Stored();
            var coverage = wifi.transform.Find("SignalRadius");

            // What the Wi-Fi settings' range control sends for the selected access point, in feet.
            BasicContext.SendMessage("WifiSignal_RangeChanged", wifi.UniqueId, 250f);
            Host.Run(() => wifi.AccessPointRadius == 100);
            Assert.Equal(2 * 30.48f, coverage.localScale.x, 2);
            Host.Run(() => Stored() != before, 30);
        }
    

        [Fact]
        public void AJumboTronsMountingHeightMovesItAndIsStoredOnTheServer()
        {
            OpenFloor();
            var screen = FurnishingFactory.Instance.Create("JumboTron", new Point3(new Vector3(4, 0, 4)), Quaternion.identity, Vector3.zero).GetComponent<BaseJumboTronController>();
            Saved(screen);

            // What the height control sends for the selected screen, in feet.
            BasicContext.SendMessage("AssetAltitudeChanged", screen.UniqueId, 10f);
            Host.Run(() => screen.AccessPointHeight == 10);
            Assert.Equal(3.048f, screen.transform.localPosition.y, 3);
            Host.Run(() => Math.Abs(Vector((string)OnServer("assets").Single(a => (string)a["id"] == screen.UniqueId)["position"]).y - 3.048f) < 0.001f, 30);
        }

        [Fact]
        public void TheMetresToggleSwitchesTheSettingsSlidersToMetresAndBack()
        {
            OpenFloor();
            var panel = UnityEngine.Object.FindObjectOfType<WifiRange>(true);
            var slider = panel.GetComponentInChildren<SettingsControls.SettingsSlider>(true);
            slider.MaxValue = 100;
            slider.Value = 50;
            var toggle = new GameObject("Meters").AddComponent<UnityEngine.UI.Toggle>();

            toggle.isOn = true;
            panel.OnSetUseMeters(toggle);
            Assert.True(BaseSettings.SettingsUseMeters);
            Assert.Equal(30.48f, slider.MaxValue, 2);
            Assert.Equal(15.24f, slider.Value, 2);
            toggle.isOn = false;
            panel.OnSetUseMeters(toggle);
            Assert.False(BaseSettings.SettingsUseMeters);
            Assert.Equal(100f, slider.MaxValue, 1);
            Assert.Equal(50f, slider.Value, 1);
        }

        [Fact]
        public void ADoorsConfigurationIsStoredAsTaxonomyIdsOnTheServer()
        {
            OpenFloor();
            var door = FurnishingFactory.Instance.Create("Door", new Point3(new Vector3(-4, 0, -4)), Quaternion.identity, Vector3.zero).GetComponent<BaseDoorController>();
            Host.Run(() => !door.NodeSyncComponent.Node.IsLocal, 20);
            string Stored() => Attributes(m_App, Token, door);

            // What the door's settings set: a double, sliding, keyed on both sides, frame and key side flipped.
            door.Opening = BaseDoorController.DoorOpening.Double;
            door.Mechanism = BaseDoorController.OpeningMechanisms.Sliding_Pocket;
            door.KeyedDoor = BaseDoorController.KeyedSide.Both;
            door.FlipDoorFrame();
            door.FlipKeySide();
            Assert.Equal(BaseDoorController.DoorOpening.Double, door.Opening);
            Assert.Equal(BaseDoorController.KeyedSide.Both, door.KeyedDoor);
            Host.Run(() => Stored().Contains(TaxonomyHelper.Door_HandingMechanismIds[(int)BaseDoorController.OpeningMechanisms.Sliding_Pocket])
                && Stored().Contains(TaxonomyHelper.Door_ConfigurationAttributeIds[1]) && Stored().Contains("ForwardAxisFlipped"), 30);
        }

        [Fact]
        public void ASelectedWifiAccessPointShowsItsHeightAndRangeTabsAndItsSettingsSlideUp()
        {
            OpenFloor();
            var wifi = FurnishingFactory.Instance.Create("WifiAccessPoint", new Point3(new Vector3(-3, 0, 2)), Quaternion.identity, Vector3.zero).GetComponent<BaseWifiController>();
            Host.Run(() => !wifi.NodeSyncComponent.Node.IsLocal, 20);
            var frame = UnityEngine.Object.FindObjectOfType<AssetSettingsFrame>();
            var tabs = Enumerable.Range(0, 4).Select(i => frame.transform.Find("Tab" + i).gameObject).ToArray();

            Touch(wifi);
            // The tap's own messages handled first.
            EngineLoop.RunUntil(() => false, 1);
            Assert.Equal(new[] { true, false, true, false }, tabs.Select(t => t.activeSelf));
            frame.OnWifiSettings();
            Host.Run(() => Math.Abs(((RectTransform)frame.transform.Find("Frame")).anchoredPosition.y - 150) < 0.5f);
            Assert.True(frame.transform.Find("Wifi").gameObject.activeSelf);
            frame.OnVerticalMove();
            Assert.True(frame.transform.Find("Height").gameObject.activeSelf);
            Assert.False(frame.transform.Find("Wifi").gameObject.activeSelf);
        }

        [Fact]
        public void ASelectedAssetsRightHandleDraggedWidensItOnTheServer()
        {
            OpenFloor();
            var table = Place("Furniture", "Table", new Vector3(3, 0, -3));
            Saved(table);
            var handles = UnityEngine.Object.FindObjectOfType<ScaleObjects>(true);

            Touch(table);
            EngineLoop.RunUntil(() => false, 1);
            // The menu bar's scale button, once the tap's own messages are handled.
            UnityEngine.Object.FindObjectOfType<MenuBar>().TurnOnScale(true);
            Host.Run(() => handles.gameObject.activeSelf);
            // What the touch manager sends for a drag of the right handle, on the scale markers' layer.
            var right = handles.transform.Find("Right");
            var to = right.position + handles.transform.right * 0.5f;
            BasicContext.SendMessageImmediate("TOUCH_MOVING", "ScaleMarker", to, right.gameObject, Vector2.zero, to, Vector2.zero);
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "ScaleMarker", "TouchManager", new Ray(to + Vector3.up * 10, Vector3.down), to, true, Quaternion.identity, null);
            Assert.True(table.transform.localScale.x > 1.1f);
            Host.Run(() => Vector((string)OnServer("assets").Single(a => (string)a["id"] == table.UniqueId)["scale"]).x > 1.1f, 30);
        }
    }

    /// <summary>The tools' panels and the messages they send on an open floor: properties, layers, menus, heights, snaps, markers.</summary>
    public class ToolsPanelsTests : ToolsFloor, IClassFixture<AppHost>
    {
        public ToolsPanelsTests(AppHost app) : base(app) { }

        [Fact]
        public void ADoorsKeyedSidePickedInThePropertiesPanelIsStoredOnTheServer()
        {
            OpenFloor();
            var door = FurnishingFactory.Instance.Create("Door", new Point3(new Vector3(4, 0, -4)), Quaternion.identity, Vector3.zero).GetComponent<BaseDoorController>();
            Host.Run(() => !door.NodeSyncComponent.Node.IsLocal, 20);
            Touch(door);
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowProperties();
            var properties = Popup<Properties.Properties>();
            var keyed = properties.GetComponentsInChildren<AttributeInput>().Single(a => a.MyKey == TaxonomyHelper.Door_HandingSingleKeyedId);
            var dropdown = keyed.GetComponentInChildren<TMPro.TMP_Dropdown>();
            Host.Run(() => dropdown.options.Count == 2);
            Assert.Equal(BaseDoorController.KeyedSide.Left, door.KeyedDoor);

            // The second option: not keyed.
            dropdown.value = 1;
            keyed.UpdateAttributeValue(dropdown);
            Host.Run(() => door.KeyedDoor == BaseDoorController.KeyedSide.None);
            properties.OnClose();
            OnServerSoon(() => Attributes(m_App, Token, door).Contains(TaxonomyHelper.Door_HandingKeyedAttributeIds[1]));
            Host.Run(() => UnityEngine.Object.FindObjectOfType<Properties.Properties>() == null);
        }

        [Fact]
        public void APathSegmentsEndRaisedFromItsHeightControlTiltsItOnTheServer()
        {
            OpenFloor();
            var segment = FurnishingFactory.Instance.Create("PathSegment", new Point3(new Vector3(-4, 0, 4)), Quaternion.identity, new Vector3(4, 1, 1)).GetComponent<BasePathSegmentNodeController>();
            Saved(segment);

            // What the dual height control sends for the selected segment's right end, in feet.
            BasicContext.SendMessage("AssetDualAltitudeChanged", segment.UniqueId, 5f);
            Host.Run(() => Math.Abs(segment.RightEdgeHeight - 5) < 0.01f);
            Assert.Equal(0f, segment.LeftEdgeHeight, 2);
            // Tilted up to its raised end, and saved so.
            Assert.True(Quaternion.Angle(segment.transform.rotation, Quaternion.identity) > 10);
            OnServerSoon(() => Quaternion.Angle(Rotation((string)OnServer("assets").Single(a => (string)a["id"] == segment.UniqueId)["rotation"]), segment.transform.rotation) < 0.1f);
        }

        [Fact]
        public void ASmartIconsMarkerAskedForItsViewCentresTheCameraRigOnIt()
        {
            OpenFloor();
            var marker = PlaceBubble(new Vector3(3, 0, -4));
            Host.Run(() => !marker.Node.IsLocal, 20);
            var rig = UnityEngine.Object.FindObjectOfType<TaskTracker.TaskTrackerMoveCamera>();

            // What a task's view button sends for its smart icon.
            BasicContext.SendMessage("BubbleMarkerGetViewSphere", marker.Node.UuId);
            Host.Run(() => rig.transform.position == marker.transform.position);
            Assert.Equal(new Vector3(0, 0, -8), rig.transform.Find("Camera").localPosition);
        }

        [Fact]
        public void TheMenuBarsWifiAreaAndCameraConeTogglesHideAndShowThem()
        {
            OpenFloor();
            var wifi = FurnishingFactory.Instance.Create("WifiAccessPoint", new Point3(new Vector3(-1, 0, -4)), Quaternion.identity, Vector3.zero).GetComponent<BaseWifiController>();
            var camera = FurnishingFactory.Instance.Create("SecurityCamera", new Point3(new Vector3(1, 0, -4)), Quaternion.identity, Vector3.zero).GetComponent<BaseCameraController>();
            GameObject area = wifi.transform.Find("SignalRadius").gameObject, cone = camera.transform.Find("VisibleViewFrustum").gameObject;
            var menu = UnityEngine.Object.FindObjectOfType<MenuBar>();
            var toggle = new GameObject("Toggle").AddComponent<UnityEngine.UI.Toggle>();

            menu.OnWifiAreaToggle(toggle);
            menu.OnCameraConeToggle(toggle);
            Host.Run(() => !area.activeSelf && !cone.activeSelf);
            toggle.isOn = true;
            menu.OnWifiAreaToggle(toggle);
            menu.OnCameraConeToggle(toggle);
            Host.Run(() => area.activeSelf && cone.activeSelf);
        }

        [Fact]
        public void AChairDraggedNearACapturedWallSnapsToItsFaceAndKeepsItOnTheServer()
        {
            EditorTests.CloseFloor();
            EditorTests.Capture(m_App, "Snapped", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3));
            Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var wall = UnityEngine.Object.FindObjectsOfType<BaseNodeController>().Single(n => n.ControllerType == "Wall" && Math.Abs(n.transform.position.z) < 0.1f);
            var chair = PlaceChair(new Vector3(-2, 0, 2));
            Host.Run(() => !chair.NodeSyncComponent.Node.IsLocal, 20);

            // Selected, then dragged to 0.4 m off the wall's middle: its back is put against the wall's face (the wall 0.15 m thick, the chair 1 m deep).
            Touch(chair);
            Touch(chair, new Vector3(-2, 0, 0.4f));
            Assert.Same(wall, chair.SnappedParent);
            Assert.InRange(chair.transform.position.z, 0.57f, 0.58f);
            Assert.True(wall.ObjectConnected(chair));
            OnServerSoon(() => Attributes(m_App, Token, chair).Contains(wall.UniqueId));
        }

        [Fact]
        public void AWallsEndDraggedNearAnotherWallsEndSnapsOntoItAndStaysLinked()
        {
            EditorTests.CloseFloor();
            EditorTests.Capture(m_App, "Linked", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3), new Vector3(0, 0, 3));
            Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var walls = UnityEngine.Object.FindObjectsOfType<BaseNodeController>().Where(n => n.ControllerType == "Wall").ToList();
            BaseNodeController Wall(float x, float z) => walls.Single(w => Vector3.Distance(w.transform.position, new Vector3(x, w.transform.position.y, z)) < 0.1f);
            BaseMorphMarkerNodeController End(BaseNodeController wall) => wall.MorphMarkers.Single(m => Math.Abs(m.transform.position.x) < 0.1f);
            BaseNodeController first = Wall(-2, 0), last = Wall(-2, 3);
            Saved(first);

            // The first wall selected, and its open end's marker dragged 10 cm off the last wall's open end and let go: the end takes
            // the other's place, the two are linked, and the wall, now 5 m across the room, is saved.
            Touch(first);
            var end = End(first);
            Touch(end, new Vector3(0.1f, 0, 3));
            Assert.Equal(End(last).transform.position, end.transform.position);
            Assert.True(end.GetLinkedMarkers().ContainsValue(End(last)) && End(last).GetLinkedMarkers().ContainsValue(end));
            OnServerSoon(() => Math.Abs(Vector((string)OnServer("assets").Single(a => (string)a["id"] == first.UniqueId)["scale"]).x - 5) < 0.01f);
        }

        [Fact]
        public void TheMenuBarsCameraMenuSlidesUpAndClosesWhenTheWifiMenuOpens()
        {
            OpenFloor();
            var camera = UnityEngine.Object.FindObjectOfType<ViewableCameraMenu>();
            var wifi = UnityEngine.Object.FindObjectOfType<ViewableWifiMenu>();
            Transform Frame(Component menu) => menu.transform.Find("ButtonFrame");

            Field<UnityEngine.UI.Toggle>(camera, "ToggleCameraButtons").isOn = true;
            Host.Run(() => Frame(camera).localPosition.y == 80);
            Field<UnityEngine.UI.Toggle>(wifi, "ToggleCameraButtons").isOn = true;
            Host.Run(() => Frame(wifi).localPosition.y == 80 && Frame(camera).localPosition.y == -60);
            Assert.False(Field<UnityEngine.UI.Toggle>(camera, "ToggleCameraButtons").isOn);
        }
    }
}
