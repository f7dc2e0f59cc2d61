namespace SettingsControls
{
    /// <summary>
    /// The kind of object a setting belongs to; its name begins the setting's change messages
    /// (for example "CameraFOVChanged").
    /// </summary>
    public enum SettingType
    {
        Asset,
        Camera,
        Wifi
    }
}
