/*
 * Builds a product catalog from JSON text assets, answers catalog, filter, see-it-now and purchase
 * messages, and hands serialized results to the catalog popups. Start loads the catalog and filter
 * text, then SortCatalogIntoGroups fills two shared collections: Catalog with three browse groups
 * (Deals, Recommended, Everything Else) and AllCatalog with the sets group at index 0 and the
 * all-products group at index 1. Later handlers index into these by position, so the load must
 * finish before any message is handled. Filtering and WebRespone_GetCatalog_Success pack their
 * output as a '~'-joined string, JSON first, into PassThruData or the popup's init call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Bubbles;
using Bubbles_ME;
using Bubbles_ME_Data;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using UnityEngine;

/// <summary>
/// Temporary Class to Build out Catalog Functions for Bubbles ME
/// </summary>
public class CatalogManager : MyMonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one other code reaches.
    /// </summary>
    public static CatalogManager Instance;

    /// <summary>
    /// When ticked, Start clears the saved filter pref before loading, so the catalog opens
    /// unfiltered.
    /// </summary>
    [SerializeField] private bool DeleteSavedFilterPref;
    public List<string> VendorStore;
    public string CatalogFile;
    /// <summary>
    /// Upper bound on how many Deals products Load/UnloadProductImages touch.
    /// </summary>
    public int PreloadProductImagesCount;
    /// <summary>
    /// Passed unchanged to PopupCreateBubble.InitCatalog.
    /// </summary>
    public int ProductCountOveride = 0;
    /// <summary>
    /// SortCatalogIntoGroups reads indices 0 to 2, so at least three colors are needed.
    /// </summary>
    public Color[] TestColors;
    public GameObject[] ProductSetPrefabs;

    /// <summary>
    /// Last search string received by GetCatalog; echoed in the '~' output strings.
    /// </summary>
    protected string ProductSearchString;
    protected string CatalogString;
    /// <summary>
    /// Text of the living room sets asset; CatalogSetsString2 holds the dining room sets asset.
    /// </summary>
    protected string CalalogSetsString;
    protected string CatalogSetsString2;
    /// <summary>
    /// Browse catalog with three groups in fixed order: OnSale, Recommended, EveryThingElse.
    /// </summary>
    protected CatalogEntity Catalog;
    /// <summary>
    /// Filter source: Groups[0] is the sets group and Groups[1] the all-products group.
    /// </summary>
    protected CatalogEntity AllCatalog;
    protected BubbleMarker SeeItNowProductBubbleMarker;

    public string Filters;
    /// <summary>
    /// Starting at "All" means a first Filtering call with "All" returns at once and sends nothing.
    /// </summary>
    protected string LastFiltered = "All";

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    private void Start()
    {
        // Runs before the load, so a saved filter removed here is never replayed by
        // WebRespone_GetCatalog_Success.
        if (DeleteSavedFilterPref) Prefs.DeletePref("NORMETO_CatalogFlilter");
        
        // Mocked
        WebRequest_GetCatalog();
        // Filters must be loaded before any Filtering call, which copies it into its output
        // string.
        WebRequest_GetFilters();

        //add message ODD_eventManager Listeners
        //Catelog Related Events
        aja.AddMessageListener(GetCatalog,"CatalogGetCatalog");
        // SeeItNow, VendorPurchase and Filtering read Catalog and AllCatalog, filled by the load
        // above.
        aja.AddMessageListener(SeeItNow,"CatalogSeeItNow");
        aja.AddMessageListener(VendorPurchase,"CatalogVendorPurchase");
        aja.AddMessageListener(Filtering,"CatalogFiltering");
    }

    //Events
    public void GetCatalog(string filter, object[] p)
    {
        // Only the five listed strings continue; anything else, including null or empty, is
        // dropped silently.
        ProductSearchString = aja.ParseParam<string>(p, 0);
        if (string.IsNullOrEmpty(ProductSearchString) ||
            (ProductSearchString != "Chair_Small" &&
             ProductSearchString != "Chair_Medium" &&
             ProductSearchString != "Chair_Large" &&
             ProductSearchString != "Bed Frame" &&
             ProductSearchString != "GoldenBubble")) return;

        // "GoldenBubble" takes the full-catalog popup path there; the chair and bed strings take
        // the create-bubble path.
        WebRespone_GetCatalog_Success();
    }

    public void SeeItNow(string filter, object[] p)
    {
        // Expects at least four comma-separated pieces: vendor, id, a type marker and an image
        // path.
        string[] pieces = aja.ParseParam<string>(p, 0).Split(',');
        byte[] imageData= TextureManager.ReadRawImage(pieces[3]);
        //vendor,id
        var savedData = pieces[0] + "," + pieces[1];
        // For sets a third field is added, for example "V,SofaSet,Set,img" gives "V,SofaSet,0" and
        // any other set id gives "...,1", which steers GetProductByVendorAndId into its set
        // lookup.
        if (pieces[2].Contains("Set")) { savedData = pieces[1] == "SofaSet" ? $"{pieces[0]},{pieces[1]},0" : $"{pieces[0]},{pieces[1]},1"; }
        var product = GetProductByVendorAndId(savedData);
        FurnishingFactory.Instance.ProductSeeItNow(product,imageData);
        aja.SendMessage("ME_GOLDEN_BUBBLE_TO_ORIGIN");
    }

    public void VendorPurchase(string filter, object[] p)
    {
        // A name containing "Evvovel" selects VendorStore[1]; anything else uses VendorStore[0].
        string vendor = aja.ParseParam<string>(p, 0);
        int vendorId = 0;
        // Vendor index 0 is the default; a name containing "Evvovel" picks VendorStore[1].
        if (vendor.Contains("Evvovel")) vendorId = 1;

        string arg = vendor + ",";
        // Gathers every smart-icon node whose product is from this vendor and marked AddedToCart.
        foreach (NodeModel node in UserData.MENodes[NodeType.SmartIcon].Values)
        {
            if (node.CatalogProduct == null) continue;
            var catalogProduct = node.CatalogProduct;
            // The product's vendor is compared with the upper-cased parameter, so stored vendors
            // are expected in upper case.
            if (catalogProduct.Vendor == vendor.ToUpper() && catalogProduct.AddedToCart)
            {
                if (!string.IsNullOrEmpty(catalogProduct.Misc))
                {
                    var parts = catalogProduct.Misc.Split(',');
                    // When Misc is set, its third comma field is sent instead of the product Id.
                    arg += parts[2] + ",";
                }
                else
                {
                    arg += catalogProduct.Id + ",";
                }
            }
        }

        // Drops the trailing comma: vendor "V" with ids 5 and 7 gives "V,5,7"; with no matches,
        // "V," becomes "V".
        arg = arg.Substring(0, arg.Length-1);
        Debug.Log("Product To Purchase " + arg);
        var url = VendorStore[vendorId] + "?" + arg;
        // The vendor-then-ids list is the shape CreateCartAndApply splits, with the vendor first
        // and ids after.
        aja.SendMessage("PurchaseManagerCreateCart","","",arg);
    }

    public void Filtering(string filter, object[] p)
    {
        string filterString = aja.ParseParam<string>(p, 0);
        // Message-driven calls never set initPopupFilters.
        Filtering(filterString, false);
    }

    /// <summary>
    /// Rebuilds both catalogs from scratch; CatalogString and both sets strings must already hold
    /// valid group JSON.
    /// </summary>
    public void SortCatalogIntoGroups()
    {
        Catalog = new CatalogEntity { Groups = new List<CatalogGroupEntity>() };
        AllCatalog = new CatalogEntity{Groups = new List<CatalogGroupEntity>()};
        CatalogGroupEntity group1 = new CatalogGroupEntity()
        {
            Id = "OnSale",
            Title = "Deals",
            Message = "We think you'll love these.",
            Products = new List<CatalogProductEntity>()
        };
        group1.Color = new ColorModel() {R = TestColors[0].r, G = TestColors[0].g, B = TestColors[0].b, A = TestColors[0].a};
        Catalog.Groups.Add(group1);

        CatalogGroupEntity group2 = new CatalogGroupEntity()
        {
            Id = "Recommended",
            Title = "Recommended",
            Message = "This is what everybody else is buying",
            Color = new ColorModel(),
            Products = new List<CatalogProductEntity>()
        };
        group2.Color = new ColorModel() { R = TestColors[1].r, G = TestColors[1].g, B = TestColors[1].b, A = TestColors[1].a };
        Catalog.Groups.Add(group2);

        CatalogGroupEntity group3 = new CatalogGroupEntity()
        {
            Id = "EveryThingElse",
            Title = "Everything Else",
            Message = "Fill free to browse our entire library until you find something you love",
            Color = new ColorModel(),
            Products = new List<CatalogProductEntity>()
        };
        group3.Color = new ColorModel() { R = TestColors[2].r, G = TestColors[2].g, B = TestColors[2].b, A = TestColors[2].a };
        Catalog.Groups.Add(group3);

        //all products
        CatalogGroupEntity group4 = new CatalogGroupEntity()
        {
        Id = "AllProducts",
        Title = "Chair_Small,Chair_Medium,Chair_Large",
            Title2 = "All Products",
            Message = "",
            Color = new ColorModel(),
            Products = new List<CatalogProductEntity>()
        };

        // Set Color
        group4.Color = new ColorModel() { R = Color.white.r, G = Color.white.g, B= Color.white.b, A = Color.white.a};


        CatalogGroupEntity entity = JsonConvert.DeserializeObject<CatalogGroupEntity>(CatalogString);
        List<CatalogProductEntity> catalogProducts = entity.Products;
        foreach (CatalogProductEntity catalogProduct in catalogProducts)
        {
            // Sale wins over rating: an on-sale product rated 5 lands only in Deals, a rating of
            // exactly 3 falls to Everything Else, and every product also joins the all-products
            // group.
            if (catalogProduct.OnSale) group1.Products.Add(catalogProduct);
            else if (catalogProduct.Rating > 3) group2.Products.Add(catalogProduct);
            else group3.Products.Add(catalogProduct);
            group4.Products.Add(catalogProduct);
        }


        //furniture sets
        CatalogGroupEntity group5 = new CatalogGroupEntity()
        {
        Id = "Sets",
        Title = "Set",
            Title2 = "Furniture Sets",
            Message = "2",
            Color = new ColorModel(),
            Products = new List<CatalogProductEntity>()
        };

        // Both sets files are merged into one group in file order.
        CatalogGroupEntity entity2 = JsonConvert.DeserializeObject<CatalogGroupEntity>(CalalogSetsString);
        List<CatalogProductEntity> catalogProducts2 = entity2.Products;
        foreach (CatalogProductEntity catalogProduct in catalogProducts2)
        {
            group5.Products.Add(catalogProduct);
        }
        CatalogGroupEntity entity3 = JsonConvert.DeserializeObject<CatalogGroupEntity>(CatalogSetsString2);
        catalogProducts2 = entity3.Products;
        foreach (CatalogProductEntity catalogProduct in catalogProducts2)
        {
            group5.Products.Add(catalogProduct);
        }
        //set color
        group5.Color = new ColorModel() { R = Color.white.r, G = Color.white.g, B = Color.white.b, A = Color.white.a };

        //add groups to AllCatalog
        AllCatalog.Groups.Add(group5);
        // Add order fixes the indices used elsewhere: sets at 0, all products at 1.
        AllCatalog.Groups.Add(group4);
    }

    public void LoadProductImages(string catalog)
    {
        // Takes the smaller of the Deals count and PreloadProductImagesCount, e.g. 12 products
        // with a limit of 5 gives 5.
        int count = Catalog.Groups[0].Products.Count > PreloadProductImagesCount ? PreloadProductImagesCount : Catalog.Groups[0].Products.Count;

        for (int i = 0; i < count; i++)
        {
            var product = Catalog.Groups[0].Products[i];
            // Only the first URL of the comma-separated list is fetched.
            var imageUrls = product.ImageUrls.Split(',');
            GetProductImage(imageUrls[0], product, Catalog.Groups[0].Id);
        }
    }

    public void UnloadProductImages()
    {
        int count = Catalog.Groups[0].Products.Count > PreloadProductImagesCount ? PreloadProductImagesCount : Catalog.Groups[0].Products.Count;

        for (int i = 0; i < count; i++)
        {
            var product = Catalog.Groups[0].Products[i];
            // Uses the same groupId_Name_Id pattern GetProductImage writes, so unload removes
            // exactly what load stored.
            string imgName = Catalog.Groups[0].Id + "_" + product.Name + "_" + product.Id;
            TextureManager.DestroyTextureByName(imgName, true);
        }
    }

    /// <summary>
    /// savedData is "vendor,id" with optional extra fields; returns null when nothing matches.
    /// </summary>
    public CatalogProductEntity GetProductByVendorAndId(string savedData)
    {
        CatalogProductEntity product = null;
        var parts = savedData.Split(',');

        for (int i = 0; i < Catalog.Groups.Count; i++)
        {
            var group = Catalog.Groups[i];
            for (int j = 0; j < group.Products.Count; j++)
            {
                var p = group.Products[j];
                // Search order is Deals, Recommended, Everything Else; the first match wins.
                if (p.Vendor == parts[0] && p.Id == parts[1])
                {
                    product = p;
                    // AddedToCart is updated from the fourth field only when at least four fields
                    // are present.
                    if (parts.Length <= 3) break;
                    p.AddedToCart = bool.Parse(parts[3]);
                    break;
                }
            }
            if (product != null) break;
        }

        // Fallback to the set products in AllCatalog; this path expects a third field that parses
        // as an integer.
        if(product == null)
        {
            for (int i = 0; i < AllCatalog.Groups.Count; i++)
            {
                var group = AllCatalog.Groups[i];
                for (int j = 0; j < group.Products.Count; j++)
                {
                    var p = group.Products[j];

                    int.Parse(parts[2]);
                    if (p.Vendor == parts[0] && p.Type == "Set" && p.Id == parts[1])
                    {
                        // Sets read their AddedToCart from the sixth field, so it needs more than
                        // five fields.
                        if(parts.Length > 5)
                            p.AddedToCart = bool.Parse(parts[5]);
                        
                        product = p;
                        break;
                    }
                }
                if (product != null) break;
            }
        }

        return product;
    }

    /// <summary>
    /// Fire-and-forget; failed or empty downloads are ignored and nothing is written.
    /// </summary>
    private async void GetProductImage(string url, CatalogProductEntity product, string catalogId)
    {
        // Webrequest
        SimpleWebResult result = await REST.GetURLImage(url);
        if (result.isSuccess && result.RawData != null && result.RawData.Length > 0)
        {
            string name = catalogId + "_" + product.Name + "_" + product.Id;
            // Stored under the fixed vendor folder "Ixririx" whatever the product's vendor.
            TextureManager.WriteVendor("Ixririx", name, result.RawData);
        }
    }

    /// <summary>
    /// Returns every entry whose Id equals id, so a set listed several times yields several items;
    /// no match gives an empty list.
    /// </summary>
    public List<CatalogProductEntity> GetProductListFromSet(string id, List<CatalogProductEntity> products)
    {
        //find the set in the list by product ID
        //or find all products with ID
        List<CatalogProductEntity> pl = new List<CatalogProductEntity>();
        foreach (CatalogProductEntity item in products)
        {
            if (item.Id == id)
            {
                pl.Add(item);
            }
        }

        return pl;
    }

    public List<CatalogProductEntity> GetProductListFromSet(string id)
    {
        // Searches AllCatalog.Groups[0], the merged sets group.
        return GetProductListFromSet(id, AllCatalog.Groups[0].Products);
    }

    public void GetSeeItNowImage(NodeModel bubbleNode)
    {
        GetSetItNowProductTexture(bubbleNode);
    }

    // Get Selected Product Image
    protected async void GetSetItNowProductTexture(NodeModel bubbleNode)
    {
        // Image paths containing "Catalog" are treated as Resources paths and loaded locally;
        // others are downloaded.
        if (bubbleNode.CatalogProduct.ImageUrls.Contains("Catalog"))
        {
            Texture2D texture2D = Resources.Load<Texture2D>(bubbleNode.CatalogProduct.ImageUrls ?? "");
            // The marker must be stored before the image callback, since UpdateSprite writes to
            // it.
            SeeItNowProductBubbleMarker = MEData.BubbleMarkers[bubbleNode.UuId];
            WebResponse_GetSeeItNowProductImage_Success(texture2D, bubbleNode);
        }
        else
        {
            // Web Request
            SimpleWebResult result = await REST.GetURLImage(bubbleNode.CatalogProduct.ImageUrls);
            if (result.isSuccess && result.RawData != null && result.RawData.Length > 0)
            {
                // The sprite comes from the node itself, and is only fetched once the URL download
                // succeeds.
                var sprite = await bubbleNode.GetImage();
                SeeItNowProductBubbleMarker = MEData.BubbleMarkers[bubbleNode.UuId];
                UpdateSprite(sprite);
            }
        }
    }

    public void UpdateSprite(Sprite sprite)
    {
        // Any missing piece leaves the bubble unchanged.
        if (sprite != null && SeeItNowProductBubbleMarker != null && SeeItNowProductBubbleMarker.BubbleIconStyleImage != null)
        {
            SeeItNowProductBubbleMarker.BubbleIconStyleImage.sprite = sprite;
            // The sprite is renamed to the node's ImageUUID before the aspect ratio is adjusted.
            SeeItNowProductBubbleMarker.BubbleIconStyleImage.sprite.name = SeeItNowProductBubbleMarker.Node.ImageUUID;
            AspectRatioHelper.SetAspectRatioHelper(SeeItNowProductBubbleMarker.BubbleIconStyleImage.gameObject);
        }
    }

    /// <summary>
    /// filterData is "name,title,sortKind[,extra]"; named filters other than All, Furniture Sets
    /// and GoldenBubble need all three fields.
    /// </summary>
    public void Filtering(string filterData, bool initPopupFilters)
    {
        string[] pieces = filterData.Split(',');
        Debug.Log("Filtering: " + pieces[0]);
        // Repeating the current filter name does nothing, so callers reset LastFiltered to force a
        // rerun.
        if (LastFiltered == pieces[0]) return;

        LastFiltered = pieces[0];
        CatalogEntity fc = new CatalogEntity
        {
            Groups = new List<CatalogGroupEntity>()
        };

        switch (pieces[0])
        {
            case "All":
                fc.Groups.Add(AllCatalog.Groups[0]);
                fc.Groups.Add(AllCatalog.Groups[1]);
                // Choosing "All" forgets the saved filter, so the next GoldenBubble open shows the
                // full catalog.
                Bubbles.Prefs.DeletePref("NORMETO_CatalogFlilter");
                break;
            case "Furniture Sets":
                // The whole filterData string is saved so WebRespone_GetCatalog_Success can replay
                // it later.
                Prefs.SetStringPref("NORMETO_CatalogFlilter", filterData, false);
                fc.Groups.Add(AllCatalog.Groups[0]);
                break;
            case "GoldenBubble":
                // GoldenBubble sends an empty group list.
                break;
            default:
                Prefs.SetStringPref("NORMETO_CatalogFlilter", filterData, false);
                CatalogGroupEntity group = new CatalogGroupEntity()
                {
                    Id = pieces[0],
                    Title = pieces[1],
                    Title2 = pieces[0],
                    Message = "Your Search Results",
                    Products = new List<CatalogProductEntity>(),
                    Color = new ColorModel()

                };

                // An unknown sort kind leaves the group with its empty product list.
                switch (pieces[2])
                {
                    case "Type":
                        group.Products = SortListByType(pieces[1]);
                        break;
                    case "Sale":
                        group.Products = SortListBySale();
                        break;
                    case "Price H2L":
                        group.Products = SortListByPriceH2L(pieces[1]);
                        break;
                    case "Price L2H":
                        group.Products = SortListByPriceL2H(pieces[1]);
                        break;
                }

                fc.Groups.Add(group);
                break;
        }

        string fcj = JsonConvert.SerializeObject(fc);
        // Output is "json~search~filters~initFlag", plus "~extra" when a fourth field was given.
        string returnString = $"{fcj}~{ProductSearchString}~{Filters}~{initPopupFilters}";
        if (pieces.Length >= 4) returnString += "~" + pieces[3];
        PassThruData = returnString;
        if (PopupCatalog.Instance != null) { PopupCatalog.Instance.CallbackObject = this; PopupCatalog.Instance.InitCatalogWithFilter(); }
    }

    // All Items> Sofa, Chair, etc...
    public List<CatalogProductEntity> SortListByType(string filter)
    {
        // Exact, case-sensitive match on Type within the all-products group.
        return AllCatalog.Groups[1].Products.FindAll(item => item.Type == filter);
    }

    // All Items> On Sale
    public List<CatalogProductEntity> SortListBySale()
    {
        return AllCatalog.Groups[1].Products.FindAll(item => item.OnSale);
    }

    // All Items> Sort By Low To High
    public List<CatalogProductEntity> SortListByPriceL2H(string filter)
    {
        // The list returned is the all-products group's own list, reordered in place, so the new
        // order also shows in later "All" results.
        List<CatalogProductEntity> catalog = AllCatalog.Groups[1].Products;
        catalog.Sort((x, y) => x.Price1.CompareTo(y.Price1));
        return catalog;
    }

    // All Items> Sort By High To Low
    public List<CatalogProductEntity> SortListByPriceH2L(string filter)
    {
        List<CatalogProductEntity> catalog = AllCatalog.Groups[1].Products;
        // Descending by Price1; otherwise the same in-place reorder as the ascending version.
        catalog.Sort((x, y) => y.Price1.CompareTo(x.Price1));
        return catalog;
    }

    public void WebRequest_GetCatalog()
    {
        // Reads bundled text assets under Resources/Catalog rather than calling a service, then
        // groups them straight away.
        var document = Resources.Load<TextAsset>("Catalog/" + CatalogFile);
        CatalogString = document.text;

        document = Resources.Load<TextAsset>("Catalog/LiviingRoomSet");
        CalalogSetsString = document.text;
        document = Resources.Load<TextAsset>("Catalog/DinningRoomSet");
        CatalogSetsString2 = document.text;

        SortCatalogIntoGroups();
    }

    public void WebRequest_GetFilters()
    {
        var document = Resources.Load<TextAsset>("Catalog/Filters");
        Filters = document.text;
    }
    
    //Catalog Service--------------------------
    public void WebRequest_GetProductImage()
    {
    }

    public void WebRespone_GetCatalog_Success()
    {
        string arg = "";
        // Non-golden searches get the three-group browse catalog; only GoldenBubble uses the full
        // catalog and saved filters.
        if (ProductSearchString != "GoldenBubble")
        {
            arg = JsonConvert.SerializeObject(Catalog) + "~" + ProductSearchString;
            if (PopupCreateBubble.Instance != null)
                PopupCreateBubble.Instance.InitCatalog(arg, ProductCountOveride);
            return;
        }

        string savedFilter = Prefs.GetStringPref("NORMETO_CatalogFlilter", false);
        // With no saved filter the full catalog is sent with the filter list and no extra flag.
        if (savedFilter == Prefs.Default)
        {
            arg = JsonConvert.SerializeObject(AllCatalog) + "~" + ProductSearchString + "~" + Filters;
            PassThruData = arg;
            if (PopupCatalog.Instance != null) { PopupCatalog.Instance.CallbackObject = this; PopupCatalog.Instance.InitCatalog(); }
        }
        else
        {
            // Cleared so Filtering does not skip a saved filter that matches the last one applied.
            LastFiltered = "";
            Filtering(savedFilter, true);
        }


    }

    public void WebResponse_GetCatalog_Fail()
    {
        Debug.Log("Web Response Get Catalog Fail");
        // Leaves the catalog text empty.
        CatalogString = "";
    }

    // See It Now Product Content
    public void WebResponse_GetSeeItNowProductImage_Success(Texture2D t, NodeModel bubbleNode)
    {
        // A null texture leaves the bubble unchanged.
        if (t == null) return;
        byte[] bytes = t.EncodeToPNG();

        //Atempt to write to file index.
        TextureManager.WriteVendor("Ixririx", bubbleNode.CatalogProduct.Id, bytes);
        // Reads the PNG back from the path just written and hands it to UpdateSprite, which needs
        // SeeItNowProductBubbleMarker already set.
        TextureManager.Read(Encode.VendorImagePath("Ixririx", bubbleNode.CatalogProduct.Id), UpdateSprite);
    }
}
