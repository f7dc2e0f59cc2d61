/*
 * Positions eight handle images around a cropping rectangle in world space and shows or hides the
 * four side handles. Awake subscribes two listeners through aja: "SetHandlesEnabled" expects a
 * CropperType as its first parameter, and "SetHandlesAroundRect" expects a Rect. Side handles are
 * shown only for the Free cropper type. Corner handles are always visible, and every handle,
 * hidden or not, is moved whenever a rectangle arrives.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using Base.Entities;
using Extensions;
using Bubbles.Models;
using Bubbles_ME;
using static Bubbles_UI.UploadImage;
using Common.Manager;
using DraraVel.Eventing;

/// <summary>
/// Places the cropper handles around a rectangle in world space and shows the side
/// handles only for the free cropper type.
/// </summary>
//======================================================================================================================
public class CropperHandles : MyMonoBehaviour
{

	[SerializeField] private Image topLeft;
	[SerializeField] private Image topRight;
	[SerializeField] private Image bottomLeft;
	[SerializeField] private Image bottomRight;
	[SerializeField] private Image left;
	[SerializeField] private Image right;
	[SerializeField] private Image top;
	[SerializeField] private Image bottom;


	private void Awake()
	{
		base.Awake();
		aja.AddMessageListener(SetHandlesEnabled, "SetHandlesEnabled");
		aja.AddMessageListener(SetHandlesAroundRectListener, "SetHandlesAroundRect");
	}

	private void SetHandlesEnabled(string eventFilter, object[] p)
	{
		// The first parameter is cast without checks, so the sender must pass a CropperType there.
		bool enabled = (CropperType)p[0] == CropperType.Free;
		left.gameObject.SetActive(enabled);
		right.gameObject.SetActive(enabled);
		top.gameObject.SetActive(enabled);
		bottom.gameObject.SetActive(enabled);
	}
	
	private void SetHandlesAroundRectListener(string filter, object[] parameters)
	{
		// Same rule here: the first parameter must be a boxed Rect, or the unboxing cast throws.
		SetHandlesAroundRect((Rect) parameters[0]);
	}

	private void SetHandlesAroundRect(Rect rectInWorldSpace)
	{
		// A NaN xMax leaves every handle at its last position instead of moving it to NaN
		// coordinates.
		if (float.IsNaN(rectInWorldSpace.xMax))
		{
			return;
		}
		
		// Example: a rect spanning x 0 to 4 and y 0 to 2 gives midpoints (2, 1), putting left at
		// (0, 1) and top at (2, 2).
		float xMidpoint = (rectInWorldSpace.xMax + rectInWorldSpace.xMin) / 2;
		float yMidpoint = (rectInWorldSpace.yMax + rectInWorldSpace.yMin) / 2;
				
		// Each new Vector3 has z = 0, so every handle lands on the world z = 0 plane.
		bottomLeft.rectTransform.position = new Vector3(rectInWorldSpace.xMin, rectInWorldSpace.yMin);
		bottomRight.rectTransform.position = new Vector3(rectInWorldSpace.xMax, rectInWorldSpace.yMin);
		topLeft.rectTransform.position = new Vector3(rectInWorldSpace.xMin, rectInWorldSpace.yMax);
		topRight.rectTransform.position = new Vector3(rectInWorldSpace.xMax, rectInWorldSpace.yMax);
		
		bottom.rectTransform.position = new Vector3(xMidpoint, rectInWorldSpace.yMin);
		top.rectTransform.position = new Vector3(xMidpoint, rectInWorldSpace.yMax);
		left.rectTransform.position = new Vector3(rectInWorldSpace.xMin, yMidpoint);
		right.rectTransform.position = new Vector3(rectInWorldSpace.xMax, yMidpoint);		
	}
}
