using System.Linq;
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
        readonly AppHost m_App;

        public NavigatorTests(AppHost app) { m_App = app; }

        /// <summary>What the server holds, read with the app's own session.</summary>
        System.Text.Json.Nodes.JsonNode Server(string path) =>
            m_App.Get(path, Cookie(m_App.Requests().Last(r => r["headers"]["Cookie"] != null)).Split(';')[0].Substring("accessToken=".Length));

        static TMP_InputField Input(string text) => new GameObject("Input").AddComponent<TMP_InputField>().Also(i => i.text = text);

        [Fact]
        public void ANewFolderIsCreatedOnTheServerAndShownAsACard()
        {
            m_App.SignedIn();
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "NewFolder");
            var popup = Popup<PopupNewFolder>();
            popup.SetFolderName(Input("Plans"));
            popup.CreateFolder();
            FolderCard card = null;
            Host.Run(() => (card = Object.FindObjectsOfType<FolderCard>().FirstOrDefault(c => c.Node?.Title == "Plans")) != null);
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            Assert.Contains(m_App.Requests("POST", $"/workspaces/{workspace}/folders"), r => ((string)r["body"]).Contains("Plans"));
        }

        [Fact]
        public void ANewProjectAndAFloorInsideItAreCreatedOnTheServer()
        {
            m_App.SignedIn();
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "CreateProject_Project");
            var popup = Popup<PopupCreateProject_Project>();
            popup.SetProjectName(Input("House"));
            popup.CreateProjectButton();
            ProjectCard card = null;
            Host.Run(() => (card = Object.FindObjectsOfType<ProjectCard>().FirstOrDefault(c => c.Node?.Title == "House")) != null);
            Host.Run(() => !PopupManager.IsPopupVisible("CreateProject_Project"));

            card.EditFloors();
            Host.Run(() => UserData.CurrentProjectNode?.UuId == card.Node.UuId && !PopupManager.IsPopupVisible("ProgressBar"));
            DraraVel.Context.BasicContext.SendMessage("ShowPopup", "", "", "NewFloor");
            var floor = Popup<PopupNewFloor>();
            floor.SetFloorName(Input("Ground"));
            floor.CreateEmptyFloorPlan();
            Host.Run(() => m_App.Requests("POST").Any(r => ((string)r["body"]).Contains("Ground")));
            var floors = Server($"/projects/{card.Node.UuId}/floors")["floors"].AsArray();
            Assert.Equal("Ground", (string)floors.Single()["name"]);
            Assert.Equal(new[] { "Residential", "NewBuild" }, new[] { card.Node.ProjectProperty.ToString(), card.Node.ProjectPurpose.ToString() });
        }
    }

    static class Ext
    {
        public static T Also<T>(this T t, System.Action<T> a) { a(t); return t; }
    }
}
