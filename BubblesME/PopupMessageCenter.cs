/*
 * Message center popup that lists messages and shows the selected one. The GET success callback
 * parses the JSON into CurrentMessages, skipping deleted messages. InitDisplayMessages then spawns
 * one MessageSelect button per message. Selecting a button fills the detail texts, replaces the
 * image row with one MessageImage per image ID, and rebuilds the layout. A POST success destroys
 * the compose popup. A DELETE success removes the current message from both lookups and clears the
 * detail texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Doozy.Runtime.UIManager.Components;
using Newtonsoft.Json;
using Assets.Bubbles.Scripts.Models.CenterMessage;
using TMPro;

public class PopupMessageCenter : MyMonoBehaviour
{
    public GameObject MessageSelectPrefab;
    public GameObject ComposeMessagePrefab;
    public GameObject MessageImagePrefab;

    public Transform MessageImagesParent;
    public Transform MessageSelectParent;
    
    ComposeMessageCenterPopup composeMessage;

    /// <summary>
    /// Both dictionaries are keyed by message ID, and a delete success removes that ID from each.
    /// </summary>
    public Dictionary<int, MessageSelect> MessageButtonLookup = new Dictionary<int, MessageSelect>();
    public Dictionary<int, Message> CurrentMessages = new Dictionary<int, Message>();
    /// <summary>
    /// Set by SelectMessage; the delete paths read its id, so a message must be selected first.
    /// </summary>
    Message CurrentMessage;

    public TextMeshProUGUI CurrentMessageText;
    public TextMeshProUGUI CurrentMessageSubjectText;
    public TextMeshProUGUI CurrentMessageTimeText;
    public TextMeshProUGUI CurrentMessageSenderText;

    public Texture2D[] CurrentImageAttatchments;

    public override void Awake()
    {
        base.Awake();

        LoadMessages();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

    public void LoadMessages()
    {
    }

    public void InitDisplayMessages()
    {
        // Dictionary.Add throws on an ID already in MessageButtonLookup, so this expects none of
        // these IDs to be there yet.
        foreach (KeyValuePair<int, Message> pair in CurrentMessages)
        {
            GameObject newSelect = Instantiate(MessageSelectPrefab, MessageSelectParent);
            newSelect.SetActive(true);

            MessageSelect lookup = newSelect.GetComponent<MessageSelect>();
            lookup.SetMessage(pair.Value);
            MessageButtonLookup.Add(pair.Key, lookup);
        }
    }

    public void SelectMessage(MessageSelect messageSelected)
    {
        // Throws KeyNotFoundException if the button's MessageID is not in CurrentMessages.
        SetCurrentMessage(CurrentMessages[messageSelected.MessageID]);
        CurrentMessage = CurrentMessages[messageSelected.MessageID];

        // Removes the previous message's images before the new ones are added.
        for (int i = MessageImagesParent.childCount-1; i >= 0; i--)
        {
            Destroy(MessageImagesParent.GetChild(i).gameObject);
        }

        foreach (int ids in CurrentMessage.imageIds)
        {
            GameObject ImageMessage = Instantiate(MessageImagePrefab, MessageImagesParent);
            ImageMessage.SetActive(true);
            ImageMessage.GetComponent<MessageImage>().GetImage(ids);
        }

        // Forces the layout now so the text's parent resizes to the new message within this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentMessageText.transform.parent.GetComponent<RectTransform>());
    }

    public void SetCurrentMessage(Message message)
    {
        CurrentMessageText.text = message.message;
        // Shows the numeric sender ID as text.
        CurrentMessageSenderText.text = message.senderId.ToString();
        CurrentMessageSubjectText.text = message.subject;
        // Shows only the time of day, in the current culture's long time format.
        CurrentMessageTimeText.text = message.time.ToLongTimeString();
    }

    public void BroadcastTest()
    {

    }

    public void ComposeMessage()
    {
        // The compose popup is parented under this popup and linked back to it through
        // messageCenter.
        GameObject composeObject = Instantiate(ComposeMessagePrefab, transform);
        composeObject.SetActive(true);

        composeMessage = composeObject.GetComponent<ComposeMessageCenterPopup>();
        composeMessage.messageCenter = this;
    }

    public void SendComposeMessage()
    {
        // Returns when no compose popup is open.
        if (composeMessage == null) return;

        int Recipient;
        // Goes on only if the recipient text parses as an int.
        if (int.TryParse(composeMessage.recipient.text, out Recipient))
        {
            string s = string.Format("MessageCenter,POST,{0},{1},{2}", Recipient, composeMessage.subject.text, composeMessage.messageBody.text);
        }
    }

    public void DeleteCurrentMessage()
    {
         string s = string.Format("MessageCenter,DELETE,{0}", CurrentMessage.id);
    }

    public void WebResponse_Get_Messages_Fail()
    {
        print("MESSAGE CENTER FAIL");
    }
    public void WebResponse_Get_Messages_Success(UnityWebRequest wr)
    {
        print(wr.downloadHandler.text);
        // Expects JSON with result.messages; a malformed body makes JsonConvert throw.
        List<Message> messages = JsonConvert.DeserializeObject<CenterMessageRoot>(wr.downloadHandler.text).result.messages;

        // Walks from the last message; Add throws on an ID already present, including one loaded
        // by an earlier response.
        for (int i = messages.Count-1; i >= 0; i--)
        {
            // Deleted messages never enter CurrentMessages, so they get no button.
            if(!messages[i].isDeleted )
            {
                CurrentMessages.Add(messages[i].id, messages[i]);
            }
        }

        InitDisplayMessages();
    }
    IEnumerator GetImages(int[] imageIds)
    {
        yield return null;
    }

    public void WebResponse_Post_Messages_Success(UnityWebRequest wr)
    {
        print("Post MESSAGE CENTER SUCCESS");
        // Destroys the compose popup only while it is still referenced.
        if(composeMessage != null)
        Destroy(composeMessage.gameObject);
    }
    public void WebResponse_Post_Messages_Fail()
    {
        print("Post MESSAGE CENTER FAIL");

    }
    public void WebResponse_Delete_Messages_Success(UnityWebRequest wr)
    {
        print("Delete MESSAGE CENTER SUCCESS");
        // Relies on CurrentMessage, so the selection must not change between the delete request
        // and this callback.
        Destroy(MessageButtonLookup[CurrentMessage.id].gameObject);
        MessageButtonLookup.Remove(CurrentMessage.id);
        CurrentMessages.Remove(CurrentMessage.id);
        // With CurrentMessage null and the texts empty, nothing shows as selected.
        CurrentMessage = null;

        CurrentMessageSenderText.text = "";
        CurrentMessageSubjectText.text = "";
        CurrentMessageText.text = "";
        CurrentMessageTimeText.text = "";
    }
    public void WebResponse_Delete_Messages_Fail()
    {
        print("Delete MESSAGE CENTER FAIL");

    }
    public void WebResponse_Put_Messages_Success(UnityWebRequest wr)
    {
        print("Put MESSAGE CENTER SUCCESS");

    }
    public void WebResponse_Put_Messages_Fail()
    {
        print("Put MESSAGE CENTER FAIL");

    }
}
