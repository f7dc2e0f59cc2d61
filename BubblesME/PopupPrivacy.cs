/*
 * Privacy popup: two buttons open the privacy policy or terms of use page through RedirectURL,
 * with the buttons disabled around each call. Hiding disables them and closes the workspaces
 * submenu and this popup.
 */
using RestIntegration;
using UnityEngine;

public class PopupPrivacy : MyMonoBehaviour
{

    #region ELEMENTS

    [SerializeField]
    private ButtonPressManager ButtonPressManager;

    #endregion

    public override void Awake()
    {
        base.Awake();
    }

    public async void OpenPrivacyPolicyURL()
    {
        ButtonPressManagerUpdate(false);
        // OpenStaticURL is not awaited, so the buttons are re-enabled within the same call.
        RedirectURL.OpenStaticURL(RedirectURL.StaticPage.Privacy);
        ButtonPressManagerUpdate(true);
    }

    public async void OpenTermsOfUseURL()
    {
        ButtonPressManagerUpdate(false);
        RedirectURL.OpenStaticURL(RedirectURL.StaticPage.Terms);
        ButtonPressManagerUpdate(true);
    }

    public void PopupHide()
    {
        ButtonPressManagerUpdate(false);
        aja.SendMessage("CloseWorkspacesSubMenu");
        aja.SendMessage("HidePopup", "AccountSettings_ReadTerms");
    }

    private void ButtonPressManagerUpdate(bool activate)
    {
        if (ButtonPressManager != null)
        {
            ButtonPressManager.ActivateButtons(activate);
        }
    }

}
