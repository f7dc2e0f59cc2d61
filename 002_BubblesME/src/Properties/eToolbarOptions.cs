namespace Properties
{
    /// <summary>
    /// What the properties panel lists; the name is shown as the toolbar title and the value indexes
    /// its toggles.
    /// </summary>
    public enum eToolbarOptions
    {
        Attributes,
        Sensors
    }
}
