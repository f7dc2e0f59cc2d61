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
        readonly AppHost m_App;

        public ShellTests(AppHost app) { m_App = app; }

        /// <summary>The signed-in user as the server keeps it, read with a session of the test's own.</summary>
        JsonNode ServerUser()
        {
            var login = m_App.Post("/auth/login", $"{{\"email\":\"{UserData.User.email}\",\"password\":\"{Password}\"}}");
            return m_App.Get("/users/" + (string)login["user_id"], (string)login["access_token"]);
        }

        static T Show<T>(string popup) where T : Component
        {
            BasicContext.SendMessage("ShowPopup", popup);
            Host.Run(() => PopupManager.IsPopupVisible(popup));
            return Popup<T>();
        }

        [Fact]
        public void ANewUserSetsUpTheAccountWithAboutMeRolesAndFinishes()
        {
            m_App.SignedIn();
            var setup = Popup<CreateWorkspace>();
            Assert.True(PopupManager.IsPopupVisible("AccountSetup"));

            var other = setup.GetComponentInChildren<MultiToggleItem>();
            Assert.Equal("Other", other.ItemName);
            Field<Toggle>(other, "ToggleComponent").isOn = true;
            Type(other, "AdditoinalInputField", "Surveyor");
            Host.Run(() => (string)ServerUser()["attributesString"] is string a && a.Contains("Surveyor"));

            Type(setup, "FirstName", "Ada");
            Type(setup, "LastName", "Lovelace");
            setup.OnClick();
            Host.Run(() => !PopupManager.IsPopupVisible("AccountSetup") && (bool)ServerUser()["isInitialized"]);
            Assert.Equal(("Ada", "Lovelace"), ((string)ServerUser()["given_name"], (string)ServerUser()["family_name"]));
            Assert.Contains("Surveyor", UserData.GetUserRecord().attributesString);
        }
    }
}
