/// <summary>
/// Distinguishes furnishing assets from cabinet assets, with FURNISHING as 0 and CABINET as 1.
/// </summary>
public enum eAssetType
{
    FURNISHING,
    CABINET
}
