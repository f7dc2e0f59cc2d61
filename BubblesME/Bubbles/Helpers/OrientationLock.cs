/*
 * Names orientation locks: None, portrait, both portraits or landscape; None is zero.
 */
namespace Bubbles.Helpers
{
	public enum OrientationLock
	{
		None,
		PORTRAIT,
		BOTH_PORTRAITS,
		LANDSCAPE
	}
}
