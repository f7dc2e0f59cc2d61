/*
 * Popup message names; QRManager sends these same strings as literals.
 */
namespace Bubbles_ME
{
    /// <summary>
    /// Message names.
    /// </summary>
    public static class BoomEvents
    {
        public const string ShowPopup = "ShowPopup";
        public const string HidePopup = "HidePopup";
    }
}
