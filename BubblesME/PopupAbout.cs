/*
 * Slides an About panel into view showing the build environment and the upper-cased version, with
 * a logger button outside the "prod" environment. Opening the logger disables the
 * ButtonPressManager buttons until a "CloseLogger" message enables them again. Closing hides the
 * overlay, slides the panel back to the offset computed in Start, waits 0.5 seconds and asks for
 * the popup to be hidden.
 */
using System.Collections;
using FendaTo;
using Bubbles;
using Bubbles.Helpers;
using DG.Tweening;
using UnityEngine;
using TMPro;
using DraraVel.Eventing;

public class PopupAbout : MyMonoBehaviour
{
	[SerializeField] private GameObject Overlay; 
	[SerializeField] private TextMeshProUGUI Evironment;
	[SerializeField] private TextMeshProUGUI Version;
	[SerializeField] private GameObject ButtonLogger;
	[SerializeField] private ButtonPressManager ButtonPressManager;

	[SerializeField] private RectTransform PopupCanvasRect;
	[SerializeField] private RectTransform ContainerObject;

	private float ContainerStartingPosition = 0.0f;
	
	void Start()
	{
		if (DeviceHelper.IsDeviceTablet() == true)
		{
			// Tablets close by the container's right edge; phones stretch the panel to the canvas
			// width and close by that width.
			ContainerStartingPosition -= ContainerObject.rect.xMax;
		} else {
			ContainerStartingPosition -= PopupCanvasRect.rect.width;
			ContainerObject.sizeDelta = new Vector2(PopupCanvasRect.rect.width, 0f);
		}
#pragma warning disable 618
		ContainerObject.DOAnchorPos(new Vector2(0, 0), 0.5f);
#pragma warning restore 618

		string currentEnvironment = BuildData.GetEnvironment;
		Evironment.text = currentEnvironment;
		Version.text = BubblesAppManager.Instance.VersionNumber.ToUpper();
		// The listener is added in Start, so a "CloseLogger" sent before then is not received.
		aja.AddMessageListener(CloseLogger, "CloseLogger");
		ActivateLoggerButton(currentEnvironment);
	}
#region on input behaviors
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			PopupHide();
		}
	}
#endregion
#region Logger Button
	public void ActivateLoggerButton(string env)
	{
        // Exact, case-sensitive match: only the string "prod" hides the button.
        ButtonLogger.SetActive(env != "prod");
    }

	public void ShowLogger()
    {
		ButtonPressManagerUpdate(false);
		aja.SendMessage("ShowPopup", new object[] { "Log" });
    }
#endregion

#region Navigation
	public void PopupHide()
	{
		Overlay.gameObject.SetActive(false);
		StartCoroutine(ClosePopup());
	}

	IEnumerator ClosePopup()
	{
#pragma warning disable 618
		ContainerObject.DOAnchorPos(new Vector2(ContainerStartingPosition, 0), 0.5f);
#pragma warning restore 618

		yield return new WaitForSeconds(0.5f);

		// The buttons are left disabled once the popup is gone.
		ButtonPressManagerUpdate(false);
		aja.SendMessage("CloseWorkspacesSubMenu");

		aja.SendMessage("HidePopup", new object[] { "About" });
	}
#endregion

	public void CloseLogger(string filter, object[] parameters)
	{
		ButtonPressManagerUpdate(true);
	}

	private void ButtonPressManagerUpdate(bool activate)
	{
		// The manager is optional; without one the update is skipped.
		if(ButtonPressManager != null) {
			ButtonPressManager.ActivateButtons(activate);
		}
	}
}
