namespace SettingsControls
{
    /// <summary>
    /// The unit shown around a setting's value; None shows the bare value.
    /// </summary>
    public enum SettingSymbol
    {
        None,
        Degrees,
        Dollars,
        Feet,
        Inches
    }
}
