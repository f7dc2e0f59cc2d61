using System;
using System.Linq;
using Bubbles;
using Bubbles_ME;
using DraraVel;
using DraraVel.Context;
using FendaTo.Framework;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>The floor editor: a floor made from the navigator, opened, built, synced and closed.</summary>
    public class EditorTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;

        public EditorTests(AppHost app) { m_App = app; }

        /// <summary>
        /// A new account signed in, a project of its own (made on the server, fetched by the app and chosen as its card
        /// does), and a new floor made from an empty plan in the NewFloor popup, open in the editor and ready.
        /// </summary>
        public static NodeModel OpenNewFloor(AppHost app, string name = "Ground floor") => OpenNewFloor(app, name, null);

        /// <summary>The same, from a plan image (PNG) picked and cropped in the popup, when one is given; in a Pro workspace, when asked; after the account setup popup, when asked.</summary>
        public static NodeModel OpenNewFloor(AppHost app, string name, byte[] plan, bool pro = false, bool setUp = false)
        {
            var popup = NewFloorPopup(app, name, pro, setUp);
            if (plan == null) popup.CreateEmptyFloorPlan();
            else
            {
                popup.UploadPhoto();
                BasicContext.SendMessageImmediate("ROISelected", plan);
                Host.Run(() => popup.isImageSet);
                popup.SetFloorImage();
            }
            Opened(name);
            return UserData.CurrentFloorNode;
        }

        /// <summary>A new account signed in with a project of its own (made on the server, chosen as its card does), and the NewFloor popup named; its workspace made Pro by the server's test route, when asked;
        /// set up in the account setup popup as a new user does, when asked, else on the server, so that popup doesn't open over the editor.</summary>
        public static PopupNewFloor NewFloorPopup(AppHost app, string name, bool pro = false, bool setUp = false)
        {
            CloseFloor();
            // The sync icon gone: the last session's batches are done before its user logs out.
            var sync = (GameObject)typeof(DesignWithBubblesService).GetField("BatchSyncIcon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(DesignWithBubblesService.Instance);
            Host.Run(() => !sync.activeSelf, 20);
            s_Loaded = false;
            BasicContext.AddMessageListener((f, p) => s_Loaded = true, "MELoadedAndReady");
            var email = app.NewAccount();
            var server = app.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            string token = (string)server["access_token"], workspace = (string)app.Get($"/users/{server["user_id"]}/workspaces", token)["workspaces"][0]["id"];
            if (!setUp) app.Patch($"/users/{server["user_id"]}", "{\"given_name\":\"Ada\",\"isInitialized\":true}", token);
            if (pro) app.Post($"/test-admin/workspaces/{workspace}/pro");
            var project = (string)app.Post($"/workspaces/{workspace}/projects", $"{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"House\",\"workspaceId\":\"{workspace}\"}}", token)["projects"][0]["id"];
            LogIn(email, Password);
            Host.Run(() => Loaded(email), 20);
            if (setUp)
            {
                var setup = Popup<CreateWorkspace>();
                Type(setup, "FirstName", "Ada");
                setup.OnClick();
                Host.Run(() => !PopupManager.IsPopupVisible("AccountSetup"));
            }
            UserData.CurrentProjectNode = UserData.CurrentNode = UserData.GetNode(NodeType.Project, project);

            BasicContext.SendMessage("ShowPopup", "", "", "NewFloor");
            var popup = Popup<PopupNewFloor>();
            var input = new GameObject("FloorName").AddComponent<TMPro.TMP_InputField>();
            input.text = name;
            popup.SetFloorName(input);
            return popup;
        }

        /// <summary>The open floor, if any, closed by the account menu's exit (the floor and its project checked on the server).</summary>
        public static void CloseFloor()
        {
            if (FloorManager.Instance == null) return;
            bool listed = false;
            BasicContext.AddMessageListener((f, p) => listed = true, "GetProjectFloorsResult");
            BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
            Popup<PopupMEAccountMenu>().CheckNodeExists();
            // Closed, and the project's floors listed again.
            Host.Run(() => !BubblesAppManager.IsMEActive && FloorManager.Instance == null && listed);
            for (int i = 0; i < 10; i++) EngineLoop.Step();
        }

        /// <summary>A new floor from an AR capture whose anchor went through the corners given, open in the editor.</summary>
        internal static NodeModel Capture(AppHost app, string name, params Vector3[] corners)
        {
            var popup = NewFloorPopup(app, name);
            popup.LoadAR();
            ExperienceHandler capture = null;
            Host.Run(() => (capture = UnityEngine.Object.FindObjectOfType<ExperienceHandler>()) != null);
            var anchor = UnityEngine.Object.FindObjectOfType<AnchorPoint>();
            foreach (var corner in corners)
            {
                anchor.transform.position = corner;
                capture.AddCorner();
            }
            capture.ARDone(true);
            Opened(name);
            return UserData.CurrentFloorNode;
        }

        /// <summary>The floor named ready in the editor, and the help that a user's first floor shows closed with its button.</summary>
        static void Opened(string name)
        {
            Host.Run(() => Ready(name) && PopupManager.IsPopupVisible("MeFTUX"), 30);
            Popup<FTUX>().CloseFTUXButton();
            Host.Run(() => !PopupManager.IsPopupVisible("MeFTUX"));
        }

        static bool s_Loaded;

        /// <summary>A closed floor opened again with the open button on its card in the project view, its stored nodes loaded.</summary>
        public static void OpenFromCard(NodeModel floor)
        {
            s_Loaded = false;
            FloorCard card = null;
            Host.Run(() => (card = UnityEngine.Object.FindObjectsOfType<FloorCard>().FirstOrDefault(c => c.Node?.UuId == floor.UuId)) != null);
            card.ExtrudeFloor();
            Host.Run(() => Ready(floor.Title) && !FloorManager.Instance.OnFloorEditInit, 30);
        }

        /// <summary>The editor has said it is loaded and ready (its grow animation done) for the floor named.</summary>
        static bool Ready(string name) => s_Loaded && FloorManager.FloorLoadedAndReady && FloorManager.Instance != null && FloorManager.Instance.Ready && UserData.CurrentFloorNode?.Title == name;

        [Fact]
        public void ANewFloorFromAnEmptyPlanOpensInTheEditorAndClosesToTheProject()
        {
            var floor = OpenNewFloor(m_App);
            var project = UserData.CurrentProjectNode;
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var stored = m_App.Get($"/floors/{floor.UuId}", token);
            Assert.Equal("Ground floor", (string)stored["floors"][0]["name"]);
            Assert.Equal(project.UuId, (string)stored["floors"][0]["parentProjectId"]);
            Assert.True(BubblesAppManager.IsMEActive);
            Assert.NotNull(FloorManager.FloorBaseNode);
            // The main scene's camera and canvas are hidden while the editor is open.
            var main = UnityEngine.Object.FindObjectOfType<Bubbles_DoozyUI.UIManager>();
            Assert.False(main.SceneCamera.activeSelf || main.MasterCanvas.activeSelf);

            m_App.ClearRequests();
            // The account menu's exit: the floor and its project are checked on the server first.
            BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
            Popup<PopupMEAccountMenu>().CheckNodeExists();
            Host.Run(() => !BubblesAppManager.IsMEActive && FloorManager.Instance == null && m_App.Requests("GET").Any(r => ((string)r["path"]).StartsWith($"/projects/{project.UuId}/floors")));
            Assert.Null(UnityEngine.Object.FindObjectOfType<WallTracing>());
            Assert.Equal(2, m_App.Requests("POST", "/nodes/exists").Length);
            Assert.True(main.SceneCamera.activeSelf && main.MasterCanvas.activeSelf);
        }

        [Fact]
        public void TheFirstFloorOpenedShowsTheHelpOnceWhosePagesStepAndTheAccountMenuShowsItAgain()
        {
            NewFloorPopup(m_App, "Ground floor").CreateEmptyFloorPlan();
            Host.Run(() => Ready("Ground floor") && PopupManager.IsPopupVisible("MeFTUX"), 30);
            // Marked shown on the user's record in the app's prefs.
            Assert.Contains("\"FTUXME\":true", Encode.ToBase64Decode(PlayerPrefs.GetString("NORMETOUser")));
            // Return steps on, Escape back, and Return on the last page closes it.
            var help = Popup<MeFTUX>();
            foreach (var (key, page) in new[] { (KeyCode.Return, "Page2"), (KeyCode.Return, "Page3"), (KeyCode.Escape, "Page2"), (KeyCode.Return, "Page3") })
            {
                Input.PressKey(key);
                Host.Run(() => OnlyPageShown(help, page));
            }
            Input.PressKey(KeyCode.Return);
            Host.Run(() => !PopupManager.IsPopupVisible("MeFTUX"));

            // Not shown when a floor is opened again.
            var floor = UserData.CurrentFloorNode;
            CloseFloor();
            OpenFromCard(floor);
            for (int i = 0; i < 30; i++) EngineLoop.Step();
            Assert.False(PopupManager.IsPopupVisible("MeFTUX"));

            // The account menu's quick help shows it again; its close button closes it.
            BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
            Popup<PopupMEAccountMenu>().QuickHelpGuideButton();
            Host.Run(() => PopupManager.IsPopupVisible("MeFTUX"));
            Popup<FTUX>().CloseFTUXButton();
            Host.Run(() => !PopupManager.IsPopupVisible("MeFTUX"));
        }
    
        /// <summary>A plan drawn black on white, 100 by 80 pixels: a rectangle of 4-pixel strokes from (10, 10) to (89, 69) and an inner wall at x 50 to 53; its walls' centre lines are 76, 76, 56, 56 and 56 pixels long.</summary>
        public static byte[] Plan()
        {
            var plan = new Texture2D(100, 80);
            for (int x = 0; x < 100; x++)
            {
                for (int y = 0; y < 80; y++)
                {
                    bool wall = x >= 10 && x <= 89 && y >= 10 && y <= 69 && (x <= 13 || x >= 86 || (x >= 50 && x <= 53) || y <= 13 || y >= 66);
                    plan.SetPixel(x, y, wall ? Color.black : Color.white);
                }
            }
            return plan.EncodeToPNG();
        }

        [Fact]
        public void ANewFloorFromAPlanImageGetsTheDrawnWallsWhichAreSavedAndShownAgainWhenItIsOpenedFromItsCard()
        {
            var floor = OpenNewFloor(m_App, "Scanned", Plan());
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            Host.Run(() => floor.MyFloorPlans?.Count == 1 && m_App.Requests("POST").Any(r => ((string)r["path"]).Contains("/floor-plans")));

            var extrusion = JsonConvert.DeserializeObject<Extruded_Json>(floor.ExtrusionData);
            Assert.Equal((100f, 80f), (extrusion.ImgWidth, extrusion.ImgHeight));
            Assert.Single(m_App.Requests("POST", "/linez/extrude"));
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var stored = m_App.Get($"/floors/{floor.UuId}", token)["floors"][0];
            Assert.False(string.IsNullOrEmpty((string)stored["imageId"]));

            // The extrusion's walls, one "Wall" asset for each stroke, sent in the batches.
            float[] Walls() => FendaTo.Framework.BaseNodeController.BaseNodes.Where(n => n.TemplateName == "Wall").Select(n => (float)Math.Round(n.transform.localScale.x, 2)).OrderBy(l => l).ToArray();
            var drawn = new[] { 56f, 56f, 56f, 76f, 76f };
            Host.Run(() => Walls().Length == 5);
            Assert.Equal(drawn, Walls());
            Host.Run(() => string.Join("\n", m_App.Requests("POST", $"/workspaces/{workspace}/batch").Select(r => (string)r["body"])).Split("\"prefabName\": \"Wall\"").Length - 1 == 5);

            // Closed, then opened from its card: the stored walls are shown again.
            CloseFloor();
            Assert.Empty(Walls());
            OpenFromCard(floor);
            Host.Run(() => Walls().Length == 5);
            Assert.Equal(drawn, Walls());
        }
    
        [Fact]
        public void AnARCaptureIsHandedOverAsANewFloorWhoseWallsAreSavedWithItsImageAsFloorPlanAndItOpensAgainForEditing()
        {
            Capture(m_App, "Captured", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3));
            Assert.Null(UnityEngine.Object.FindObjectOfType<ExperienceHandler>());
            var floor = UserData.CurrentFloorNode;
            Assert.Equal(2, JsonConvert.DeserializeObject<Extruded_Json>(floor.ExtrusionData).WallPosition.Count);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            // The walls and the floor's base are created on the server in batches; the walls burnt into a top-down image are its
            // floor plan, framed around the origin by their ends (8 m by 6 m, and a buffer), its image uploaded.
            // (The capture's own image may be uploaded as a plan too, if the burn-in's plan isn't listed yet when the floor looks.)
            var plans = $"/workspaces/{workspace}/floors/{floor.UuId}/floor-plans";
            Host.Run(() => m_App.Requests("POST", $"/workspaces/{workspace}/batch").Any(r => ((string)r["body"]).Contains("\"Dynamic-Asset\"")) && m_App.Requests("POST", plans).Any(r => ((string)r["body"]).Contains("Scanned Floor Plan")));
            var batch = string.Join("\n", m_App.Requests("POST", $"/workspaces/{workspace}/batch").Select(r => (string)r["body"]));
            Assert.Equal(2, batch.Split("\"prefabName\": \"Wall\"").Length - 1);
            Assert.Contains("\"Dynamic-Asset\"", batch);
            var plan = JsonConvert.DeserializeObject<RestService.FloorPlanData>((string)m_App.Requests("POST", plans).Single(r => ((string)r["body"]).Contains("Scanned Floor Plan"))["body"]);
            Assert.Equal((1.067f, 0.8f), ((float)Math.Round(float.Parse(plan.widthSpacing), 3), float.Parse(plan.heightSpacing)));
            Host.Run(() => m_App.Requests("POST", $"/workspaces/{workspace}/me-images/floorplan/{plan.id}").Length == 1);

            // Closed, then opened again from the project: the stored walls and plan come back from the server.
            CloseFloor();
            s_Loaded = false;
            DesignWithBubblesService.Instance.StandAloneOpenME(workspace, floor.UuId);
            Host.Run(() => Ready("Captured") && !FloorManager.Instance.OnFloorEditInit, 30);
            Host.Run(() => UnityEngine.Object.FindObjectsOfType<CollisionEffects>().Count(e => e.Scaleable && e.GetComponent<NodeSync>().Node?.PrefabName == "Wall") == 2);
            Assert.Contains(UserData.CurrentFloorNode.SelectedFloorPlanId, floor.MyFloorPlans.Select(p => p.id));
        }
    
        [Fact]
        public void AnEditIsSavedToTheServerByTheAutoSave()
        {
            var floor = OpenNewFloor(m_App);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var floorBase = FloorManager.FloorBaseNode;
            Host.Run(() => m_App.Requests("POST", $"/workspaces/{workspace}/batch").Length > 0);
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            string StoredPosition() => (string)m_App.Get($"/workspaces/{workspace}/floors/{floor.UuId}/descendants", token)["assets"].AsArray().Single(a => (string)a["id"] == floorBase.UniqueId)["position"];
            var before = StoredPosition();

            // A local change only marks the node; the app's timed save pushes it.
            floorBase.transform.position += new Vector3(2, 0, 0);
            floorBase.UpdateSyncData(false);
            Assert.Empty(m_App.Requests("PATCH", $"/workspaces/{workspace}/batch"));
            Host.Run(() => m_App.Requests("PATCH", $"/workspaces/{workspace}/batch").Length > 0, 30);
            Host.Run(() => StoredPosition() != before);
        }
    
        [Fact]
        public void AFloorRemovedMeanwhileIsDetectedOnExitAndTheEditorClosesWithoutReloadingTheProject()
        {
            var floor = OpenNewFloor(m_App);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            m_App.Delete($"/workspaces/{workspace}/floors/{floor.UuId}", token);
            m_App.ClearRequests();

            BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
            Popup<PopupMEAccountMenu>().CheckNodeExists();
            Host.Run(() => !BubblesAppManager.IsMEActive && FloorManager.Instance == null);
            Assert.Equal(2, m_App.Requests("POST", "/nodes/exists").Length);
            Assert.DoesNotContain(m_App.Requests("GET"), r => ((string)r["path"]).Contains("/floors"));
            // The navigator went to what is shared with the user; back to the workspace (NavUI's own listener, which nothing in
            // the first commit sends: without it the flags stay set for the next floor).
            Host.Run(() => NavUI.Instance.IsOnSharedWithMe && NavUI.Instance.FromSharedWithMe);
            BasicContext.SendMessageImmediate("CloseShareWithMeView", false);
        }

        [Fact]
        public void AFloorWhoseProjectWasRemovedMeanwhileExitsToTheWorkspaceView()
        {
            OpenNewFloor(m_App);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            m_App.Delete($"/workspaces/{workspace}/projects/{UserData.CurrentProjectNode.UuId}", token);
            m_App.ClearRequests();

            // The account menu's exit: the floor, its project, then the workspace are checked; the workspace's projects are listed.
            BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
            Popup<PopupMEAccountMenu>().CheckNodeExists();
            Host.Run(() => !BubblesAppManager.IsMEActive && FloorManager.Instance == null && m_App.Requests("GET", $"/workspaces/{workspace}/root-nodes").Length > 0);
            Assert.Equal(3, m_App.Requests("POST", "/nodes/exists").Length);
            Assert.Null(UserData.CurrentProjectNode);
            Assert.Same(UserData.CurrentWorkspaceNode, UserData.CurrentNode);
        }

        [Fact]
        public void APlanImageFloorWithoutAnImageIsNotMade()
        {
            var popup = NewFloorPopup(m_App, "No image");
            m_App.ClearRequests();
            popup.SetFloorImage();
            for (int i = 0; i < 30; i++) EngineLoop.Step();
            Assert.Empty(m_App.Requests("POST"));
            Assert.True(FloorManager.Instance == null);
            Assert.True(popup.isActiveAndEnabled);
            popup.Cancel();
            Host.Run(() => UnityEngine.Object.FindObjectOfType<PopupNewFloor>() == null);
        }
    
        [Fact]
        public void ARescaleIsSavedOnTheFloorAndTheChosenUnitStaysForTheNextOpening()
        {
            var floor = OpenNewFloor(m_App);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            Bubbles_ME_UI.UIManager.Instance.SetGridScale("Feet");
            // What the measurement's rescale sends to everyone on the floor.
            BaseServerAbstractionLayer.DispatchNetworkMessage("SetWorldScale", "", BasicContext.LocalClientIDString, 2f);
            Host.Run(() => (double?)m_App.Get($"/floors/{floor.UuId}", token)["floors"][0]["scaleFactor"] == 2 && m_App.Requests("POST", $"/workspaces/{workspace}/batch").Length > 0);

            CloseFloor();
            s_Loaded = false;
            DesignWithBubblesService.Instance.StandAloneOpenME(workspace, floor.UuId);
            Host.Run(() => Ready("Ground floor"), 30);
            Assert.Equal(2f, UserData.CurrentFloorNode.MEScaleFactor);
            Assert.Equal(3.28084f, Bubbles_ME_UI.UIManager.Instance.CurrentMeasurementScale);
        }
    
        [Fact]
        public void RoomsAreFoundFromTheWallsWithTheirAreaAndSavedOnTheServerAndATouchedRoomIsRenamedOnItsCard()
        {
            Capture(m_App, "Flat", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3), new Vector3(0, 0, 3), new Vector3(0, 0, 0));
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            Host.Run(() => UnityEngine.Object.FindObjectsOfType<BaseWallController>().Length == 4);

            RoomsFactory.Instance.ShowRooms(true);
            Host.Run(() => UserData.MENodes.TryGetValue(NodeType.Room, out var found) && found.Count == 1, 20);
            var room = UserData.MENodes[NodeType.Room].Values.Single().NodeSync.GetComponent<RoomController>();
            Assert.Equal(12f, room.RoomNode.RoomData.GetRoomAreaInMeters(), 1);
            Assert.Equal(4, room.RoomNode.borderWalls.Length);
            Host.Run(() => m_App.Requests("POST", $"/workspaces/{workspace}/batch").Any(r => ((string)r["body"]).Contains(room.RoomNode.UuId)) && !room.RoomNode.IsLocal, 20);

            // With the card cleared, the room touched, as the touch manager sends it: its card shows its area, and a name typed there is saved.
            var card = UnityEngine.Object.FindObjectOfType<RoomDetails>();
            card.ClearRoomDetailsCard();
            BasicContext.SendMessageImmediate("SELECT_OBJECT", room.UniqueId, "TouchManager", "", "RoomPlane", room.gameObject, Vector3.zero, Vector2.zero);
            Assert.Equal("129.17 ft<sup>2</sup> (12.00 m<sup>2</sup>)", Field<TMPro.TextMeshProUGUI>(card, "RoomAreaValue").text);
            Field<TMPro.TMP_InputField>(card, "RoomName").text = "Kitchen";
            card.UpdateRoomName();
            Host.Run(() => m_App.Requests("PATCH", $"/workspaces/{workspace}/batch").Any(r => ((string)r["body"]).Contains("Kitchen")), 20);
        }
    
        /// <summary>
        /// The wall tool's rules, not a job: nothing in the app starts the tool (README). A wall drawn on a new floor with its chain
        /// mode: two taps on the floor, as the touch manager records each (its double-tap info), handed to the tool.
        /// </summary>
        NodeModel DrawWall()
        {
            OpenNewFloor(m_App);
            WallTracing.Instance.SetModes(eME_Modes.Wall_Chain);
            var touch = TouchManager.Instance;
            foreach (var at in new[] { new Vector3(1, 0, 1), new Vector3(4, 0, 1) })
            {
                var screen = touch.ViewingCamera.WorldToScreenPoint(at);
                touch.DoubleTapInfo = new TouchInfo(0, new Vector2(screen.x, screen.y), touch.ViewingCamera);
                WallTracing.Instance.ManageWalls(WallType.Wall);
            }
            return UserData.MENodes[NodeType.Wall].Values.Single();
        }

        [Fact]
        public void TheWallToolsRules_TwoTapsMakeAWallBetweenTwoPolesAndAPolesMoveIsUndoneWithIt()
        {
            var wall = DrawWall();
            Assert.Equal(2, UserData.MENodes[NodeType.Pole].Count);
            Assert.Equal(3f, wall.NodeSync.transform.localScale.z, 1);
            Assert.Equal(2.5f, wall.NodeSync.transform.position.x, 1);
            Assert.Equal(wall.UuId, wall.GetEndPole().ConnectedWallsandPoles.Keys.Single());
            var pole = wall.GetEndPole().NodeSync.transform;
            NodeSync.ArchiveNode(wall.GetEndPole());

            // The end pole's marker dragged from where it stands to (4, 0, 5), as the touch manager records the drag, and let go.
            var touch = TouchManager.Instance;
            touch.SelectTap = touch.MovingTap = true;
            var down = touch.ViewingCamera.WorldToScreenPoint(pole.position);
            touch.SingleTapInfo = touch.SelectTapInfo = new TouchInfo(0, new Vector2(down.x, down.y), touch.ViewingCamera, true);
            Assert.Equal("PoleMarker", touch.SelectTapInfo.TouchTag);
            foreach (var z in new[] { 1, 5 })
            {
                var screen = touch.ViewingCamera.WorldToScreenPoint(new Vector3(4, 0, z));
                touch.MovingTapInfo = new TouchInfo(0, new Vector2(screen.x, screen.y), touch.ViewingCamera);
                WallTracing.Instance.SelectObjects(z == 5);
            }
            Assert.Equal(5f, wall.NodeSync.transform.localScale.z, 1);

            // The snapshot undo (no caller in the app) puts the pole and its stored record back.
            NodeSync.ArchiveNode(wall.GetEndPole());
            NodeSync.Undo((short)1);
            Assert.Equal(1f, pole.position.z, 1);
            Assert.Equal(1f, wall.GetEndPole().Position.z, 1);
            // The undo (no caller in the app).
            NodeSync.Undo();
            Assert.Equal(1f, pole.position.z, 1);
            Assert.Equal(3f, wall.NodeSync.transform.localScale.z, 1);
        }

        [Fact]
        public void AFloorPlanIsAddedFromTheListRenamedChosenExportedAndDeleted()
        {
            // A new floor with two walls, 4 m and 3 m long, and a door placed on it.
            var floor = OpenNewFloor(m_App);
            var plans = $"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/floors/{floor.UuId}/floor-plans";
            FurnishingFactory.Instance.Create("Wall", new Point3(new Vector3(2, 0, 0)), Quaternion.Euler(0, 90, 0), new Vector3(0.15f, 2.7f, 4), "", false);
            FurnishingFactory.Instance.Create("Wall", new Point3(new Vector3(4, 0, 1.5f)), Quaternion.identity, new Vector3(0.15f, 2.7f, 3), "", false);
            FurnishingFactory.Instance.Create("Door", new Point3(new Vector3(2, 0, 0)), Quaternion.Euler(0, 90, 0), Vector3.zero, "", false);

            // The menu bar's button opens the list; its add button burns the walls (and the door's symbol) into a new plan, listed once
            // its image is up; twice.
            UnityEngine.Object.FindObjectOfType<MenuBar>().OpenFloorPlansButton();
            var list = Popup<FloorPlanPopup>();
            NewFloorPlanPrefab[] rows = null;
            foreach (var count in new[] { 1, 2 })
            {
                list.AddNewFloorPlanButton();
                Host.Run(() => (rows = list.GetComponentsInChildren<NewFloorPlanPrefab>()).Length == count && m_App.Requests("POST", plans).Length == count, 20);
            }
            var first = floor.MyFloorPlans[0].id;
            var added = rows.Single(r => r.associatedFloorplan.UuId != first);
            Assert.Equal("New Floor Plan", added.associatedFloorplan.Title);

            // Renamed in its row's field, then the first plan chosen again: the floor keeps it on the server.
            var name = new GameObject("Name").AddComponent<TMPro.TMP_InputField>();
            name.text = "Upstairs";
            added.EditFloorplanName(name);
            Host.Run(() => m_App.Requests("PATCH", $"{plans}/{added.associatedFloorplan.UuId}").Any(r => ((string)r["body"]).Contains("Upstairs")));
            bool patched = false;
            BasicContext.AddMessageListener((f, p) => patched = true, "EditFloorPatched");
            rows.Single(r => r != added).SelectThisOne(true);
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            Host.Run(() => patched && (string)m_App.Get($"/floors/{floor.UuId}", token)["floors"][0]["selectedFloorPlanId"] == first);

            // Exported as an image, saved where the dialog points.
            var folder = System.IO.Path.Combine(m_App.Data, "plans");
            System.IO.Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", folder);
            added.ExportButton();
            Host.Run(() => list.GetComponentInChildren<ExportPage>() != null);
            list.GetComponentInChildren<ExportPage>().ExportPDFButton();
            var file = System.IO.Path.Combine(folder, "Upstairs_clean.png");
            Host.Run(() => System.IO.File.Exists(file));
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", null);
            var image = new Texture2D(2, 2);
            image.LoadImage(System.IO.File.ReadAllBytes(file));
            // The plan's image: its longer side 1024 px.
            Assert.True(image.width == 1024 && image.height > 0 && image.height < 1024);
            list.CloseExportPageButton();

            // Deleted from its delete page.
            added.DeleteButton();
            Host.Run(() => list.GetComponentInChildren<DeletePage>() != null);
            list.BigDeleteButton();
            Host.Run(() => m_App.Requests("DELETE", $"{plans}/{added.associatedFloorplan.UuId}").Length == 1);
            Assert.Equal(first, UserData.CurrentFloorNode.MyFloorPlans.Single().id);
        }

        [Fact]
        public void TheSceneIsExportedFromTheAccountMenuAsUsdAndObjWithItsWalls()
        {
            Capture(m_App, "Exported", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3));
            var folder = System.IO.Path.Combine(m_App.Data, "exports");
            System.IO.Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", folder);
            foreach (var format in new[] { "USD", "OBJ" })
            {
                // The menu's export button; the export runs once the menu has closed, and the save dialog names the floor.
                BasicContext.SendMessage("ShowPopup", "", "", "MeAccountMenu");
                Popup<PopupMEAccountMenu>().ExportScene(format);
                Host.Run(() => System.IO.File.Exists(System.IO.Path.Combine(folder, "Exported." + format.ToLower())) && UnityEngine.Object.FindObjectOfType<PopupMEAccountMenu>() == null);
            }
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", null);
            var usd = System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "Exported.usd"));
            Assert.Contains("def Mesh \"Wall_1\"", usd);
            Assert.DoesNotContain("def Mesh \"Wall_2\"", usd);
            // One normal per point: the normals are read per vertex.
            Assert.Contains("(interpolation = \"vertex\")", usd);
            // Each wall's box: eight corners.
            Assert.Equal(16, System.IO.File.ReadAllLines(System.IO.Path.Combine(folder, "Exported.obj")).Count(l => l.StartsWith("v ")));
        }

        [Fact]
        public void AFiguresWalkThroughTakesItsCameraAndSavesTheHeightItIsRaisedTo()
        {
            OpenNewFloor(m_App);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var figure = FurnishingFactory.Instance.Create("Figure", new Point3(new Vector3(2, 0, 2)), Quaternion.identity, Vector3.zero).GetComponent<FendaTo.Framework.BaseNodeController>();
            Host.Run(() => !figure.NodeSyncComponent.Node.IsLocal, 20);
            var walk = UnityEngine.Object.FindObjectOfType<HeadMountedDisplay>();
            // Selected (what the node sends), then the VR button: the figure's camera and its device parts run, the view's touches stop.
            BasicContext.SendMessage("ME_ASSET_NODE_SELECTED", figure.UniqueId, figure, false, false, 1);
            Host.Run(() => walk.VRButton.activeSelf);
            walk.ToggleVRMode();
            var camera = figure.GetComponentInChildren<VRCam>();
            Assert.True(camera.VRCamera.enabled && camera.ARSession.enabled && camera.GyroPose.enabled && !TouchManager.Instance.enabled);

            // The altitude button raises the figure a metre; its position is saved.
            walk.OnAltitudeChange(1);
            Assert.Equal(figure.transform.localPosition.y, figure.NodeSyncComponent.Node.Position.y, 3);
            Host.Run(() => m_App.Requests("PATCH", $"/workspaces/{workspace}/batch").Any(r => ((string)r["body"]).Contains(figure.UniqueId)), 20);
            walk.ToggleVRMode();
            Assert.True(TouchManager.Instance.enabled && !camera.ARSession.enabled);
        }

        [Fact]
        public void TheViewTurnsToATopDownPlanAndBackToPerspective()
        {
            OpenNewFloor(m_App);
            var view = TouchManager.Instance;
            // The editor opens in 3D; the 2D button looks straight down on the plan through an orthographic camera.
            Assert.True(BubblesAppManager.AppIs3D && !view.ViewingCamera.orthographic);
            view.MoveTo2D();
            Assert.True(view.Two_D && view.ViewingCamera.orthographic && !BubblesAppManager.AppIs3D);
            Assert.Equal(-1f, view.ViewingCamera.transform.forward.y, 3);
            view.MoveTo3D();
            Assert.True(BubblesAppManager.AppIs3D && !view.ViewingCamera.orthographic);
            Assert.True(Quaternion.Angle(Quaternion.Euler(30, 180, 0), view.CamRot.transform.rotation) < 0.1f);
        }

        [Fact]
        public void EachAssetTheToolsPlaceComesBackWhenTheFloorOpensAgainFromItsCard()
        {
            var floor = OpenNewFloor(m_App, "Furnished");
            var floorBase = FloorManager.FloorBaseNode.UniqueId;
            var exceptions = new System.Collections.Generic.List<string>();
            Application.LogCallback logged = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text + "\n" + stack); };
            Application.logMessageReceived += logged;
            try
            {
                // Each creation tool of the Edit ribbon's buttons (and the smart-icons button's), and a tap on the floor a metre further on, as the touch manager sends it: each places its asset.
                BaseFactory[] Factories() => UnityEngine.Object.FindObjectsOfType<BaseFactory>();
                string[] Placed() => UnityEngine.Object.FindObjectsOfType<NodeSync>().Where(n => n.Node?.ParentUuId == floor.UuId && n.Node.UuId != floorBase).Select(n => n.Node.UuId).OrderBy(i => i).ToArray();
                var at = new Vector3(-4, 0, 2);
                foreach (var button in Bubbles.UI.ME.Managers.ToolbarManager.Instance.CurrentRibbon.Items)
                {
                    if (button.IsOff) button.OnToggle();
                    foreach (var tool in button.AssociatedSubRibbon.GetComponentsInChildren<Bubbles.UI.ME.METoggleSubRibbon>(true))
                    {
                        var before = Placed().Length;
                        Host.Run(() => tool.isActiveAndEnabled && !Factories().Any(f => f.IsFactoryActive));
                        tool.OnToggle();
                        Host.Run(() => Factories().Any(f => f.IsFactoryActive));
                        at += Vector3.right;
                        BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "Floor", "TouchManager", new Ray(at + Vector3.up * 10, Vector3.down), at, false, Quaternion.identity, null);
                        Assert.True(Placed().Length > before, tool.name);
                    }
                }
                // and the smart-icons button's bubble tool.
                ToolsFloor.PlaceBubble(at + Vector3.right);
                var placed = Placed();
                Host.Run(() => placed.All(id => UnityEngine.Object.FindObjectsOfType<NodeSync>().Any(n => n.Node?.UuId == id && !n.Node.IsLocal)), 20);

                // Closed from the account menu, then opened again with the open button on its card.
                CloseFloor();
                OpenFromCard(floor);
                Host.Run(() => Placed().SequenceEqual(placed));
                CloseFloor();
            }
            finally { Application.logMessageReceived -= logged; }
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ATouchOnAnAssetIsTurnedIntoItsSelection()
        {
            OpenNewFloor(m_App);
            var chair = FurnishingFactory.Instance.Create("Chair", new Point3(new Vector3(2, 0, 2)), Quaternion.identity, Vector3.zero, "", false).GetComponent<FendaTo.Framework.BaseNodeController>();
            Assert.False(chair.IsSelected);
            // A finger down on the chair and up again, as the touch manager's input records it (the object its ray hit).
            var touch = TouchManager.Instance;
            var screen = touch.ViewingCamera.WorldToScreenPoint(chair.transform.position);
            touch.SingleTapInfo = touch.SelectTapInfo = new TouchInfo(0, new Vector2(screen.x, screen.y), touch.ViewingCamera);
            touch.TouchCurrentlyDown = true;
            touch.TouchCurrentlyDown = false;
            Assert.Equal(chair.UniqueId, touch.SelectedObjectIdentifier);
            Host.Run(() => chair.IsSelected);
        }
    }
}
