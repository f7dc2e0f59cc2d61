/// <summary>
/// Plain data holder for one asset: title, wall height, scale factor, position, a four-part (X, Y,
/// Z, W) rotation, scale, prefab name and wall type. Every value is a settable property, and the
/// class has no logic.
/// </summary>
public class MENodeAsset
{
    public string Title { get; set; }
    public float WallHeight { get; set; }

    public float MEScaleFactor { get; set; }

    public float PositionX { get; set; }
    public float PositionY { get; set; }
    public float PositionZ { get; set; }

    public float RotationX { get; set; }
    public float RotationY { get; set; }
    public float RotationZ { get; set; }
    public float RotationW { get; set; }

    public float ScaleX { get; set; }
    public float ScaleY { get; set; }
    public float ScaleZ { get; set; }

    public string PrefabName { get; set; }
    public string WallType { get; set; }

}
