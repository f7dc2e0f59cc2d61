/*
 * Confirmation popup for removing a user from a project. Start sends UNSHARE_PROJECT_USER_READY,
 * Init then reads the ids from PassThruData, and sliding the slider to 1 acts and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupUnshareProjectUser : MyMonoBehaviour
{
    private int ProjectId;
    private int UserId;

    public override void Awake(){
        base.Awake();
    }

    void Start()
    {
        aja.SendMessage("UNSHARE_PROJECT_USER_READY");
    }

    public void Init()
    {
        // PassThruData must be "projectId,userId": "12,34" gives ProjectId 12 and UserId 34, and
        // non-integer parts throw FormatException.
        string[] Values = CallbackObject.PassThruData.Split(',');
        ProjectId = int.Parse(Values[0]);
        UserId = int.Parse(Values[1]);
    }

    // Slider Slide
    public void SliderValueChange(Slider slider)
    {
        if(slider.value == 1)
        {
            Debug.Log($"Unshare Project [{ProjectId}], UserId [{UserId}]");
            WebRequest_DeleteProjectUser();
            PopupHide();
        }
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

    private void WebRequest_DeleteProjectUser()
    {
        string sendEvent = $"UserProject,DELETE,{UserId},{ProjectId}";
    }
}
