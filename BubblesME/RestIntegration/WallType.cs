namespace RestIntegration
{
    /// <summary>
    /// Kept by name in the wall's attributes (wallType).
    /// </summary>
    public enum WallType
    {
        Wall,
        Door,
        Window
    }
}
