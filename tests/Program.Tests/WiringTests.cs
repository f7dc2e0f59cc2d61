/*
 * Drives the editor's wiring, camera, Wi-Fi, sensor and smart-lock features end to end against the
 * local server, calling the same handlers the UI would (popup buttons, toolbar toggles, panel
 * sliders) and then checking both the app's model and what the server stores. Every test starts
 * with OpenFloor, which opens one floor per host and then reuses it, so tests share that floor's
 * objects and use their own names for paths and runs. Asynchronous effects are awaited by Host.Run
 * polling a condition, with 20 passed where a server round trip is awaited. Stored logs in once
 * per user and reads the floor's assets over REST, so server checks compare an asset's
 * attributesString with the node the app holds.
 */
using System;
using System.IO;
using System.Linq;
using Bubbles_ME.Wiring;
using EvnoTra.SecuritySystems;
using EvnoTra.SecuritySystems.VLC;
using DraraVel.Context;
using FendaTo.Framework;
using FendaTo.Wiring;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// Wiring (run types, paths, runs, the report), cameras, Wi-Fi, sensors and the IoT markers, through the editor's
    /// toolbars and popups against the local server.
    /// </summary>
    public class WiringTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The class fixture, which xUnit creates once for the class and hands to every test
        /// instance, so all tests here share one running app and server.
        /// </summary>
        readonly AppHost m_App;

        public WiringTests(AppHost app) { m_App = app; }

        /// <summary>
        /// Checks that the create button is disabled once the name is emptied again, not only when
        /// it was never typed.
        /// </summary>
        [Fact]
        public void ARunTypeNeedsAName()
        {
            OpenFloor();
            BasicContext.SendMessage("ShowPopup", new object[] { "CreateRunType" });
            var popup = Popup<PopupCreateRunType>();
            Type(popup, "RunTypeName", "Cat6");
            // The button state is checked after this handler runs, so each edit of the name is
            // followed by a call to it.
            popup.OnChangeRunTypeName();
            Type(popup, "RunTypeName", "");
            popup.OnChangeRunTypeName();
            Assert.False(Field<Button>(popup, "CreateRunTypeButton").interactable);
            popup.OnClose();
            // Closing finishes asynchronously; the wait keeps the next test from finding this
            // popup still open.
            Host.Run(() => PopupManager.GetPopup("CreateRunType").InstantiatedGameObject == null);
        }

        [Fact]
        public void ARunOnANamedPathIsReportedWithThePathsLengthAndExportedToCsv()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            // A path segment placed on the floor, and selected.
            var segment = FurnishingFactory.Instance.Create("PathSegment", new Point3(2, 0, 3), Quaternion.identity, new Vector3(4, 1, 1)).GetComponent<BasePathSegmentNodeController>();
            // The segment stays selected when the toolbar opens, because WiringToolbar opens it
            // with "DoNotForceDeselect", so the new path is built from it.
            segment.SelectNode();
            toolbar.ShowPathList(true);
            toolbar.GetComponentInChildren<PathToolbar>(true).OnCreatePath();
            var path = Popup<PopupCreatePath>();
            Type(path, "PathName", "Trunk");
            path.OnAddNewPath();
            // Full path names are the title, "~:~", then more text; Single fails if the shared
            // floor already holds a path with this title.
            var name = BasePathSegmentNodeController.GetAllPaths().Single(p => p.StartsWith("Trunk~:~"));
            Assert.StartsWith("Trunk~:~", name);
            // The length equals the segment's x scale of 4 given at creation, compared to 3
            // decimal places.
            Assert.Equal(4f, BasePathSegmentNodeController.GetPathLength(name), 3);

            // The path's full name is passed along with the popup name so the new run is placed on
            // that path.
            BasicContext.SendMessage("ShowPopup", "", "", new object[] { "CreateRun", name });
            var run = Popup<PopupCreateRun>();
            Type(run, "RunName", "Feed A");
            run.OnAddNewRun();
            Host.Run(() => Run.GetRunsByPath(name).Count == 1);
            // The run is an asset of the floor on the server.
            Host.Run(() => (string)Stored(Run.GetRunsByPath(name)[0].id)?["name"] == "Feed A", 20);

            toolbar.OnReportClick();
            var report = Popup<Reports>();
            // The CSV is read back from m_App.Data, so the variable is set before the export and
            // cleared right after so later tests do not inherit it.
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", m_App.Data);
            report.OnExportRunsToCSV();
            Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", null);
            var csv = File.ReadAllLines(Path.Combine(m_App.Data, "runsData.csv"));
            Assert.Equal("Type,Name,Length (ft)", csv[0]);
            // 13.12336 is 4 × 3.28084, the path length of 4 in the feet the header names; "None"
            // is the type since no type was picked.
            Assert.Contains("None,Feed A,13.12336", csv);
            report.OnClose();
            CloseToolbar();
        }

        [Fact]
        public void ARunOfANewTypeIsMadeInItsPopupAndRenamed()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            // An empty path name, so the run made here is on no path.
            BasicContext.SendMessage("ShowPopup", "", "", new object[] { "CreateRun", "" });
            var create = Popup<PopupCreateRun>();
            // The popup's new-type button.
            create.OnAddNewRunType();
            var newType = Popup<PopupCreateRunType>();
            Type(newType, "RunTypeName", "Cat6");
            newType.OnChangeRunTypeName();
            // OnChangeRunTypeName runs before create, as the create button follows the name only
            // through that handler.
            newType.OnCreateRunType();
            var dropdown = Field<TMPro.TMP_Dropdown>(create, "RunTypeDropdown");
            // The open run popup's dropdown is refilled asynchronously after the type is created.
            Host.Run(() => dropdown.options.Any(o => o.text == "Cat6"));
            var cat6 = WiringData.GetAllRunTypes().Single(t => t.name == "Cat6");
            // WiringToolbar cleared the request log, so Single checks that exactly one POST was
            // sent and that its body carries the workspace id.
            Assert.Contains(UserData.GetCurrentNode(NodeType.Workspace).id, (string)m_App.Requests("POST", "/run-types").Single()["body"]);

            // The type is picked by the index of its option in the popup's dropdown, the way a
            // user choice sets it.
            dropdown.value = dropdown.options.FindIndex(o => o.text == "Cat6");
            Type(create, "RunName", "Feed D");
            create.OnAddNewRun();
            Host.Run(() => Run.GetRunByName("Feed D") != null);
            var run = Run.GetRunByName("Feed D");
            // Both the resolved type name and the stored type id match the type just created.
            Assert.Equal(("Cat6", cat6.id), (run.RunType.name, run.typeId));
            // The toolbar's run types left at "All" (index 0): its runs list has the new run.
            Assert.Equal(0, Field<TMPro.TMP_Dropdown>(toolbar, "RunTypeDropdown").value);
            Host.Run(() => Field<TMPro.TMP_Dropdown>(toolbar, "RunsDropdown").options.Any(o => o.text == "Feed D"));

            // EditRun is given the run object itself rather than its name or id.
            BasicContext.SendMessage("ShowPopup", "", "", "EditRun", run);
            var edit = Popup<PopupEditRun>();
            Type(edit, "RunName", "Feed E");
            edit.OnUpdateRun();
            // The rename is only checked on the server, polling until the stored name changes.
            Host.Run(() => (string)Stored(run.id)?["name"] == "Feed E", 20);
            CloseToolbar();
        }

        [Fact]
        public void ARunTypeMadeFromTheRunTypesListIsRenamedRecolouredAndDeletedOnItsRow()
        {
            // Creates two types so the row lookup has to tell them apart, then renames, recolours
            // and deletes only one.
            OpenFloor();
            // The toolbar's run types button opens the wiring lists on their run types frame.
            WiringToolbar().OnEditRunTypes();
            var list = Popup<ListRunTypes>();
            // SingleOrDefault gives null when no row shows the name, which the waits below use for
            // "row gone" and "row not yet built".
            RunTypeItem Row(string name) => list.GetComponentsInChildren<RunTypeItem>().SingleOrDefault(r => Field<TMPro.TMP_InputField>(r, "RunTypeName").text == name);
            // Each new type rebuilds the list's rows.
            foreach (var name in new[] { "Coax", "Fibre" })
            {
                list.OnCreateNewRunType();
                var popup = Popup<PopupCreateRunType>();
                Type(popup, "RunTypeName", name);
                popup.OnChangeRunTypeName();
                popup.OnCreateRunType();
                // Waits for both the row and the closed popup, so the next loop pass gets a fresh
                // create popup and not the closing one.
                Host.Run(() => Row(name) != null && PopupManager.GetPopup("CreateRunType").InstantiatedGameObject == null);
            }
            // The id is taken before the rename, as the later lookups are by id.
            var id = WiringData.GetAllRunTypes().Single(t => t.name == "Coax").id;

            var row = Row("Coax");
            Type(row, "RunTypeName", "Coax RG6");
            row.OnRunTypeNameChange();
            // Rename reaches the server as a PATCH on the type's id.
            Host.Run(() => m_App.Requests("PATCH", "/run-types/" + id).Any());
            // UpdateRunTypes reloads the types from the server and returns a task, polled here, so
            // the assert reads the server's name and not the local copy.
            var reload = WiringData.UpdateRunTypes();
            Host.Run(() => reload.IsCompleted);
            Assert.Equal("Coax RG6", WiringData.GetRunTypeById(id).name);

            // Its colour button opens the list's colour picker; the colour picked there is the type's when the picker closes.
            row.OnRunTypeColorChange();
            Host.Run(() => Shown(list, "ColorPickerFrame"));
            Field<HSVPicker.ColorPicker>(list, "ColorPicker").CurrentColor = Color.blue;
            list.OnColorPickerClose();
            // A count of 2 means the rename's PATCH plus a second one for the colour.
            Host.Run(() => m_App.Requests("PATCH", "/run-types/" + id).Count() == 2);
            reload = WiringData.UpdateRunTypes();
            Host.Run(() => reload.IsCompleted);
            // The colour is stored as a hex string, parsed back for the compare; the row's swatch
            // shows the same colour.
            Assert.Equal(Color.blue, ColoredStringHelper.ParseHexToColor(WiringData.GetRunTypeById(id).color));
            Assert.Equal(Color.blue, Field<Image>(row, "RunTypeColorImage").color);

            // Deleting removes the row at once and sends a DELETE; the reload then confirms the
            // server no longer lists the type.
            row.OnDeleteRunType();
            Host.Run(() => Row("Coax RG6") == null);
            Host.Run(() => m_App.Requests("DELETE", "/run-types/" + id).Any());
            reload = WiringData.UpdateRunTypes();
            Host.Run(() => reload.IsCompleted);
            Assert.DoesNotContain(WiringData.GetAllRunTypes(), t => t.id == id);
            // The lists popup is closed through its WiringListManager parent rather than on the
            // list itself.
            list.GetComponentInParent<WiringListManager>().OnClose();
            CloseToolbar();
        }

        [Fact]
        public void RunsOnNoPathAreAddedInBulkFromTheRunsList()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            toolbar.OnRunList();
            var list = Popup<ListRuns>();
            // The footer's type (the default, "None") and count, then its add button.
            Type(list, "NoOfRunsTextInput", "3");
            list.OnCreateNewUnassignedRuns();
            // Bulk runs are named after their type plus " - Run", so three default-type runs give
            // three "None - Run" rows.
            Host.Run(() => list.GetComponentsInChildren<RunItem>().Count(r => Field<TMPro.TMP_InputField>(r, "RunName").text == "None - Run") == 3);
            var runs = Run.GetAllRuns().Where(r => r.name == "None - Run").ToArray();
            // Each bulk run has the default type's id and an empty path name.
            Assert.All(runs, r => Assert.Equal((WiringData.DefaultRunType.id, ""), (r.typeId, r.pathName)));
            // Every new run must appear as an asset on the server.
            Host.Run(() => runs.All(r => Stored(r.id) != null), 20);
            list.GetComponentInParent<WiringListManager>().OnClose();
            CloseToolbar();
        }

        [Fact]
        public void APathIsExtendedToATappedSegmentOverTheSegmentsThatJoinIt()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            // Three segments one unit apart in x at z = 9.
            var segments = new[] { 0, 1, 2 }.Select(x => Segment(x, 0, 9)).ToArray();
            // End to end, as the markers link when they snap together.
            for (int i = 1; i < 3; i++)
                segments[i].LeftMarkerController.AddLinkedMarker(segments[i - 1].RightMarkerController, segments[i - 1].RightMarkerController.GetComponent<Collider>());
            // The path starts with segment 0 alone.
            var name = NewPath("Spur", segments[0]);
            BasePathSegmentNodeController.SelectPath(name);

            // The path tools' extend button, then a tap on the far segment.
            toolbar.GetComponentInChildren<PathToolbar>(true).OnExtendPath();
            Popup<PopupExtendPath>();
            segments[2].SelectNode();
            // The extend popup closes itself once the tap is handled.
            Host.Run(() => PopupManager.GetPopup("ExtendPath").InstantiatedGameObject == null);
            // Segment 1 was never tapped, so its being on the path shows the extension follows the
            // links.
            Assert.All(segments, s => Assert.True(s.IsOnPath(name)));
            // The middle segment's changed attributes are checked on the server, since it was
            // changed by the extend and not by a direct edit.
            Host.Run(() => Stored(segments[1].UniqueId)?["attributesString"]?.ToString() == segments[1].NodeSyncComponent.Node.attributesString, 20);
            CloseToolbar();
        }

        [Fact]
        public void APathBeingEditedKeepsItsSegmentsWhenAnotherPathIsPicked()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            // The segment of "Loop", which must still be on it after the switch while editing.
            var segment = Segment(-8, 0, -8);
            var loop = NewPath("Loop", segment);
            NewPath("Tap", Segment(-8, 0, -4));
            var paths = Field<TMPro.TMP_Dropdown>(toolbar, "PathDropdown");
            // The toolbar's path dropdown is refilled asynchronously after the second path is
            // made.
            Host.Run(() => paths.options.Any(o => o.text == "Tap"));

            // The toolbar's path list, the path tools' edit button, then the other path picked in the list.
            paths.value = paths.options.FindIndex(o => o.text == "Loop");
            // The toolbar's handler is called after every value change, so the toolbar acts on the
            // newly picked path.
            toolbar.OnSelectedPathChange();
            var tools = toolbar.GetComponentInChildren<PathToolbar>(true);
            tools.OnEditPath();
            paths.value = paths.options.FindIndex(o => o.text == "Tap");
            toolbar.OnSelectedPathChange();
            // Closing the edit while "Tap" is picked must not strip the segments of "Loop".
            tools.OnCloseEditPath();
            Assert.True(segment.IsOnPath(loop));
            CloseToolbar();
        }

        [Fact]
        public void APathIsRenamedWithItsRunsAndRemovedOnItsRowInThePathsList()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            var segment = Segment(8, 0, 8);
            var name = NewPath("Drop", segment);
            // The run is created directly on the path's full name, without the run popup.
            var run = Run.CreateRun("Feed P", WiringData.DefaultRunType.id, name);

            // The toolbar's paths button opens the wiring lists on their paths frame.
            toolbar.ShowPathList(true);
            var list = Popup<ListPaths>();
            // Finds a path row by the title in its input, or null when none shows it.
            PathItem Row(string path) => list.GetComponentsInChildren<PathItem>().SingleOrDefault(r => Field<TMPro.TMP_InputField>(r, "PathName").text == path);
            Host.Run(() => Row("Drop") != null);
            var row = Row("Drop");
            Type(row, "PathName", "Riser B");
            row.OnPathNameChange();
            // Only the title part of the full name changes; the text after "~:~" is kept.
            Assert.True(segment.IsOnPath(name.Replace("Drop", "Riser B")));
            // The run shows the new title too, so renaming a path renames the path of its runs.
            Assert.Equal("Riser B", Run.GetRunByID(run.id).PrettyPathName);
            // The segment's new path name and the run's are stored.
            Host.Run(() => Stored(segment.UniqueId) != null && new[] { segment, run.node }.All(n => ToolsTests.Attributes(m_App, m_Token, n).Contains("Riser B")), 20);

            row.OnRemovePath();
            Host.Run(() => Row("Riser B") == null);
            // Removing the path takes the segment off it and leaves its run with no path.
            Assert.False(segment.IsOnPath(name.Replace("Drop", "Riser B")));
            Assert.True(string.IsNullOrEmpty(Run.GetRunByID(run.id).pathName));
            list.GetComponentInParent<WiringListManager>().OnClose();
            CloseToolbar();
        }

        [Fact]
        public void ARunOnNoPathIsAddedToTheSelectedPathFromItsRunsPopup()
        {
            OpenFloor();
            var toolbar = WiringToolbar();
            var segment = Segment(0, 0, 0);
            NewPath("Riser", segment);
            var paths = Field<TMPro.TMP_Dropdown>(toolbar, "PathDropdown");
            Host.Run(() => paths.options.Any(o => o.text == "Riser"));
            // A run on no path, which the path's runs popup lists for adding.
            var run = Run.CreateRun("Feed C", WiringData.DefaultRunType.id, "");
            // The server out of reach as the new run is sent (a second later): the run is added to the path while its popup waits.
            var lost = Field<RestIntegration.PopupLostConnection>(DesignWithBubblesService.Instance, "LostConnectionPopup");
            // The test-admin endpoint makes the server unavailable; the wait sees the app's
            // lost-connection popup come up.
            m_App.Post("/test-admin/unavailable?on=true");
            Host.Run(() => lost.gameObject.activeSelf);

            // The toolbar's path list, then the path tools' runs button.
            paths.value = paths.options.FindIndex(o => o.text == "Riser");
            // Picks "Riser" so the runs popup acts on that path.
            toolbar.OnSelectedPathChange();
            toolbar.GetComponentInChildren<PathToolbar>(true).OnEditRuns();
            var row = Popup<ListRunAssignments>().GetComponentsInChildren<RunItem>().Single(r => Field<TMPro.TMP_InputField>(r, "RunName").text == "Feed C");
            row.OnAddRunToPath();
            row.GetComponentInParent<UIPopup>().CloseMe();
            var saved = false;
            // The listener is added after the popup closes; the wait holds until a "SaveAllNodes"
            // message goes out while the server is still down.
            BasicContext.AddMessageListener((f, p) => saved = true, "SaveAllNodes");
            Host.Run(() => saved);
            // The server is turned back on and the retry is run directly instead of waiting for
            // it.
            m_App.Post("/test-admin/unavailable?on=false");
            lost.RunRetryTask();
            CloseToolbar();
            // The run shows the path name locally even though it was added while the server was
            // down.
            Assert.Equal("Riser", Run.GetRunByID(run.id).PrettyPathName);
            // The retried save must reach the server with the path in the run's attributes.
            Host.Run(() => Stored(run.id) != null && ToolsTests.Attributes(m_App, m_Token, run.node).Contains("Riser"), 20);
            // The lost-connection popup goes away once the retry succeeds.
            Host.Run(() => !lost.gameObject.activeSelf);
        }

        [Fact]
        public void AProjectsCamerasGiveTheirFeedsWhichPlayFullScreen()
        {
            // The feed scheme is set before the floor opens so camera requests use plain HTTP
            // against the local server.
            BuildData.Instance.SetData("EagleEyeScheme", "http");
            OpenFloor();
            // The project connected to the camera cloud, as its administrator does on the web app.
            m_App.Post($"/test-admin/projects/{UserData.CurrentProjectNode.UuId}/cameras", "{\"names\":[\"Lobby\",\"Dock\"]}");

            // Returns a task whose Result.Item2 lists the project's cameras in the order the
            // server set them up.
            var cameras = SecuritySystemManager.FetchEagleEyeCameras();
            Host.Run(() => cameras.IsCompleted);
            Assert.Equal(new[] { "Lobby", "Dock" }, cameras.Result.Item2.Select(c => c.DeviceName));
            // Feeds are looked up by device name and come back as a status code, a preview URL and
            // an HD URL.
            var feeds = SecuritySystemManager.GetFeedURL(SecuritySystemType.EagleEye, "Dock");
            Host.Run(() => feeds.IsCompleted);
            var (code, preview, hd) = feeds.Result;
            // Both URLs carry the "Dock" camera's device id (index 1 of the list) followed by an
            // access token.
            string esn = "esn=" + cameras.Result.Item2[1].DeviceId + "&access_token=";
            Assert.Equal(200, code);
            Assert.Contains("/media/streams/preview/rtsp?" + esn, preview);
            Assert.Contains("/media/streams/main/rtsp?" + esn, hd);
            // The demo feed needs no connected project; its HD URL ends with a fixed demo id.
            var demo = SecuritySystemManager.GetFeedURL(SecuritySystemType.Demo, "Factory Camera");
            Host.Run(() => demo.IsCompleted);
            Assert.EndsWith("esn=demo", demo.Result.Item3);

            // The billboard's tap on a playing feed.
            BasicContext.SendMessage("ShowPopup", new object[] { "FullScreenCameraPopup", hd });
            var stream = Field<CanvasVLCStream>(Popup<FullScreenCameraFeedPopup>(), "CanvasVLCStream");
            // The loading icon shows that the stream was started for the given URL.
            Host.Run(() => Shown(stream, "LoadingIcon"));
            stream.GetComponentInParent<UIPopup>().CloseMe();
        }

        [Fact]
        public void ASmartIconsBillboardPlaysTheDemoFeedWhileTheLayersCameraPreviewIsOn()
        {
            OpenFloor();
            // The request log is cleared so the credentials GET awaited below comes from this
            // icon.
            m_App.ClearRequests();
            // A null prefab is passed; the factory still gives a marker with a camera billboard.
            var icon = BubbleFactory.Instance.Create((GameObject)null, new Point3(2, 0, 6), Quaternion.identity, Vector3.one);
            var billboard = icon.GetComponent<Bubbles_ME.BubbleMarker>().CameraBillboard;
            var screen = Field<ObjectVLCStream>(billboard, "ObjectVLCStream");
            // With no camera picked, the billboard fetches the demo feed, out of sight.
            Host.Run(() => m_App.Requests("GET", "/security-cameras/credentials").Any());
            Assert.False(screen.gameObject.activeSelf);

            // The layers panel's camera feed toggle.
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowLayers();
            var layers = Popup<Layers.Layers>();
            var feeds = Field<Toggle>(layers, "FeedToggle");
            // The toggle is set and its handler then called with it, as the toggle's own event
            // does.
            feeds.isOn = true;
            layers.OnCameraPreviewToggle(feeds);
            // Turning the preview on shows the billboard's screen, which starts loading the demo
            // feed.
            Host.Run(() => screen.gameObject.activeSelf && Shown(screen, "LoadingIcon"));
            feeds.isOn = false;
            layers.OnCameraPreviewToggle(feeds);
            Host.Run(() => !screen.gameObject.activeSelf);
        }

        [Fact]
        public void AWifiAccessPointsRangeIsSetOnThePanelItsSelectionShows()
        {
            OpenFloor();
            // Zero scale is passed, so the access point takes its own size.
            var point = FurnishingFactory.Instance.Create("WifiAccessPoint", new Point3(1, 0, 1), Quaternion.identity, Vector3.zero).GetComponent<BaseWifiController>();
            point.SelectNode();
            WifiRange panel = null;
            Host.Run(() => (panel = Object.FindObjectOfType<WifiRange>()) != null);
            var range = Field<SettingsControls.SettingsSlider>(panel, "SignalRangeSlider");
            // A new access point starts at a range of 7 within 1–100.
            Assert.Equal((7f, 1f, 100f), (range.Value, range.MinValue, range.MaxValue));
            // The settings panel shows the point's height (feet) from the values the point sends.
            var height = Field<SettingsControls.SettingsValue>(Object.FindObjectOfType<WifiSettings>(), "AltitudeValue");
            // The height is shown in the range 1–15.
            Assert.Equal((7f, 1f, 15f), (height.Value, height.MinValue, height.MaxValue));

            // Setting the slider value updates the point's radius and its stored property right
            // away, with no wait.
            range.GetComponent<Slider>().value = 25;
            Assert.Equal(25f, point.AccessPointRadius);
            Assert.Equal(25f, point.GetObjectProperty("AccessPointRadius", 0f));
            // The server keeps the attributes the app holds for the point.
            Host.Run(() => Stored(point.UniqueId)?["attributesString"]?.ToString() == point.NodeSyncComponent.Node.attributesString, 20);
        }

        [Fact]
        public void ASegmentsEndHeightsAreSetTogetherOnThePanelItsSelectionShows()
        {
            OpenFloor();
            var segment = Segment(5, 0, 5);
            // The height is set before selecting, so the panel opens showing 4.
            segment.SegmentHeight = 4;
            segment.SelectNode();
            DualHeightAdjust panel = null;
            Host.Run(() => (panel = Object.FindObjectOfType<DualHeightAdjust>()) != null);
            var first = Field<SettingsControls.SettingsValue>(panel, "AltitudeValue");
            // The value is compared within 0.01, as the panel's value is a float.
            Host.Run(() => Math.Abs(first.Value - 4f) < 0.01f);
            // Level ends keep the two heights in sync: the first end's value moves both.
            Assert.True(Field<Toggle>(panel, "SyncToggle").isOn);
            Type(first, "ValueObject", "6");
            // With the sync toggle on, one typed value sets both edges, and the second field
            // follows.
            Assert.Equal((6f, 6f), (segment.RightEdgeHeight, segment.LeftEdgeHeight));
            Assert.Equal(6f, Field<SettingsControls.SettingsValue>(panel, "Altitude2Value").Value);
            // Both edge heights reach the server with the segment's attributes.
            Host.Run(() => Stored(segment.UniqueId)?["attributesString"]?.ToString() == segment.NodeSyncComponent.Node.attributesString, 20);
        }

        [Fact]
        public void ACamerasMountingHeightIsSetOnThePanelItsSelectionShows()
        {
            OpenFloor();
            var camera = FurnishingFactory.Instance.Create("SecurityCamera", new Point3(6, 0, 2), Quaternion.identity, Vector3.zero).GetComponent<BaseCameraController>();
            camera.CameraHeight = 5;
            camera.SelectNode();
            HeightAdjust panel = null;
            Host.Run(() => (panel = Object.FindObjectOfType<HeightAdjust>()) != null);
            var height = Field<SettingsControls.SettingsValue>(panel, "AltitudeValue");
            // The wait holds until the panel has filled in the camera's height of 5 and the limits
            // 1–15.
            Host.Run(() => (height.Value, height.MinValue, height.MaxValue) == (5f, 1f, 15f));
            Type(height, "ValueObject", "9");
            // Typing 9 sets both the camera's height and its stored property.
            Assert.Equal((9f, 9f), (camera.CameraHeight, camera.GetObjectProperty("CameraHeight", 0f)));
            Host.Run(() => Stored(camera.UniqueId)?["attributesString"]?.ToString() == camera.NodeSyncComponent.Node.attributesString, 20);
        }

        [Fact]
        public void ASmartDoorLocksMarkerIsMadeForItAndATapTurnsItsLockOver()
        {
            OpenFloor();
            // Creating the lock alone brings up its marker, without selecting it.
            var door = FurnishingFactory.Instance.Create("SmartDoorLock", new Point3(3, 0, 2), Quaternion.identity, Vector3.zero);
            Telnelia.DoorLockUnlock marker = null;
            Host.Run(() => (marker = Object.FindObjectOfType<Telnelia.DoorLockUnlock>()) != null);
            // The marker starts with the lock shown, placed on the door's position.
            Assert.True(Shown(marker, "Lock"));
            Assert.Equal(door.transform.position, marker.transform.position);

            // The touch manager's release on the marker names the object it hit.
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", marker.name, "TouchManager");
            Assert.False(Shown(marker, "Lock"));
            Assert.True(Shown(marker, "Unlock"));
        }

        [Fact]
        public void ACamerasFieldOfViewIsSetOnThePanelItsSelectionShows()
        {
            OpenFloor();
            var camera = FurnishingFactory.Instance.Create("SecurityCamera", new Point3(2, 0, 1), Quaternion.identity, Vector3.zero).GetComponent<BaseCameraController>();
            camera.SelectNode();
            CameraViewSettings panel = null;
            Host.Run(() => (panel = Object.FindObjectOfType<CameraViewSettings>()) != null);
            var fov = Field<SettingsControls.SettingsSlider>(panel, "FOVSlider");
            // The slider starts at the camera's own field of view, within 10–160.
            Assert.Equal((camera.FOV, 10f, 160f), (fov.Value, fov.MinValue, fov.MaxValue));

            fov.GetComponent<Slider>().value = 90;
            // The camera's field of view follows the slider at once.
            Assert.Equal(90f, camera.FOV);
            Host.Run(() => Stored(camera.UniqueId)?["attributesString"]?.ToString() == camera.NodeSyncComponent.Node.attributesString, 20);
        }

        [Fact]
        public void ASensorsActiveSensorIsPickedFromItsPropertiesAndKeptOnTheServer()
        {
            OpenFloor();
            var sensor = FurnishingFactory.Instance.Create("Sensor", new Point3(1, 0, 4), Quaternion.identity, Vector3.zero).GetComponent<Sensors.BaseSensorController>();
            // A new sensor starts with humidity as its active sensor.
            Assert.Equal("Humidity", sensor.Sensor.Name);

            // The properties panel lists the selected sensor's sensors; the user picks the temperature row.
            BasicContext.SendMessage("SetPropertiesSensors", sensor);
            PropertySensor[] rows = null;
            // The panel builds its six rows asynchronously.
            Host.Run(() => (rows = Object.FindObjectOfType<PropertiesSensors>(true).GetComponentsInChildren<PropertySensor>(true)).Length == 6);
            var toggle = Field<Toggle>(rows[2], "ToggleActive");
            toggle.isOn = true;
            // The row at index 2 is temperature; it is stored as "CurrentSensor":1, so row
            // position and stored index differ by one.
            rows[2].OnSetActive(toggle);
            Host.Run(() => sensor.Sensor.Name == "Temperature");
            Assert.Contains("\"CurrentSensor\":1", sensor.GetObjectProperty<string>("sensor"));
            // The change reaches the server with the sensor's attributes.
            Host.Run(() => Stored(sensor.UniqueId)?["attributesString"]?.ToString() == sensor.NodeSyncComponent.Node.attributesString, 20);
        }

        [Fact]
        public void ASensorsIconShowsItsValueAndTurnsRedOutOfTolerance()
        {
            OpenFloor();
            var sensor = FurnishingFactory.Instance.Create("Sensor", new Point3(3, 0, 8), Quaternion.identity, Vector3.zero).GetComponent<Sensors.BaseSensorController>();
            var icon = sensor.GetComponentInChildren<SensorIconAsset_Sensor>(true);
            // The layers panel's sensor icons toggle.
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowLayers();
            var layers = Popup<Layers.Layers>();
            var toggle = Field<Toggle>(layers, "SensorToggle");
            toggle.isOn = true;
            layers.OnToggleSensorIcons(toggle);
            Host.Run(() => icon.gameObject.activeSelf);
            var value = Field<TMPro.TMP_Text>(icon, "CurrentValue");
            // Within tolerance the icon shows 45 % in green.
            Assert.Equal(("%", "45", Color.green), (Field<TMPro.TMP_Text>(icon, "Units").text, value.text, value.color));

            // The properties panel's test row steps the humidity past its upper tolerance (60).
            BasicContext.SendMessage("SetPropertiesSensors", sensor);
            PropertySensor test = null;
            Host.Run(() => (test = Object.FindObjectOfType<PropertiesSensors>(true).GetComponentsInChildren<PropertySensor>(true).ElementAtOrDefault(1)) != null);
            // 16 steps take the value from 45 to 61, one per step, one past the upper tolerance of
            // 60, so it turns red.
            for (int i = 0; i < 16; i++) test.OnChangeToleranceValue(true);
            Host.Run(() => value.text == "61");
            Assert.Equal(Color.red, value.color);
            // Hides the layers popup and empties the properties panel so later tests do not find
            // this sensor's rows.
            BasicContext.SendMessage("HidePopup", "", "", "Layers");
            BasicContext.SendMessage("SetPropertiesSensorsNoSensors");
            Host.Run(() => Object.FindObjectOfType<PropertiesSensors>(true).GetComponentsInChildren<PropertySensor>(true).Length == 0);
        }

        [Fact]
        public void ADoorsSensorTurnedOnInItsPropertiesGetsAnIconOnTheDoor()
        {
            OpenFloor();
            var door = FurnishingFactory.Instance.Create("Door", new Point3(-4, 0, 6), Quaternion.identity, Vector3.zero).GetComponent<BaseDoorController>();
            BasicContext.SendMessage("SetPropertiesSensors", door);
            var panel = Object.FindObjectOfType<PropertiesSensors>(true);
            // For a door the panel offers the enable switch and not sensor rows.
            Host.Run(() => Shown(panel, "EnableSensor"));
            var enable = Field<Toggle>(panel, "ToggleSensorEnabled");
            enable.isOn = true;
            panel.OnSensorEnabled(enable);
            var icon = door.SensorIcon.GetComponent<SensorIconAsset_Sensor>();
            // The icon is placed on the door once the sensor is turned on, and shows the default
            // value of 45.
            Host.Run(() => icon.transform.position == door.transform.position);
            Assert.Equal("45", Field<TMPro.TMP_Text>(icon, "CurrentValue").text);
            Assert.True(door.SensorEnabled);
            // The enabled sensor reaches the server with the door's attributes.
            Host.Run(() => Stored(door.UniqueId)?["attributesString"]?.ToString() == door.NodeSyncComponent.Node.attributesString, 20);
            BasicContext.SendMessage("SetPropertiesSensorsNoSensors");
            Host.Run(() => panel.GetComponentsInChildren<PropertySensor>(true).Length == 0);
        }

        /// <summary>
        /// Places a path segment at the point given, with zero scale passed to the factory.
        /// </summary>
        static BasePathSegmentNodeController Segment(float x, float y, float z) =>
            FurnishingFactory.Instance.Create("PathSegment", new Point3(x, y, z), Quaternion.identity, Vector3.zero).GetComponent<BasePathSegmentNodeController>();

        /// <summary>A path made from its first segment, by its full name.</summary>
        static string NewPath(string title, BasePathSegmentNodeController first)
        {
            // Makes a path from one segment and looks its full name up by title; Single fails if
            // the title is already used, so each test uses its own title on the shared floor.
            BasePathSegmentNodeController.CreatePath(title, new System.Collections.Generic.List<BasePathSegmentNodeController> { first });
            return BasePathSegmentNodeController.GetAllPaths().Single(p => p.StartsWith(title + "~:~"));
        }

        /// <summary>The menu bar's wiring toggle: the toolbar, once it has loaded the workspace's run types.</summary>
        WiringToolbar WiringToolbar()
        {
            // Clears the request log first, so the wait below sees this opening's GET, and tests
            // that count requests afterwards see only their own.
            m_App.ClearRequests();
            // "DoNotForceDeselect" keeps the current selection while the toolbar opens.
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "WiringToolbar");
            var toolbar = Popup<WiringToolbar>();
            Host.Run(() => m_App.Requests("GET").Any(r => ((string)r["path"]).StartsWith("/run-types/")));
            // One engine step after the run types are requested, before the toolbar is handed
            // back.
            EngineLoop.Step();
            return toolbar;
        }

        /// <summary>The class's floor: opened for a new user by the first test that needs one, then kept open.</summary>
        void OpenFloor()
        {
            // The floor is reused only when this host opened it and the floor manager still
            // exists; otherwise a new floor is opened for a new user.
            if (s_FloorHost == m_App && Bubbles_ME.FloorManager.Instance != null) return;
            EditorTests.OpenNewFloor(m_App);
            s_FloorHost = m_App;
        }

        /// <summary>
        /// Static because xUnit makes a new class instance per test; it records which host's floor
        /// is open so another host gets its own.
        /// </summary>
        static AppHost s_FloorHost;

        /// <summary>The wiring toolbar hidden, as the editor's exit hides it.</summary>
        static void CloseToolbar()
        {
            BasicContext.SendMessage("HidePopup", "", "", "WiringToolbar");
            // Waits until the toolbar's object is gone, so the next WiringToolbar call opens a
            // fresh one.
            Host.Run(() => PopupManager.GetPopup("WiringToolbar").InstantiatedGameObject == null);
        }

        /// <summary>An asset of the open floor as the server keeps it (read with a session of the same user).</summary>
        System.Text.Json.Nodes.JsonNode Stored(string assetId)
        {
            // The token is cached per user email, so opening a floor for a new user causes a fresh
            // login.
            if (m_TokenUser != UserData.User.email)
            {
                m_Token = (string)m_App.Post("/auth/login", $"{{\"email\":\"{UserData.User.email}\",\"password\":\"{Password}\"}}")["access_token"];
                m_TokenUser = UserData.User.email;
            }
            // Reads every asset of the current workspace's open floor with the cached token.
            var assets = m_App.Get($"/workspaces/{UserData.GetCurrentNode(NodeType.Workspace).id}/floors/{UserData.CurrentFloorNode.UuId}/assets", m_Token)["assets"].AsArray();
            // Null when the asset is not stored yet, so callers' ?. lets a wait keep polling
            // instead of throwing.
            return assets.FirstOrDefault(a => (string)a["id"] == assetId);
        }

        /// <summary>
        /// Set only by Stored; ToolsTests.Attributes calls use m_Token and come after Stored in the
        /// same condition.
        /// </summary>
        string m_Token, m_TokenUser;
    }
}
