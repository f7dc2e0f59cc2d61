/// <summary>
/// Image size choices from small to hudge, numbered 0 to 3.
/// </summary>
public enum eImagePurpose
{
    small,
    medium,
    large,
    hudge
}
