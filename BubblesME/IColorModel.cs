/// <summary>
/// Declares four settable float properties, named A, B, G and R.
/// </summary>
public interface IColorModel
{
    float A { get; set; }
    float B { get; set; }
    float G { get; set; }
    float R { get; set; }
}
