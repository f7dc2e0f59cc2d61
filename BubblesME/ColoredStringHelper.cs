/*
 * Converts colours between Unity Color or 0–1 RGB floats and six-digit hex strings without a
 * leading '#'. It also keeps a rich-text image-rules message tinted with the first project colour.
 * The Color-based methods are thin wrappers: ParseColorToHex calls ParseRGBToHex, and
 * ParseHexToColor calls ParseHexToRGB and adds an alpha.
 */
using UnityEngine;

public static class ColoredStringHelper
{
    private static int[] ProjectTypeColors = new int[] { 0x2BAACC, 0xECAD4E, 0x5ACF7D };
    /// <summary>
    /// Static initialisers run in textual order, so the array above has to stay declared before
    /// this line or it would still be null here. "X6" gives six uppercase hex digits with no '#'.
    /// </summary>
    private static string ProjectColor = ProjectTypeColors[0].ToString("X6");
    /// <summary>
    /// Built once during static initialisation, after ProjectColor above, so the colour tags
    /// carry the first project type's colour.
    /// </summary>
    private static string ImageRules = "<color=#" + ProjectColor + ">Image Rules:</color>\n" +
        "<size=38> - Minumun size of<color=#" + ProjectColor + "> 400 x 400</color> pixels\n" +
        " - Maximum file size of <color=#" + ProjectColor + ">35 mb </color>";

    public static string GetImageRules()
    {
        return ImageRules;
    }


    public static string ParseColorToHex(Color color)
    {
        return ParseRGBToHex(color.r, color.g, color.b);
    }


    public static string ParseRGBToHex(float r, float g, float b)
    {
        string valueToReturn = "";
        // Each channel is scaled from 0–1 to 0–255 and rounded, then written as two hex digits;
        // for example r = 0.5 gives 127.5, which rounds to 128 and becomes "80".
        int rValue = Mathf.RoundToInt(255 * r);
        int gValue = Mathf.RoundToInt(255 * g);
        int bValue = Mathf.RoundToInt(255 * b);

        valueToReturn = rValue.ToString("X2").ToUpper()
            + gValue.ToString("X2").ToUpper()
            + bValue.ToString("X2").ToUpper();
        // Every conversion writes a line to the Unity log.
        Debug.Log(string.Format("ConvertRGBToHex - {0},{1},{2} to {3},{4},{5} to {6}", r, g, b, rValue, gValue, bValue, valueToReturn));
        return valueToReturn;
    }

    public static Vector3 ParseHexToRGB(string hex)
    {
        Vector3 valueToReturn = Vector3.zero;
        // Null or empty input returns black (all zeros). Otherwise the first six characters are
        // read as RRGGBB, so a leading '#' would shift every pair, and non-empty input shorter
        // than six characters throws from Substring.
        if (!string.IsNullOrEmpty(hex))
        {
            string R = "0x" + hex.Substring(0, 2);
            string G = "0x" + hex.Substring(2, 2);
            string B = "0x" + hex.Substring(4, 2);
            int rInt = System.Convert.ToInt32(R, 16);
            int gInt = System.Convert.ToInt32(G, 16);
            int bInt = System.Convert.ToInt32(B, 16);

            // Each byte is scaled back to 0–1; for example "80" is 128, and 128 / 255 ≈ 0.502.
            valueToReturn.x = rInt / 255f;
            valueToReturn.y = gInt / 255f;
            valueToReturn.z = bInt / 255f;
        }

        return valueToReturn;
    }

    /// <summary>
    /// Extension method on string; alpha defaults to fully opaque.
    /// </summary>
    public static Color ParseHexToColor(this string hex, float alpha=1)
    {
        Vector3 parsedVector = ColoredStringHelper.ParseHexToRGB(hex);
        return new Color(parsedVector.x, parsedVector.y, parsedVector.z, alpha);
    }
}
