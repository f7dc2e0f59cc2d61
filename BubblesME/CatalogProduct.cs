/*
 * Drives one product card. Init fills its name, description, prices, stars and rating and derives
 * the cache key TextureName. Start then asks TextureManager for that key, with GetImage as the
 * callback. A returned sprite is shown; a null one starts GetProductTexture, which loads the first
 * URL from Resources or downloads it, caches the bytes and reads them back through GetImage. UWR
 * holds the in-flight request, so one download runs per card at a time and
 * FlushTextureFromTextureManager can abort it.
 */
using System.Collections;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CatalogProduct : MyMonoBehaviour
{
    public GameObject SelectedBakground;
    public GameObject DefaultImage;
    public Image ProductImage;
    public GameObject OnSale;
    public TextMeshProUGUI TMPName;
    public TextMeshProUGUI TMPDescription;
    public TextMeshProUGUI TMPPrice1;
    public TextMeshProUGUI TMPPrice2;
    public Star[] Stars;
    public TextMeshProUGUI TMPRating;
    public GameObject FreeShipping;
    public GameObject SeeItNow;
    public GameObject ProgressBar;
    public string[] Urls;
    public RectTransform RectTransform; // used to flush
    public float FlushMult;     // when no longer getting views in this distance * rect.height flush
    public CatalogProductEntity Product;
    public bool ForceImageGet;

    public GameObject AddToCart;
    public GameObject RemoveFromCart;

    [SerializeField]
    private int RetryMax;

    protected string CatalogId;
    public string TextureName;
    protected float FlushMeDistance;
    protected int Id;
    protected UnityWebRequest UWR;
    protected int Retries;

    //START
    void Start()
    {
        if (Product != null)
        {
            //load image
            TextureManager.Read(TextureName, GetImage);
        }
    }

    //for determinitng when to get a picture, and for when to dump a picture that is out of view, to preserver memory
    public bool GetGUIElementOffset(RectTransform rect, bool on)
    {
        var flush = false;
        Rect screen = new Rect(0, 0, Screen.width, Screen.height);

        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);

        var offset = new Vector2(0, 0);

        if (on)
        {
            if (corners[0].y < screen.yMin)
            {
                offset.y = screen.yMin - corners[0].y;
            }
            // offset.y is zero or positive here, measuring how far the bottom-left corner sits
            // below the screen bottom.
            if (offset.y <= FlushMeDistance)
            {
                flush = true;
            }
            // When the corner is at or above the screen bottom, the distance is taken from the
            // screen top instead. With FlushMeDistance -600 the threshold is 1200, so on a 1920 px
            // screen a corner at y 500 (distance 1420) sets flush.
            if (offset.y <= 0)
            {
                offset.y = screen.yMax - corners[0].y;
                if (offset.y > -FlushMeDistance * 2)
                    flush = true;
            }
        }
        else
        {
            // In this branch the result is true only while the corner's y lies in [-h, h) for card
            // height h. For h 200, y -200 to 199 give true, while y -300 or 500 give false.
            if (corners[0].y < screen.yMin)
            {
                offset.y = screen.yMin - corners[0].y;
            }
            if (offset.y <= RectTransform.rect.height)
            {
                if (corners[0].y < RectTransform.rect.height)
                    flush = true;
            }
        }

        return flush;

    }

    //INIT
    public void Init(string catalogId, CatalogProductEntity product, int id = 0, bool getImage = true, bool isStatic = true)
    {
        Product = product;
        Id = id;
        // Stamps the catalog id onto the entity; logs and the preload cache key read it later.
        Product.CatalogId = catalogId;

        // Static cards hide the See It Now button.
        SeeItNow.SetActive(!isStatic);

        //catalog name
        if (TMPName != null)
            TMPName.text = product.Name;

        // Cache key used for reading and writing this card's image; the preload path builds a
        // different key from CatalogId.
        TextureName = "AllProducts_" + Product.Name + "_" + Product.Id;

        // ImageUrls is a comma-separated list, and GetProductTexture only ever fetches Urls[0].
        Urls = Product.ImageUrls.Split(',');

        // The bar stays up until GetImage receives a sprite. FlushTextureFromTextureManager reads
        // it as the "image loaded" signal.
        if (ProgressBar != null)
            ProgressBar.SetActive(true);
        if (DefaultImage != null)
            DefaultImage.SetActive(false);

        //Description
        TMPDescription.text = Product.Description;

        //On Sale
        if (OnSale != null)
            OnSale.SetActive(false);
        if (Product.OnSale)
        {
            if (OnSale != null)
                OnSale.SetActive(true);
            // On sale, Price2 becomes the main price and Price1 moves to the second label. "C"
            // formats with the current culture's currency.
            TMPPrice1.text = Product.Price2.ToString("C");
            if (TMPPrice2 != null)
                TMPPrice2.text = Product.Price1.ToString("C");
        }
        else
        {
            TMPPrice1.text = Product.Price1.ToString("C");
            TMPPrice1.color = Color.black;
            if (TMPPrice2 != null)
                TMPPrice2.gameObject.SetActive(false);
        }

        for (int i = 0; i < Stars.Length; i++)
        {
            // Each star gets its own index plus the full rating and decides its own fill.
            Stars[i].Init(i, (float)Product.Rating);
        }
        TMPRating.text = Product.NumberOfRatings.ToString();

        if (RectTransform != null)
            FlushMeDistance = -RectTransform.rect.height * FlushMult;
    }

    public void GetImage(Sprite sprite)
    {
        // GetImage is the TextureManager read callback. A null sprite means nothing is cached
        // under the key, so a download is started.
        if (sprite != null)
        {
            ProductImage.sprite = sprite;
            // Cards without a progress bar instead publish their product to the current node once
            // the image arrives.
            if (ProgressBar != null)
                ProgressBar.SetActive(false);
            else
                RestIntegration.UserData.CurrentNode.CatalogProduct = Product;
        }
        else
            WebRequest_GetProductImage();
    }

    public void FlushTextureFromTextureManager()
    {
        var textureName = TextureName;
        // With a bar, an inactive bar means the image arrived, and only then is the cached texture
        // destroyed. Cards without a bar abort any running request instead.
        if (ProgressBar != null)
        {
            if (!ProgressBar.activeInHierarchy)
                TextureManager.DestroyTextureByName(textureName, true);
        }
        else if (UWR != null)
            UWR.Abort();
    }

    //Load Image. 
    protected IEnumerator GetProductTexture()
    {
        // A running request blocks a second one. UWR is cleared on completion so a later cache
        // miss can start again.
        if (UWR == null)
        {
            Debug.Log("GetProductTexture Catalog:[" + Product.CatalogId + "] Id: [" + Id + "]");
            var url = Urls[0];
            // URLs containing "Catalog" are loaded as Resources paths and go through the preload
            // overload, which switches TextureName to a CatalogId-based key.
            if (url.Contains("Catalog"))
            {
                Debug.Log($"[{Id}] url contains Catalog");
                var texture = Resources.Load<Texture2D>(url);
                var data = texture.EncodeToPNG();
                WebResponse_GetProductImage_Success(texture);
            }
            else
            {
                using UnityWebRequest uwr = UnityWebRequest.Get(url);
                UWR = uwr;
                // UWR is set before yielding so a flush can abort the request while it is in
                // flight.
                yield return uwr.SendWebRequest();


                if (uwr == null)
                {
                    Debug.Log("UWR = NULL Catalog:[" + Product.CatalogId + "] Id:[" + Id + "] Url:[" + url + "]");

                }
                else if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log("Catalog:[" + Product.CatalogId + "][" + Id + "] Fail");
                    Debug.Log(uwr.error);
                    uwr.Dispose();
                    UWR = null;
                }
                else
                {
                    Debug.Log("Success Catalog:[" + Product.CatalogId + "] Id:[" + Id + "] Url:[" + url + "]");
                    WebResponse_GetProductImage_Success(uwr);
                    uwr.Dispose();
                    UWR = null;
                }
            }


        }
    }

    private IEnumerator WriteImage(string name, byte[] bytes)
    {
        // Writes under TextureName whatever name is passed.
        TextureManager.Write(TextureName, bytes);
        yield return true;
    }

    private IEnumerator ReadImage(string name)
    {
        TextureManager.Read(name, GetImage);
        yield return true;
    }

    //used as callbacks for web endpoints
    public void WebRequest_GetProductImage()
    {
        StartCoroutine(GetProductTexture());
    }

    public void WebResponse_GetProductImage_Success(UnityWebRequest wr)
    {
        if (wr.downloadHandler.data != null && wr.downloadHandler.data.Length > 0)
        {
            // StartCoroutine runs each coroutine up to its first yield at once, so the write
            // completes before the read started next.
            StartCoroutine(WriteImage(TextureName, wr.downloadHandler.data));
            StartCoroutine(ReadImage(TextureName));
        }
    }

    // used to preload textures
    public void WebResponse_GetProductImage_Success(Texture2D t)
    {
        if (t == null)
            return;

        // Cached three ways under the CatalogId-based key: in TextureManager under the product's
        // vendor, on disk via FileHelper, then read back into GetImage.
        var data = t.EncodeToPNG();
        var textureName = Product.CatalogId + "_" + Product.Name + "_" + Product.Id;
        var vendor = Product.Vendor;

        TextureName = textureName;
        TextureManager.WriteVendor(vendor, textureName, data);
        FileHelper.Write(textureName, data);
        TextureManager.Read(textureName, GetImage);
    }

    public async void Selected()
    {
        // Highlights first, then hands this card and the product id to the create-bubble popup
        // when one exists.
        SelectedBakground.SetActive(true);
        if (PopupCreateBubble.Instance != null)
            await PopupCreateBubble.Instance.SelectCatalogProduct(this, Product.Id);
    }

    public void SeeItNowClick()
    {
        // Comma-joined vendor, product id, type and current cache key.
        string payload = Product.Vendor + "," + Product.Id + "," + Product.Type + "," + TextureName;

        aja.SendMessage("CatalogSeeItNow", "", "", payload);
    }

    public void AddToShoppingList()
    {
        Debug.Log("Add To Shopping List");
        // Only the entity flag changes here.
        Product.AddedToCart = true;
        var PT = Product.Vendor + "," + Product.DesignBoardId + "," + true;
    }

    public void RemoveFromShoppingList()
    {
        Debug.Log("Remove From Shopping List");
        Product.AddedToCart = false;
        var PT = Product.Vendor + "," + Product.DesignBoardId + "," + false;
    }
}
