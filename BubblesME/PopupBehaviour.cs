using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraraVel;
using DraraVel.Eventing;

using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Animators;

/// <summary>
/// This class handles requesting the popup hide
/// based on an GameObject that is within it.
/// 
/// Effectively, this is used for communicating with our framework.
/// </summary>
public class PopupBehaviour : MyMonoBehaviour
{
    UIPopup UIPopupBase;
    protected string PopupName { get; set; }

    public override void Awake()
    {
        base.Awake();

        UIPopupBase = GetComponent<UIPopup>();
        if (UIPopupBase != null)
        {
            // Read in Awake, so it is empty if the controller has not yet set PopupBase or the
            // popup name.
            PopupName = UIPopupBase.PopupBase?.PopupName ?? "";
        }
    }

    public void Hide(bool immediate = false)
    {
        if(immediate)
        {
            // The immediate path skips the message queue; both paths need a UIPopup on this
            // object.
            ODD_EventManager.SendMessageImmediate("HidePopup", UIPopupBase.PopupBase?.PopupName);
        }
        else
        {
            ODD_EventManager.SendMessage("HidePopup", UIPopupBase.PopupBase?.PopupName);
        }
    }
}
