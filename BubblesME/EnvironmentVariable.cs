using UnityEngine;
using System;

/// <summary>
/// Indicates a single string keypair data object for use in a library
/// Aka, "Key 1 = "Value 2"".  
/// 
/// This particular NameValuePair supports base, core level, access from our CAPIBaseURL,
/// which is simply the root itself.  It is not based on the specific
/// client, device, etc..  Those are always stored and are only exposed
/// via convenience properties (this is the core library).
/// </summary>
[Serializable]
public class EnvironmentVariable
{
    /// <summary>
    /// A single name and value pair read from the build settings list.
    /// </summary>
    [SerializeField]
    public string Name;
    [SerializeField]
    public string Value;

    public EnvironmentVariable()
    {
        
    }
}
