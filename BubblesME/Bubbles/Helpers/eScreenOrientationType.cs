/*
 * Two screen orientations, with PORTRAIT as the default zero value.
 */
namespace Bubbles.Helpers
{
	public enum eScreenOrientationType
	{
		PORTRAIT,
		LANDSCAPE
	}
}
