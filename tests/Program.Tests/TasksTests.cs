using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using FendaTo.Framework;
using IO.Ably;
using DraraVel.Eventing;
using DraraVel.Network;
using FendaTo.Library;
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

        (string id, string token) ServerLogIn(string email)
        {
            var server = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            return ((string)server["user_id"], (string)server["access_token"]);
        }

        /// <summary>A new account whose workspace the test made Pro (the app never does), logged in through PopupLogin.</summary>
        string SignedInPro(Action<string> before = null)
        {
            var email = m_App.NewAccount();
            var (id, token) = ServerLogIn(email);
            m_Token = token;
            var workspace = (string)m_App.Get($"/users/{id}/workspaces", token)["workspaces"][0]["id"];
            m_App.Post($"/test-admin/workspaces/{workspace}/pro");
            before?.Invoke(workspace);
            var subscribed = false;
            var messenger = new ODD_Messenger();
            messenger.AddMessageListener((f, p) => subscribed |= (string)p[0] == workspace, "NETChannelSubscribed");
            LogIn(email, Password);
            Host.Run(() => Loaded(email) && subscribed, 20);
            messenger.Destroy();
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

        static void Close(ChatPopup chat)
        {
            chat.OnClickClose();
            Host.Run(() => !PopupManager.IsPopupVisible("NavigatorChat"));
        }

        [Fact]
        public void AMessageSentInAProWorkspacesChatComesBackOverTheChannelAndIsArchived()
        {
            var workspace = SignedInPro();

            // Another member's device on the workspace's channel.
            var other = new AblyRealtime(new ClientOptions { Key = (string)m_App.Get("/realtime/key", m_Token)["ablyApiKey"], ClientId = "other" });
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            other.Channels.Get(workspace).Subscribe("wrappedchat", m => heard.Enqueue((string)m.Data));

            var chat = OpenChat(workspace);
            chat.OnInputUpdate(Type(chat, "MessageInput", ""));
            Assert.False(Field<UnityEngine.UI.Button>(chat, "ButtonSend").interactable);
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
            // Typing notices, then the message.
            Assert.Contains("Walls are up", heard.Last());
            other.Close();
            Close(chat);
        }
    
        [Fact]
        public void TheChatOpensWithItsArchiveAndShowsAnotherMembersLiveMessageWithoutArchivingIt()
        {
            // Another member of a project in the workspace, with a name, who wrote in the chat before.
            var (other, otherToken) = ServerLogIn(m_App.NewAccount());
            using (var http = new HttpClient())
            {
                var patch = new HttpRequestMessage(HttpMethod.Patch, $"{m_App.Url}/users/{other}") { Content = new StringContent("{\"given_name\":\"Bea\",\"family_name\":\"Ortiz\"}", Encoding.UTF8, "application/json") };
                patch.Headers.Add("Cookie", "accessToken=" + otherToken);
                http.Send(patch);
            }
            string Archive(string workspace, string text) => JsonConvert.SerializeObject(new CAPIChatArchive { id = Guid.NewGuid().ToString(), channel = workspace,
                message = JsonConvert.SerializeObject(new MessagePayloadEntity { id = Guid.NewGuid().ToString(), userId = other, message = text, timeStamp = "2026-03-05T08:48:00+00:00" }) });
            var workspace = SignedInPro(ws =>
            {
                var project = (string)m_App.Post($"/workspaces/{ws}/projects", $"{{\"name\":\"Office\",\"workspaceId\":\"{ws}\"}}", m_Token)["projects"][0]["id"];
                m_App.Post("/role-assignments", $"{{\"nodeId\":\"{project}\",\"roleId\":\"e049a3c8-de1c-50dd-9d4f-b33117cd5d68\",\"userId\":\"{other}\"}}", m_Token);
                var archived = JsonConvert.DeserializeObject<CAPIChatArchive>(Archive(ws, "Plan is uploaded"));
                m_App.Post("/chat/messages", JsonConvert.SerializeObject(new { archived.channel, message = UnityWebRequest.EscapeURL(archived.message) }), otherToken);
            });

            var chat = OpenChat(workspace);
            var content = Field<Transform>(chat, "MessageContent");
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 1);
            var first = content.GetComponentInChildren<ChatMessage>();
            Assert.Equal(("Plan is uploaded", "Bea Ortiz"), (Field<TextMeshProUGUI>(first, "Message").text, Field<TextMeshProUGUI>(first, "TMP_UserName").text));

            var device = new AblyRealtime(new ClientOptions { Key = (string)m_App.Get("/realtime/key", otherToken)["ablyApiKey"], ClientId = other });
            device.Channels.Get(workspace).PublishAsync("wrappedchat", Archive(workspace, "Doors next"));
            Host.Run(() => content.GetComponentsInChildren<ChatMessage>().Length == 2);
            Assert.Equal("Doors next", Field<TextMeshProUGUI>(content.GetComponentsInChildren<ChatMessage>()[1], "Message").text);
            for (int i = 0; i < 10; i++) EngineLoop.Step();
            Assert.Single(m_App.Get($"/chat/{workspace}/messages/0/10", m_Token).AsArray());
            device.Close();
            Close(chat);
        }
    
        [Fact]
        public void APersonalWorkspaceGetsNoRealtimeConnectionNorChatChannel()
        {
            m_App.ClearRequests();
            m_App.SignedIn();
            Assert.Empty(m_App.Requests("GET", "/realtime/key"));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ChatChannelSubscriber>());
        }
    }
}
