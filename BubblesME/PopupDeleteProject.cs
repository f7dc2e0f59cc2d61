/*
 * Confirmation popup that shows the current project's title and, on confirm, sends
 * PROJECT_CARD_DELETE and hides itself.
 */
using DraraVel.Context;
using UnityEngine;
using TMPro;

public class PopupDeleteProject : MonoBehaviour
{
    [Header("CORE")]
    [SerializeField] TextMeshProUGUI ProjectName;
    
    void Awake()
    {
        // UserData.CurrentProjectNode must be set before this wakes; a null or empty title shows a
        // placeholder.
        string title = RestIntegration.UserData.CurrentProjectNode.Title;
        ProjectName.text =  string.IsNullOrEmpty(title) == false ? title : "<Project Name>";
    }

    public void DeleteProject()
    {
        BasicContext.SendMessage("PROJECT_CARD_DELETE");
        PopupHide();
    }

    public void PopupHide()
    {
        BasicContext.SendMessage("HidePopup");
    }
}
