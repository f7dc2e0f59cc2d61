/*
 * Notification settings popup. SetNotification takes the option name from the toggle's
 * grandparent, drops the "Option - " prefix, and pairs it with the toggle state, giving for
 * example "Email,True".
 */
using UnityEngine;
using Doozy.Runtime.UIManager.Components;

public class PopupNotifications : MyMonoBehaviour
{
    public override void Awake()
    {
        base.Awake();
    }

    public void SetNotification(UIToggle toggle)
    {
        string name = toggle.transform.parent.parent.gameObject.name.Replace("Option - ","");
        string val = string.Format("{0},{1}", name, toggle.isOn);
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

}
