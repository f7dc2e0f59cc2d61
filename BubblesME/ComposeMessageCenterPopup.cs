/*
 * Holds the compose popup's recipient, sender, subject and body fields; its send button hands off
 * to the message center's SendComposeMessage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class ComposeMessageCenterPopup : MonoBehaviour
{
    public TMP_InputField recipient;
    public TextMeshProUGUI currentUser;
    public TMP_InputField subject;
    public TMP_InputField messageBody;
    public PopupMessageCenter messageCenter;

    public void SendCenterMessage()
    {
        messageCenter.SendComposeMessage();
    }

}
