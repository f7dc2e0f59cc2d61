/*
 * Popup for renaming a node: it reads the target BaseNodeController from popup parameter 1, shows
 * its BaseName and writes the edited name back on submit. While open it turns off PopupManager's
 * properties and input-over-UI flags, and OnClose turns both back on.
 */
using FendaTo.Framework;
using DraraVel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupRename : ODD_Behaviour
{
    [SerializeField] TMP_InputField Name;
    [SerializeField] Button RenameButton;
    [SerializeField] UIPopup UIPopup;

    BaseNodeController BaseController;

    protected override void SystemInitComplete()
    {
        base.SystemInitComplete();

        BaseController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(1);
        Name.text = BaseController != null ? BaseController.BaseName : "";

        PopupManager.PropertiesEnabled = false;
        PopupManager.AllowInputOverUI = false;

        // Without a controller there is nothing to rename, so the popup closes at once and the
        // flags are restored.
        if (BaseController == null) 
        { 
            OnClose(); 
        }
    }

    public void OnClose()
    {
        UIPopup.CloseMe();
        PopupManager.PropertiesEnabled = true;
        PopupManager.AllowInputOverUI = true;
    }

    public void OnNameChange()
    {
        if(RenameButton != null)
        {
            RenameButton.interactable = !string.IsNullOrEmpty(Name.text);
        }
    }

    public void OnSubmit()
    {
        if (BaseController != null)
        {
            BaseController.BaseName = Name.text;
            // PropertiesUpdate is sent only when a name was actually written; closing happens
            // either way.
            Messenger.SendMessage("PropertiesUpdate");
        }
        OnClose();
    }
}
