namespace FendaTo.Framework
{
    /// <summary>
    /// Names of popups, as PopupManager shows, hides and keeps parameters for them.
    /// </summary>
    public static class PopupName
    {
        public const string ProgressBar = "ProgressBar";
        public const string DeactivateAccount = "DeactivateAccount";
        public const string TransferOwnership = "TransferOwnership";
    }
}
