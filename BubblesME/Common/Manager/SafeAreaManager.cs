/*
 * Scales and shifts the RectTransform it sits on so its content fits inside the device's safe
 * area. Start caches the transform and its starting local position, then runs the apply coroutine,
 * and OrientationChange reruns the same coroutine. Each run waits for two frame ends, then
 * ApplySafeArea brings the screen, rect and safe-area sizes into one orientation. It then rescales
 * the object and moves it by an offset from its cached starting position.
 */
using Bubbles.Helpers;
using UnityEngine;

namespace Common.Manager
{
	/// <summary>
	///     This script will take the parent RectTransform, and adjust it so it does not clip into a safe
	///     space on the screens edge.
	/// </summary>
	public class SafeAreaManager : MyMonoBehaviour
	{
		/// <summary>
		/// Cached once in Start and reused by every later safe-area pass.
		/// </summary>
		private RectTransform rectTransform;

		/// <summary>
		/// Captured once; each pass restores it before subtracting the offset, so offsets do not
		/// pile up across orientation changes.
		/// </summary>
		private Vector3 initialLocalPosition;
		
		/// <summary>
		/// Picks the portrait branch in ApplySafeArea; it is read as set on the component, not
		/// detected from the screen.
		/// </summary>
		public bool isPortrait;

		private void Start()
		{
			rectTransform = GetComponent<RectTransform>();
			initialLocalPosition = rectTransform.localPosition;
			StartCoroutine(apply());
		}

		//Each time the orientation upates, call the supplied coroutine.
		public void OrientationChange(string messageName, params object[] eventParams)
		{
			StartCoroutine(apply());
		}

		//Call Apply at the end of the fram, make sure no clipping happens for the first frame.
		private System.Collections.IEnumerator apply()
		{
			// Measuring waits until two frame ends have passed; the final yield just ends the
			// coroutine.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			ApplySafeArea(isPortrait);
			yield return null;
		}

		//switch x and y around for your vector2, this is important for rotating 
		private void SwitchDimensionsToPortait(ref Vector2 input)
		{
			// Makes x the smaller side, e.g. (2340, 1080) becomes (1080, 2340); input already in
			// portrait is left unchanged.
			if (input.x > input.y)
				input = new Vector2(input.y, input.x);
		}

		//Ensure x is alway sthe larger parameter.
		private void EnforceVectorIsLandscape(ref Vector2 input)
		{
			// Puts the larger component in x whatever the input order, e.g. (1080, 2340) becomes
			// (2340, 1080).
			input = new Vector2(Mathf.Max(input.x, input.y), Mathf.Min(input.x, input.y));
		}

		//Take a nice orthographic screen size and apply that to a scalable PlatformScaleMode canvas.
		private void ApplySafeArea(bool isPortait)
		{
			//Get rect transform scale
			var localScale = rectTransform.localScale;
			//Find screen size
			var screenSize = new Vector2(Screen.height, Screen.width);
			//Ensure screensize are appropriate for the orientation
			EnforceVectorIsLandscape(ref screenSize);
			//Get rect transfomr size
			var rectSize = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
			//Ensure desired rect size are appropriate for the orientation
			EnforceVectorIsLandscape(ref rectSize);
			//Get safeArea size
			var safeSize = new Vector2(Screen.safeArea.size.x, Screen.safeArea.size.y);
			//Ensure safeArea size are appropriate for the orientation
			EnforceVectorIsLandscape(ref safeSize);
			//Get safeArea position
			var safePosition = new Vector2(Screen.safeArea.position.x, Screen.safeArea.position.y);
			//Get the root canvas scale, this thing is always coming back as landscape.
			var rootCanvasScale = new Vector2(transform.lossyScale.x, transform.lossyScale.y);
			// All three sizes were forced to landscape above, so swapping here gives each the same
			// portrait layout, with height in y.
			if (isPortait)
			{
				SwitchDimensionsToPortait(ref screenSize);
				SwitchDimensionsToPortait(ref rectSize);
				SwitchDimensionsToPortait(ref safeSize);
			}

			//We need to remove the scaling of the canvas from our desired scale, sneaky, but we can do this for a safe aspect ratio for ui design.
			//Think of the root canvas scale as a grid, and the desired scale for our object is located on that grid, we need to work out it's true coord based on that grid.
			//We can do this with division, and by multiplying our object's scale desire by the inverse scale of the canvas.
			localScale.x /= rootCanvasScale.x;
			// Dividing by the lossy scale cancels the scaling inherited from the parent canvas,
			// leaving the scale in unscaled canvas units.
			localScale.y /= rootCanvasScale.y;
			//our local scale will get overwritten by the scalewith screen size script for ODD, so we calculate the inverse to meet expectations on the target platform.
			var resolutionAdjustFixScale =
				Mathf.Min(safeSize.x / rectSize.x, (isPortait ? safeSize.y : screenSize.y) / rectSize.y);
			// Portrait example: a 1080x2250 safe area and a 1080x1920 rect give min(1080/1080,
			// 2250/1920) = min(1, 1.17) = 1, so width limits the fit. In landscape the height
			// ratio uses the full screen height, not the safe height.
			localScale *= resolutionAdjustFixScale;
			//Apply our adjusted local scale to our object
			rectTransform.localScale = localScale;

			//Determine the offset for our object, while we are in landscape mode, the y offset will be zero since we are not taking into account safe area notches of the top and bottom.
			var portraitTopOffset = isPortait ? screenSize.y - (safePosition.y + safeSize.y) : 0;
			// Example for normal portrait: a screen 2340 tall with a 2250-tall safe area at y 0
			// gives 2340 - 2250 = 90. Upside-down portrait replaces this with the safe area's own
			// y position, and this check also runs when isPortrait is false.
			if (ScreenHelper.GetCurrentAppOrientation() == ScreenOrientation.PortraitUpsideDown)
				portraitTopOffset = safePosition.y;
			//Create vector 3 from offset
			var positionOffset = new Vector3(0,portraitTopOffset,0);
			//Push desired transform offset for our object, negative due to canvas not being visable in editor.
			var rect = rectTransform;
			// Restoring the start position first makes each pass absolute. The subtraction then
			// lowers the world position by the offset, which is zero unless the portrait or
			// upside-down case set it.
			rect.localPosition = initialLocalPosition;
			rect.position -= positionOffset;
		}
	}
}
