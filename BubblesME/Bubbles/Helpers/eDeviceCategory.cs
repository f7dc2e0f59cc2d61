/*
 * Splits devices into MOBILE and TABLET, with MOBILE as the default value.
 */
namespace Bubbles.Helpers
{
	public enum eDeviceCategory
	{
		MOBILE,
		TABLET
	}
}
