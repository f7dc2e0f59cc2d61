
/*
 * UI tests that drive the signed-in navigator: cards, popups, breadcrumbs, search, people lists
 * and image uploads, each checked against what the test server stores. Each test creates fresh
 * accounts through the shared AppHost fixture and seeds server data over HTTP with tokens it keeps
 * itself. It then calls popup and card handlers directly and polls the scene and the server until
 * the expected state appears. SetUp or SignedIn must run before Server is used, because they store
 * the session token that Server sends. The helpers at the end create nodes through the same popups
 * a user would open and wait for their cards.
 */
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Folders;
using FendaTo.Framework;
using RestIntegration;
using TMPro;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The navigator after login: the card grid, and the popups that create, edit, delete, copy, move and share nodes.
    /// </summary>
    public class NavigatorTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The fixture is shared by every test in the class, while xUnit builds a new instance of
        /// this class for each test, so fields such as m_Token start empty in every test.
        /// </summary>
        readonly AppHost m_App;

        /// <summary>
        /// xUnit passes in the single AppHost built for this class.
        /// </summary>
        public NavigatorTests(AppHost app) { m_App = app; }

        /// <summary>What the server holds, read with the app's own session.</summary>
        System.Text.Json.Nodes.JsonNode Server(string path) => m_App.Get(path, m_Token);

        /// <summary>
        /// Set by SetUp, or by a test that signs in another way; Server sends it, so it must be
        /// filled before the first Server call.
        /// </summary>
        string m_Token;

        /// <summary>A new account whose profile has a name (set up as the account setup leaves it).</summary>
        string SetUp(string email = null)
        {
            // Without an email, a new account is made; passing one lets a test seed data for that
            // account before the app logs in.
            email ??= m_App.NewAccount();
            // The doubled braces are interpolated-string escapes for the JSON object's own braces;
            // the email goes in unescaped, which holds for the addresses NewAccount returns.
            var session = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            // The token from this direct login is the one Server later sends, independent of the
            // session the app opens itself.
            m_Token = (string)session["access_token"];
            // Marking the profile as initialized and giving it a name leaves the account as
            // finished account setup would, so the app skips that setup after login.
            m_App.Patch($"/users/{session["user_id"]}", "{\"given_name\":\"Ada\",\"isInitialized\":true}", m_Token);
            return email;
        }

        /// <summary>A set-up account logged in through the app.</summary>
        string SignedIn(string email = null)
        {
            // The server-side setup must come first, so the app's login lands on a profile that is
            // already initialized.
            email = SetUp(email);
            LogIn(email, Password);
            // The navigator is ready only once Loaded reports this account; a longer limit of 20
            // is passed because a login takes more than one round trip.
            Host.Run(() => Loaded(email), 20);
            return email;
        }

        /// <summary>
        /// Each call makes a new GameObject holding an input field, and Also sets its text before
        /// the field is returned, so popup handlers can receive it like a user-typed field.
        /// </summary>
        static TMP_InputField Input(string text) => new GameObject("Input").AddComponent<TMP_InputField>().Also(i => i.text = text);

        [Fact]
        public void ANewFolderIsCreatedOnTheServerAndShownAsACard()
        {
            SignedIn();
            // Popups open through the app's message context, the same way the app's own buttons
            // open them.
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "NewFolder");
            var popup = Popup<PopupNewFolder>();
            popup.SetFolderName(Input("Plans"));
            popup.CreateFolder();
            FolderCard card = null;
            // The card is polled for by title because it appears only after the server replies;
            // Node is null-checked since some cards have no node yet.
            Host.Run(() => (card = Object.FindObjectsOfType<FolderCard>().FirstOrDefault(c => c.Node?.Title == "Plans")) != null);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            // The host records requests, so the test checks that a POST to the current workspace's
            // folders endpoint carried the typed name in its body.
            Assert.Contains(m_App.Requests("POST", $"/workspaces/{workspace}/folders"), r => ((string)r["body"]).Contains("Plans"));
        }

        [Fact]
        public void TheNewFolderPopupsCreateButtonIsOffWhileTheNameIsEmpty()
        {
            SignedIn();
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "NewFolder");
            var popup = Popup<PopupNewFolder>();
            // Field reads the popup's member named CreateButton, so the button's state can be
            // checked without clicking it.
            var create = Field<Bubbles.Popups.Navigation.PopupButton>(popup, "CreateButton");
            // An empty name must switch the button off; the check then flips it on with a real
            // name, so both branches of the validation run.
            popup.CreateFolderButtonValidation(Input(""));
            Assert.False(create.IsActivated);
            popup.CreateFolderButtonValidation(Input("Plans"));
            Assert.True(create.IsActivated);
            popup.Cancel();
            // Cancel closes asynchronously, so the test waits until no PopupNewFolder is left in
            // the scene.
            Host.Run(() => Object.FindObjectOfType<PopupNewFolder>() == null);
        }

        [Fact]
        public void ANewProjectIsCreatedOnTheServerAndOpensFromItsCard()
        {
            SignedIn();
            var project = NewProject("House");
            // The server returns the project inside a projects array, and its first entry is this
            // project.
            var stored = Server($"/projects/{project}")["projects"][0];
            Assert.Equal("House", (string)stored["name"]);
            Assert.Equal(UserData.CurrentWorkspaceNode.UuId, (string)stored["workspaceId"]);

            // Opened from its card, it lists its floors and becomes the breadcrumb's last step (a floor made in it is the editor's test).
            Card<ProjectCard>("House").EditFloors();
            // The project enters the breadcrumb only after its floors load, so the test polls for
            // a NavUIButton bound to this project's id.
            Host.Run(() => NavUI.Instance.GetComponentsInChildren<NavUIButton>().Any(b => b.Node.UuId == project));
            Assert.Equal(project, UserData.CurrentProjectNode.UuId);
            // The always-true predicate only asserts that at least one floors request was made for
            // this project.
            Assert.Contains(m_App.Requests("GET", $"/projects/{project}/floors"), r => true);
        }

        [Fact]
        public void AFolderOpensFromItsCardIsRenamedAndDeleted()
        {
            SignedIn();
            var folder = NewFolder("Plans");
            var card = Card<FolderCard>("Plans");
            card.ShowFolderSettings();
            var settings = Popup<Bubbles_UI.PopupEditFolder>();
            // It stays open (it hides the progress bar, not itself).
            EngineLoop.RunUntil(() => false, 1);
            Assert.True(PopupManager.IsPopupVisible("FolderSettings"));
            settings.SetFolderName(Input("Drawings"));
            var rootNodes = $"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/root-nodes";
            // Setting the name alone is enough for the server to be updated, so the test polls the
            // workspace's root nodes until the only folder carries the new name.
            Host.Run(() => (string)Server(rootNodes)["folders"][0]["name"] == "Drawings");
            settings.OnClose();

            // Opening the folder makes it the current folder and adds it to the breadcrumb, which
            // the delete steps below go through.
            card.ShowFolderContent();
            NavUIButton crumb = null;
            Host.Run(() => (crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().FirstOrDefault(b => b.Node.UuId == folder)) != null);
            Assert.Equal(folder, UserData.CurrentFolderNode.UuId);

            // The breadcrumb's dropdown must be open before its settings button is used.
            crumb.DropDownToggle();
            crumb.SettingsClick();
            Host.Run(() => PopupManager.IsPopupVisible("FolderSettings"));
            Popup<Bubbles_UI.PopupEditFolder>().ShowPopup_DeleteFolder();
            Popup<DeleteNode>().OnClickDeleteNode();
            // Deletion is checked on the server first, then in the scene.
            Host.Run(() => Server(rootNodes)["folders"].AsArray().Count == 0);
            // Unity's equality treats a destroyed object as null, so this waits until the
            // breadcrumb button itself has been destroyed.
            Host.Run(() => crumb == null);
        }

        [Fact]
        public void AFolderThatHoldsAProjectIsNotDeleted()
        {
            SignedIn();
            var folder = NewFolder("Plans");
            Card<FolderCard>("Plans").ShowFolderContent();
            NavUIButton crumb = null;
            Host.Run(() => (crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().FirstOrDefault(b => b.Node.UuId == folder)) != null);
            // The project is created while the folder is open, so it is made inside that folder.
            NewProject("House");
            crumb.DropDownToggle();
            crumb.SettingsClick();
            var settings = Popup<Bubbles_UI.PopupEditFolder>();
            settings.ShowPopup_DeleteFolder();
            // Deleting a folder that still holds a project shows the cannot-delete notice instead
            // of the delete confirmation; the test dismisses it.
            Popup<CannotDeleteFolder>().PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("FolderSettings_CannotDelete"));
            Assert.False(PopupManager.IsPopupVisible("DeleteNode"));
            // Single also proves that exactly one folder remains on the server and that it is this
            // one.
            Assert.Equal(folder, (string)Server($"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/root-nodes")["folders"].AsArray().Single()["id"]);

            // Once its project is deleted, it is deleted too.
            settings.OnClose();
            Card<ProjectCard>("House").EditProject();
            Popup<PopupEditProject>().ShowPopup_DeleteProject();
            Popup<DeleteNode>().OnClickDeleteNode();
            // Both popups must be gone before the folder settings are opened again from the
            // breadcrumb.
            Host.Run(() => !PopupManager.IsPopupVisible("DeleteNode") && !PopupManager.IsPopupVisible("EditProject"));
            crumb.DropDownToggle();
            crumb.SettingsClick();
            Popup<Bubbles_UI.PopupEditFolder>().ShowPopup_DeleteFolder();
            Popup<DeleteNode>().OnClickDeleteNode();
            // The three conditions are awaited together: the folder is gone on the server, the app
            // cleared its current folder, and the progress bar has closed.
            Host.Run(() => Server($"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/root-nodes")["folders"].AsArray().Count == 0 && UserData.CurrentFolderNode == null && !PopupManager.IsPopupVisible("ProgressBar"));
        }

        [Fact]
        public void AProjectIsRenamedDuplicatedAndDeletedFromItsSettings()
        {
            SignedIn();
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            var project = NewProject("House");
            Card<ProjectCard>("House").EditProject();
            var settings = Popup<PopupEditProject>();
            // Type sets the named input field's text; OnProjectNameFieldChange then sends it, as
            // the field's change event would.
            Type(settings, "ProjectName", "Villa");
            settings.OnProjectNameFieldChange();
            Host.Run(() => (string)Server($"/projects/{project}")["projects"][0]["name"] == "Villa");

            settings.DuplicateButton();
            var copy = Popup<DuplicateNode>();
            // The duplicate popup proposes the copy's name from the current name, so after the
            // rename it must read "COPY of Villa".
            Host.Run(() => Field<TMP_InputField>(copy, "NewNameInputField").text == "COPY of Villa");
            copy.ClickedConfirmButton();
            // Waiting for the copy's card also waits for the duplicate to reach the server before
            // the next assertion.
            Card<ProjectCard>("COPY of Villa");
            // The names are sorted before comparing, so the check does not depend on the order the
            // server returns them in.
            Assert.Equal(new[] { "COPY of Villa", "Villa" }, Server($"/workspaces/{workspace}/root-nodes")["projects"].AsArray().Select(p => (string)p["name"]).OrderBy(n => n));
            copy.OkayButton();
            Host.Run(() => !PopupManager.IsPopupVisible("EditProject"));

            Card<ProjectCard>("Villa").EditProject();
            Popup<PopupEditProject>().ShowPopup_DeleteProject();
            Popup<DeleteNode>().OnClickDeleteNode();
            // One project must remain, the copy, since only the original was deleted.
            Host.Run(() => Server($"/workspaces/{workspace}/root-nodes")["projects"].AsArray().Count == 1);
            Host.Run(() => !Object.FindObjectsOfType<ProjectCard>().Any(c => c.Node.UuId == project));
        }

        [Fact]
        public void AProjectIsMovedIntoAFolderPickedInTheTree()
        {
            SignedIn();
            var folder = NewFolder("Archive");
            var project = NewProject("House");
            Card<ProjectCard>("House").EditProject();
            Popup<PopupEditProject>().OnMoveNode();
            var move = Popup<MoveNode.MoveNode>();
            MoveNode.TreeNode row = null;
            // The move tree loads asynchronously, so the test polls for the row whose Name label
            // reads Archive.
            Host.Run(() => (row = move.GetComponentsInChildren<MoveNode.TreeNode>().FirstOrDefault(t => Field<TextMeshProUGUI>(t, "Name").text == "Archive")) != null);
            row.OnClick();
            move.OnMoveNodeClick();
            // A move is checked by the project's parentNodeId on the server becoming the folder's
            // id.
            Host.Run(() => (string)Server($"/projects/{project}")["projects"][0]["parentNodeId"] == folder);
            Host.Run(() => !PopupManager.IsPopupVisible("MoveNode") && !PopupManager.IsPopupVisible("EditProject"));
            // The notice closed, home shows the folder reloaded from the server.
            Popup<CommonMessage>().OnOk();
            // The card must hold the same node UserData returns for the folder's id, which shows
            // the home grid was rebuilt from reloaded data.
            Host.Run(() => !PopupManager.IsPopupVisible("CommonMessage") && Object.FindObjectsOfType<FolderCard>().Any(c => c.Node != null && c.Node == UserData.GetNode(NodeType.Folder, folder)));
        }

        [Fact]
        public void AProjectsDeepLinkOpenedAtTheLoginSignsInWithTheTypedAccount()
        {
            // Set up, so that the account setup doesn't stay open under the next tests' popups (its image page's uploader takes their links).
            var email = SetUp();
            var login = ShowLogin();
            Type(login, "UsernameInputField", email);
            Type(login, "PasswordInputField", Password);
            // The link's last segment is the project and user, encrypted with the app's key (its padding left off).
            var secret = Common.Manager.QRManager.EncryptString(Common.Manager.QRManager.eKey, "p?12?u?34");
            // The trailing '=' characters are trimmed and the rest escaped, so the secret fits in
            // one path segment of the link.
            Application.OpenDeepLink("https://app.example/qr/" + System.Uri.EscapeDataString(secret.TrimEnd('=')));
            Host.Run(() => Loaded(email), 20);
            // Comparing the two ids as a tuple checks both in one assertion.
            Assert.Equal((12, 34), (Common.Manager.QRManager.Instance.scannedProjectID, Common.Manager.QRManager.Instance.scannedUserID));
        }

        [Fact]
        public void ADeepLinkTooShortToHoldAProjectIsIgnored()
        {
            var login = ShowLogin();
            Type(login, "UsernameInputField", m_App.NewAccount());
            Type(login, "PasswordInputField", Password);
            // Requests are cleared after the fields are typed, so any login request seen
            // afterwards can only come from the link.
            m_App.ClearRequests();
            Application.OpenDeepLink("https://app.example/qr/abc");
            // A never-true condition runs the engine for a full second, enough for a login to
            // start if the link were accepted.
            EngineLoop.RunUntil(() => false, 1);
            Assert.Empty(m_App.Requests("POST", "/auth/login"));
            Assert.True(AppHost.LoginShown);
        }

        [Fact]
        public void SearchShowsTheCardsWhoseNameMatchesAndTheTypeNarrowsThem()
        {
            SignedIn();
            NewFolder("Plans");
            NewFolder("Bills");
            NewProject("Planner");
            var search = Object.FindObjectOfType<SearchFiltering>();
            // Type returns the field it filled, which OnInputChange takes; the upper-case query
            // must still match the mixed-case titles.
            search.OnInputChange(Type(search, "InputSearch", "PLAN"));
            Host.Run(() => Shown("Plans") && Shown("Planner") && !Shown("Bills"));
            var type = search.transform.Find("TypeFilter/TypeDropdownWorkspace").GetComponent<TMP_Dropdown>();
            // Index 2 of the workspace type dropdown is the choice the assertion below expects to
            // keep the project and hide the folder.
            type.value = 2;
            search.OnDropdownChange(type);
            Host.Run(() => !Shown("Plans") && Shown("Planner"));
            search.ResetSearch();
            // After the reset the check still expects the non-matching folder hidden and the
            // project shown.
            Host.Run(() => !Shown("Bills") && Shown("Planner"));
        }

        [Fact]
        public void AFloorIsRenamedFromItsCardsSettings()
        {
            // OpenNewFloor signs in through the editor tests' own flow, so SetUp never ran and
            // m_Token is empty here.
            var floor = EditorTests.OpenNewFloor(m_App);
            EditorTests.CloseFloor();
            // The token is recovered from the Cookie header of the app's last user request,
            // dropping the accessToken= prefix so Server can send it.
            m_Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // The floor made by the editor flow has the title Ground floor, so its card is found
            // by that name.
            Card<FloorCard>("Ground floor").EditFloor("");
            var settings = Popup<PopupEditFloor>();
            settings.SetName(Type(settings, "FloorName", "Attic"));
            settings.OnClose();
            Host.Run(() => (string)Server($"/floors/{floor.UuId}")["floors"][0]["name"] == "Attic");
            // Both the popup closing and the card's FloorName label are checked, so the card shows
            // the new name and not just the server.
            Host.Run(() => !PopupManager.IsPopupVisible("EditFloor") && Field<TextMeshProUGUI>(Card<FloorCard>("Attic"), "FloorName").text == "Attic");
        }

        [Fact]
        public void AnotherWorkspaceIsChosenFromTheWorkspacesMenuAndOneTheUserWasRemovedFromIsRefused()
        {
            // The user's own workspace holds a project; a colleague's Pro workspace, that the user is a member of, opens first.
            var session = m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}");
            string token = (string)session["access_token"], pro = (string)m_App.Get($"/users/{session["user_id"]}/workspaces", token)["workspaces"][0]["id"];
            // A test-admin endpoint marks that workspace as Pro directly on the server.
            m_App.Post($"/test-admin/workspaces/{pro}/pro");
            var email = m_App.NewAccount();
            var mine = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            var workspace = (string)m_App.Get($"/users/{mine["user_id"]}/workspaces", (string)mine["access_token"])["workspaces"][0]["id"];
            // The project is created in the user's own workspace, so choosing it from the menu
            // later shows its card.
            m_App.Post($"/workspaces/{workspace}/projects", $"{{\"name\":\"Office\",\"workspaceId\":\"{workspace}\"}}", (string)mine["access_token"]);
            // The colleague grants the user a role on the Pro workspace; the returned assignment
            // id is kept so the role can be deleted later.
            var member = (string)m_App.Post("/role-assignments", $"{{\"nodeId\":\"{pro}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{mine["user_id"]}\"}}", token)["RoleAssignmentID"];
            SignedIn(email);
            // The app opens in the Pro workspace, not the user's own, which is what makes
            // switching away a real change.
            Assert.Equal(pro, UserData.CurrentWorkspaceNode.UuId);

            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "WorkspacesMenu");
            var menu = Popup<WorkspacesMenu>();
            Bubbles.Popups.Settings.PopupWorkspaceSettingsItem row = null;
            // Workspace rows load asynchronously, so the row is polled for by its node id.
            Host.Run(() => (row = menu.GetComponentsInChildren<Bubbles.Popups.Settings.PopupWorkspaceSettingsItem>().FirstOrDefault(r => r.Node.UuId == workspace)) != null);
            row.SelectedWorkspaceButton();
            // Waiting for the project's card shows that the switch has loaded the chosen
            // workspace's contents.
            Card<ProjectCard>("Office");
            Assert.Equal(workspace, UserData.CurrentWorkspaceNode.UuId);
            Host.Run(() => !PopupManager.IsPopupVisible("WorkspacesMenu"));

            // Removed from the Pro workspace meanwhile, the user is refused it with a notice, and its row leaves the menu.
            m_App.Delete("/role-assignments/" + member, token);
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "WorkspacesMenu");
            menu = Popup<WorkspacesMenu>();
            Host.Run(() => (row = menu.GetComponentsInChildren<Bubbles.Popups.Settings.PopupWorkspaceSettingsItem>().FirstOrDefault(r => r.Node.UuId == pro)) != null);
            row.SelectedWorkspaceButton();
            // The notice must be visible and the progress bar gone, so the refusal has finished
            // before the row is checked.
            Host.Run(() => PopupManager.IsPopupVisible("CommonMessage") && !PopupManager.IsPopupVisible("ProgressBar"));
            Host.Run(() => !menu.GetComponentsInChildren<Bubbles.Popups.Settings.PopupWorkspaceSettingsItem>().Any(r => r.Node.UuId == pro));
            var notice = Popup<CommonMessage>();
            // The message text is read from the notice's Message label.
            Host.Run(() => Field<TextMeshProUGUI>(notice, "Message").text.Contains("has been removed"));
            notice.OnOk();
            Host.Run(() => !PopupManager.IsPopupVisible("CommonMessage"));
            menu.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("WorkspacesMenu"));
        }

        [Fact]
        public void TheBreadcrumbsDeleteButtonShowsToTheOwnerAndItsSharingButtonOnlyInAProWorkspace()
        {
            SignedIn();
            var project = NewProject("House");
            Card<ProjectCard>("House").EditFloors();
            NavUIButton crumb = null;
            Host.Run(() => (crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().FirstOrDefault(b => b.Node.UuId == project)) != null);
            // The delete button is looked up by its path under the breadcrumb before the dropdown
            // opens.
            var delete = crumb.transform.Find("DropDown/DeleteButton");
            crumb.DropDownToggle();
            // The button turns interactable only after the user's rights are known, so the test
            // waits for it.
            Host.Run(() => delete.GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.True(delete.GetComponent<UnityEngine.UI.Image>().enabled);
            // The account's own workspace is not Pro, so the sharing button must stay inactive.
            Assert.False(crumb.transform.Find("DropDown/SharingButton").gameObject.activeSelf);
        }

        [Fact]
        public void AProjectsOwnershipIsTransferredToAMemberFromTheirRowInThePeopleList()
        {
            var colleague = Colleague();
            SignedIn();
            var project = NewProject("House");
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{colleague}\"}}", m_Token);
            // Members are ordered with explicit assignments first, so a user with both an explicit
            // and an inherited entry reports the explicit role; First throws if the user is
            // absent.
            string Role(string user) => (string)Server($"/nodes/{project}/members")["nodeMembers"]["members"].AsArray().OrderByDescending(m => (bool)m["IsExplicit"]).First(m => (string)m["UserID"] == user)["RoleID"];
            // The user owns it through the workspace.
            var owner = Role(UserData.User.id);
            Assert.NotEqual(owner, Role(colleague));

            Card<ProjectCard>("House").PeopleClick();
            var people = Popup<ManagePeople>();
            // The colleague's row is found by the full name set in Colleague.
            Access(people, "Bea Ortiz").OpenTransferOwnership();
            Popup<TransferOwnershipPopup>().Submit();
            // Ownership has moved once the colleague's explicit role equals the role the owner
            // held.
            Host.Run(() => Role(colleague) == owner);
            Host.Run(() => !PopupManager.IsPopupVisible("TransferOwnership"));
            people.Close();
        }

        [Fact]
        public void AMembersRoleIsChangedFromTheirRowInThePeopleList()
        {
            var colleague = Colleague();
            SignedIn();
            var project = NewProject("House");
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{colleague}\"}}", m_Token);

            Card<ProjectCard>("House").PeopleClick();
            var people = Popup<ManagePeople>();
            var access = Access(people, "Bea Ortiz");
            Assert.Equal("Editor", Field<TextMeshProUGUI>(access, "CurrentRole").text);
            // The role is picked by the label of its RoleSelection, as a user picks from the list.
            access.GetComponentsInChildren<RoleSelection>().Single(r => Field<TextMeshProUGUI>(r, "nameField").text == "Viewer").RoleSelected();
            // The server is polled until the colleague's role id has changed.
            Host.Run(() => (string)Server($"/nodes/{project}/members")["nodeMembers"]["members"].AsArray().Single(m => (string)m["UserID"] == colleague)["RoleID"] == "a6b2051d-3cce-58ef-9cbd-aae9f8097b70");
            // The list shows the new role.
            Host.Run(() => people.GetComponentsInChildren<Member>().Any(m => Field<TextMeshProUGUI>(m, "nameField").text == "Bea Ortiz" && Field<TextMeshProUGUI>(m, "CurrentRole").text == "Viewer"));
            people.Close();
        }

        [Fact]
        public void APendingInviteIsRemovedFromItsRowInThePeopleList()
        {
            SignedIn();
            var project = NewProject("House");
            var email = NewEmail();
            // Assigning by email address instead of by user id leaves the invite pending.
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"emailAddress\":\"{email}\"}}", m_Token);
            // Single checks that exactly one pending entry exists before the UI removes it.
            Assert.Single(Server($"/nodes/{project}/members")["nodeMembers"]["pendingMembers"].AsArray());

            Card<ProjectCard>("House").PeopleClick();
            var people = Popup<ManagePeople>();
            // A pending row is labelled with the email followed by " (pending)".
            Access(people, email + " (pending)").OpenRemoveAccess();
            Popup<RemoveAccessPopup>().Submit();
            Host.Run(() => Server($"/nodes/{project}/members")["nodeMembers"]["pendingMembers"].AsArray().Count == 0);
            // Only one member row remains, the user's own.
            Host.Run(() => people.GetComponentsInChildren<Member>().Length == 1);
            people.Close();
        }

        /// <summary>Another account, named "Bea Ortiz" as account setup leaves it.</summary>
        string Colleague()
        {
            // The colleague logs in directly on the server; the app never signs in as them.
            var colleague = m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}");
            // The given and family names are what the people list shows for this account.
            m_App.Patch($"/users/{colleague["user_id"]}", "{\"given_name\":\"Bea\",\"family_name\":\"Ortiz\"}", (string)colleague["access_token"]);
            return (string)colleague["user_id"];
        }

        /// <summary>A member's access, opened from their row in the people list.</summary>
        static ManageAccessPopup Access(ManagePeople people, string name)
        {
            Member row = null;
            // Rows load asynchronously, so the row is polled for by its nameField label.
            Host.Run(() => (row = people.GetComponentsInChildren<Member>().FirstOrDefault(m => Field<TextMeshProUGUI>(m, "nameField").text == name)) != null);
            row.ShowRoleDetails();
            // ShowRoleDetails opens the access popup, which the caller then drives.
            return Popup<ManageAccessPopup>();
        }

        [Fact]
        public void AWorkspaceMemberIsInvitedToAProjectWithAChosenRoleAndUnsharedAgain()
        {
            var colleague = m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}");
            m_App.Patch($"/users/{colleague["user_id"]}", "{\"given_name\":\"Bea\",\"family_name\":\"Ortiz\"}", (string)colleague["access_token"]);
            SignedIn();
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            // A workspace member holds no role on its projects until one is shared with them.
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{workspace}\",\"roleId\":\"46af2ff0-1789-551a-afdc-eb57bc935d98\",\"userId\":\"{colleague["user_id"]}\"}}", m_Token);
            var project = NewProject("House");
            // The colleague's picture, as the account setup uploads it.
            var picture = new HttpRequestMessage(HttpMethod.Post, $"{m_App.Url}/workspaces/{workspace}/images/user/{colleague["user_id"]}") { Content = new ByteArrayContent(new Texture2D(8, 8).EncodeToPNG()) };
            picture.Headers.Add("Cookie", "accessToken=" + (string)colleague["access_token"]);
            new HttpClient().Send(picture).EnsureSuccessStatusCode();
            // The members list is read again on every call, and it returns null while the
            // colleague holds no role on the project.
            System.Text.Json.Nodes.JsonNode Member() => Server($"/nodes/{project}/members")["nodeMembers"]["members"].AsArray().FirstOrDefault(m => (string)m["UserID"] == (string)colleague["user_id"]);
            Assert.Null(Member());

            // The project node is passed with the message, so the popup opens on this project.
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "ManagePeople", UserData.GetNode(NodeType.Project, project));
            var people = Popup<ManagePeople>();
            // Both private lists must be filled before the invite is opened, since the invite
            // reads the workspace's members from the people list.
            Host.Run(() => new[] { "AllWorkspaceMembers", "ConfirmedMembers" }.All(f => typeof(ManagePeople).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(people) != null));
            people.OpenInviteFromWorkspace();
            var invite = Popup<InviteFromWorkspace>();
            // The dropdown holds exactly one option, the colleague's full name.
            Assert.Equal("Bea Ortiz", Field<TMP_Dropdown>(invite, "Dropdown").options.Single().text);
            RoleSelection editor = null;
            Host.Run(() => (editor = invite.GetComponentsInChildren<RoleSelection>().FirstOrDefault(r => Field<TextMeshProUGUI>(r, "nameField").text == "Editor")) != null);
            editor.RoleSelected();
            // The role counts as chosen once that row shows its MyCheck mark.
            Host.Run(() => AppHost.Shown(editor, "MyCheck"));
            invite.OnSubmit();
            Host.Run(() => (string)Member()?["RoleID"] == "e049a3c8-de1c-50dd-9d4f-b33117cd5d68");
            // The people list shows the new member with their picture.
            Member row = null;
            // The row must exist and its image must have a sprite, since the picture arrives after
            // the row.
            Host.Run(() => (row = people.GetComponentsInChildren<Member>().FirstOrDefault(m => Field<TextMeshProUGUI>(m, "nameField").text == "Bea Ortiz")) != null && Field<UnityEngine.UI.Image>(row, "image").sprite != null);
            // With a picture loaded, the initials are hidden.
            Assert.False(AppHost.Shown(row, "InitialField"));

            // Unshared from the member's row: their access to the project is removed.
            Access(people, "Bea Ortiz").OpenRemoveAccess();
            Popup<RemoveAccessPopup>().Submit();
            Host.Run(() => Member() == null);
            people.Close();
        }

        /// <summary>The project's image once the server has it, cropped to the card's shape (1.84 wide for 1 high).</summary>
        System.Text.Json.Nodes.JsonNode Uploaded(string project, float seconds = 10)
        {
            System.Text.Json.Nodes.JsonNode image = null;
            // The image is polled for, and assigned to the outer variable so it can be returned.
            Host.Run(() => (image = Server($"/projects/{project}")["projects"][0]["image"]) != null, seconds);
            var uploaded = new Texture2D(2, 2);
            // LoadImage replaces the 2 by 2 placeholder with the decoded image's own size; the
            // download blocks until the bytes arrive.
            uploaded.LoadImage(new HttpClient().GetByteArrayAsync((string)image["url"]).Result);
            // The aspect ratio is compared to one decimal place, so a 368 by 200 image (1.84)
            // passes, as would 1.76, both rounding to 1.8.
            Assert.Equal(1.84f, (float)uploaded.width / uploaded.height, 1);
            return image;
        }

        [Fact]
        public void AProjectsImagePickedFromAFileIsCroppedToTheCardsShapeAndUploaded()
        {
            SignedIn();
            var project = NewProject("House");
            Card<ProjectCard>("House").EditProject();
            var settings = Popup<PopupEditProject>();
            settings.ShowPopup_ProjectImage();
            var file = System.IO.Path.Combine(m_App.Data, "plan.png");
            // The 400 by 100 source has a 4 to 1 ratio, far from the card's shape, so the cropper
            // must change it.
            System.IO.File.WriteAllBytes(file, new Texture2D(400, 100).EncodeToPNG());
            // The variable is set only while the file is being picked, and it is cleared once the
            // cropper shows, so later tests do not see it.
            System.Environment.SetEnvironmentVariable("PROGRAM_OPEN_FILE", file);
            Popup<PopupEditImage>().UploadPhoto();
            var crop = Popup<CropUI>();
            System.Environment.SetEnvironmentVariable("PROGRAM_OPEN_FILE", null);
            crop.ApplySelection();
            var image = Uploaded(project);
            // The card shows it, kept in the device's image cache.
            Host.Run(() => image["fileDupes"].AsArray().Any(d => Common.Manager.TextureManager.FileExistsInDataFolder((string)d["id"])));
            // The settings show the picture in place of the empty-image icon.
            Host.Run(() => !AppHost.Shown(settings, "EmptyImageIcon"));
            settings.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("EditProject"));
        }

        [Fact]
        public void AProjectsPictureTakenWithTheCameraIsCroppedToTheCardsShapeAndUploaded()
        {
            SignedIn();
            var project = NewProject("House");
            Card<ProjectCard>("House").EditProject();
            var settings = Popup<PopupEditProject>();
            settings.TakePicture();
            // The camera screen opens on the back camera; its buttons take the photo and use it.
            var camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<OpenCamera_Original>();
            // The camera screen is checked through the object named _tabletCameraCanvas on the
            // camera component.
            Host.Run(() => AppHost.Shown(camera, "_tabletCameraCanvas"));
            camera.TakePhotoButton();
            Host.Run(() => AppHost.Shown(camera, "_tabletPhotoPreviewWindow"));
            camera.UseThisPhotoButton();
            // Using the photo closes the camera screen before the cropper appears.
            Assert.False(AppHost.Shown(camera, "_tabletCameraCanvas"));
            Popup<CropUI>().ApplySelection();
            // The camera path is given the longer limit of 20 for the upload.
            Uploaded(project, 20);
            settings.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("EditProject"));
        }

        [Fact]
        public void AProjectsImageLinkedFromTheServerOverHttpsIsCroppedToTheCardsShapeAndUploaded()
        {
            SignedIn();
            // An image the server holds, linked by its https address.
            var plans = NewProject("Plans");
            // The image is uploaded for a different project, so the link points at a file the
            // server already holds.
            var upload = new HttpRequestMessage(HttpMethod.Post, $"{m_App.Url}/workspaces/{UserData.CurrentWorkspaceNode.UuId}/images/project/{plans}") { Content = new ByteArrayContent(new Texture2D(400, 100).EncodeToPNG()) };
            upload.Headers.Add("Cookie", "accessToken=" + m_Token);
            new HttpClient().Send(upload).EnsureSuccessStatusCode();
            // The server's base URL is swapped for its https address, so the link passes the https
            // check.
            var link = ((string)Server($"/projects/{plans}")["projects"][0]["image"]["url"]).Replace(m_App.Url, m_App.Server.Urls.First(u => u.StartsWith("https:")));
            var project = NewProject("House");
            Card<ProjectCard>("House").EditProject();
            var settings = Popup<PopupEditProject>();
            settings.ShowPopup_ProjectImage();
            Popup<PopupEditImage>().ImageUrl();
            var url = Popup<PopupImageUrl>();
            Type(url, "urlField", link);
            url.UrlInput();
            // The cropper shows; the user crops a second later (the edit-project and edit-image popups' uploaders both fetch the link, and each shows it).
            var crop = Popup<CropUI>();
            // A never-true condition runs the engine for a second before the crop is applied.
            EngineLoop.RunUntil(() => false, 1);
            crop.ApplySelection();
            Uploaded(project);
            settings.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("EditProject"));
        }

        [Fact]
        public void AnImageLinkWithoutHttpsIsRefused()
        {
            SignedIn();
            NewProject("House");
            Card<ProjectCard>("House").EditProject();
            var settings = Popup<PopupEditProject>();
            settings.ShowPopup_ProjectImage();
            var image = Popup<PopupEditImage>();
            image.ImageUrl();
            var link = Popup<PopupImageUrl>();
            // A plain http link must be refused, even though the rest of the address is well
            // formed.
            Type(link, "urlField", "http://plans.example/house.png");
            link.UrlInput();
            // Refusal shows by the InvalidUrl label being enabled.
            Host.Run(() => Field<TextMeshProUGUI>(link, "InvalidUrl").enabled);
            link.PopupHide();
            image.Cancel();
            settings.PopupHide();
            // The method group checks each popup name in turn, and none may remain visible.
            Host.Run(() => !new[] { "ImageURL", "EditImage", "EditProject" }.Any(PopupManager.IsPopupVisible));
        }

        [Fact]
        public void ProjectsSharedWithTheUserAreSortedByTheirNameEitherWay()
        {
            var owner = m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}");
            var token = (string)owner["access_token"];
            var workspace = (string)m_App.Get($"/users/{owner["user_id"]}/workspaces", token)["workspaces"][0]["id"];
            var email = m_App.NewAccount();
            var me = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}")["user_id"];
            // Barn is created before Attic, so a name sort differs from the creation order.
            foreach (var name in new[] { "Barn", "Attic" })
            {
                var project = m_App.Post($"/workspaces/{workspace}/projects", $"{{\"name\":\"{name}\",\"workspaceId\":\"{workspace}\"}}", token)["projects"][0]["id"];
                // The owner gives the user an explicit role on each project, which makes the
                // project show under shared with me.
                m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{me}\"}}", token);
            }
            SignedIn(email);
            DraraVel.Context.BasicContext.SendMessage("SharedWithMeButtonClicked");
            var shared = Object.FindObjectOfType<SharedWithMe>();
            // Names reads the cards under the view's Content transform, in the order they appear.
            string[] Names() => Field<Transform>(shared, "Content").GetComponentsInChildren<SharedFileCard>().Select(c => c.Node.Title).ToArray();
            // The list starts sorted by name ascending.
            Host.Run(() => Names().SequenceEqual(new[] { "Attic", "Barn" }));
            shared.SortByName();
            // SortByName turns it to descending.
            Host.Run(() => Names().SequenceEqual(new[] { "Barn", "Attic" }));
            // The view is closed at once, without waiting for the next frame.
            DraraVel.Context.BasicContext.SendMessageImmediate("CloseShareWithMeView", false);
        }

        [Fact]
        public void TheNodePickerOffersOnlyProWorkspacesUntilToldOtherwiseAndHandsThePickedProjectToTheTaskTracker()
        {
            SignedIn();
            var project = NewProject("House");
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "TaskTracker_Tasks");
            var picker = Popup<NodeSelect>();
            var workspaces = Field<TMP_Dropdown>(picker, "Dropdown0");
            Host.Run(() => !AppHost.Shown(picker, "Spinner"));
            // With the Pro-only toggle on and no Pro workspace, the workspace dropdown holds a
            // single Empty option.
            Assert.Equal("Empty", workspaces.options.Single().text);

            var proOnly = Field<UnityEngine.UI.Toggle>(picker, "ProWorkspacesOnly");
            proOnly.isOn = false;
            // Changing the toggle's value alone does not reload the picker; OnToggleChange must be
            // called with it.
            picker.OnToggleChange(proOnly);
            // The third dropdown lists the workspace's projects, and the spinner must be gone
            // before a project is picked.
            Host.Run(() => Field<TMP_Dropdown>(picker, "Dropdown2").options.Single().text == "House" && !AppHost.Shown(picker, "Spinner"));
            picker.OnNodeSelected();
            var tasks = Popup<TaskTracker.TaskTracker_TaskPopup>();
            // The task popup shows the picked node's type, title and id in one label.
            Host.Run(() => Field<TextMeshProUGUI>(tasks, "SelectedNode").text == $"Selected Node: (Project) House - {project}");
            tasks.PopupHide();
        }

        /// <summary>
        /// Passing true includes inactive cards, so hidden cards are found too; Single throws if no
        /// card or more than one card has the title.
        /// </summary>
        static bool Shown(string card) => Object.FindObjectsOfType<BaseCard>(true).Single(c => c.Node?.Title == card).gameObject.activeSelf;

        string NewProject(string name)
        {
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "CreateProject_Project");
            var popup = Popup<PopupCreateProject_Project>();
            popup.SetProjectName(Input(name));
            popup.CreateProjectButton();
            // The id comes from the card, which appears once the server has created the project.
            var id = Card<ProjectCard>(name).Node.UuId;
            // Waiting for the popup to be destroyed keeps later lookups from finding this
            // instance.
            Host.Run(() => Object.FindObjectOfType<PopupCreateProject_Project>() == null);
            return id;
        }

        string NewFolder(string name)
        {
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "NewFolder");
            var popup = Popup<PopupNewFolder>();
            popup.SetFolderName(Input(name));
            popup.CreateFolder();
            var id = Card<FolderCard>(name).Node.UuId;
            // As in NewProject, the popup must be gone before the next lookup.
            Host.Run(() => Object.FindObjectOfType<PopupNewFolder>() == null);
            return id;
        }

        static T Card<T>(string title) where T : BaseCard
        {
            T card = null;
            // Cards appear after server replies, so the lookup is polled; cards without a node are
            // skipped.
            Host.Run(() => (card = Object.FindObjectsOfType<T>().FirstOrDefault(c => c.Node?.Title == title)) != null);
            return card;
        }
    }

    /// <summary>
    /// Extension helpers for the tests above.
    /// </summary>
    static class Ext
    {
        /// <summary>
        /// Runs the action on the value and returns the same value, so it can be set up inside one
        /// expression.
        /// </summary>
        public static T Also<T>(this T t, System.Action<T> a) { a(t); return t; }
    }
}
