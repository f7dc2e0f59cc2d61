/*
 * Builds one vendor's section of a cart list. Init loads the logo from Resources at "Catalog/"
 * plus the vendor name, then writes it as PNG and reads it back through TextureManager. The read's
 * callback, GetImage, sets the logo and builds the rows. CreateLineItems sizes the logo and
 * section, then adds a LineItem per entry, a total of items already in the cart, and a Buy Now
 * button.
 */
using System.Collections.Generic;
using DraraVel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class Vendor : MyMonoBehaviour
{
    public class VendorLineItem
    {
        public string VendorName;
        public int Id;
        public string Name;
        public float Price;
        public bool AddedToCart;
        public RestIntegration.NodeModel bubbleNode;
    }

    public RectTransform VendorRectTransform;
    public RawImage VendorLogo;
    public RectTransform VendorLogoRectTransform;

    public Transform LineItemParent;
    public GameObject LineItemPrefab;
    public RectTransform LineItemsRectTransform;

    public GameObject ProjectTotal;

    public GameObject ButtonBuyNowPrefab;
    protected GameObject ButtonBuyNow;
    protected RectTransform ButtonBuyNowRect;
    public Color[] LineItemColors;

    public int Spacing;
    public int LineItemSpacing;
    
    public string VendorName;
    protected List<VendorLineItem> LineItems;
    protected ProjectedTotal Total;

    public void Init(string vendorName, List<VendorLineItem> lineItems)
    {
        VendorName = vendorName;
        LineItems = lineItems;
        WebRequest_GetVendorLogo();
    }

    public void GetImage(Sprite sprite)
    {
        if(sprite != null)
        {
            VendorLogo.texture = sprite.texture;
            // A null sprite leaves the logo unset and builds no rows.
            CreateLineItems();
        }
    }

    public void CreateLineItems()
    {
        AdjustLogo((Texture2D)VendorLogo.texture);
        // The extra slot covers the projected total row, which is sized as if it were a line item.
        CalculateVendorRectTransformHeight(LineItems.Count + 1);
        int count = 0;
        GameObject line = null;
        LineItem lineItem;
        float price = 0;
        foreach (VendorLineItem vli in LineItems)
        {
            line = Instantiate(LineItemPrefab, LineItemParent);
            lineItem = line.GetComponent<LineItem>();
            // count++ % 2 alternates between 0 and 1, so LineItemColors needs at least two
            // entries.
            lineItem.Init(VendorName, vli.Id, vli.Name, vli.Price, LineItemColors[count++ % 2], vli.AddedToCart, vli.bubbleNode);
            if (vli.AddedToCart)
                price += vli.Price;
        }

        line = Instantiate(ProjectTotal, LineItemParent);
        Total = line.GetComponent<ProjectedTotal>();
        Total.Init(price);

        ButtonBuyNow = Instantiate(ButtonBuyNowPrefab, LineItemParent);
        ButtonBuyNow.GetComponent<BuyNow>().Init(VendorName);
        ButtonBuyNowRect = ButtonBuyNow.GetComponent<RectTransform>();
    }

    public void AdjustLogo(Texture2D logo)
    {
        float width = logo.width;
        float height = logo.height;
        // Logos taller than 340 are scaled to 340 high with the same aspect ratio, so 800x680
        // becomes 400x340; shorter logos keep their size.
        if (logo.height > 340)
        {
            float wToHRatio = width / height;
            height = 340;
            width = height * wToHRatio;
        }
        VendorLogoRectTransform.sizeDelta = new Vector2(width, height);

        // have to do this later because we have auto layout
        Invoke("TranslateLogo", 0.1f);	
    }

    protected void TranslateLogo()
    {
        // With a 400x340 logo the logo sits at (250, -263), and the line items start 263 + 340 +
        // 50 = 653 below.
        float xPosition = VendorLogoRectTransform.rect.width / 2 + 50;
        float yPosition = VendorLogoRectTransform.rect.height / 2 + 93;
        VendorLogoRectTransform.anchoredPosition = new Vector2(xPosition, -yPosition);

        yPosition += VendorLogoRectTransform.rect.height + 50;
        LineItemsRectTransform.anchoredPosition = new Vector2(0, -yPosition);
    }

    protected void CalculateVendorRectTransformHeight(int lineItemsCount, bool AddBuyItNowButton = false)
    {
        int containerLength = (int)LineItemPrefab.GetComponent<RectTransform>().rect.height;


        // Example: Spacing 20, logo height 340, row height 60, LineItemSpacing 10 and 4 slots give
        // 20 + 340 + 20 + 4 * 70 = 660.
        int height = Spacing + (int)VendorLogoRectTransform.rect.height + Spacing + 
            (lineItemsCount *  (containerLength + LineItemSpacing) );

        if (AddBuyItNowButton)
        {
            // Requires CreateLineItems to have run, since that is where ButtonBuyNowRect is set.
            height += (int)(ButtonBuyNowRect.rect.height + 15);
        }
        if (ButtonBuyNow != null)
        {
            ButtonBuyNow.gameObject.SetActive(AddBuyItNowButton);
        }

        VendorRectTransform.sizeDelta = new Vector2(VendorRectTransform.sizeDelta.x, height);
    }

    public void AddLineItemToCart()
    {
        string[] split = CallbackObject.PassThruData.Split(',');
        string vendor = split[0];
        int id = int.Parse(split[1]);
        bool toCart = bool.Parse(split[2]);

        if (vendor == VendorName)
        {           
            // id indexes LineItems by position, not by the entry's Id field; the total is rebuilt
            // from all entries, so repeated messages do not double count.
            LineItems[id].AddedToCart = toCart;
            float price = 0;
            for (int i = 0; i < LineItems.Count; i++)
            {
                if (LineItems[i].AddedToCart)
                    price += LineItems[i].Price;
            }
            Total.SetTotal(price);
        }
    }

    public void ModeSwitch()
    {
        bool showBuyNowButton = bool.Parse(CallbackObject.PassThruData);
        CalculateVendorRectTransformHeight(LineItems.Count + 1, showBuyNowButton);
    }

    protected void WebRequest_GetVendorLogo()
    {
        Texture2D img = Resources.Load<Texture2D>("Catalog/" + VendorName);
        WebResponse_GetVendorLogo_Success(img);
    }

    public void WebResponse_GetVendorLogo_Success(Texture2D texture)
    {
        // Unity's == treats a destroyed object as null, so a late response does nothing.
        if (this == null)
            return;
        if (texture != null)
        {
            byte[] bytes = ImageConversion.EncodeToPNG(texture);
            TextureManager.WriteVendor(VendorName, VendorName, bytes);

            TextureManager.Read(Encode.VendorImagePath(VendorName, VendorName), GetImage);
        }
    }


    public void WebResponse_GetVendorLogo_Success(UnityWebRequest wr)
    {
        if (this == null)
            return;

        // Empty downloads are ignored; a non-empty one also activates the GameObject before the
        // image is stored and read back.
        if (wr.downloadHandler.data != null && wr.downloadHandler.data.Length != 0)
        {
            gameObject.SetActive(true);
            TextureManager.WriteVendor(VendorName, VendorName, wr.downloadHandler.data);
            TextureManager.Read(Encode.VendorImagePath(VendorName, VendorName), GetImage);
        }
    }
}
