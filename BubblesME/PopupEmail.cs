/*
 * Account-settings popup for changing the email address. Awake loads the stored user record and
 * shows its email. OnSubmit disables the buttons and awaits an authorized page for /account/email.
 * On success LogOut closes the email and workspaces popups, shows the progress bar and sets the
 * service's loading text with ShowLoadingMessage off. On failure the buttons are re-enabled.
 */
using RestIntegration;
using TMPro;
using UnityEngine;

public class PopupEmail : MyMonoBehaviour
{
    #region USER INFO

    [Header("USER INFO")]

    [SerializeField]
    private TextMeshProUGUI CurrentEmail;

    [SerializeField]
    private ButtonPressManager ButtonPressManager;

    #endregion

    #region OTHER

    private RestService.UserEntity User;

    #endregion

    private void Init()
    {
        User = UserData.GetUserRecord();
        CurrentEmail.text = User.email;
    }

    public override void Awake()
    {
        base.Awake();
        Init();
    }

    public async void OnSubmit() 
    {
        // Buttons go off first so a second tap can't start another request while this one is
        // awaited.
        ButtonPressManagerUpdate(false);

        bool success = await REST.OpenAuthorizedURL(UserData.User.id,"/account/email");
        if (success)
        {
            LogOut();
        }
        else
        {
            ButtonPressManagerUpdate(true);
        }
    }

    public void LogOut()
    {
        aja.SendMessageImmediate("HidePopup", "AccountSettings_EditEmail");
        aja.SendMessageImmediate("HidePopup", "WorkspacesMenu");
        aja.SendMessageImmediate("ShowPopup", "ProgressBar");

        DesignWithBubblesService.Instance.ShowLoadingMessage = false;
        // The progress bar shows this text only while ShowLoadingMessage is true, and it was just
        // set false.
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Logging Out";
    }

    /// <summary>
    /// With immediate set, the email popup is hidden at once; otherwise the workspaces menu is
    /// hidden through the queued SendMessage instead.
    /// </summary>
    public void Hide(bool immediate = false)
    {
        if (immediate)
        {
            aja.SendMessageImmediate("HidePopup", "AccountSettings_EditEmail");
        }
        else
        {
            aja.SendMessage("HidePopup", "WorkspacesMenu");
        }
    }

    public void PopupHide()
    {
        ButtonPressManagerUpdate(false);
        aja.SendMessage("CloseWorkspacesSubMenu");
        aja.SendMessage("HidePopup", "AccountSettings_EditEmail");
    }

    private void ButtonPressManagerUpdate(bool activate)
    {
        // ButtonPressManager is optional; when it is null, toggling is skipped.
        if (ButtonPressManager != null)
        {
            ButtonPressManager.ActivateButtons(activate);
        }
    }
}
