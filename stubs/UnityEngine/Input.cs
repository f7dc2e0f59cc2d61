// Stand-in for Unity's legacy input: no device but a keyboard whose keys the host presses (PressKey), so no touches or buttons down, the mouse at zero; the on-screen keyboard is absent.
using System;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public enum KeyCode
	{
		None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		A = 97, D = 100, E = 101, L = 108, Q = 113, S = 115, W = 119,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, LeftCommand = 310
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static int touchCount => 0;
		public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
		public static Vector3 mousePosition => Vector3.zero;
		public static Vector2 mouseScrollDelta => Vector2.zero;
		public static bool anyKey => Time.frameCount == s_PressedFrame;
		public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
		public static bool GetKey(KeyCode key) => GetKeyDown(key);
		public static bool GetKeyDown(KeyCode key) => key == s_Pressed && anyKey;
		public static bool GetKeyUp(KeyCode key) => key == s_Pressed && Time.frameCount == s_PressedFrame + 1;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
		public static float GetAxis(string axisName) => 0f;

		static KeyCode s_Pressed;
		static int s_PressedFrame = -1;
		/// <summary>Not a Unity API, the host's part: a key of the keyboard pressed: down during the next frame, up in the one after.</summary>
		public static void PressKey(KeyCode key) { s_Pressed = key; s_PressedFrame = Time.frameCount; }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public class TouchScreenKeyboard
	{
		public static bool isSupported => false;
		public static bool visible => false;
		public static Rect area => new Rect(0f, 0f, 0f, 0f);
	}
}
