/*
 * Animates an account settings panel to anchored x 0 with a 0.4 alpha backdrop fade on start, and
 * reverses both before asking for the popup to be hidden. Start computes the closing x offset that
 * ClosePopup animates back to, so Start must run before PopupHide.
 */
using System;
using System.Collections;
using FendaTo;
using Bubbles;
using Bubbles.Helpers;
using DG.Tweening;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;

public class AccountSettings : MyMonoBehaviour
{
	[SerializeField] private Image BackgroundOverlayImage;
	[SerializeField] private RectTransform PopupCanvasRect;
	[SerializeField] private RectTransform ContainerRect;

	private float ContainerStartingPosition = 0.0f;
	// Start is called before the first frame update
	void Start()
	{
		if (DeviceHelper.IsDeviceTablet() == true)
		{
			// On tablets the closing offset is the container's right edge, so a panel whose xMax
			// is 400 closes to x -400.
			ContainerStartingPosition -= ContainerRect.rect.xMax;
		}
		else {
			// On phones the panel takes the canvas width and closes by that full width, e.g. a
			// 1080-wide canvas gives x -1080.
			ContainerStartingPosition -= PopupCanvasRect.rect.width;
			ContainerRect.sizeDelta = new Vector2(PopupCanvasRect.rect.width, 0f);
		}
#pragma warning disable 618
		ContainerRect.DOAnchorPos(new Vector2(0, 0), 0.5f);
		BackgroundOverlayImage.DOFade(0.4f, 0.5f);
#pragma warning restore 618
	}
	
	#region Account

	public async void ChangeSettingsButton()
	{
		await REST.OpenAuthorizedURL(UserData.User.id, "/");
	}

	public void DeleteMyAccountButton()
	{
		aja.SendMessage("ShowPopup", new object[] { "DeleteMyAccount" });
	}
	#endregion

	#region Navigation
	public void PopupHide()
	{
		StartCoroutine(ClosePopup());
	}

	IEnumerator ClosePopup()
	{
#pragma warning disable 618
		ContainerRect.DOAnchorPos(new Vector2(ContainerStartingPosition, 0), 0.5f);
		BackgroundOverlayImage.DOFade(0, 0.5f);
#pragma warning restore 618
		
		// Waits out the 0.5 second slide and fade before the hide messages, so the closing
		// animation is seen.
		yield return new WaitForSeconds(0.5f);
		
		aja.SendMessage("CloseWorkspacesSubMenu");
		aja.SendMessage("HidePopup", new object[] { "AccountSettings"});
	}
	#endregion
}
