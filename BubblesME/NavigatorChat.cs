/*
 * Slides a chat pane in from its starting x position while fading a dark backdrop in, and reverses
 * both on close. Start works out the starting position and begins the open tweens. ClosePopup runs
 * when the ClosingNavChat event arrives or the project image button is clicked. It animates the
 * pane back and only then asks for the popup to be hidden.
 */
using FendaTo.Framework;
using DG.Tweening;
using System.Collections;
using Bubbles.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class NavigatorChat : MyMonoBehaviour
{
    [SerializeField] private RectTransform ChatContainerTransform = null;
    [SerializeField] private Image OverlayImage = null;
    [SerializeField] private RectTransform PopupCanvasRect = null;

    /// <summary>
    /// The anchored x position the pane returns to when it closes; it is 0 until Start sets it.
    /// </summary>
    private float ContainerStartingPosition = 0.0f;
    private const float BACKDROP_SPEED = .5f;
    private const float PaneSpeed = .5f;

    private void Start()
    {
        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(OnClickClose
            , "ClosingNavChat"
            , ""
            , "");

        if (DeviceHelper.IsDeviceTablet())
        {
            ContainerStartingPosition -= ChatContainerTransform.rect.position.x;
            print(ChatContainerTransform.rect.position.x);
        }
        else
        {
            ContainerStartingPosition = PopupCanvasRect.rect.width;
            // On a phone the pane is as wide as the canvas and sits one canvas width to the right,
            // so it slides in from the right edge.
            ChatContainerTransform.anchoredPosition = new Vector2(PopupCanvasRect.rect.width, 0);
            ChatContainerTransform.sizeDelta = new Vector2(PopupCanvasRect.rect.width, 0);
        }

        ChatContainerTransform.DOAnchorPos(new Vector2(0f, 0f), PaneSpeed);
        OverlayImage.DOFade(0.4f, BACKDROP_SPEED);
    }

    public void ClickedChatProjectImageButton()
    {
        DraraVel.Eventing.ODD_EventManager.Instance.SendMessage("ClickedChatProjectImageButton");
        StartCoroutine(ClosePopup());
    }

    public void OnClickClose(string eventFilter, object[] p)
    {
        StartCoroutine(ClosePopup());
    }

    IEnumerator ClosePopup()
    {
        ChatContainerTransform.DOAnchorPos(new Vector2(ContainerStartingPosition, 0f), PaneSpeed);
        OverlayImage.DOFade(0f, BACKDROP_SPEED);
        // Waiting the 0.5 s pane duration lets both tweens finish before OnChatClose and HidePopup
        // are sent.
        yield return new WaitForSeconds(PaneSpeed);

        DraraVel.Eventing.ODD_EventManager.Instance.SendMessage("OnChatClose");
        DraraVel.Eventing.ODD_EventManager.Instance.SendMessage("HidePopup", "NavigatorChat");
    }
}
