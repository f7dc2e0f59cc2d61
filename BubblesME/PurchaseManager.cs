/*
 * Turns a purchase message into a vendor cart and opens its checkout page. CreateCart splits the
 * message text on commas and starts the CreateCartAndApply coroutine, which picks one of two
 * vendor setting sets from the first entry, POSTs the remaining entries as a JSON cart, and on
 * success opens the checkout URL with the returned cart uuid appended. Failures are only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bubbles;
using Bubbles.Models;
using PribeZo;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;

public class PurchaseManager : MyMonoBehaviour
{
    public string EvvovelEndpoint;
    public string EvvovelUUID;
    public string EvvovelCheckOutUrl;

    public string IxririxEndpoint;
    public string IxririxUUID;
    public string IxririxCheckOutUrl;

    protected Items MyItems;
    protected UnityWebRequest UWR;

    public void Start()
    {
        aja.AddMessageListener(CreateCart, "PurchaseManagerCreateCart");
    }

    //from a message string
    public void CreateCart(string filter, object[] p)
    {
        // Element 0 is the vendor and the rest are product ids, e.g. "EVVOVEL,12,34".
        string[] products = aja.ParseParam<string>(p, 0).Split(',');
        StartCoroutine(CreateCartAndApply(products));
    }

    public IEnumerator CreateCartAndApply(string[] data)
    {
        string url, vendorGuid, checkOutUrl;
        // Any vendor string that is not Evvovel falls through to the Ixririx settings.
        if (data[0].Contains("EVVOVEL"))
        {
            url = EvvovelEndpoint;
            vendorGuid = EvvovelUUID;
            checkOutUrl = EvvovelCheckOutUrl;
        }
        else
        {
            url = IxririxEndpoint;
            vendorGuid = IxririxUUID;
            checkOutUrl = IxririxCheckOutUrl;
        }


        var cartItems = new CartItemsModel()
        {
            items = new List<CartItemModel>()
        };
        MyItems = new Items { items = new List<Item>() };

        // Starts at 1 to skip the vendor; each id becomes one item of quantity 1, so
        // "EVVOVEL,12,34" sends two items and a vendor alone sends an empty list.
        for (var i = 1; i < data.Length; i++)
        {

            var id = data[i];
            var cartItemModel = new CartItemModel() { product_id = id, quantity = 1 };
            cartItems.items.Add(cartItemModel);
        }

        //Create a post request
        UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        var jsonCartItems = JsonConvert.SerializeObject(cartItems);
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonCartItems);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // The vendor's UUID goes in the region header, with the language fixed to "en".
        request.SetRequestHeader("x-site-region", vendorGuid);
        request.SetRequestHeader("x-site-language", "en");

        Debug.Log("[PURCHASE] Url: " + url);

        //Send the request and wait for response
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(request.error);
        }
        else
        {
            // Null fields and unknown response members are skipped instead of failing the parse.
            var serializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            Cart response = new Cart();
            response = JsonConvert.DeserializeObject<Cart>(request.downloadHandler.text, serializerSettings);
            Debug.Log(response.ToString());
            
            // The cart's uuid is appended straight onto the checkout URL, so that URL should end
            // where the id belongs.
            UnityEngine.Application.OpenURL(checkOutUrl + response.uuid);
        }
    }

    public class Item
    {
        public string product_id { get; set; }
        public int quantity { get; set; }
    }

    public class Items
    {
        public List<Item> items { get; set; }
    }
}
