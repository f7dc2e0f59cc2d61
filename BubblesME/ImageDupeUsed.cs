/*
 * Maps a location string to an image size purpose through one static dictionary that all callers
 * share. AssetTypeModel and AssetTypeListModel hold id/name pairs and a list of them, while
 * ImageDupePurpose pairs a location with a purpose. The dictionary is null until SetTestData fills
 * it or something else assigns it. GetPurposeByNodeType only reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class AssetTypeModel
{
    public string id { get; set; }

    public string name { get; set; }
}

public class AssetTypeListModel
{
    public List<AssetTypeModel> Assets { get; set; }
}

public class ImageDupePurpose
{
    public string location { get; set; }
    public string purpose { get; set; }
}

public class ImageDupeUsed
{
    [JsonProperty]
    public static Dictionary<string, ImageDupePurpose> ImageDupePurpose;

    /// <summary>
    /// The lookup is a linear scan over the values and ignores the keys. The first entry whose
    /// location is exactly equal (ordinal, case-sensitive) is returned. Dictionary order is not
    /// guaranteed, so with duplicate locations the match is unspecified. A null dictionary or no
    /// match returns "small".
    /// </summary>
    public static string GetPurposeByNodeType(string location)
    {
        string returnValue = "small";

        if (ImageDupePurpose != null)
        {
            foreach (KeyValuePair<string, ImageDupePurpose> kvp in ImageDupePurpose)
            {
                if (kvp.Value.location == location)
                {
                    return kvp.Value.purpose;
                }
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Replaces any existing dictionary with six fixed entries. Lookups give, for example, "tile" →
    /// "large", "userIcon" → "small" and "unknown" → "small". The "ALL" entry only matches the
    /// literal location "ALL", which gives "medium".
    /// </summary>
    public static void SetTestData()
    {
        ImageDupePurpose = new Dictionary<string, ImageDupePurpose>();

        int index = 0;

        ImageDupePurpose purpose1 = new ImageDupePurpose
        {
            location = "workspaceIcon",
            purpose = "small"
        };

        // The postfix increment uses the old value first, so the keys run "0" to "4".
        ImageDupePurpose.Add(index++.ToString(), purpose1);

        ImageDupePurpose purpose2 = new ImageDupePurpose
        {
            location = "tile",
            purpose = "large"
        };

        ImageDupePurpose.Add(index++.ToString(), purpose2);

        ImageDupePurpose purpose3 = new ImageDupePurpose
        {
            location = "settings",
            purpose = "large"
        };

        ImageDupePurpose.Add(index++.ToString(), purpose3);

        ImageDupePurpose purpose4 = new ImageDupePurpose
        {
            location = "smartIconThumbnail",
            purpose = "medium"
        };

        ImageDupePurpose.Add(index++.ToString(), purpose4);

        ImageDupePurpose purpose5 = new ImageDupePurpose
        {
            location = "userIcon",
            purpose = "small"
        };

        ImageDupePurpose.Add(index++.ToString(), purpose5);

        ImageDupePurpose purpose6 = new ImageDupePurpose
        {
            location = "ALL",
            purpose = "medium"
        };

        // This entry uses the fixed key "Override" rather than the counter.
        ImageDupePurpose.Add("Override", purpose6);
    }
}
