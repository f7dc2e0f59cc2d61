/*
 * Runs the catalog popup as a singleton. Start asks for the catalog by message and loads the
 * vendor logo from Resources. InitCatalog and InitCatalogWithFilter are callbacks that read the
 * '~'-separated payload from CallbackObject.PassThruData. CreateGroups parses it, creates one
 * CatalogGroup per group and grows the scroll container; the filter path then rebuilds the filter
 * tree and reopens the saved selection. The logo is cached through TextureManager, scaled to its
 * slot and moved clear of the search box.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PopupCatalog : MyMonoBehaviour
{
    public static PopupCatalog Instance;
    public Transform FilterParent;
    public GameObject FilterPrefab;
    public Transform GroupParent;
    public GameObject GroupPrefab;
    public Image VendorLogo;
    public RectTransform VendorLogoRectTransform;
    public RectTransform SearchRectTransform;
    public RectTransform ContainerRectTransform;
    public float ContainerRectHeight;   // how much bigger than the layer to make it, used when lots of items trigger resizing
    protected float MaxLogoHeight;
    public float LogoXOffset;
    public float LogoYOffset;
    public string[] Filters;
    public FiltersModel FilterModels;
    public string VendorName;

    protected CatalogEntity Catalog;
    protected string SavedFilterParent;
    protected string SavedFilterSub;

    public override void Awake()
    {
        base.Awake();

        // Each new popup overwrites the static Instance.
        Instance = this;
    }

    void Start()
    {
        //catalog
        aja.SendMessage("CatalogGetCatalog", "", "", "GoldenBubble");

        //logo
        MaxLogoHeight = VendorLogoRectTransform.rect.height;

        // MaxLogoHeight is read first because AdjustLogo compares the loaded logo against it.
        WebRequest_GetVendorLogo();
    }

    public void InitCatalog()
    {
        CreateGroups(CallbackObject.PassThruData);
        InitFilters();
    }

    public void InitCatalogWithFilter()
    {
        // The vendor logo texture is kept; only product textures are flushed.
        FlushCatalogProductTexturesFromTextureManager(false);
        for (int i = GroupParent.childCount - 1; i >= 0; i--)
        {
            var go = GroupParent.GetChild(i).gameObject;
            var group = go.GetComponent<CatalogGroup>();
            group.DeleteProducts();
            // Destroy is deferred to frame end, so the old groups are detached first and don't
            // count in the height CreateGroups computes.
            go.transform.SetParent(null);
            Destroy(go);
        }

        // Filters and the saved selection are rebuilt only when the payload marks the catalog as
        // filtered.
        if (CreateGroups(CallbackObject.PassThruData))
        {
            InitFilters();
            ForceFilterExpand();
        }
    }

    public  bool CreateGroups(string catalog)
    {
        bool filtered = false;
        if (!string.IsNullOrEmpty(catalog))
        {
            Debug.Log("InitCatalog");

            // Payload fields: [0] is catalog JSON and [2] is filters JSON when there are more than
            // two fields. [3] is a bool and [4] the filter parent name when there are at least
            // five. Field [1] is not read here.
            var splitCatalog = catalog.Split('~');
            Catalog = JsonConvert.DeserializeObject<CatalogEntity>(splitCatalog[0]);

            if (splitCatalog.Length > 2)
            {
                // With two or fewer fields, FilterModels keeps whatever it held before, and
                // InitFilters then uses that.
                FilterModels = JsonConvert.DeserializeObject<FiltersModel>(splitCatalog[2]);
            }

            for (int i = 0; i < Catalog.Groups.Count; i++)
            {
                var group = Catalog.Groups[i];
                var go = GameObject.Instantiate(GroupPrefab, GroupParent);
                var groupCatalog = go.GetComponent<CatalogGroup>();
                // No fitter, all products, non-static cards. Title is passed as the
                // comma-separated type candidates and Title2 as the shown title.
                groupCatalog.Init(group, null, 0, false, group.Title, group.Title2);
            }

            CalculateContainerRectHeight();

            SavedFilterParent = "";
            SavedFilterSub = "";

            if (splitCatalog.Length >= 5)
            {
                filtered = bool.Parse(splitCatalog[3]);
                if (filtered)
                {
                    SavedFilterParent = splitCatalog[4];
                    // The first group's id doubles as the name of the sub-filter to reselect.
                    SavedFilterSub = Catalog.Groups[0].Id;
                }
            }
        }
        return filtered;
    }

    public void InitFilters()
    {
        for (int i = 0; i < FilterModels.Filters.Count; i++)
        {
            CreateFilter(FilterModels.Filters[i]);
        }
    }

    public void CreateFilter(FilterModel filterModel)
    {
        var gameObject = GameObject.Instantiate(FilterPrefab, FilterParent);
        gameObject.name = filterModel.Name;
        var filter = gameObject.GetComponent<Filter>();
        filter.Init(filterModel);
    }

    public void ForceFilterExpand()
    {
        for (var i = 0; i < FilterParent.childCount; i++)
        {
            GameObject go = FilterParent.GetChild(i).gameObject;
            if(go != null)
            {
                // GameObject names come from the filter model names set in CreateFilter.
                if (go.name == SavedFilterParent)
                {
                    var filter = go.GetComponent<Filter>();
                    // Marks the saved sub-filter as selected without sending a message, then opens
                    // the parent category.
                    filter.ForceExpand(SavedFilterSub);
                    filter.OnClick(false);
                }
            }
        }
    }

    public void GetImage(Sprite sprite)
    {
        if (sprite != null)
        {
            VendorLogo.sprite = sprite;
            AdjustLogo(sprite);
        }
    }

    public void AdjustLogo(Sprite logo)
    {
        // adjust logotype height to fit window
        var width = logo.rect.width;
        var height = logo.rect.height;

        if (height > MaxLogoHeight)
        {
            // Scales down only and keeps the aspect ratio: 800×400 with a 200 cap gives ratio 2
            // and 400×200. Smaller logos keep their size.
            var ratio = width / height;
            height = MaxLogoHeight;
            width = height * ratio;
        }

        VendorLogoRectTransform.sizeDelta = new Vector2(width, height);

        // TranslateLogo is invoked by name after 0.1 s, so renaming it stops the logo from being
        // moved.
        Invoke("TranslateLogo", 0.1f);
    }

    protected void TranslateLogo()
    {
        // Worked example: width 400 and LogoXOffset 20 put the centre at 220 and the right edge at
        // 420, so a search box at x 300 is moved to 470.
        var logoX = VendorLogoRectTransform.rect.width / 2 + LogoXOffset;
        var logoY = LogoYOffset;

        VendorLogoRectTransform.anchoredPosition = new Vector2(logoX, -logoY);

        // check to see if logo hits search and move search
        if (logoX + (VendorLogoRectTransform.rect.width / 2) > SearchRectTransform.anchoredPosition.x)
        {
            SearchRectTransform.anchoredPosition = new Vector2(logoX + VendorLogoRectTransform.rect.width / 2 + 50, SearchRectTransform.anchoredPosition.y);
        }

    }

    protected void CalculateContainerRectHeight()
    {
        var containerHeight = ContainerRectTransform.rect.height;

        var groupHeight = 0f;
        for (var i = 0; i < GroupParent.childCount; i++)
        {        
            // Estimate per group: product count / 5 + 1 rows of 777 each, plus 100 between groups.
            // For example, 12 products give 3 rows and 2431.
            var rows = (GroupParent.GetChild(i).GetComponent<CatalogGroup>().ProductParent.transform.childCount)/5 + 1;
            groupHeight += rows * 777;
            groupHeight += 100f;        // distance between groups
        }

        Debug.LogFormat("groupHeight: {0}", groupHeight);
        ContainerRectTransform.sizeDelta = new Vector2(ContainerRectTransform.rect.width, groupHeight + ContainerRectHeight);
    }
    protected void FlushCatalogProductTexturesFromTextureManager(bool flushVendor)
    {
        for (var i = 0; i < GroupParent.childCount; i++)
        {
            GroupParent.GetChild(i).GetComponent<CatalogGroup>().FlushProductTexturesFromTextureManager();
        }

        if (flushVendor)
            TextureManager.DestroyTextureByName(VendorName, true);
    }

    public void Close()
    {
        PopupHide();
    }

    protected void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

    protected void WebRequest_GetVendorLogo()
    {
        var data = Resources.Load<Texture2D>($@"Catalog/{VendorName}");
        WebResponse_GetVendorLogo_Success(data);
    }

    public void WebResponse_GetVendorLogo_Success(Texture2D texture)
    {
        // Unity's overloaded == makes a destroyed component compare equal to null.
        if (this == null)  // happens when switching to new popup before previous popup has time to init
            return;

        if (texture != null)
        {
            var data = texture.EncodeToPNG();
            // Cached under VendorName as both vendor and key, then read back into GetImage.
            TextureManager.WriteVendor(VendorName, VendorName, data);
            TextureManager.Read(VendorName, GetImage);
        }
    }

    public void WebResponse_GetVendorLogo_Success(UnityWebRequest wr)
    {
        if (this == null)  // happens when switching to new popup before previous popup has time to init
            return;


        if (wr.downloadHandler.data != null && wr.downloadHandler.data.Length > 0)
        {
            gameObject.SetActive(true);
            TextureManager.WriteVendor(VendorName, VendorName, wr.downloadHandler.data);
            // This overload reads via Encode.VendorImagePath rather than the bare VendorName used
            // by the Texture2D overload.
            TextureManager.Read(Encode.VendorImagePath(VendorName, VendorName), GetImage);
        }
    }
}
