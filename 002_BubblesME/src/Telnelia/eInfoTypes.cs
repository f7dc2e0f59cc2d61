namespace Telnelia
{
    /// <summary>
    /// Kinds of info marker; the value indexes TelneliaFactory's prefabs.
    /// </summary>
    public enum eInfoTypes
    {
        InfoMarkerLockUnlock
    }
}
