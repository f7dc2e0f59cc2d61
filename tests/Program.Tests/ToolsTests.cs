using System;
using System.Linq;
using System.Text.Json.Nodes;
using Bubbles.UI.ME;
using Bubbles.UI.ME.Managers;
using Bubbles_ME;
using DraraVel.Context;
using FendaTo.Framework;
using RestIntegration;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>The floor editor's tools on an open floor: placing, selecting, moving, deleting, annotating, layers, measuring.</summary>
    public class ToolsTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;

        public ToolsTests(AppHost app) { m_App = app; }

        /// <summary>A new user's new floor, open in the editor.</summary>
        NodeModel OpenFloor()
        {
            var floor = EditorTests.OpenNewFloor(m_App);
            Token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            return floor;
        }

        /// <summary>The session's access token, as the app sent it after logging in.</summary>
        string Token;

        /// <summary>The floor's nodes on the server, of one kind (assets, smartIcons, ...).</summary>
        JsonObject[] OnServer(string kind) =>
            (m_App.Get($"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/floors/{UserData.CurrentFloorNode.UuId}/descendants", Token)[kind]?.AsArray() ?? new JsonArray())
                .Select(n => n.AsObject()).ToArray();

        /// <summary>A vector as the app stores it on the server: three floats, Base64.</summary>
        static Vector3 Vector(string base64)
        {
            var b = Convert.FromBase64String(base64);
            return new Vector3(BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4), BitConverter.ToSingle(b, 8));
        }

        /// <summary>What the touch manager sends on a release over the floor at a point: the ray down onto it.</summary>
        static void TapFloor(Vector3 at) =>
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "Floor", "TouchManager", new Ray(at + Vector3.up * 10, Vector3.down), at, false, Quaternion.identity, null);

        [Fact]
        public void AFurnishingToolAndATapOnTheFloorPlaceTheAssetOnTheServer()
        {
            OpenFloor();
            var furniture = ToolbarManager.Instance.CurrentRibbon.Items.Single(i => i.name.StartsWith("Furniture"));
            furniture.OnToggle();
            var chair = furniture.AssociatedSubRibbon.GetComponentInChildren<METoggleSubRibbon>(true);
            Host.Run(() => chair.isActiveAndEnabled);
            chair.OnToggle();
            Host.Run(() => FurnishingFactory.Instance.IsFactoryActive);

            TapFloor(new Vector3(2, 0, 3));

            JsonObject chairOnServer = null;
            Host.Run(() => (chairOnServer = OnServer("assets").FirstOrDefault(a => (string)a["prefabName"] == "Chair")) != null, 20);
            Assert.Equal(new Vector3(2, 0, 3), Vector((string)chairOnServer["position"]));
            Assert.False(FurnishingFactory.Instance.IsFactoryActive);
        }
    }
}
