/*
 * Builds a priced list of smart icon nodes with a total and a Buy Now button. Init loads a vendor
 * logo from Resources, stores it through TextureManager and shows the sprite it reads back. It
 * then creates a row for each smart icon that is not project-type, alternating two colors. After
 * the rows it adds a total row with the summed Budget and a Buy Now button. AddProduct later
 * recomputes the total from the products in the cart.
 */
using System.Collections.Generic;
using System.Linq;
using Bubbles.Helpers;
using RestIntegration;
using BubbleType = RestIntegration.SmartIconType;
using UnityEngine;
using UnityEngine.UI;

public class LineItems : MyMonoBehaviour
{
    [SerializeField] Transform LineItemParent = null;
    [SerializeField] GameObject LineItemPrefab = null;
    [SerializeField] GameObject TotalPrefab = null;
    [SerializeField] GameObject BuyNow = null;

    [SerializeField] private Image VendorLogo = null;
    [SerializeField] private RectTransform VendorLogoRectTransform = null;
    [SerializeField] private float LogoXOffset;
    [SerializeField] private float LogoYOffset;

    [SerializeField] private Color Color1;
    [SerializeField] private Color Color2;

    /// <summary>
    /// The total row and Buy Now button are kept from Init so AddProduct can update them;
    /// AddProduct needs Init to have built the list first.
    /// </summary>
    private ProjectedTotal Total;
    private Button ButtonBuyNow;

    public override void Awake() {
        base.Awake();
    }

    public void Init(List<NodeModel> rooms)
    {
        if (rooms != null)
        {
            // The logo is loaded for a fixed vendor name whenever a rooms list is given, even an
            // empty one.
            GetVendorLogo("Downeast");

            if (rooms != null && rooms.Count > 0)
            {
                CreateLineItems(rooms);
            }
        }
    }

    protected void GetVendorLogo(string vendorName)
    {
        // Resources.Load returns null when no Catalog texture has that name, and then no logo is
        // set.
        Texture2D texture = Resources.Load<Texture2D>("Catalog/" + vendorName);
        GetVendorLogo_Success(vendorName, texture);
    }

    public void GetVendorLogo_Success(string vendorName, Texture2D texture)
    {
        // Unity's overloaded equality treats a destroyed component as null, so a callback after
        // destruction does nothing.
        if (this == null) //IsDestroyed
        {
            return;
        }
        if (texture != null)
        {
            byte[] bytes = texture.EncodeToPNG();
            // The texture is written as PNG bytes under the vendor name, then read back as a
            // sprite that is passed to GetImage.
            TextureManager.WriteVendor(vendorName, vendorName, bytes);
            TextureManager.Read(vendorName, GetImage);
        }
    }

    public void GetImage(Sprite sprite)
    {
        if (sprite != null)
        {
            VendorLogo.sprite = sprite;
        }
    }

    private void CreateLineItems(List<NodeModel> rooms)
    {
        int count = rooms.Count;
        count = 1;
        for (int i = 0; i < count; i++)
        {
            NodeModel room = rooms[i];

            // Rows come from every smart icon node in MENodes except project-type bubbles.
            List<NodeModel> bubbles = GetRoomBubbles();

            float totalPrice = 0;
            for (int j = 0; j < bubbles.Count; j++)
            {
                NodeModel bubble = bubbles[j];

                int price = bubble.Budget;
                totalPrice += price;

                // Rows alternate starting with Color2: index 0 and 2 get Color2, and index 1 gets
                // Color1.
                Color color = j % 2 == 1 ? Color1 : Color2;

                CreateLineItem(bubble, color);
            }

            // Create Project Total Bubble
            GameObject totalCloneInstance = Instantiate(TotalPrefab, LineItemParent);
            Total = totalCloneInstance.GetComponent<ProjectedTotal>();
            Total.Init(totalPrice);

            // create buy now button
            GameObject buyNowCloneInstance = Instantiate(BuyNow, LineItemParent);
            BuyNow buyNowScript = buyNowCloneInstance.GetComponent<BuyNow>();
            buyNowScript.Init("Downeast");
            ButtonBuyNow = buyNowCloneInstance.GetComponent<Button>();
        }
    }

    private void CreateLineItem(NodeModel smartIcon, Color color)
    {
        GameObject childCloneInstance = Instantiate(LineItemPrefab, LineItemParent);

        LineItem script = childCloneInstance.GetComponent<LineItem>();
        script.Init("Downeast", color, true, smartIcon);
    }

    /// <summary>
    /// Returns an empty list when MENodes has no smart icon entry; ToList makes the loop iterate
    /// over a copy of the values.
    /// </summary>
    private List<NodeModel> GetRoomBubbles()
    {
        List<NodeModel> bubbles = new List<NodeModel>();
        if (RestIntegration.UserData.MENodes.ContainsKey(NodeType.SmartIcon))
        {
            foreach (NodeModel child in RestIntegration.UserData.MENodes[NodeType.SmartIcon].Values.ToList())
            {
                if (child.MyBubbleType != BubbleType.Project)
                {
                    bubbles.Add(child);
                }
            }
        }
        return bubbles;
    }

    public void AddProduct()
    {
        // Skipped while inactive. Only nodes whose catalog product is in the cart count, e.g. a
        // budget of 100 in the cart and 250 not in it give 100, which enables Buy Now; a total of
        // 0 disables it.
        if (gameObject.activeInHierarchy)
        {
            Dictionary<string, NodeModel> dict = UserData.MENodes[NodeType.SmartIcon];

            int total = 0;

            foreach (var childDict in dict.Values)
            {
                if (childDict.CatalogProduct != null && childDict.CatalogProduct.AddedToCart)
                {
                    total += childDict.Budget;
                }
            }
            Total.Init(total);
            ButtonBuyNow.interactable = total > 0;
        }

    }
}
