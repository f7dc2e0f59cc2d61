/*
 * Measures the screen, sizes the standalone window and reports orientation. The resolution setters
 * store the requested aspect ratio and the computed size in static fields, clamp the size to at
 * most 2560x1920 and no taller than the source, then open a window shrunk by fixed margins.
 * UpdateScreenResolution reapplies the stored aspect when the monitor width differs from the
 * stored width. Every orientation getter routes through GetCurrentAppOrientation, which returns
 * LandscapeLeft at once because IsStandalone is always true.
 */
using UnityEngine;


using ToggleGroup = UnityEngine.UI.ToggleGroup;

namespace Bubbles.Helpers
{
	public static class ScreenHelper
	{
		#region MESHES
		static float Max_ScreenWidth = 2560;
		static float Max_ScreenHeight = 1920;

		/// <summary>
		/// Pixels subtracted from the computed width and height just before the window is set.
		/// </summary>
		static int WidthBuffer = 100;
		static int HeightBuffer = 110;
		#endregion

		/// <summary>
		/// Size from the last SetScreenResolution call, before the buffers are subtracted; it
		/// starts at zero, so the first UpdateScreenResolution always applies a resolution.
		/// </summary>
		static Vector2 CurrentSetResolution = new Vector2(0, 0);
		static Vector2 CurrentSetAspectRatio = new Vector2(0, 0);

		#region GETTERS
		public static float GetScreenWidth(){
			return UnityEngine.Screen.width * UnityEngine.Screen.dpi;
		}

		public static float GetScreenHeight(){
			return UnityEngine.Screen.height * UnityEngine.Screen.dpi;
		}

		public static float GetScreenDiagonalLength_Inches(){
			// Determine the screen size in inches
			float x = UnityEngine.Screen.width / Screen.dpi;
			float y = UnityEngine.Screen.height / Screen.dpi;
			return UnityEngine.Mathf.Sqrt (UnityEngine.Mathf.Pow(x, 2) + Mathf.Pow(y, 2));
		}

		public static float GetScreenDiagonalLength_Centimeters(){
			float ScreenDiagonalLength = GetScreenDiagonalLength_Inches ();
			float ScreenDiagonalLength_CM = (ScreenDiagonalLength * 2.54f); //diag length in centimeters
			return ScreenDiagonalLength_CM;
		}
		#endregion

		#region RESOLUTION SETTERS

		public static void UpdateScreenResolution(){
			if (DeviceHelper.IsStandalone) {
				// Compares the monitor width with the stored clamped width, so on a 3840-wide
				// monitor the stored 2560 never matches and the resolution is set again on each
				// call.
				if (Screen.currentResolution.width != CurrentSetResolution.x) {
					SetScreenResolution (CurrentSetAspectRatio.x, CurrentSetAspectRatio.y);
				}
			}
		}

		public static void SetScreenResolution(float aspectX = 0, float aspectY = 0){
			if (DeviceHelper.IsStandalone) {
				SetScreenResolution (Screen.currentResolution, aspectX, aspectY);
			}
		}
		public static void SetScreenResolution(Resolution desiredResolution, float aspectX = 0, float aspectY = 0){
			if (DeviceHelper.IsStandalone) {
				CurrentSetAspectRatio.x = aspectX;
				CurrentSetAspectRatio.y = aspectY;

				// Both aspect parts must be non-zero to lock; if either is 0 the source aspect is
				// kept, and the stored pair is reused by UpdateScreenResolution.
				if (aspectX != 0 && aspectY != 0)
					CurrentSetResolution = LockAspectRatio (desiredResolution.width, desiredResolution.height, aspectX, aspectY);
				else
					CurrentSetResolution = MatchAspectRatio (desiredResolution.width, desiredResolution.height);

				// The window is always windowed, at the source refresh rate: an unlocked 3840x2160
				// source becomes 2560x1440, then a 2460x1330 window.
				Screen.SetResolution ((int)CurrentSetResolution.x - WidthBuffer, (int)CurrentSetResolution.y - HeightBuffer, false, desiredResolution.refreshRate);
			}
		}

