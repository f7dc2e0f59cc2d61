/*
 * Names device platforms, with UnKnown as the default zero value.
 */
namespace Bubbles.Helpers
{
	public enum SystemDeviceType
	{
		UnKnown,
		WIN,
		OSX,
		IPHONE,
		IPAD,
		ANDROID
	}
}
