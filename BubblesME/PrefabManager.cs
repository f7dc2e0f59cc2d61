using System;
using UnityEngine;

[Serializable]
public class PrefabData {
    public eME_Modes Name;
    public GameObject Prefab;
}

/// <summary>
/// The last PrefabManager to run Awake becomes Instance.
/// </summary>
public class PrefabManager : MonoBehaviour
{
    public static PrefabManager Instance;

    [LabeledArray(typeof(eME_Modes))]
    public PrefabData[] PrefabData;


    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// gets the prefab from the perfabmanager using the name.
    /// </summary> 
    /// <param name="prefabName"> the name of the prefab
    /// </param>
    public GameObject GetPrefabByName(string prefabName)
    {
        GameObject returnObj = null;
        // search for the prefab we want to create
        // if we find it, set it to be used for the new object
        foreach (PrefabData data in PrefabData)
        {
            // Matches the prefab asset's name, not the enum Name. The first match wins, and each
            // null slot met before it is logged.
            if (data.Prefab != null)
            {
                if (prefabName != data.Prefab.name) { continue; }

                returnObj = data.Prefab;
                break;
            }
            else
            {
                Debug.LogError("Invalid Prefab Object [" + prefabName + "]- Prefab is NULL");
            }
        }
        // Returns null when nothing matches.
        return returnObj;
    }

    /// <summary>
    /// Gets the prefab from the perfab manager using the type.  we are
    /// switching from name strings to enum values
    /// </summary>
    public GameObject GetPrefabByType(eME_Modes type) {
        GameObject returnObj = null;
        // Returns the first entry with this enum value, whose Prefab may be null.
        foreach (PrefabData data in PrefabData) {
            if (type == data.Name) {
                returnObj = data.Prefab;
                break;
            }
        }
        return returnObj;
    }

}
