/*
 * Describes a color as four float channels, R, G, B and A, behind an interface; ColorModel
 * implements it as a plain property bag.
 */
using UnityEngine;

//=================================================================
public interface IColorModel
{
    float R { get; set; }
    float G { get; set; }
    float B { get; set; }
    float A { get; set; }
}

//=================================================================
public class ColorModel : IColorModel
{
    public float R { get; set; }
    public float G { get; set; }
    public float B { get; set; }
    public float A { get; set; }
}
