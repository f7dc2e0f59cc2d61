/*
 * Moves a RectTransform by a stored offset to hide it and back again to show it. It hides on
 * non-tablet devices in landscape, when DeviceHelper.IsStandalone is true or in the Windows
 * editor, and on any orientation change away from portrait. It also exposes the parent
 * RectTransform's size through MEBounds.
 */
using UnityEngine;
using UnityEngine.UI;
using Bubbles;
using Bubbles.Helpers;

public class StatusBarManager : MyMonoBehaviour
{
	RectTransform BoundingRect;

	public static StatusBarManager Instance;
	RectTransform ThisRect;
	Vector3 offset;

	bool statusBarHid = false;

	/// <summary>
	/// Returns the size of the master canvas
	/// </summary>
	public static Vector3 MEBounds
	{
		get
		{
			Vector3 bounds = Vector3.zero;

			// Returns zero until Awake has cached the parent's RectTransform.
			if (MERect != null)
			{
				bounds = MERect.sizeDelta;
			}

			return bounds;
		}
	}

	static RectTransform MERect;

	private static Rect RectTransformToScreenSpace(RectTransform transform)
	{
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		return new Rect((Vector2)transform.position - (size * 0.5f), size);
	}

	void InitStatusBar()
	{
		if(!DeviceHelper.IsDeviceTablet() && ScreenHelper.IsOrientationLandscape())
		{
			HideStatusBar();
		}
	}


	/// <summary>
	/// Moves the status bar off-screen, or back when hide is false
	/// </summary>
	void HideStatusBar(bool hide = true)
	{
		// statusBarHid guards the move, so repeated hide or show calls shift the rect only once.
		// Nothing moves while BoundingRect is null.
		if (BoundingRect != null && statusBarHid != hide)
		{

			BoundingRect.position += hide ? offset : -offset;
			statusBarHid = hide;
		}
	}


	public void OrientationChange(string messageName, params object[] eventParams)
	{
		var orient = BubblesAppManager.CurrentOrientation;

		// Both portrait orientations show it, and landscape or any other value hides it.
		if(orient == ScreenOrientation.Portrait || orient == ScreenOrientation.PortraitUpsideDown)
		{
			HideStatusBar(false);
		} else
		{
			HideStatusBar();
		}
	}

	void Awake()
	{
		ThisRect = GetComponent<RectTransform>();
		Instance = this;
		MERect = transform.parent.GetComponent<RectTransform>();
	}
	// Use this for initialization
	void Start()
	{
		InitStatusBar();

		if(DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
		{
			HideStatusBar();
		}
	}

	void ScaleTop()
	{
		if(ThisRect != null)
		{
			var position = ThisRect.anchoredPosition;
			position.y = -50;
			ThisRect.anchoredPosition = position;
		}
	}
	

}
