/*
 * Classifies the running platform from the operating system string and the screen size.
 * GetDeviceType caches the first recognised OS in a static field, and the IsDevice properties
 * compare against that cache. The tablet check combines screen diagonal and aspect with
 * IsStandalone, which is fixed at true, so GetDeviceCategory always returns TABLET.
 */
using UnityEngine;

namespace Bubbles.Helpers
{
	public static class DeviceHelper
	{
		static SystemDeviceType DT = SystemDeviceType.UnKnown;

		/// <summary>
		/// THIS IS NOT FOR UI! USE DeviceHelper's eDeviceCategory
		///   TO COVER THE CATEGORY AND BETTER SPLIT THE CASES!
		/// </summary>
		/// <returns></returns>
		public static SystemDeviceType GetDeviceType(){
			// Only an UnKnown cache triggers a lookup, so an unrecognised OS string is parsed
			// again on every call.
			if (DT == SystemDeviceType.UnKnown) {
				string os = SystemInfo.operatingSystem;

				// Matching is a case-insensitive substring search in this order, so a string
				// containing more than one keyword takes the first match.
				if (os.ToLower ().Contains ("windows"))
					DT = SystemDeviceType.WIN;
				else if (os.ToLower ().Contains ("mac"))
					DT = SystemDeviceType.OSX;
				else if (os.ToLower ().Contains ("iphone"))
					DT = SystemDeviceType.IPHONE;
				else if (os.ToLower ().Contains ("ipad"))
					DT = SystemDeviceType.IPAD;
				else if (os.ToLower ().Contains ("android"))
					DT = SystemDeviceType.ANDROID;
				else
					DT = SystemDeviceType.UnKnown;
			}

			return DT;
		}

		//Main
		public static bool IsDeviceOSX { get { return GetDeviceType() == SystemDeviceType.OSX; } }
		public static bool IsDeviceWIN { get { return GetDeviceType() == SystemDeviceType.WIN; } }
		public static bool IsDeviceIPHONE { get { return GetDeviceType() == SystemDeviceType.IPHONE; } }
		public static bool IsDeviceIPAD { get { return GetDeviceType() == SystemDeviceType.IPAD; } }
		public static bool IsDeviceANDROID { get { return GetDeviceType() == SystemDeviceType.ANDROID; } }

		//Other

		public static bool IsDeviceTablet(){
			float screenDiagonalInch = ScreenHelper.GetScreenDiagonalLength_Inches ();
			// Both operands are ints, so the division truncates: 1920x1080 gives 1, while
			// 2400x1080 gives 2 and fails the < 2 test.
			int screenRatio = Mathf.Max (Screen.width, Screen.height) / Mathf.Min (Screen.width, Screen.height);
			return (screenDiagonalInch > 6.5f && screenRatio < 2.0f) || IsStandalone;
		}

		public static bool IsStandalone { get{ return true; } }

		public static eDeviceCategory GetDeviceCategory(){
			if (!IsDeviceTablet())
				return eDeviceCategory.MOBILE;

			return eDeviceCategory.TABLET;
		}

		//Use this to check if device supports camera API
		public static bool ArePicturesEnabled(){
			return false;
		}
	}
}
