/// <summary>
/// Properties toolbar pages; the value indexes the toolbar's toggles and is saved in PlayerPrefs.
/// </summary>
public enum eToolbarOptions
{
    Attributes,
    Sensors
}
