/*
 * Holds build and environment settings in a ScriptableObject asset loaded from Resources, and
 * exposes them through static properties. Each static property asks GetData once and keeps the
 * answer in its own static field. GetData looks the name up in the serialized EnvironmentVariables
 * list, falls back to a built-in default, and caches the result in VariableCache. Some values
 * derive from others: ProductKeyDomain and ProductKeyProduct split ProductKey, CAPIBaseURL
 * substitutes the domain, and GetClientInfo combines client, version and environment. Because of
 * these caches, entries must be in the asset or added through SetData before a name is first read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Intentionally designed maintenance of program and system variables
/// which needs to be accessible.
/// </summary>
public class BuildData : ScriptableObject
{
    /// <summary>
    /// Single shared asset, filled lazily by the Instance getter or once by its setter.
    /// </summary>
    private static BuildData LocalInstance;

    [SerializeField]
    private List<ProductEnvironmentVariable> ProductData = new List<ProductEnvironmentVariable>();

    [SerializeField]
    private List<EnvironmentVariable> EnvironmentVariables = new List<EnvironmentVariable>();

    [SerializeField]
    public Products CurrentProduct = 0;

    private Products PrevProduct;

    /// <summary>
    /// Removes only the list entries; VariableCache and the static Local fields keep any values
    /// already read.
    /// </summary>
    public void ClearData()
    {
        EnvironmentVariables.Clear();
    }

    public static BuildData Instance
    {     
        get
        {
            if (LocalInstance == null)
            {
                // Resources.Load returns null when no asset named BuildData is in a Resources
                // folder, so the asset must exist before the first GetData call.
                LocalInstance = Resources.Load<BuildData>("BuildData");
            }
            return LocalInstance;
        }
        set
        {
            if (LocalInstance == null)
            {
                // The setter only fills an empty slot; once an instance is loaded or set, later
                // assignments are ignored.
                LocalInstance = value;
            }
        }
    }

    #region Public convenience access (C#) properties

    private static string LocalBuildVersion = null;

    public static string GetVersion
    {
        get
        {
            // An empty result is requested again on each read, but GetData then returns its cached
            // empty string, so the value stays empty.
            if (string.IsNullOrEmpty(LocalBuildVersion))
            {
                LocalBuildVersion = GetData("Version");
            }
            return LocalBuildVersion;
        }
    }
    private static string LocalBuildNumber = null;

    public static string GetBuildNumber
    {
        get
        {
            if (string.IsNullOrEmpty(LocalBuildNumber))
            {
                LocalBuildNumber = GetData("BuildNumber");
            }
            return LocalBuildNumber;
        }
    }

    private static string LocalBubblesClient = null;
    private static string GetBubblesClient
    {
        get
        {
            if (string.IsNullOrEmpty(LocalBubblesClient))
            {
                LocalBubblesClient = GetData("BubblesClient");
            }
            return LocalBubblesClient;
        }
    }

    private static string LocalEnvironment = null;

    public static string GetEnvironment
    {
        get
        {
            if (string.IsNullOrEmpty(LocalEnvironment))
            {
                // GetData always returns a non-null string, "dev" when no entry is set, so ToLower
                // always has a value to work on.
                LocalEnvironment = GetData(nameof(Environment)).ToLower();
            }
            return LocalEnvironment;
        }
    }

    private static RestService.ClientInfo LocalClientInfo = null;

    public static RestService.ClientInfo GetClientInfo
    {
        // Enum.Parse is case-sensitive here, so the lowercased environment must match a
        // RestService.ClientEnv member name exactly or it throws ArgumentException. The built
        // object is cached, so later changes to the underlying values do not reach it.
        get { return LocalClientInfo ?? (LocalClientInfo = new RestService.ClientInfo() { Client = BuildData.GetBubblesClient, Version = BuildData.GetVersion, Environment = (RestService.ClientEnv)Enum.Parse(typeof(RestService.ClientEnv), BuildData.GetEnvironment) }); }
    }

    private static string LocalLineZVersion = null;

    internal static string GetLineZVersion
    {
        get
        {
            if (string.IsNullOrEmpty(LocalLineZVersion))
            {
                LocalLineZVersion = GetData("LineZ_Version");
            }

            return LocalLineZVersion;
        }
    }

    private static string LocalCAPIVersion = null;

    internal static string GetCAPIVersion
    {
        get
        {
            if (string.IsNullOrEmpty(LocalCAPIVersion))
            {
                LocalCAPIVersion = GetData("CAPI_Version");
            }

            return LocalCAPIVersion;
        }
    }

    private static string LocalDeveloper = null;

    public static string GetDeveloper
    {
        get
        {
            if (string.IsNullOrEmpty(LocalDeveloper))
            {
                LocalDeveloper = GetData("Developer");
            }

            return LocalDeveloper;
        }
    }

    private static string LocalAblyAPIKey = null;

    internal static string AblyAPIKey
    {
        get
        {
            if (string.IsNullOrEmpty(LocalAblyAPIKey))
            {
                LocalAblyAPIKey = GetData("Ably_APIKey");
            }

            return LocalAblyAPIKey;
        }
    }

    private static string LocalProductKey = null;

    public static string ProductKey_DefaultUUID = "00000000-0000-0000-0000-000000000000";
    private static string ProductKey_DefaultDomain = "product.example";


    public static string ProductKey
    {
        get
        {
            if (string.IsNullOrEmpty(LocalProductKey))
            {
                LocalProductKey = GetData(nameof(ProductKey));
            }

            return LocalProductKey;
        }
    }

    private static string LocalProductKeyDomain = null;

    internal static string ProductKeyDomain
    {
        get
        {
            if (string.IsNullOrEmpty(LocalProductKeyDomain))
            {
                //This is for situations where we had not yet fetched the right domain data
                //It splits the data to just return the domain portion
                string[] split = ProductKey.Split(':');
                // With the default key "bubbles:product.example", the split gives "bubbles" and
                // "product.example", so the domain is "product.example". A key without a colon
                // gives one element and the default domain.
                LocalProductKeyDomain = (split.Length > 1) ? split[1] : ProductKey_DefaultDomain;
            }

            return LocalProductKeyDomain;
        }
    }

    public static string LocalProductKeyProduct = null;

    internal static string ProductKeyProduct
    {
        get
        {
            if (string.IsNullOrEmpty(LocalProductKeyProduct))
            {
                //This is for situations where we had not yet fetched the right domain data
                //It splits the data to just return the product portion
                string[] split = ProductKey.Split(':');
                // With the same default key the product part is "bubbles", the text before the
                // first colon.
                LocalProductKeyProduct = (split.Length > 0) ? split[0] : ProductKey_DefaultUUID;
            }

            return LocalProductKeyProduct;
        }
    }

    private static Uri LocalCAPIBaseURL = null;

    internal static Uri CAPIBaseURL
    {
        get
        {
            if (LocalCAPIBaseURL == null)
            {
                LocalCAPIBaseURL = new Uri(GetData(nameof(CAPIBaseURL)).Replace("{productkeydomain}", ProductKeyDomain));
            }

            return LocalCAPIBaseURL;
        }
    }

    #endregion

    /// <summary>
    /// Per-instance cache of every name GetData has resolved, including names that resolved to a
    /// default or to an empty string.
    /// </summary>
    private Dictionary<string, string> VariableCache = new Dictionary<string, string>();

    public static string GetData(string field)
    {
        string rv = "";
        // A name is resolved only once, so values added by SetData after its first read are not
        // seen.
        if (Instance.VariableCache.ContainsKey(field) == false)
        {
            foreach (EnvironmentVariable kvp in Instance.EnvironmentVariables)
            {
                // The first entry with an exactly matching name wins, so a duplicate appended
                // later by SetData does not replace it.
                if (kvp.Name == field)
                {
                    rv = kvp.Value;
                    break;
                }
            }

            // A null or empty stored value counts as missing and gets the default below.
            if (string.IsNullOrEmpty(rv))
            {
                switch (field)
                {
                    case nameof(Environment):
                        rv = "dev";
                        break;
                    case "BubblesClient":
                        rv = "unity";
                        break;
                    case nameof(CAPIBaseURL):
                        rv = "https://capi2.{productkeydomain}";
                        break;
                    case "CAPI_Version":
                        rv = "latest";
                        break;
                    case "LineZ_Version":
                        rv = "latest";
                        break;
                    case nameof(ProductKey):
                        rv = "bubbles:product.example";
                        break;
                    case "EagleEyeScheme":
                        rv = "https";
                        break;
                    // Names without a default resolve to an empty string, never null.
                    default:
                        rv = "";
                        break;
                }
            }

            Instance.VariableCache[field] = rv;
        }

        return Instance.VariableCache[field];
    }

    /// <summary>
    /// Appends without checking for an existing name and without touching VariableCache.
    /// </summary>
    public void SetData(string field, string newData)
    {
        var found = new EnvironmentVariable() { Name = field, Value = newData };
        EnvironmentVariables.Add(found);

        Debug.Log("Added field '" + field + "'.");
    }

    public void OnValidate()
    {
    }
}
