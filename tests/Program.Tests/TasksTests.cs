/*
 * End-to-end xUnit tests that drive the app's own popups and handlers against a local server,
 * checking both what the UI shows and what the server stores. Accounts, names, roles, Pro
 * workspaces and tasks are set up directly through the shared AppHost fixture's HTTP helpers, and
 * only then does the app log in or reopen a floor. The steps the app runs on its own, such as
 * loading, subscribing, closing and syncing, are awaited by polling with Host.Run, with
 * EngineLoop.Step for single frames. Each test closes its popups and exits the editor at the end,
 * so later tests in the same fixture start from the navigator.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Bubbles;
using Bubbles_ME;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Network;
using FendaTo.Framework;
using FendaTo.Library;
using IO.Ably;
using Newtonsoft.Json;
using RestIntegration;
using RestService;
using TaskTracker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// Working together from the navigator: the realtime connection, the chat and the people of a node, through the app's
    /// own handlers against the local server and the realtime stand-in.
    /// </summary>
    public class CollaborationTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture, so accounts and requests made
        /// by one test stay on the same server for the next.
        /// </summary>
        readonly AppHost m_App;
        /// <summary>
        /// Access token of the account SignedInPro creates; the realtime-key and archive requests
        /// of the chat tests use it. xUnit builds a new class instance for each test, so it never
        /// carries over between tests.
        /// </summary>
        string m_Token;

        /// <summary>
        /// xUnit passes in the single AppHost instance created for this class.
        /// </summary>
        public CollaborationTests(AppHost app) { m_App = app; }

        (string id, string token) ServerLogIn(string email)
        {
            // Logs in against the server directly, not through the app, so the token can prepare
            // data before the app itself logs in. The doubled braces are literal JSON braces
            // inside the interpolated string.
            var server = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            return ((string)server["user_id"], (string)server["access_token"]);
        }

        /// <summary>The user's name, as account setup stores it.</summary>
        internal static void Named(AppHost app, string id, string token, string first, string last)
        {
            // Sets given_name and family_name, the fields the chat and people rows later show as
            // "first last", for example "Bea Ortiz".
            app.Patch($"/users/{id}", $"{{\"given_name\":\"{first}\",\"family_name\":\"{last}\"}}", token);
        }

        /// <summary>
        /// A new account, named as account setup leaves it, whose workspace the test made Pro (the app never does), logged in
        /// through PopupLogin once the test's setup ran, with the workspace's chat channel subscribed.
        /// </summary>
        string SignedInPro(Action<string> before = null)
        {
            // The steps run in a fixed order: log in on the server, name the user, make the first
            // workspace Pro, run the caller's setup, and only then log the app in. The app
            // therefore loads a Pro workspace that already holds whatever the setup added.
            var email = m_App.NewAccount();
            var (id, token) = ServerLogIn(email);
            m_Token = token;
            Named(m_App, id, token, "Ada", "Lovelace");
            // The new account's first listed workspace is the one the app opens after login, and
            // its id is also the chat channel's name.
            var workspace = (string)m_App.Get($"/users/{id}/workspaces", token)["workspaces"][0]["id"];
            m_App.Post($"/test-admin/workspaces/{workspace}/pro");
            before?.Invoke(workspace);
            LogInSubscribed(email, workspace);
            return workspace;
        }

        /// <summary>Logs in through PopupLogin, takes the step that opens the channel if any, and waits until it is subscribed.</summary>
        static void LogInSubscribed(string email, string channel, Action open = null)
        {
            // The listener is registered before LogIn, so a subscription that arrives during login
            // is not missed.
            var subscribed = false;
            var messenger = new ODD_Messenger();
            // The flag is OR-ed, so it stays true once the wanted channel is seen, even if other
            // channels report later. The first message parameter is compared with the channel
            // name.
            messenger.AddMessageListener((f, p) => subscribed |= (string)p[0] == channel, "NETChannelSubscribed");
            LogIn(email, Password);
            // The open step waits for the load first, because it acts on the navigator, which only
            // exists after login.
            if (open != null) { Host.Run(() => Loaded(email), 20); open(); }
            // Waits for both the load and the subscription, whichever comes last; a channel that
            // is never subscribed ends the wait without success.
            Host.Run(() => Loaded(email) && subscribed, 20);
            messenger.Destroy();
        }

        /// <summary>The chat of the workspace's crumb, from its dropdown.</summary>
        static ChatPopup OpenChat(string workspace)
        {
            // Single throws unless exactly one navigator crumb belongs to the workspace.
            var crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().Single(b => b.Node.UuId == workspace);
            crumb.DropDownToggle();
            // One engine step passes between opening the dropdown and clicking Chat, so the
            // dropdown's frame update has run before its button is used.
            EngineLoop.Step();
            crumb.ChatClick();
            return Popup<ChatPopup>();
        }

        /// <summary>
        /// Closes the chat and waits until the popup named "NavigatorChat" is gone, so the next
        /// test does not find a leftover chat.
        /// </summary>
        static void Close(ChatPopup chat)
        {
            chat.OnClickClose();
            Host.Run(() => !PopupManager.IsPopupVisible("NavigatorChat"));
        }

        /// <summary>
        /// A second realtime client listens on the workspace channel, the user sends through the
        /// chat popup, and the test checks the local row, the cleared input, the server archive and
        /// what the other client received.
        /// </summary>
        [Fact]
        public void AMessageSentInAProWorkspacesChatComesBackOverTheChannelAndIsArchived()
        {
            var workspace = SignedInPro();

            // Another member's device on the workspace's channel.
            var other = new AblyRealtime(new ClientOptions { Key = (string)m_App.Get("/realtime/key", m_Token)["ablyApiKey"], ClientId = "other" });
            // A concurrent queue is used because the realtime client's callbacks can run off the
            // test's thread.
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The channel carries the workspace id as its name, and chat travels under the event
            // name "wrappedchat".
            other.Channels.Get(workspace).Subscribe("wrappedchat", m => heard.Enqueue((string)m.Data));

            var chat = OpenChat(workspace);
            // With empty input the Send button stays disabled; any text enables it.
            chat.OnInputUpdate(Type(chat, "MessageInput", ""));
            Assert.False(Field<UnityEngine.UI.Button>(chat, "ButtonSend").interactable);
            chat.OnInputUpdate(Type(chat, "MessageInput", "Walls are up"));
            Assert.True(Field<UnityEngine.UI.Button>(chat, "ButtonSend").interactable);
            chat.OnClickSend();

            var content = Field<Transform>(chat, "MessageContent");
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 1);
            Assert.Equal("Walls are up", Field<TextMeshProUGUI>(content.GetComponentInChildren<ChatMessage>(), "Message").text);
            Assert.Equal("", Field<TMP_InputField>(chat, "MessageInput").text);
            // Archiving happens after the send, so the server is polled until the archive holds
            // one entry.
            Host.Run(() => m_App.Get($"/chat/{workspace}/messages/0/10", m_Token).AsArray().Count == 1);
            // The archived text is URL-escaped JSON; it is unescaped and then deserialized into
            // the message payload, whose author must be the logged-in user.
            var archived = JsonConvert.DeserializeObject<MessagePayloadEntity>(UnityWebRequest.UnEscapeURL((string)m_App.Get($"/chat/{workspace}/messages/0/10", m_Token)[0]["message"]));
            Assert.Equal(("Walls are up", UserData.User.id), (archived.message, archived.userId));
            // Typing notices, then the message.
            Assert.Contains("Walls are up", heard.Last());
            // The extra client is closed before the popup so no late message arrives while the
            // chat closes.
            other.Close();
            Close(chat);
        }

        /// <summary>
        /// A second member is given a role on a new project and writes one archived message before
        /// the app logs in. The chat opens from the project card, and a live message published over
        /// the realtime channel must appear without being archived again.
        /// </summary>
        [Fact]
        public void AProjectsChatOpensFromItsCardWithItsArchiveAndShowsAMembersLiveMessageWithoutArchivingIt()
        {
            // Another member of a project in the workspace, with a name, who wrote in the project's chat before.
            var (other, otherToken) = ServerLogIn(m_App.NewAccount());
            // Naming the member is what makes the archived row show "Bea Ortiz" instead of an
            // empty name.
            Named(m_App, other, otherToken, "Bea", "Ortiz");
            // Assigned inside the setup below; Archive captures it, so Archive must only run after
            // the project exists, which both of its calls do.
            string project = null;
            // Builds an archive record whose message field is itself serialized JSON, so the
            // payload ends up encoded twice, once inside the other.
            string Archive(string text) => JsonConvert.SerializeObject(new CAPIChatArchive { id = Guid.NewGuid().ToString(), channel = project,
                message = JsonConvert.SerializeObject(new MessagePayloadEntity { id = Guid.NewGuid().ToString(), userId = other, message = text, timeStamp = "2026-03-05T08:48:00+00:00" }) });
            // Runs after the workspace is Pro but before the app logs in, so the project, role and
            // archived message are already there when the app loads.
            var workspace = SignedInPro(ws =>
            {
                project = (string)m_App.Post($"/workspaces/{ws}/projects", $"{{\"name\":\"Office\",\"workspaceId\":\"{ws}\"}}", m_Token)["projects"][0]["id"];
                m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{other}\"}}", m_Token);
                // The record is parsed back to reuse its channel and inner message. The message is
                // URL-escaped as the archive stores it and posted with the member's token, so the
                // archive credits the member.
                var archived = JsonConvert.DeserializeObject<CAPIChatArchive>(Archive("Plan is uploaded"));
                m_App.Post("/chat/messages", JsonConvert.SerializeObject(new { archived.channel, message = UnityWebRequest.EscapeURL(archived.message) }), otherToken);
            });

            // The project card's chat button.
            ProjectCard card = null;
            // Cards appear only after the workspace loads, so the search is repeated until the
            // project's card exists. Node?. skips cards that have no node.
            Host.Run(() => (card = UnityEngine.Object.FindObjectsOfType<ProjectCard>().FirstOrDefault(c => c.Node?.UuId == project)) != null);
            card.OnClickChat();
            var chat = Popup<ChatPopup>();
            var content = Field<Transform>(chat, "MessageContent");
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 1);
            var first = content.GetComponentInChildren<ChatMessage>();
            Assert.Equal(("Plan is uploaded", "Bea Ortiz"), (Field<TextMeshProUGUI>(first, "Message").text, Field<TextMeshProUGUI>(first, "TMP_UserName").text));

            // The member's device posts on the workspace's channel, for this project, while the user is typing.
            chat.OnInputUpdate(Type(chat, "MessageInput", "Windows are"));
            // The device connects with the member's own key and client id, as the member's app
            // would.
            var device = new AblyRealtime(new ClientOptions { Key = (string)m_App.Get("/realtime/key", otherToken)["ablyApiKey"], ClientId = other });
            // The publish is not awaited; the row count below is polled instead.
            device.Channels.Get(workspace).PublishAsync("wrappedchat", Archive("Doors next"));
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 2);
            Assert.Equal("Doors next", Field<TextMeshProUGUI>(content.GetComponentsInChildren<ChatMessage>()[1], "Message").text);
            // An incoming message must not clear what the user is typing.
            Assert.Equal("Windows are", Field<TMP_InputField>(chat, "MessageInput").text);
            // Ten frames give any write to the archive a chance to happen before the archive is
            // checked.
            for (int i = 0; i < 10; i++) EngineLoop.Step();
            // Only the message stored before login is in the archive; the live one was shown but
            // not archived.
            Assert.Single(m_App.Get($"/chat/{project}/messages/0/10", m_Token).AsArray());
            device.Close();
            Close(chat);
        }

        /// <summary>
        /// Two named accounts. The first logs into the app, opens its workspace's people list, and
        /// invites the second by email. The test checks the list and the role the server gives the
        /// new member.
        /// </summary>
        [Fact]
        public void AColleagueInvitedByEmailFromThePeopleListIsAMemberOnTheServerAndInTheList()
        {
            var email = m_App.NewAccount();
            var (id, token) = ServerLogIn(email);
            Named(m_App, id, token, "Ada", "Lovelace");
            var colleague = m_App.NewAccount();
            var (colleagueId, colleagueToken) = ServerLogIn(colleague);
            Named(m_App, colleagueId, colleagueToken, "Bea", "Ortiz");
            LogIn(email, Password);
            Host.Run(() => Loaded(email), 20);
            // The workspace the app opened after login is the one whose people are managed.
            var workspace = UserData.CurrentWorkspaceNode.UuId;

            var crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().Single(b => b.Node.UuId == workspace);
            crumb.DropDownToggle();
            EngineLoop.Step();
            crumb.PeopleClick();
            var people = Popup<ManagePeople>();
            var rows = Field<Transform>(people, "PersonParent");
            string[] Names() => rows.GetComponentsInChildren<Member>().Select(m => Field<TextMeshProUGUI>(m, "nameField").text).ToArray();
            // The list starts with the current user alone, marked "(you)".
            Host.Run(() => Names().SequenceEqual(new[] { "Ada Lovelace (you)" }));

            people.OpenInviteViaEmail();
            var invite = Popup<InviteViaEmail>();
            // The return value of Type is not used here; CheckIfButtonActivated reads the input
            // itself.
            Type(invite, "input", "bea@");
            invite.CheckIfButtonActivated();
            // An incomplete address such as "bea@" leaves the invite button disabled.
            Assert.False(Field<UnityEngine.UI.Button>(invite, "button").interactable);
            Type(invite, "input", colleague);
            invite.CheckIfButtonActivated();
            Assert.True(Field<UnityEngine.UI.Button>(invite, "button").interactable);
            invite.Send();

            // The list reloads after the invite, so the second row is awaited before the name is
            // read.
            Host.Run(() => Names().Length == 2);
            Assert.Equal("Bea Ortiz", Names()[1]);
            // Single requires exactly one member with the invited email in the server's member
            // list.
            var member = m_App.Get($"/nodes/{workspace}/members", token)["nodeMembers"]["members"].AsArray().Single(m => (string)m["EmailAddress"] == colleague);
            // The invited member gets the workspace Editor role, looked up by name through
            // RoleData.
            Assert.Equal(RoleData.GetRoleIdByName("Workspace", RoleData.eRoleLevel.Editor), (string)member["RoleID"]);
            people.Close();
        }

        /// <summary>
        /// The owner's Pro workspace and project exist only on the server. The member has a role on
        /// the project alone, so their own workspace is personal and the chat subscription comes
        /// through the shared-with-me view.
        /// </summary>
        [Fact]
        public void AProjectSharedFromAProWorkspaceConnectsTheMemberToThatWorkspacesChatChannel()
        {
            var (owner, ownerToken) = ServerLogIn(m_App.NewAccount());
            var workspace = (string)m_App.Get($"/users/{owner}/workspaces", ownerToken)["workspaces"][0]["id"];
            m_App.Post($"/test-admin/workspaces/{workspace}/pro");
            var project = (string)m_App.Post($"/workspaces/{workspace}/projects", $"{{\"name\":\"Office\",\"workspaceId\":\"{workspace}\"}}", ownerToken)["projects"][0]["id"];
            var email = m_App.NewAccount();
            // The member's server login is used only for their id; the app logs in again with the
            // same email below.
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{ServerLogIn(email).id}\"}}", ownerToken);

            // The member's own workspace is personal: the navigator's shared-with-me view, once opened, connects and subscribes.
            LogInSubscribed(email, workspace, () => BasicContext.SendMessage("SharedWithMeButtonClicked"));
            // Exactly one subscriber exists, named after the project and the owner's workspace id.
            Assert.Equal("Project Office - Workspace Id " + workspace, UnityEngine.Object.FindObjectsOfType<ChatChannelSubscriber>().Single().name);
            // Closes the view so the next test starts from the navigator.
            BasicContext.SendMessageImmediate("CloseShareWithMeView", false);
        }

        [Fact]
        public void APersonalWorkspaceGetsNoRealtimeConnectionNorChatChannel()
        {
            // Cleared first, so the request list below holds only what this sign-in sends.
            m_App.ClearRequests();
            // A personal workspace must request no realtime key and create no chat subscriber.
            m_App.SignedIn();
            Assert.Empty(m_App.Requests("GET", "/realtime/key"));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ChatChannelSubscriber>());
        }
    }

    /// <summary>
    /// The task tracker of a floor open in the editor: tasks created, edited and deleted through its popups, their lists and
    /// filters, against the local server.
    /// </summary>
    public class TasksTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// Shared with every test in the class, as in the collaboration tests.
        /// </summary>
        readonly AppHost m_App;

        public TasksTests(AppHost app) { m_App = app; }

        /// <summary>
        /// Takes the cookie of the app's most recent GET of the current user and drops the
        /// "accessToken=" prefix by length. This needs the app to have made that request at least
        /// once, and the prefix is not checked.
        /// </summary>
        string Token => Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);

        /// <summary>
        /// A floor open in the editor, its owner named as account setup names a user, and a named colleague invited to it;
        /// the colleague's id.
        /// </summary>
        string FloorWithColleague()
        {
            // Opens a new floor in the editor; the floor's owner is the logged-in user.
            var floor = EditorTests.OpenNewFloor(m_App);
            // Naming the owner lets the assignee lists show a name for the owner as well.
            CollaborationTests.Named(m_App, UserData.User.id, Token, "Ada", "Lovelace");
            // Logs in a new account on the server only, to get the colleague's id and token.
            var server = m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}");
            string colleague = (string)server["user_id"];
            CollaborationTests.Named(m_App, colleague, (string)server["access_token"], "Bea", "Ortiz");
            // Gives the colleague a role on the floor itself, using the current user's token.
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{floor.UuId}\",\"roleId\":\"9edd3958-a89d-5eac-aa7f-fb440bebc557\",\"userId\":\"{colleague}\"}}", Token);
            return colleague;
        }

        /// <summary>The editor's exit, once its last sync has run (a login waits for none).</summary>
        static void ExitFloor()
        {
            // Waits for the editor to be inactive, the floor manager to be gone and the sync icon
            // to be hidden, so pending writes are done before the next test.
            FloorManager.Instance.ButtonExit();
            Host.Run(() => !BubblesAppManager.IsMEActive && FloorManager.Instance == null && !Shown(DesignWithBubblesService.Instance, "BatchSyncIcon"));
        }

        /// <summary>The editor's Tasks button: the floor's task list.</summary>
        static TaskTracker_TaskPopup OpenTasks()
        {
            // Goes through the editor UI manager's handler, as the Tasks button does.
            UnityEngine.Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().OnTasksTracker();
            return Popup<TaskTracker_TaskPopup>();
        }

        /// <summary>
        /// Waits for the edit popup and for its first assignee list to be filled, since choosing an
        /// assignee needs the floor's members to be loaded.
        /// </summary>
        static TaskTracker_EditTaskPopup EditPopup()
        {
            var edit = Popup<TaskTracker_EditTaskPopup>();
            // Once the floor's members are in the assignee lists.
            Host.Run(() => Field<TMP_Dropdown>(edit, "DropdownAssignment0").options.Count > 0);
            return edit;
        }

        /// <summary>A task of the floor, assigned to the colleague, stored on the server as another device would.</summary>
        void StoredTask(NodeModel floor, string colleague, string name, string priority, string due, string nodeId = null, string nodeType = "Floor") =>
            m_App.Post("/tasks", JsonConvert.SerializeObject(new TaskModelPost { id = Guid.NewGuid().ToString(), name = name, description = "", nodeId = nodeId ?? floor.UuId,
                nodeTypeId = RoleData.GetNodeTypeIdByName(nodeType), assigneeId = colleague, requesterId = UserData.User.id, statusId = TaskTrackerModel.TaskStatusLookUpByName("To Do").Item1,
                priorityId = TaskTrackerModel.TaskPriorityLookUpByName(priority).Item1, dueDate = due, createDate = "2026-03-01T00:00:00+00:00", categories = new() }), Token);

        /// <summary>A floor with a colleague and a smart icon placed from another device, opened again; the colleague and the icon.</summary>
        (string colleague, string icon) FloorWithIcon()
        {
            // The icon is posted by the current user through the workspace batch endpoint;
            // position and rotation are sent as encoded strings.
            var colleague = FloorWithColleague();
            var floor = UserData.CurrentFloorNode;
            var icon = Guid.NewGuid().ToString();
            m_App.Post($"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/batch", $"{{\"smartIcons\":[{{\"id\":\"{icon}\",\"name\":\"Misc_Bubble\",\"position\":\"AACAvwrXozwAAIBA\",\"rotation\":\"AAAAAAAAAAAAAAAAAACAPw==\",\"floorId\":\"{floor.UuId}\"}}]}}", Token);
            // Opened again, the floor comes with the icon and the colleague among its members.
            ExitFloor();
            // Reopening the floor after the exit loads the icon and the colleague's membership
            // from the server.
            DesignWithBubblesService.Instance.StandAloneOpenME(UserData.CurrentWorkspaceNode.UuId, floor.UuId);
            // Waits, with a longer limit, until the floor is loaded, its manager is ready and the
            // menu bar exists, which is what later steps need.
            Host.Run(() => FloorManager.FloorLoadedAndReady && FloorManager.Instance?.Ready == true && UnityEngine.Object.FindObjectOfType<Bubbles_ME.MenuBar>() != null, 30);
            return (colleague, icon);
        }

        /// <summary>
        /// Selects an option by its visible text and returns the dropdown, so it can be passed to
        /// the popup's change handler, which the tests call themselves.
        /// </summary>
        static TMP_Dropdown Choose(Component popup, string dropdown, string option)
        {
            var d = Field<TMP_Dropdown>(popup, dropdown);
            d.value = d.options.FindIndex(o => o.text == option);
            return d;
        }

        /// <summary>
        /// Creates a task through the floor's list and edit popup, then checks the stored fields on
        /// the server and the row the list shows.
        /// </summary>
        [Fact]
        public void ATaskMadeInTheFloorsTaskListIsStoredAndListed()
        {
            var colleague = FloorWithColleague();
            var floor = UserData.CurrentFloorNode;
            var list = OpenTasks();
            Host.Run(() => Shown(list, "Message"));
            // An empty floor shows the "No Tasks" message instead of rows.
            Assert.Equal("No Tasks", Field<TextMeshProUGUI>(list, "Message").text);

            list.OnCreateTaskPopup();
            var edit = EditPopup();
            // Create stays disabled until the form has a name.
            Assert.False(Field<UnityEngine.UI.Button>(edit, "ButtonCreateTaskRow/ButtonCreateTask").interactable);
            edit.OnNameChange(Type(edit, "inputName", "Mount the camera"));
            edit.OnDescriptionChange(Type(edit, "inputDescription", "Above the door"));
            edit.OnPriorityChange(Choose(edit, "Dropdown2", "High"));
            edit.OnCategoryChange(Choose(edit, "Dropdown1", "Electrical"));
            edit.OnAssignToChange(Choose(edit, "DropdownAssignment0", "Bea Ortiz"));
            // The chosen category appears in the category label.
            Assert.Equal("Electrical", Field<TextMeshProUGUI>(edit, "TMP_CategoryList").text);
            Assert.True(Field<UnityEngine.UI.Button>(edit, "ButtonCreateTaskRow/ButtonCreateTask").interactable);
            edit.OnCreateTask();
            Host.Run(() => !PopupManager.IsPopupVisible("TaskTracker_EditTask"));

            // Single requires exactly one task among the floor's descendants.
            var task = m_App.Get($"/tasks/by-floor/{floor.UuId}/descendants", Token)["tasks"].AsArray().Single();
            // The task is tied to the floor, assigned to the colleague and requested by the
            // current user.
            Assert.Equal(("Mount the camera", "Above the door", floor.UuId, colleague, UserData.User.id),
                ((string)task["name"], (string)task["description"], (string)task["nodeId"], (string)task["assigneeId"], (string)task["requesterId"]));
            // Priority and status ids are mapped back to names through the model lookups; a new
            // task starts as "To Do".
            Assert.Equal(("High", "To Do", "Electrical"), (TaskTrackerModel.TaskPriorityLookUpByKey((string)task["priorityId"])?.name,
                TaskTrackerModel.TaskStatusLookUpByKey((string)task["statusId"])?.name, (string)task["categories"][0]["name"]));

            // Refreshing the list explicitly loads the new task's row.
            list.OnGetFloorTasks();
            var content = Field<Transform>(list, "TaskContent");
            Host.Run(() => content.GetComponentsInChildren<TaskTrackerTask>().Length == 1);
            var row = content.GetComponentInChildren<TaskTrackerTask>();
            Assert.Equal(("Mount the camera", "To Do"), (Field<TextMeshProUGUI>(row, "TMP_TaskName").text, Field<TMP_Dropdown>(row, "DropdownStatus").captionText.text));
            // A High priority task shows the Priority1 marker on its row.
            Assert.True(Shown(row, "Priority1"));
            list.PopupHide();
            ExitFloor();
        }

        /// <summary>
        /// The assignee has no name. The task must still list and its edit popup must open with the
        /// stored name.
        /// </summary>
        [Fact]
        public void ATaskForAColleagueWithoutANameYetIsListedAndOpensForEditing()
        {
            var floor = EditorTests.OpenNewFloor(m_App);
            // A colleague who has signed up but not yet named themselves in the account setup.
            var colleague = (string)m_App.Post("/auth/login", $"{{\"email\":\"{m_App.NewAccount()}\",\"password\":\"{Password}\"}}")["user_id"];
            // Same floor role as in the other task tests, assigned with the owner's token.
            m_App.Post("/role-assignments", $"{{\"nodeId\":\"{floor.UuId}\",\"roleId\":\"9edd3958-a89d-5eac-aa7f-fb440bebc557\",\"userId\":\"{colleague}\"}}", Token);
            // Stored straight on the server, so the app only sees it after the floor is reopened.
            StoredTask(floor, colleague, "Paint", "Low", "2026-03-05T00:00:00+00:00");
            // Opened again, the floor comes with the colleague among its members.
            ExitFloor();
            DesignWithBubblesService.Instance.StandAloneOpenME(UserData.CurrentWorkspaceNode.UuId, floor.UuId);
            Host.Run(() => FloorManager.FloorLoadedAndReady && FloorManager.Instance?.Ready == true && UnityEngine.Object.FindObjectOfType<Bubbles_ME.MenuBar>() != null, 30);
            var list = OpenTasks();
            var content = Field<Transform>(list, "TaskContent");
            Host.Run(() => content.GetComponentsInChildren<TaskTrackerTask>().Length == 1);
            var row = content.GetComponentInChildren<TaskTrackerTask>();
            Assert.Equal("To Do", Field<TMP_Dropdown>(row, "DropdownStatus").captionText.text);

            // Clicking the row opens the edit popup, and EditPopup waits for the assignee list,
            // which includes the unnamed colleague.
            row.OnClick();
            var edit = EditPopup();
            Assert.Equal("Paint", Field<TMP_InputField>(edit, "inputName").text);
            // Both popups are hidden before exiting, so no popup outlives the editor.
            edit.PopupHide();
            list.PopupHide();
            ExitFloor();
        }

        /// <summary>
        /// One stored task goes through editing in the popup, a status change in its row, and a
        /// confirmed delete, with the server checked after each step.
        /// </summary>
        [Fact]
        public void ATaskIsEditedFromItsRowItsStatusChangedInTheRowAndDeleted()
        {
            var colleague = FloorWithColleague();
            var floor = UserData.CurrentFloorNode;
            // Maps a status name to its id through the first item of the model's lookup.
            string Id(string status) => TaskTrackerModel.TaskStatusLookUpByName(status).Item1;
            StoredTask(floor, colleague, "Paint", "Low", "2026-03-05T00:00:00+00:00");
            var list = OpenTasks();
            var content = Field<Transform>(list, "TaskContent");
            // Waits for the single row each time it is used, since the list shows the row again
            // after each change.
            TaskTrackerTask Row() { Host.Run(() => content.GetComponentsInChildren<TaskTrackerTask>().Length == 1); return content.GetComponentInChildren<TaskTrackerTask>(); }

            Row().OnClick();
            var edit = EditPopup();
            // The popup opens with the stored name, status and due date; the date label is in
            // month/day/year form.
            Assert.Equal(("Paint", "To Do", "03/05/2026"), (Field<TMP_InputField>(edit, "inputName").text, Field<TMP_Dropdown>(edit, "Dropdown0").captionText.text, Field<TextMeshProUGUI>(edit, "DueDateDropdown/Label").text));
            edit.OnNameChange(Type(edit, "inputName", "Paint the hall"));
            edit.OnStatusChange(Choose(edit, "Dropdown0", "In Progress"));
            edit.OnSaveTask();
            Host.Run(() => !PopupManager.IsPopupVisible("TaskTracker_EditTask"));
            var task = m_App.Get($"/tasks/by-floor/{floor.UuId}/descendants", Token)["tasks"][0];
            // Saving keeps the assignee while changing the name and status.
            Assert.Equal(("Paint the hall", Id("In Progress"), colleague), ((string)task["name"], (string)task["statusId"], (string)task["assigneeId"]));
            Host.Run(() => Field<TextMeshProUGUI>(Row(), "TMP_TaskName").text == "Paint the hall");

            var row = Row();
            // A status picked in the row's own dropdown is saved without opening the popup.
            row.OnStatusChange(Choose(row, "DropdownStatus", "Done"));
            Host.Run(() => (string)m_App.Get($"/tasks/by-floor/{floor.UuId}/descendants", Token)["tasks"][0]["statusId"] == Id("Done"));

            Row().OnClick();
            edit = EditPopup();
            edit.OnDeleteTask();
            // Delete first asks for confirmation; nothing is deleted until OnConfirmDeleteTask.
            Assert.True(Shown(edit, "DeleteTask"));
            edit.OnConfirmDeleteTask();
            // After the delete the popup closes and the list falls back to its empty message.
            Host.Run(() => !PopupManager.IsPopupVisible("TaskTracker_EditTask") && Shown(list, "Message"));
            Assert.Empty(m_App.Get($"/tasks/by-floor/{floor.UuId}/descendants", Token)["tasks"].AsArray());
            list.PopupHide();
            ExitFloor();
        }

        /// <summary>
        /// Creates a task from a smart icon's own popup and checks that it is stored against the
        /// icon and listed in the icon's tasks tab.
        /// </summary>
        [Fact]
        public void ATaskMadeInASmartIconsPopupIsStoredForTheIconAndListedThere()
        {
            var (colleague, icon) = FloorWithIcon();
            // Single requires exactly one controller whose synced node is the icon posted in
            // FloorWithIcon.
            var controller = UnityEngine.Object.FindObjectsOfType<BaseBubbleNodeController>().Single(c => c.NodeSyncComponent?.Node?.UuId == icon);
            controller.EditMarker();
            var bubble = Popup<PopupCreateBubble>();
            Field<Toggle>(bubble, "ToggleTasks").isOn = true;
            // The Tasks toggle is set first, then the sub menu is switched, so the icon's task
            // list is shown.
            bubble.SetSubMenu(4);
            var tasks = bubble.GetComponentInChildren<TaskTrackerTasks>();
            // The new-task button is enabled and the empty marker shown only once the icon's tasks
            // are loaded.
            Host.Run(() => Field<Button>(tasks, "ButtonNewTask").interactable && Shown(tasks, "NoTasks"));

            tasks.OnNewTask();
            var edit = EditPopup();
            edit.OnNameChange(Type(edit, "inputName", "Aim the camera"));
            edit.OnAssignToChange(Choose(edit, "DropdownAssignment0", "Bea Ortiz"));
            edit.OnCreateTask();
            Host.Run(() => !PopupManager.IsPopupVisible("TaskTracker_EditTask"));

            // Stored by node: the task belongs to the icon, with the node type id of SmartIcon.
            var task = m_App.Get($"/tasks/by-node/{icon}", Token)["tasks"].AsArray().Single();
            Assert.Equal(("Aim the camera", RoleData.GetNodeTypeIdByName("SmartIcon"), colleague), ((string)task["name"], (string)task["nodeTypeId"], (string)task["assigneeId"]));
            var content = Field<Transform>(tasks, "TaskContent");
            // The tab shows the new row and hides the empty marker.
            Host.Run(() => content.GetComponentsInChildren<TaskTrackerTask>().Length == 1 && !Shown(tasks, "NoTasks"));
            Assert.Equal("Aim the camera", Field<TextMeshProUGUI>(content.GetComponentInChildren<TaskTrackerTask>(), "TMP_TaskName").text);
            bubble.PopupHide();
            ExitFloor();
        }

        /// <summary>
        /// A high priority task on the icon, due far ahead, and a low priority floor task already
        /// past due. The filter popup must show each by its own criterion, show or hide the icon's
        /// marker to match, and save the choice per user.
        /// </summary>
        [Fact]
        public void TheTasksFilterShowsTheFloorsTasksByPriorityOrPastDueHighlightsTheirIconAndRemembersTheChoice()
        {
            var (colleague, icon) = FloorWithIcon();
            var floor = UserData.CurrentFloorNode;
            StoredTask(floor, colleague, "Wire the lights", "High", "2099-03-05T00:00:00+00:00", icon, "SmartIcon");
            StoredTask(floor, colleague, "Order chairs", "Low", "2020-03-05T00:00:00+00:00");

            // The toggle is switched on in code and then handed to the menu bar's handler, as a
            // click would.
            var tasks = Field<Toggle>(UnityEngine.Object.FindObjectOfType<Bubbles_ME.MenuBar>(), "ToggleTaskTrackerFilter");
            tasks.isOn = true;
            UnityEngine.Object.FindObjectOfType<Bubbles_ME.MenuBar>().OnToggleTasks(tasks);
            var filter = Popup<TasksFilterPopup>();
            var content = Field<Transform>(filter, "Content");
            // Names are sorted, so the check does not depend on row order.
            string[] Shown() => content.GetComponentsInChildren<TaskTrackerTask>().Select(t => Field<TextMeshProUGUI>(t, "TMP_TaskName").text).OrderBy(n => n).ToArray();
            Host.Run(() => Shown().Length == 2);

            Choose(filter, "Dropdown2", "High");
            // The handler takes the number of the dropdown that changed, matching the dropdown's
            // name.
            filter.OnDropdownChange(2);
            Host.Run(() => Shown().SequenceEqual(new[] { "Wire the lights" }));
            var marker = UnityEngine.Object.FindObjectsOfType<BubbleMarker>().Single(m => m.Node?.UuId == icon);
            // With only the icon's task shown, its marker stays visible.
            Host.Run(() => !marker.Hide);
            // Priority is set back to All before Past Due is chosen, so the two filters do not
            // combine.
            Choose(filter, "Dropdown2", "All");
            filter.OnDropdownChange(2);
            Choose(filter, "Dropdown1", "Past Due");
            filter.OnDropdownChange(1);
            // The past-due task belongs to the floor, so the icon's marker is hidden.
            Host.Run(() => Shown().SequenceEqual(new[] { "Order chairs" }) && marker.Hide);
            // The choice is kept for this user: the show toggle, then each dropdown's index.
            Assert.EndsWith(",0,1,0,0", PlayerPrefs.GetString(UserData.User.id + "_FendaTo_TaskFilter"));
            // The filter popup is left open; exiting the editor ends the test.
            ExitFloor();
        }
    }
}
