using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using FendaTo.Library;
using Newtonsoft.Json;
using DraraVel.Eventing;
using DraraVel.Network;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChatPopup : MyMonoBehaviour
{
    [SerializeField] private Image ChatImage;
    [SerializeField] private TextMeshProUGUI TMP_ChatName;
    [SerializeField] private Scrollbar Scrollbar;
    [SerializeField] private Transform MessageContent;
    [SerializeField] private GameObject MessagePrefab;
    [SerializeField] private Button ButtonSend;
    [SerializeField] private TMP_InputField MessageInput;
    [SerializeField] private TextMeshProUGUI ActiveUser;

    // T E S T I N G 
    [SerializeField] private int HistoryMaxLimit;
    [SerializeField] private int HistoryStartIndex;
    [SerializeField] private int MinScrollMessageCount;
    [SerializeField] private int AddMessageCount;
    [SerializeField] private float ScrollbarTopValue;

    [Header("Testing")]
    [SerializeField] private bool DontSendCreatedMessage;
    [SerializeField] private bool ActivateSelf;
    [SerializeField] private float TopBound;
    [SerializeField] private float BottomBound;

    //P R I V A T E 
    private NodeModel Node;
    private UserEntity User;
    private bool ActivateAction;
    private string Channel;
    private Dictionary<string, string> ActiveUsers;

    private Dictionary<string, MessagePayloadEntity> ChatList;
    private ChatMessage PrevChat;
    private bool SkipScroll = false;
    private bool IsFetchingHistory = false;

    // I N I T 
    private void Start()
    {
        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(CreateChatMessage
            , "ChatMessageRecieved"
            , ""
            , "");

        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(DestroyOffBottom
            , "ChatDestoryOffBottom"
            , ""
            , "");

        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(CreateOnBottom
            , "ChatCreateOnBottom"
            , ""
            , "");

        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(DestroyOffTop
            , "ChatDestoryOffTop"
            , ""
            , "");

        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(CreateOnTop
            , "ChatCreateOnTop"
            , ""
            , "");

        ButtonSend.interactable = false;

        ChatList = new Dictionary<string, MessagePayloadEntity>();

        var payload = PopupManager.GetPopupParameters("NavigatorChat", true);
        if (payload != null)
        {
            Node = (NodeModel)payload[1];
            User = (UserEntity)payload[2];
            Channel = Node.workspaceId;

            if (TMP_ChatName != null)
            {
                TMP_ChatName.text = Node.Title;
                UpdateSprite();
            }

            // Clear Chat Notifcations if it is the child node
            ODD_EventManager.Instance.SendMessage("ClearMessageIndicator", Node.id);
        }

        GetChatHistory();
        ActiveUsers = new Dictionary<string, string>();
    }

    public void Update()
    {
        if (Input.GetKey(KeyCode.Return) && ButtonSend.interactable)
        {
            ButtonSend.Select();
            ButtonSend.onClick.Invoke();
            ButtonSend.interactable = false;
        }

        if (Input.GetKey(KeyCode.Escape))
        {
            OnClickClose();
        }
    }
    public void InitSmartIcon(NodeModel node, UserEntity user)
    {
        Node = node;
        User = user;
        Channel = UserData.CurrentProjectNode.workspaceId;

        if (TMP_ChatName != null)
        {
            TMP_ChatName.gameObject.SetActive(false);
        }
        if (ChatImage != null)
        {
            ChatImage.gameObject.SetActive(true);
        }
    }

    public async void PostChatToArchive(string channel, string chatArchive)
    {
        var result = await REST.PostChatHistoryById(channel, chatArchive);
        bool isSuccess = result.isSuccess;
    }

    public async void GetChatHistory()
    {
        if (Node == null || IsFetchingHistory)
        {
            return;
        }

        IsFetchingHistory = true;
        SimpleWebResult result;
        try
        {
            result = await REST.GetChatHistoryById(Node.UuId, HistoryStartIndex, HistoryMaxLimit);
        }
        finally
        {
            IsFetchingHistory = false;
        }

        if (result != null)
        {
            if (result.isSuccess)
            {
                List<CAPIChatArchive> archiveList = JsonConvert.DeserializeObject<List<CAPIChatArchive>>(result.Message);

                for (int i = 0; i < archiveList.Count; i++)
                {
                    var item = archiveList[i];

                    MessagePayloadEntity message = JsonConvert.DeserializeObject<MessagePayloadEntity>(UnityWebRequest.UnEscapeURL(item.message));
                    ChatList[item.id] = message;
                    CreateChatMessage(message, true);
                    HistoryStartIndex++;
                }
            }
        }
    }

    public async void UpdateSprite()
    {
        if (!string.IsNullOrEmpty(Node.ImageUUID))
        {
            Sprite sprite;
            sprite = await Node.GetImage();
            if (sprite == null)
                return;
#if DEVELOPMENT
            Debug.Log("&&&&&&&&&&&&&&&&& ProjectCard " + Node.ImageUUID + " - Texture Manager Reponse &&&&&&&&&&&&&&&&&&");
#endif
            ChatImage.sprite = sprite;
            ChatImage.gameObject.SetActive(true);

            AspectRatioHelper.SetAspectRatioHelper(ChatImage.gameObject);
        }
    }

    public void Subscribed(string filter, object[] p)
    {
        if (p != null)
        {
            var channel = ParseParam<string>(p, 0);
#if DEVELOPMENT
            Debug.Log("Channel [" + channel + "] Subscribed");
#endif
        }
    }

    // B U T T O N &  I N P U T 
    public void OnInputUpdate(TMP_InputField input)
    {
        ButtonSend.interactable = !string.IsNullOrEmpty(input.text);

        if (MessageInput.text.Length == 1 && !ActivateAction)
        {
            SendAction("ActivateUser");
            ActivateAction = true;
        }

        if (MessageInput.text.Length == 0)
        {
            SendAction("DeactivateUser");
            ActivateAction = false;
        }
    }

    // E V E N T   H A N D L E R //
    public void CreateChatMessage(string filter, object[] p)
    {
        if (p != null)
        {
            if (p.Length > 0)
            {
                var chatArchiveModel = ParseParam<CAPIChatArchive>(p, 0);
                string channel = chatArchiveModel.channel;

                if (channel == Node.UuId)
                {
                    MessagePayloadEntity message = ParseParam<MessagePayloadEntity>(p, 1);

                    if (message.action)
                    {
                        if (message.userId != User.id || ActivateSelf)
                        {
                            SetActiveUser(message.userId, message.message);
                        }
                    }
                    else
                    {
                        if (message.userId == User.id)
                        {
                            MessageInput.text = "";

                            ButtonSend.interactable = false;
                            ActivateAction = false;
                        }

                        if (!ChatList.ContainsKey(chatArchiveModel.id))
                        {
                            ChatList[chatArchiveModel.id] = message;
                            CreateChatMessage(message, false);

                            if (message.userId == UserData.User.id)
                            {
                                Scrollbar.value = 0;
                                SkipScroll = true;
                            }

                            if (message.userId == User.id)
                            {
#if DEVELOPMENT
                                Debug.Log("Post To Archive");
#endif
                                var wrappedChatChannel = ParseParam<string>(p, 2);

                                if (!string.IsNullOrEmpty(wrappedChatChannel))
                                {
                                    PostChatToArchive(wrappedChatChannel, UnityWebRequest.EscapeURL(chatArchiveModel.message));
                                }
                                else
                                {
                                    PostChatToArchive(channel, UnityWebRequest.EscapeURL(chatArchiveModel.message));
                                }
                            }
                        }
                        ActiveUser.gameObject.SetActive(false);
                    }
                    if (!DontSendCreatedMessage)
                    {
                        ODD_EventManager.Instance.SendMessage("ChatMessageCreated", channel);
                    }
                }
            }
        }
    }

    public void CreateChatMessage(MessagePayloadEntity message, bool isFirst = true)
    {

        int count = MessageContent.childCount;
        GameObject instance = Instantiate(MessagePrefab, MessageContent);
        instance.name = "Chat Message - " + message.id;

        if (isFirst)
        {
            instance.transform.SetAsFirstSibling();
        }

        var chatMessageScript = instance.GetComponent<ChatMessage>();

        string parentUid = "";
        if (count > 0 && count - 1 < ChatList.Count)
        {
            parentUid = ChatList.ElementAt(count - 1).Key;
        }

        if (chatMessageScript != null)
        {
            chatMessageScript.Init(count, User, message, TopBound, BottomBound, parentUid);

            if (PrevChat != null)
            {
                PrevChat.SetChildUuId(message.id);
            }
        }

        PrevChat = chatMessageScript;
    }

    // A C T I O N //
    private async void SetActiveUser(string userId, string message)
    {
        if (message == "ActivateUser")
        {
            SimpleWebResult result = await REST.GetUser(userId);

            if (result.isSuccess)
            {
                ActiveUser.gameObject.SetActive(true);

                if (!ActiveUsers.ContainsKey(userId))
                {
                    UserEntity userEntity = JsonConvert.DeserializeObject<UserEntity>(result.Message);

                    ActiveUser.text = userEntity.given_name + " " + userEntity.family_name + "...";
                    ActiveUsers.Add(userId, ActiveUser.text);
                }
                else
                {
                    ActiveUser.text = ActiveUsers[userId];
                }
            }
        }
        else
        {
            ActiveUser.gameObject.SetActive(false);
            ActiveUsers.Remove(userId);

            if (ActiveUsers.Count > 0)
            {
                var firstUsers = ActiveUsers.FirstOrDefault().Value;
                ActiveUser.text = firstUsers;
            }
        }
    }

    public void OnClickClose()
    {
        ODD_EventManager.Instance.SendMessage("ClosingNavChat");
        ODD_EventManager.Instance.SendMessage("SetChatLastViewedDate", Node.id, "", new object[] { "SetChatLastViewedDateResult" });
    }

    // PUBLISH COMMANDS
    public void OnClickSend()
    {
        MessagePayloadEntity messageEntity = new MessagePayloadEntity()
        {
            id = Encode.GetNewUUID(),
            userId = User.id,
            message = MessageInput.text,
            timeStamp = Encode.GetUTCTimeStamp(),
            action = false
        };

        string message = JsonConvert.SerializeObject(messageEntity);

        CAPIChatArchive archiveEntity = new CAPIChatArchive()
        {
            id = Encode.GetNewUUID(),
            channel = Node.UuId ?? "",
            message = message
        };

        string chatArchive = JsonConvert.SerializeObject(archiveEntity);

        ODD_EventManager.Instance.SendMessage("NETPost", "", "", new object[] { "wrappedchat", Channel, chatArchive });

    }

    // ACTION ME
    public void SendAction(string action)
    {
        MessagePayloadEntity messageEntity = new MessagePayloadEntity
        {
            id = Encode.GetNewUUID(),
            userId = User.id,
            message = action,
            timeStamp = Encode.GetUTCTimeStamp(),
            action = true
        };

        string message = JsonConvert.SerializeObject(messageEntity);

        CAPIChatArchive archiveEntity = new CAPIChatArchive
        {
            channel = Node.UuId ?? "",
            message = message
        };

        string chatArchive = JsonConvert.SerializeObject(archiveEntity);

        ODD_EventManager.Instance.SendMessage("NETPost", "", "", new object[] { "wrappedchat", Channel, chatArchive });
    }

    public void ResetToInputField()
    {
        MessageInput.Select();
    }

    public void OnScroll(Scrollbar vScrollbar)
    {
        if (MessageContent.childCount < MinScrollMessageCount)
        {
            return;
        }

        if(vScrollbar.value >= ScrollbarTopValue && !SkipScroll)
        {
#if DEVELOPMENT
            Debug.Log(string.Format("<color=red>Scrollbar Value [{0}]</color>", vScrollbar.value));
#endif

            HistoryMaxLimit = AddMessageCount;
            GetChatHistory();
        }

        SkipScroll = false;
    }

    public void DestroyOffBottom(string filter, object[] p)
    {
        GameObject lastChild = MessageContent.GetChild(MessageContent.childCount - 1).gameObject;

        if(lastChild != null)
        {
            Destroy(lastChild);
        }
    }

    public void CreateOnBottom(string filter, object[] p)
    {
    }

    public void DestroyOffTop(string filter, object[] p)
    {
    }

    public void CreateOnTop(string filter, object[] p)
    {
    }
}
