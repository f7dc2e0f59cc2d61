/// <summary>
/// Lists attribute types, with Other as the default value 0.
/// </summary>
public enum eAttribureType
{
    Other,
    Tabs,
    Mechanism,
    Configuration,
    Handing,
    Active,
    Keyed
}
