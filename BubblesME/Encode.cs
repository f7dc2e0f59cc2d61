/*
 * Static helpers for Base64 over UTF-8 text, random IDs built from GUIDs, UTC timestamp strings
 * and parsing, a white-or-black text colour choice, vendor image paths, and an email format check.
 * The email check uses one regex that is built when the class is first initialised.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using System.Text.RegularExpressions;

public class Encode
{
    private static Regex ValidEmailRegex = CreateValidEmailRegex();

    public static string VendorFolder = "Vendors";

    public static string ToBase64Encode(string text)
    {
        if(string.IsNullOrEmpty(text))
        {
            // Null or empty input is returned as is, so null stays null instead of throwing.
            return text;
        }
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    public static string ToBase64Decode(string base64EncodedText)
    {
        if (string.IsNullOrEmpty(base64EncodedText))
        {
            return base64EncodedText;
        }
        byte[] data = Convert.FromBase64String(base64EncodedText);
        return Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// Unlike ToBase64Decode, invalid Base64 does not throw here; the input string comes back
    /// unchanged.
    /// </summary>
    public static string ToBase64DecodeTry(string base64EncodedText)
    {
        if (string.IsNullOrEmpty(base64EncodedText))
        {
            return base64EncodedText;
        }

        string valueToReturn = base64EncodedText;

        try {
            byte[] data = Convert.FromBase64String(base64EncodedText);
            valueToReturn = Encoding.UTF8.GetString(data);
        } catch(Exception)
        {
            
        }
        return valueToReturn;
    }

    public static string GetNewObjID()
    {
        // Reads the first 8 bytes of a fresh GUID as a signed 64-bit integer and prints it in
        // decimal, so the ID can be negative.
        byte[] data = Guid.NewGuid().ToByteArray();
        return string.Format("{0}", BitConverter.ToInt64(data, 0));
    }

    public static string GetNewUUID()
    {
        return Guid.NewGuid().ToString();
    }

    public static string GetTimeStamp()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");//"2018-07-18T14:25:23Z"
    }

    public static string GetUTCTimeStamp()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:sszzz");
    }

    public static DateTime ParseTimeStamp(string timeStamp)
    {
        // Uses the current culture's parsing rules and throws FormatException on text it cannot
        // parse.
        return DateTime.Parse(timeStamp);
    }
    
    public static Color GetTextColor(float magnitude)
    {       
        // Written as "not greater than" so that exactly 1.5, and NaN, both give white; only values
        // above 1.5 give black.
        if(!(magnitude > 1.5f))
        {
            return Color.white;
        } else
        {
            return Color.black;
        }
    }

    public static string VendorImagePath(string vendor, string image)
    {
        // Joins the parts with '/', e.g. ("v1", "a.png") gives "Vendors/v1/a.png".
        return VendorFolder + "/" + vendor + "/" + image;
    }

    private static Regex CreateValidEmailRegex()
    {
        // The local part is either a quoted string or a run of allowed characters in which a dot
        // cannot lead, follow another dot, or end it. The domain must begin and end with a letter
        // or digit and finish with a letters-only suffix after a dot. Matching ignores case.
        string validEmailPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
            + @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
            + @"@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

        return new Regex(validEmailPattern, RegexOptions.IgnoreCase);
    }


    internal static bool EmailIsValid(string emailAddress)
    {
        // Regex.IsMatch throws ArgumentNullException when the address is null.
        return ValidEmailRegex.IsMatch(emailAddress);
    }
}
