using UnityEngine;
using System;

/// <summary>
/// Indicates a single string keypair data object for use in a library
/// Aka, "Key 1 = "Value 2"".  
///
/// This particular NameValuePair supports specific interaction or access
/// with our CAPI service, when used as part of a library.  
/// </summary>
[Serializable]
public class ProductEnvironmentVariable : EnvironmentVariable
{
    /// <summary>
    /// Adds an upgrade code to the name and value pair.
    /// </summary>
    [SerializeField]
    public string UpgradeCode;

    public ProductEnvironmentVariable() : base()
    {

    }
}
