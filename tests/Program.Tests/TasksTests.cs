using System.Linq;
using FendaTo.Framework;
using IO.Ably;
using DraraVel.Network;
using Newtonsoft.Json;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The realtime connection and the project chat from the navigator, through the app's own handlers against the
    /// local server and the realtime stand-in.
    /// </summary>
    public class ChatTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;
        string m_Token;

        public ChatTests(AppHost app) { m_App = app; }

        /// <summary>A new account whose workspace the test made Pro (the app never does), logged in through PopupLogin.</summary>
        string SignedInPro()
        {
            var email = m_App.NewAccount();
            var server = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            var token = m_Token = (string)server["access_token"];
            var workspace = (string)m_App.Get($"/users/{server["user_id"]}/workspaces", token)["workspaces"][0]["id"];
            m_App.Post($"/test-admin/workspaces/{workspace}/pro");
            LogIn(email, Password);
            Host.Run(() => Loaded(email), 20);
            return workspace;
        }

        /// <summary>The chat of the workspace's crumb, from its dropdown.</summary>
        static ChatPopup OpenChat(string workspace)
        {
            var crumb = NavUI.Instance.GetComponentsInChildren<NavUIButton>().Single(b => b.Node.UuId == workspace);
            crumb.DropDownToggle();
            EngineLoop.Step();
            crumb.ChatClick();
            return Popup<ChatPopup>();
        }

        [Fact]
        public void AMessageSentInAProWorkspacesChatComesBackOverTheChannelAndIsArchived()
        {
            var workspace = SignedInPro();
            Host.Run(() => Object.FindObjectsOfType<ChatChannelSubscriber>().Any(s => s.name.EndsWith(workspace)));

            // Another member's device on the workspace's channel.
            var other = new AblyRealtime(new ClientOptions { Key = (string)m_App.Get("/realtime/key", m_Token)["ablyApiKey"], ClientId = "other" });
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            other.Channels.Get(workspace).Subscribe("wrappedchat", m => heard.Enqueue((string)m.Data));

            var chat = OpenChat(workspace);
            chat.OnInputUpdate(Type(chat, "MessageInput", "Walls are up"));
            Assert.True(Field<UnityEngine.UI.Button>(chat, "ButtonSend").interactable);
            chat.OnClickSend();

            var content = Field<Transform>(chat, "MessageContent");
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 1);
            Assert.Equal("Walls are up", Field<TextMeshProUGUI>(content.GetComponentInChildren<ChatMessage>(), "Message").text);
            Assert.Equal("", Field<TMP_InputField>(chat, "MessageInput").text);
            Host.Run(() => m_App.Get($"/chat/{workspace}/messages/0/10", m_Token).AsArray().Count == 1);
            var archived = JsonConvert.DeserializeObject<MessagePayloadEntity>(UnityWebRequest.UnEscapeURL((string)m_App.Get($"/chat/{workspace}/messages/0/10", m_Token)[0]["message"]));
            Assert.Equal(("Walls are up", UserData.User.id), (archived.message, archived.userId));
            Assert.Contains("Walls are up", Assert.Single(heard));
            other.Close();
        }
    }
}
