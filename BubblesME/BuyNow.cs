/*
 * Button that sends CatalogVendorPurchase with the vendor stored by Init as its parameter when
 * clicked.
 */
using DraraVel;
using UnityEngine;

public class BuyNow : MyMonoBehaviour
{
    protected string Vendor;
    public void Init(string vendor)
    {
        Vendor = vendor;
    }
    public void OnClick()
    {
        Debug.Log("Buy Name");
        aja.SendMessage("CatalogVendorPurchase", "", "", Vendor);
    }
}
