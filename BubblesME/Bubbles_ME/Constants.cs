namespace Bubbles_ME
{
    public static class Constants
    {
        /// <summary>
        /// Popup names, and the popup flag that keeps the selection.
        /// </summary>
        public static class NameOfPopup
        {
            public const string ProgressBar = "ProgressBar";
            public const string DoNotForceDeselect = "DoNotForceDeselect";
        }
    }
}