		private static Vector2 MatchAspectRatio (float w, float h){
			float aspect = w / h;
			float screenWidth = w;
			float screenHeight = h;
			//// First off, if width is greater than 2560f, make it exactly 2560f. Also adjust height accordingly so the aspect ratio is preserved /////
			if (screenWidth > Max_ScreenWidth) {
				screenWidth = Max_ScreenWidth;
				screenHeight = screenWidth / aspect;
			}
			//// Now, if the original height was smaller than 1920f, the width will still be higher than 2560, so if height is greater than 1920, make it exactly 1920 and readjust to keep the aspect ratio /////
			if (screenHeight > Max_ScreenHeight || screenHeight > h) {
				screenHeight = Mathf.Min(Max_ScreenHeight, h);
				screenWidth = aspect * screenHeight;
			}

			//// Cool! The result should be a height <= 1920f, and a width <= 2560f with aspect ratio preserved /////
			return new Vector2(screenWidth, screenHeight);
		}

		/// <summary>
		/// Width is clamped to 2560 and height is derived from x:y; if that height is taller than
		/// 1920 or the source, it is capped and the width is derived back. For 1920x1080 at 4:3,
		/// the height 1440 exceeds 1080, giving 1440x1080.
		/// </summary>
		private static Vector2 LockAspectRatio (float w, float h, float x, float y){
			float screenWidth = w;
			float screenHeight = h;

			if (screenWidth > Max_ScreenWidth) {
				screenWidth = Max_ScreenWidth;
			}
			screenHeight = screenWidth / x * y;
			if (screenHeight > Max_ScreenHeight || screenHeight > h) {
				screenHeight = Mathf.Min(Max_ScreenHeight, h);
				screenWidth = screenHeight / y * x;
			}

			return new Vector2(screenWidth, screenHeight);
		}
		#endregion

		#region ORIENTATION SETTERS/GETTERS
		public static bool IsOrientationPortait(){
			if (GetCurrentAppOrientation () == ScreenOrientation.Portrait || GetCurrentAppOrientation () == ScreenOrientation.PortraitUpsideDown)
				return true;
			return false;
		}

		public static bool IsOrientationLandscape(){
			if (GetCurrentAppOrientation () == ScreenOrientation.LandscapeLeft || GetCurrentAppOrientation () == ScreenOrientation.LandscapeRight)
				return true;
			return false;
		}

		public static eScreenOrientationType GetOrientationType(){
			if(!IsOrientationPortait())
				return eScreenOrientationType.LANDSCAPE;
			return eScreenOrientationType.PORTRAIT;
		}

		public static OrientationLock CurrentOrientationLock = OrientationLock.None;
		/// <summary>
		/// When IsStandalone is false, this getter also writes Screen.orientation as a side effect.
		/// </summary>
		public static ScreenOrientation GetCurrentAppOrientation(){
			if (DeviceHelper.IsStandalone == true)
				return ScreenOrientation.LandscapeLeft; //no need to try to fix this when we dont use it for the standalones

			ScreenOrientation ScrOr = Screen.orientation;

			DeviceOrientation DevOr = Input.deviceOrientation;
			switch (CurrentOrientationLock) {
			case OrientationLock.None:
				ScrOr = ScreenOrientation.AutoRotation;
				if (DevOr != DeviceOrientation.Unknown)
					ScrOr = (ScreenOrientation)DevOr;
				break;
			case OrientationLock.PORTRAIT:
				ScrOr = ScreenOrientation.Portrait;
				break;
			case OrientationLock.BOTH_PORTRAITS:

				break;
			case OrientationLock.LANDSCAPE:
				if ((Screen.orientation == ScreenOrientation.Portrait) || (Screen.orientation == ScreenOrientation.PortraitUpsideDown))
					ScrOr = ScreenOrientation.LandscapeLeft;
				else {
					ScrOr = ScreenOrientation.AutoRotation;
					if (DevOr == DeviceOrientation.LandscapeLeft || DevOr == DeviceOrientation.LandscapeRight)
						ScrOr = (ScreenOrientation)DevOr;
				}
				break;
			}

			Screen.orientation = ScrOr;

			// AutoRotation is not a concrete orientation, so the value is read back from
			// Screen.orientation after the assignment.
			if (ScrOr != ScreenOrientation.AutoRotation)
				return ScrOr;

			return Screen.orientation;
		}

		public static void SetAllowedOrientation(bool allowLandscapeLeft, bool allowLandscapeRight, bool allowPortrait, bool allowPortraitUpsideDown)
		{
		}

		public static void SetOrientationLock(bool lockOrientation = true, OrientationLock lockToCheck = OrientationLock.None)
		{
		}

		public static void InitializeOrientation(OrientationLock lockToCheck = OrientationLock.None)
		{
		}

		#endregion
	}
}
