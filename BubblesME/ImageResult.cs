/// <summary>
/// Holds image bytes as a string together with an integer id.
/// </summary>
public class ImageResult
{
    public string bytes { get; set; }
    public int id { get; set; }
}

public class ProjectImageResult
{
    public ImageResult result { get; set; }
}
