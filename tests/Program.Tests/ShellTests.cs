/*
 * Drives the signed-in shell through the running app. Each test signs in a fresh account on the
 * shared AppHost fixture, then opens a popup with the ShowPopup message or the popup's own
 * handler. It fills fields found by child name and polls with Host.Run until the popup state or
 * the server's copy of the user shows the effect. Server state is read with a login of the test's
 * own, so checks do not lean on the app's cached session. DefaultProductTests repeats the account
 * setup on a host whose build names a product key and checks which help follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Bubbles;
using DraraVel.Context;
using FendaTo.Framework;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The shell, the account, the settings and the diagnostics, from the start: each popup opened by its name or the
    /// app's own button handler, as the user would.
    /// </summary>
    public class ShellTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// One server and one started app, shared by every test in the class, so popups left open
        /// by one test would still be open in the next.
        /// </summary>
        readonly AppHost m_App;

        /// <summary>Each test starts with none of this area's popups open, as a fresh session would.</summary>
        public ShellTests(AppHost app)
        {
            m_App = app;
            // Every name is hidden whether it is open or not, so a popup left by an earlier test
            // can neither satisfy nor block a later visibility check; the engine step lets the
            // hides run before the test body starts.
            foreach (var popup in new[] { "AccountSetup", "AccountSettings", "DeleteMyAccount", "About", "ProgressBar", "NewFloor", "NewFolder", "CreateProject_Project", "MeFTUX" }) PopupManager.HidePopup(popup, true);
            EngineLoop.Step();
        }

        /// <summary>The signed-in user as the server keeps it, read with a session of the test's own.</summary>
        JsonNode ServerUser()
        {
            // A new login over the fixture's own HTTP client rather than the app's token; the
            // email and password go into the JSON unescaped, which the generated addresses and the
            // fixed password allow.
            var login = m_App.Post("/auth/login", $"{{\"email\":\"{UserData.User.email}\",\"password\":\"{Password}\"}}");
            // user_id and access_token from the login reply give the path and the cookie; each
            // call logs in afresh, so every ServerUser() inside a polling lambda costs two
            // requests.
            return m_App.Get("/users/" + (string)login["user_id"], (string)login["access_token"]);
        }

        /// <summary>
        /// Opens a popup the way the app's buttons do, waits until the manager reports it visible,
        /// then returns its T component through Popup&lt;T&gt;, which also lets one more frame run.
        /// </summary>
        static T Show<T>(string popup) where T : Component
        {
            BasicContext.SendMessage("ShowPopup", popup);
            Host.Run(() => PopupManager.IsPopupVisible(popup));
            return Popup<T>();
        }

        [Fact]
        public void ANewUserSetsUpTheAccountWithAboutMeRolesAndFinishes()
        {
            // A fresh account's first login ends on the AccountSetup popup, which the test finds
            // already open.
            m_App.SignedIn();
            var setup = Popup<CreateWorkspace>();
            Assert.True(PopupManager.IsPopupVisible("AccountSetup"));

            // The first MultiToggleItem under the setup popup must be the "Other" role; ticking it
            // and typing into its additional field is what the server's attributes are then polled
            // for.
            var other = setup.GetComponentInChildren<MultiToggleItem>();
            Assert.Equal("Other", other.ItemName);
            Field<Toggle>(other, "ToggleComponent").isOn = true;
            Type(other, "AdditoinalInputField", "Surveyor");
            // The pattern match guards the null the cast gives while attributesString is absent,
            // so the poll keeps going instead of throwing.
            Host.Run(() => (string)ServerUser()["attributesString"] is string a && a.Contains("Surveyor"));

            Type(setup, "FirstName", "Ada");
            Type(setup, "LastName", "Lovelace");
            // The wait accepts only both together: the popup closed and isInitialized true on the
            // server.
            setup.OnClick();
            Host.Run(() => !PopupManager.IsPopupVisible("AccountSetup") && (bool)ServerUser()["isInitialized"]);
            Assert.Equal(("Ada", "Lovelace"), ((string)ServerUser()["given_name"], (string)ServerUser()["family_name"]));
            // The app's local user record must carry the same role text as the server.
            Assert.Contains("Surveyor", UserData.GetUserRecord().attributesString);
        }

        [Fact]
        public void TheGlobalCreateMenuShowsForTheWorkspaceOwnerAndItsButtonsOpenTheirPopups()
        {
            // The frame and its plus image are taken before sign-in and polled after it, until the
            // image is active and the setup popup is up.
            var frame = UnityEngine.Object.FindObjectOfType<GlobalButtonFrame>();
            var plus = Field<Image>(frame, "GlobalFrame").gameObject;
            m_App.SignedIn();
            Host.Run(() => plus.activeSelf && PopupManager.IsPopupVisible("AccountSetup"));

            var asked = new List<string>();
            // Records every ShowPopup request: the name is the first payload item, or, with no
            // payload, the text after the first colon of the listener's first argument.
            BasicContext.AddMessageListener((f, p) => asked.Add(p != null && p.Length > 0 ? (string)p[0] : f.Split(':')[1]), "ShowPopup");
            // After the toggle, ShowButtons(Workspace) fills the frame with that node type's
            // buttons; clicking each must request exactly two popups, in child order.
            frame.ToggleButtonActive();
            frame.ShowButtons(NodeType.Workspace);
            foreach (var button in frame.GetComponentsInChildren<GlobalButton>()) button.GetComponent<Button>().onClick.Invoke();
            // The count is polled rather than read at once, so messages handled on later frames
            // are counted too.
            Host.Run(() => asked.Count == 2);
            Assert.Equal(new[] { "CreateProject_Project", "NewFolder" }, asked);

            // For a project node the first button found must request NewFloor; the list is never
            // cleared, so it grows to three.
            frame.ShowButtons(NodeType.Project);
            frame.GetComponentInChildren<GlobalButton>().GetComponent<Button>().onClick.Invoke();
            Host.Run(() => asked.Count == 3);
            Assert.Equal(new[] { "CreateProject_Project", "NewFolder", "NewFloor" }, asked);
        }

        /// <summary>The web page the app opened, signed in with the handover token the server gave the user.</summary>
        string Handover(string redirect)
        {
            // The last URL the app opened must start with the fixture's base URL and a handover
            // token and end with the redirect path and the local client environment.
            var url = Application.OpenedURLs.Last();
            Assert.StartsWith(m_App.Url + "/web-app?capi-redirect=handover&token=", url);
            Assert.EndsWith("&redirect=" + redirect + "&client-env=local", url);
            // Exactly one handover-token request for the current user may reach the server, so
            // fetching two tokens fails the check.
            Assert.Single(m_App.Requests("GET", $"/users/{UserData.User.id}/handover-token"));
            return url;
        }

        [Fact]
        public void AccountSettingsOpenTheWebSettingsWithAHandoverToken()
        {
            m_App.SignedIn();
            // The count is taken before the click, so the wait below reacts only to a newly opened
            // URL.
            var opened = Application.OpenedURLs.Count;
            Show<AccountSettings>("AccountSettings").ChangeSettingsButton();
            Host.Run(() => Application.OpenedURLs.Count > opened);
            Handover("/");
        }

        [Fact]
        public void ChangingThePasswordOpensTheWebPageAndTheAppLogsOut()
        {
            m_App.SignedIn();
            // Submitting must both open the web page and start a logout: the wait needs the
            // progress bar shown and the password popup gone.
            Show<PopupNewPassword>("AccountSettings_EditPassword").OnSubmit();
            Host.Run(() => PopupManager.IsPopupVisible("ProgressBar") && !PopupManager.IsPopupVisible("AccountSettings_EditPassword"));
            Handover("/account/password");
            // The progress bar's message names the logout in progress.
            Assert.Equal("Logging Out", DesignWithBubblesService.Instance.ProgressLoadingMesssge);
        }

        [Fact]
        public void DeletingTheAccountRemovesItOnTheServerAndLogsOut()
        {
            // The email is kept for the server login tried after the deletion.
            var email = m_App.SignedIn();
            Show<AccountSettings>("AccountSettings").DeleteMyAccountButton();
            var delete = Popup<DeleteMyAccountPopup>();
            // A fresh account's only workspace is the Personal one, which the delete popup names.
            Assert.Equal("Personal", Field<TextMeshProUGUI>(delete, "DeleteAccountWorkspacesText").text);
            Type(delete, "PasswordInput", Password);
            delete.DeleteAccountButton();
            Host.Run(() => AppHost.LoginShown);
            // The server answers a login for the deleted account with status 400 in its JSON body.
            Assert.Equal(400, (int)m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}")["status"]);
        }

        [Fact]
        public void AWrongPasswordKeepsTheAccountAndWarns()
        {
            m_App.SignedIn();
            Show<AccountSettings>("AccountSettings").DeleteMyAccountButton();
            var delete = Popup<DeleteMyAccountPopup>();
            Type(delete, "PasswordInput", "Wr0ng!password");
            delete.DeleteAccountButton();
            // A wrong password only makes the popup's WarningInvalidPassword child active: the
            // account stays on the server and the login popup never shows.
            Host.Run(() => Shown(delete, "WarningInvalidPassword"));
            Assert.Equal(UserData.User.email, (string)ServerUser()["email"]);
            Assert.False(AppHost.LoginShown);
        }

        [Fact]
        public void TheProfileIsSavedToTheServer()
        {
            m_App.SignedIn();
            var profile = Show<PopupProfileInfo>("AccountSettings_EditProfile");
            Type(profile, "FirstName" + "Field", "Grace");
            Type(profile, "LastNameField", "Hopper");
            // Typed in a display format, the number must reach the server as +1 followed by its
            // ten digits: (201) 555-0123 becomes +12015550123.
            Type(profile, "PhoneNumberField", "(201) 555-0123");
            profile.OnExitSave();
            // The wait ends only once the popup has closed and the server holds the new last name;
            // the first name and phone are checked after.
            Host.Run(() => !PopupManager.IsPopupVisible("AccountSettings_EditProfile") && (string)ServerUser()["family_name"] == "Hopper");
            Assert.Equal(("Grace", "+12015550123"), ((string)ServerUser()["given_name"], (string)ServerUser()["phone_number"]));
        }

        [Fact]
        public void TheLogRules_WithRecordingOnTheSessionsLogsAreWrittenUploadedOnRequestAndShownInTheLogPopup()
        {
            m_App.SignedIn();
            // A rule, not a job: recording is the log manager's inspector switch, off in the scene, and the upload's request comes
            // from this test (README).
            LogManager.Instance.Record = true;
            // Both switches are turned back off at the end of the test, since the log manager
            // lives on for the rest of the class.
            LogManager.Instance.SetDelegate(true);
            var profile = Show<PopupProfileInfo>("AccountSettings_EditProfile");
            Type(profile, "FirstNameField", "Edsger");
            Type(profile, "LastNameField", "Dijkstra");
            profile.OnExitSave();
            // The line the profile save logs; it is looked for in the uploaded bodies and then as
            // a row of the log popup.
            const string entry = "AccountSettings.Profile --> Update User Node";
            bool Uploaded() => m_App.Requests("POST", "/logs").Any(r => ((string)r["body"])?.Contains(entry) == true);
            // Uploads are asked for with POSTLOGS every 0.2 seconds of engine time for at most ten
            // seconds of wall clock, until a body holds the entry; the assertion after the loop
            // fails if none ever did.
            for (var until = DateTime.Now.AddSeconds(10); !Uploaded() && DateTime.Now < until;)
            {
                BasicContext.SendMessage("POSTLOGS", "", "", "Logs");
                EngineLoop.RunUntil(() => false, 0.2f);
            }
            Assert.True(Uploaded());
            // The last upload's body must also carry the device model, in exactly this JSON
            // spacing.
            Assert.Contains("\"DeviceModel\": \"" + SystemInfo.deviceModel + "\"", (string)m_App.Requests("POST", "/logs").Last()["body"]);

            // ToggleDebug opens the log popup; exactly one history entry may have " Logs_" in its
            // file name, and its rows must include the entry with its filter tag.
            BubblesAppManager.Instance.ToggleDebug();
            var log = Popup<PopupLog>();
            log.GetComponentsInChildren<HistoryButton>().Single(b => Field<TextMeshProUGUI>(b, "TMP_LogFlileName").text.Contains(" Logs_")).OnClick();
            var row = log.GetComponentsInChildren<ButtonLog>().Single(b => b.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "Event Detail: [[LOGFILTER]] " + entry));
            // Mailing a row opens a mailto URL with no recipient whose text carries the row,
            // escaped.
            row.OnMailClick();
            Assert.StartsWith("mailto:?subject=", Application.OpenedURLs.Last());
            Assert.Contains(Uri.EscapeDataString("Event Detail: [[LOGFILTER]] " + entry), Application.OpenedURLs.Last());
            // The assignment inside the call turns Record off and passes false to SetDelegate in
            // one step, restoring the scene's state; HidePopup() is then called so the log popup
            // does not stay up.
            LogManager.Instance.SetDelegate(LogManager.Instance.Record = false);
            PopupManager.HidePopup();
        }

        [Fact]
        public void ALostConnectionWaitsInItsPopupAndTheRetryCompletesTheRequest()
        {
            m_App.SignedIn();
            // The lost-connection popup is the service's own child, reached by name; its active
            // GameObject is how the test sees it.
            var lost = Field<RestIntegration.PopupLostConnection>(DesignWithBubblesService.Instance, "LostConnectionPopup");
            var opened = Application.OpenedURLs.Count;
            // The test-admin switch makes the server unavailable, so the handover request fails
            // with 503 and no URL is opened.
            m_App.Post("/test-admin/unavailable?on=true");
            Show<AccountSettings>("AccountSettings").ChangeSettingsButton();
            Host.Run(() => lost.gameObject.activeSelf);
            Assert.Equal("503", Field<TextMeshProUGUI>(lost, "ErrorCodeText").text);
            Assert.Equal(opened, Application.OpenedURLs.Count);

            m_App.Post("/test-admin/unavailable?on=false");
            // With the server back, RunRetryTask repeats the failed request: the popup closes and
            // the handover page opens at last.
            lost.RunRetryTask();
            Host.Run(() => !lost.gameObject.activeSelf && Application.OpenedURLs.Count > opened);
            Assert.Contains("capi-redirect=handover&token=", Application.OpenedURLs.Last());
        }

        [Fact]
        public void TheSettingsMenuOpensAboutWhichShowsTheBuildAndOpensTheLog()
        {
            var settings = Show<PopupSettings>("Settings");
            // A bare GameObject named like the About button is enough for ShowMenu to open About.
            settings.ShowMenu(new GameObject("UIButton - About"));
            Host.Run(() => PopupManager.IsPopupVisible("About"));
            var about = Popup<PopupAbout>();
            // Both labels come from the BuildData.json the fixture writes: Environment local, and
            // Version 3.2.1 shown in four parts as 3.2.1.0.
            Assert.Equal(("local", "3.2.1.0"), (Field<TextMeshProUGUI>(about, "Evironment").text, Field<TextMeshProUGUI>(about, "Version").text));
            Assert.True(Shown(about, "ButtonLogger"));
            about.ShowLogger();
            Host.Run(() => PopupManager.IsPopupVisible("Log"));
            // The log the about popup opened is closed first, then the about popup through its own
            // handler.
            PopupManager.HidePopup();
            about.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("About"));
        }

        [Fact]
        public void PrivacyAndTermsOpenTheSitesPages()
        {
            var terms = Show<PopupPrivacy>("AccountSettings_ReadTerms");
            terms.OpenPrivacyPolicyURL();
            // The page opens at once, so the last opened URL is checked without a wait.
            Assert.Equal(m_App.Url + "/privacy-policy/", Application.OpenedURLs.Last());
            terms.OpenTermsOfUseURL();
            Assert.Equal(m_App.Url + "/terms-conditions/", Application.OpenedURLs.Last());
            terms.PopupHide();
            Host.Run(() => !PopupManager.IsPopupVisible("AccountSettings_ReadTerms"));
        }

        [Fact]
        public void TheVersionLabelShowsTheBuildOutsideProductionAndTurnsRedOnAnError()
        {
            var app = BubblesAppManager.Instance;
            // The first version label; in the local environment it shows the version followed by
            // the environment in parentheses.
            var label = app.VersionNumbers[0];
            Assert.Equal("3.2.1.0 (local)", app.VersionNumberText.text);
            Assert.True(label.activeSelf);
            // ShowVersionNumber false hides the label and true shows it again; after
            // SetVersionNumberColor true the wait needs the label active and its text red.
            BasicContext.SendMessage("ShowVersionNumber", "", "", false);
            Host.Run(() => !label.activeSelf);
            BasicContext.SendMessage("ShowVersionNumber", "", "", true);
            BasicContext.SendMessage("SetVersionNumberColor", "", "", true);
            Host.Run(() => label.activeSelf && app.VersionNumberText.color == Color.red);
        }
    }

    /// <summary>The app of a build whose `ProductKey` setting names the default product.</summary>
    public class DefaultProductApp : AppHost
    {
        /// <summary>
        /// The build's default-product UUID followed by ":product.example", which the base
        /// constructor writes into BuildData.json as the ProductKey setting.
        /// </summary>
        public DefaultProductApp() : base(BuildData.ProductKey_DefaultUUID + ":product.example") { }
    }

    /// <summary>
    /// A class of its own, because the product key is written once when the fixture starts the app
    /// and cannot change within one AppHost.
    /// </summary>
    public class DefaultProductTests : IClassFixture<DefaultProductApp>
    {
        readonly AppHost m_App;

        public DefaultProductTests(DefaultProductApp app) => m_App = app;

        [Fact]
        public void TheDefaultProductShowsItsHelpAfterTheAccountSetupAndItsOwnEditorHelpOnTheFirstFloor()
        {
            m_App.SignedIn();
            var setup = Popup<CreateWorkspace>();
            Type(setup, "FirstName", "Ada");
            Type(setup, "LastName", "Lovelace");
            setup.OnClick();
            // With the default product, closing the setup must open the PreMeFTUX help; closing it
            // through the FTUX component's button must hide it.
            Host.Run(() => !PopupManager.IsPopupVisible("AccountSetup") && PopupManager.IsPopupVisible("PreMeFTUX"));
            Popup<FTUX>().CloseFTUXButton();
            Host.Run(() => !PopupManager.IsPopupVisible("PreMeFTUX"));

            // Its product has no index of its own in the server's list, so the first floor shows the other editor help.
            EditorTests.NewFloorPopup(m_App, "Ground floor").CreateEmptyFloorPlan();
            // Creating the floor and loading the editor get up to 30 seconds; MeFTUXCS3D must show
            // and MeFTUX must not.
            Host.Run(() => PopupManager.IsPopupVisible("MeFTUXCS3D"), 30);
            Assert.False(PopupManager.IsPopupVisible("MeFTUX"));
        }
    }
}
