/// <summary>
/// Info markers; the value indexes the factory's InfoPrefabs.
/// </summary>
public enum eInfoTypes
{
    InfoMarkerLockUnlock
}
