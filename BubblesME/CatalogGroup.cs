/*
 * Builds one collapsible section of the product catalog. Init tints the header from the group
 * entity and creates a CatalogProduct card under ProductParent for each product whose Type matches
 * one of the comma-separated candidates. It then sizes the section's own RectTransform from the
 * card count. Minimize later hides the cards and shrinks the section to its header, or reruns the
 * same height calculation when reopening. CurrentProduct holds the last card created, and the web
 * callbacks here act on it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Components;

public class CatalogGroup : MyMonoBehaviour
{
    public RectTransform HeaderRectTransform;   // used for height;
    public Image ImageBackground;
    public TextMeshProUGUI TMPTitle;
    public TextMeshProUGUI TMPMessage;
    public GameObject ProductParent;
    public GameObject ProductPrefab;
    public GridLayoutGroup Grid;
    public GameObject Devider;
    public int MinProductGetsImage;
    public float YOffset;

    protected RectTransform RectTransform;
    protected float ProductHeight;
    protected CatalogGroupEntity Catalog;
    protected ContentSizeFitter Fitter;
    protected CatalogProduct CurrentProduct;

    public void Init(CatalogGroupEntity catalog, ContentSizeFitter fitter, int productCountOverrideCount, bool isStatic, string bubbleType, string title)
    {
        this.Fitter = fitter;
        RectTransform = this.gameObject.GetComponent<RectTransform>();
        ProductHeight = ProductPrefab.GetComponent<RectTransform>().rect.height;
        Catalog = catalog;
        ImageBackground.color = new Color(Catalog.Color.R, Catalog.Color.G, Catalog.Color.B, Catalog.Color.A);
        TMPTitle.text = title;

        // For the Sets group this first drops adjacent repeated product ids; otherwise the
        // entity's own list is used as is.
        var products = SortSetOfProducts(Catalog);
        // Zero means every product is considered; any other value caps how many products from the
        // start of the list are tested.
        var count = productCountOverrideCount == 0 ? products.Count : productCountOverrideCount;


        // Candidates are tested in order, so a product matching two candidates gets two cards.
        // "Sales" and "Price" match every product.
        var candidatesList = bubbleType.Split(',');
        foreach (var candidate in candidatesList)
        {
            for (var i = 0; i < count; i++)
            {
                var catalogProduct = products[i];
                if (catalogProduct.Type == candidate || candidate == "Sales" || candidate == "Price")
                {
                    var go = GameObject.Instantiate(ProductPrefab, ProductParent.transform);
                    CurrentProduct = go.GetComponent<CatalogProduct>();
                    // The index within the sorted list becomes the card's id, and the card is
                    // always asked to fetch an image.
                    CurrentProduct.Init(Catalog.Id, catalogProduct, i, true, isStatic);
                }
            }
        }

        TMPMessage.text = "(" + DraraVel.L10N.TextLocalizer.LocalizeString("Showing") + " " + ProductParent.transform.childCount.ToString() + ")";

        {
            // Two cards per row, rounded up. The int division already floors, so 5 cards give
            // (5+1)/2 = 3 rows and 4 cards give 2.
            var rows = Mathf.FloorToInt((ProductParent.transform.childCount + 1) / 2);
            Maximize(rows);
        }
    }

    public List<CatalogProductEntity> SortSetOfProducts(CatalogGroupEntity catalog)
    {
        var products = catalog.Products;

        // used for Popular/Sets group
        if (catalog.Id == "Sets")
        {
            // Message must parse as an integer here or int.Parse throws.
            var id = int.Parse(catalog.Message);

            //sort by set
            products = new List<CatalogProductEntity>();
            var compareId = "";
            foreach (var item in catalog.Products)
            {
                // Only neighbouring duplicates are removed: ids A, A, B, A become A, B, A.
                if (item.Id != compareId)
                {
                    products.Add(item);
                    compareId = item.Id;
                }
            }
        }
        return products;
    }

    public void GetImage(Sprite sprite)
    {
       
    }

    public void FlushProductTexturesFromTextureManager()
    {
        for (var i = 0; i < ProductParent.transform.childCount; i++)
        {
            ProductParent.transform.GetChild(i).GetComponent<CatalogProduct>().FlushTextureFromTextureManager();
        }
    }

    public void Minimize()
    {
        // activeInHierarchy is read right after SetActive, so the divider and the branch below
        // follow the new state.
        ProductParent.SetActive(!ProductParent.activeInHierarchy);

        Devider.SetActive(ProductParent.activeInHierarchy);

        var headerHeight = HeaderRectTransform.rect.height;
        var rows = Mathf.FloorToInt((ProductParent.transform.childCount + 1) / 2);
        if (ProductParent.activeInHierarchy)
        {
            Maximize(rows);
        }
        else
        {
            // Collapsed, the section is exactly as tall as its header.
            RectTransform.sizeDelta = new Vector2(RectTransform.rect.width, headerHeight);
        }

        //fitter need to be off and then on for resizing to work
        if (Fitter != null)
            Fitter.enabled = false;
        // ResetFitter is called by name after 0.1 s, so renaming it leaves the fitter disabled.
        Invoke("ResetFitter", 0.1f);
    }

    public void DeleteProducts()
    {
        for (int i = ProductParent.transform.childCount - 1; i >= 0; i--)
        {
            // Destroy takes effect at frame end, so childCount does not drop during this loop.
            Destroy(ProductParent.transform.GetChild(i).gameObject);
        }
    }

    protected void Maximize(int rows)
    {
        if (rows == 0)
            rows = 1;
        var height = ProductHeight + Grid.spacing.y;
        // Worked example: with ProductHeight 300, spacing 20, 3 rows, header 80 and padding 10 +
        // 10, this gives 320*3 + 80 + 20 = 1060. YOffset is then added.
        var y = height * rows + HeaderRectTransform.rect.height + Grid.padding.top + Grid.padding.bottom;
        y += YOffset;
        RectTransform.sizeDelta = new Vector2(RectTransform.rect.width, y);

        Debug.Log(string.Format("Set Catalog Group Height to [{0}]", y));
    }

    protected void ResetFitter()
    {
        if (Fitter != null)
            Fitter.enabled = true;
    }

    //used as callbacks for web endpoints
    public void WebRequest_GetProductImage()
    {
        // Uses the last URL of the most recently created card; the request string is only logged.
        var text = "ProductImage,GET," + CurrentProduct.Urls[CurrentProduct.Urls.Length - 1];
        Debug.Log("WebRequest_GetProductImage [" + text + "]");
    }

    public void WebResponse_GetProductImage_Success(UnityWebRequest wr)
    {
        if (wr.downloadHandler.data != null && wr.downloadHandler.data.Length > 0)
        {
            // The key uses the group's catalog id, not the card's TextureName, and is stored under
            // a fixed vendor name.
            var textureName = Catalog.Id + "_" + CurrentProduct.Product.Name + "_" + CurrentProduct.Product.Id;
            TextureManager.WriteVendor("Ixririx", textureName, wr.downloadHandler.data);
        }
    }
}
