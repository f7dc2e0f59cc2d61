/*
 * One row of a vendor cart list, showing a localized name, a currency price and one of two buttons
 * depending on cart state. One Init form takes a catalog id, name and price; the other reads the
 * uuid, title and budget from the bubble node. AddToCart records cart state on the node's catalog
 * product, and AddToCartMessage updates the buttons when a message names this row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using DraraVel.L10N;
using Newtonsoft.Json;

public class LineItem : MyMonoBehaviour
{
    public Image Background;
    public TextMeshProUGUI TMPName;
    public TextMeshProUGUI TMPPrice;
    public GameObject[] AddedButtons;
    protected string Vendor;
    protected string Id;
    protected RestIntegration.NodeModel CurrentBubbleNode;


    public override string ToString()
    {
        return base.ToString();
    }

    public void Init(string vendor, int id, string name, float price, Color color,
        bool added, RestIntegration.NodeModel bubbleNode)
    {
        Vendor = vendor;
        Id = id.ToString();
        Background.color = color;
        CurrentBubbleNode = bubbleNode;
        TMPName.text = TextLocalizer.LocalizeString(name);
        // "C2" is currency with two decimals in the current culture; for example, 12.5 shows as
        // $12.50 under en-US.
        TMPPrice.text = price.ToString("C2");
        AddedButtons[0].SetActive(!added);
        AddedButtons[1].SetActive(added);
    }
    public void Init(string vendor, Color color,
        bool added, RestIntegration.NodeModel bubbleNode)
    {
        Vendor = vendor;
        Id = bubbleNode.UuId;
        Background.color = color;
        CurrentBubbleNode = bubbleNode;
        TMPName.text = bubbleNode.Title;
        TMPPrice.text = bubbleNode.Budget.ToString("C2");
        AddedButtons[0].SetActive(!added);
        AddedButtons[1].SetActive(added);
    }

    public void AddToCart(bool add)
    {
        if (CurrentBubbleNode.CatalogProduct != null)
        {
            CurrentBubbleNode.CatalogProduct.AddedToCart = add;
        }
        else if (!string.IsNullOrEmpty(CurrentBubbleNode.ExtrusionData))
        {
            // With no product loaded, the node's ExtrusionData JSON is deserialized and cached on
            // the node before the flag is set; if both are absent, nothing is recorded.
            CurrentBubbleNode.CatalogProduct = JsonConvert.DeserializeObject<CatalogProductEntity>(CurrentBubbleNode.ExtrusionData);
            CurrentBubbleNode.CatalogProduct.AddedToCart = add;
        }
        string data = string.Format("{0},{1},{2},{3}", Vendor, Id, add, CurrentBubbleNode.UuId);
    }

    public void AddToCartMessage()
    {
        string[] split = CallbackObject.PassThruData.Split(',');
        string vendor = split[0];
        string id = split[1];
        // Id is the catalog id as text or the node uuid, depending on which Init ran, so the
        // message's second field must use the same form.
        if (Vendor == vendor && Id == id)
        {
            bool toCart = bool.Parse(split[2]);
            AddedButtons[0].SetActive(!toCart);
            AddedButtons[1].SetActive(toCart);
        }
    }
}
