/*
 * Sets the serialized Asset active or inactive from the boolean first parameter of each
 * SafetyAssetOnShow message.
 */
using UnityEngine;

using FendaTo;

public class SafetyAsset : MyMonoBehaviour
{
    [SerializeField]
    GameObject Asset;

	void Start ()
    {
        Messenger.AddMessageListener(SafetyAssetOnShow, "SafetyAssetOnShow", "", "");
	}

    public void SafetyAssetOnShow(string filter, object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);
        Asset.SetActive(show);
    }
}
