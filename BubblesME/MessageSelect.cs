/*
 * One row in the message center list: SetMessage fills the subject and id, and SelectMessage
 * highlights this row alone and reports it to the message center.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;
public class MessageSelect : MonoBehaviour
{
    public TextMeshProUGUI SubjectText;
    public int MessageID;
    public TextMeshProUGUI SenderText;
    public TextMeshProUGUI TimestampText;
    public Image SenderImage;
    public PopupMessageCenter messageCenter;
    public GameObject SelectedPanel;
    public bool read;
    public Assets.Bubbles.Scripts.Models.CenterMessage.Message CurrentMessage;

    public void SetMessage(Assets.Bubbles.Scripts.Models.CenterMessage.Message message)
    {
        CurrentMessage = message;
        SubjectText.text = message.subject;
        MessageID = message.id;
    }

    public void SelectMessage(bool selected)
    {
        // Clears the highlight on every row in the center's lookup, this one included, so
        // deselecting leaves no row highlighted.
        foreach (var button in messageCenter.MessageButtonLookup)
        {
            button.Value.SelectedPanel.SetActive(false);
        }

        SelectedPanel.SetActive(selected);

        if (selected)
        {
            messageCenter.SelectMessage(this);
        }
    }
}
