/*
 * Slides in a side menu of workspace and account actions and fades a background overlay. Closing
 * slides the menu back to the position Start computed and then hides it. Start also registers two
 * messages: one closes the menu, and the other marks any sub-popup opened from the menu as closed.
 * While that flag is set, Escape does nothing.
 */
using FendaTo.Framework;
using Bubbles.Helpers;
using DG.Tweening;
using DraraVel;
using DraraVel.Eventing;
using DraraVel.L10N;
using RestIntegration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UI;
using static DraraVel.Eventing.ODD_EventManager;
using UnityEngine.SceneManagement;

public class WorkspacesMenu : PopupBehaviour
{
  [SerializeField]
  private ButtonPressManager ButtonPressManager;
  [SerializeField]
  private RectTransform ContainerRect;
  [SerializeField]
  private Image BackgroundOverlayImage;
  [SerializeField]
  private RectTransform PopupCanvasRect;
  [SerializeField]
  private GameObject SharedWithMeFrameBackground;
  [SerializeField]
  private GameObject SharedWithMeOverlayForeground;

  private bool isAboutPopupOpen;
  private float ContainerStartingPosition;

  public override void Awake()
  {
    base.Awake();
  }

  void Start()
  {
    ToggleSelectionHilight(NavUI.Instance.IsOnSharedWithMe);
    if(Bubbles.Helpers.DeviceHelper.IsDeviceTablet())
    {
      // ContainerStartingPosition starts at 0 and becomes negative. On tablets it is the
      // container's own right edge. Elsewhere the container is widened to the canvas, so a
      // 1080-wide canvas gives -1080 and closing moves the menu fully off the left side.
      ContainerStartingPosition -= ContainerRect.rect.xMax;
    }
    else
    {
      ContainerStartingPosition -= PopupCanvasRect.rect.width;
      ContainerRect.sizeDelta = new Vector2(PopupCanvasRect.rect.width, 0);
    }

    // Slides the menu to x 0 over half a second while the overlay fades to 40% opacity.
    ContainerRect.DOAnchorPos(new Vector2(0, 0), 0.5f);
    BackgroundOverlayImage.DOFade(.4f, 0.5f);
    aja.AddMessageListener(CloseSubPopup, "CloseWorkspacesSubMenu");
    aja.AddMessageListener(MessageRecieverToCloseThisPopup, "CloseWorkspacesMenu");
  }

  public void OnShowSubMenu(string message)
  {
    aja.SendMessage("ShowPopup", message);
    // This flag stops Escape from closing the menu until CloseWorkspacesSubMenu clears it.
    isAboutPopupOpen = true;
  }

  public void LogOut()
  {
    Hide(true);
    Hide();
    // After hiding the menu, this shows a progress bar, runs the logout routes at once, and sets
    // the loading text to "Logging Out".
    aja.SendMessage("ShowPopup", FendaTo.Framework.PopupName.ProgressBar);
    aja.SendMessageImmediate("LOGOUT_RUN_ALL_BATCH_ROUTES");
    DesignWithBubblesService.Instance.ShowLoadingMessage = false;
    DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Logging Out";
  }

  public void MessageRecieverToCloseThisPopup(string filter, object[] parameters)
  {
    StartCoroutine(ClosePopup());
  }

  public void PopupHide()
  {
    StartCoroutine(ClosePopup());
  }

  private IEnumerator ClosePopup()
  {
    ContainerRect.DOAnchorPos(new Vector2(ContainerStartingPosition, 0), 0.5f);
    BackgroundOverlayImage.DOFade(0, 0.5f);
    // Waits the full half-second slide before Hide so the closing animation is visible.
    yield return new WaitForSeconds(0.5f);
    Hide();
  }

  void Update()
  {
    if(!isAboutPopupOpen)
    {
      if(Input.GetKeyDown(KeyCode.Escape))
      {
        PopupHide();
      }
    }
  }

  public void DeactivateAccount()
  {
    aja.SendMessage("ShowPopup", FendaTo.Framework.PopupName.DeactivateAccount);
  }

  public async void OpenSupportUrl()
  {
    // UserData.User must be set here, because its id is read without a null check.
    await REST.OpenAuthorizedURL(UserData.User.id, RedirectURL.Support);
  }

  public void CloseSubPopup(string filter, object[] parameters)
  {
    isAboutPopupOpen = false;
  }

  public async void AccountSettingsButton()
  {
    //WEB - 84 Hyperlinks to the browser for All IN Editor
    await REST.OpenAuthorizedURL(UserData.User.id, "/account/profile");
  }

  public void SharedWithMeClick()
  {
    aja.SendMessage("SharedWithMeButtonClicked");
    // Raises SharedWithMeButtonClicked first, then starts the closing slide.
    PopupHide();
  }

  public async void OpenPrivacyPolicyURL()
  {
    RedirectURL.OpenStaticURL(RedirectURL.StaticPage.TermsPrivacy);
  }

  public async void AddProWorkspaceButton()
  {
    //WEB - 84 Hyperlinks to the browser for All IN Editor
    await REST.OpenAuthorizedURL(UserData.User.id, "/workspace/payment/pro-workspace-name");
  }

  private void ToggleSelectionHilight(bool isOnSharedWithMe)
  {
    // Shows both Shared With Me highlight objects only when that view is current.
    if(isOnSharedWithMe == false)
    {
      SharedWithMeFrameBackground.SetActive(false);
      SharedWithMeOverlayForeground.SetActive(false);
    }
    else
    {
      SharedWithMeFrameBackground.SetActive(true);
      SharedWithMeOverlayForeground.SetActive(true);
    }
  }
}
