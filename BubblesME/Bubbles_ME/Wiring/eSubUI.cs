namespace Bubbles_ME.Wiring
{
    /// <summary>
    /// Wiring toolbar panels; the value is the panel's index in WiringToolbar.SubUITransform.
    /// </summary>
    public enum eSubUI
    {
        Paths = 0,
        Runs = 1,
        Extend = 2,
        AddPath = 3,
        ConnectPath = 4
    }
}
