/*
 * Drives a wifi button frame. ViewableWifiMenuShow with true slides it to ShowYPosition over
 * StepTime and tells the other menus to close. With false it slides to minus its own height.
 * CloseTools from any other sender and HideMenus both switch the ToggleCameraButtons toggle off
 * when it is assigned. SetToolbarOrientation applies one z angle to each child button.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ViewableWifiMenu : MyMonoBehaviour
{
    [SerializeField] private RectTransform MyRect;
    [SerializeField] private RectTransform ButtonFrame;
    [SerializeField] private float ShowYPosition;
    [SerializeField] private float StepTime;
    [SerializeField] private float NoTasksPosition;
    [SerializeField] private Transform ButtonParent;
    [SerializeField] private Toggle ToggleCameraButtons;
    private float HideYPosition;

    // Start is called before the first frame update
    void Start()
    {
        HideYPosition = ButtonFrame.sizeDelta.y;

        Messenger.AddMessageListener(OnShow, "ViewableWifiMenuShow");
        Messenger.AddMessageListener(OnCloseTools, "CloseTools");
        Messenger.AddMessageListener(OnCloseTools, "HideMenus");
        Messenger.AddMessageListener(SetToolbarOrientation, "SetToolbarOrientation");
    }

    void OnCloseTools(string eventFilter, object[] p)
    {
        string senderId = Messenger.ParseEventType(eventFilter);
        if (senderId != this.GetType().ToString())
        {
            if (ToggleCameraButtons != null)
            {
                ToggleCameraButtons.isOn = false;
            }
        }
    }

    void OnShow(string filter, object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);

        if (show)
        {
            // Sent before the tween starts and tagged with the type name, so OnCloseTools can
            // recognise and ignore this menu's own message.
            Messenger.SendMessage("CloseTools", this.GetType().ToString());
            ButtonFrame.DOLocalMoveY(ShowYPosition, StepTime);
        }
        else
        {
            ButtonFrame.DOLocalMoveY(-HideYPosition, StepTime);
        }
    }



    void SetToolbarOrientation(string filter, object[] p)
    {
        float zRot = Messenger.ParseParam<float>(p, 0);

        // Only direct children are rotated; objects nested under them follow their parent's
        // rotation.
        for (int i = 0; i < ButtonParent.childCount; i++)
        {
            FlipButton(ButtonParent.GetChild(i), zRot);
        }
    }

    void FlipButton(Transform t, float z)
    {
        t.localEulerAngles = new Vector3(t.localEulerAngles.x, t.localEulerAngles.y, z);
    }
}
