using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using static BurnIn;

public class FloorplanImageHelper : MyMonoBehaviour
{
    public RestIntegration.NodeModel node { get; set; }
    private BurnInType burnInType;
    private bool useThumbnail;
    private ImageLoadCallback callback;

    /// <summary>
    /// Registers for the refresh reply so a 403 image load can retry after descendants are
    /// refetched.
    /// </summary>
    public FloorplanImageHelper(BurnInType type, bool isThumbnail, ImageLoadCallback f)
    {
        burnInType = type;
        useThumbnail = isThumbnail;
        callback = f;
        aja.AddMessageListener(RefreshDescendantsCallback, "RefreshDescendantsCallback");
    }

    public void RefreshDescendantsCallback(string eventFilter, object[] p)
    {
        RestService.SimpleWebResult result = aja.ParseParam<RestService.SimpleWebResult>(p, 0);
        if (result.isSuccess)
        {
            RefreshDescendantsProcess(result);
        }
    }

    /// <summary>
    /// Replaces node with the freshly fetched copy holding the same UuId, then retries once without
    /// allowing another refresh, so a second 403 cannot loop.
    /// </summary>
    private async void RefreshDescendantsProcess(RestService.SimpleWebResult result)
    {
        if (node == null)
        {
            return;
        }

        var returnList = await RestIntegration.REST.ProcessResult(result, RestIntegration.RequestType.GetEntity);

        foreach (var item in returnList)
        {
            if (item.UuId == null)
            {
                continue;
            }

            if (item.UuId == node.UuId)
            {
                node = item;
                break;
            }
        }

        FindSpriteOfType(false);
    }

    public async void FindSpriteOfType(bool allowRefresh = true)
    {
        string uuid = node?.MyImageEntity?.ImageUUID;
        string url = node?.ImageURL;

        SearchOtherImages(node?.MyOtherImages, burnInType, useThumbnail, ref uuid, ref url);

        var result = await LoadImage(uuid, url);
        // Only a 403 with refresh allowed triggers the refetch; the retry happens later in
        // RefreshDescendantsProcess.
        if (result.success == false && result.resultCode == 403 && allowRefresh == true)
        {
            // Do this when it's really needed, not on every destroy message.
            // This should always succeed because the MEData has already been authorized.
            RefreshNodeDescendants();
        }
        else if (result.success == true)
        {
            if (callback != null)
            {
                callback(result.sprite);
            }
        }
        else
        {
            Debug.LogError(string.Format("Can't get image ID {0}, reason: {1}", uuid, result.resultCode));
        }
    }

    /// <summary>
    /// Requests the current floor's nodes in the background; the reply arrives as
    /// "RefreshDescendantsCallback".
    /// </summary>
    public static void RefreshNodeDescendants()
    {
        string uuid = RestIntegration.UserData.CurrentFloorNode.UuId;
        string workspace = RestIntegration.UserData.CurrentWorkspaceNode.UuId;
        if (uuid == null || workspace == null)
        {
            return;
        }

        RestService.JSONEndPoint endPoint = RestService.NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetMENodes", "");
        Dictionary<string, string> parameters = new Dictionary<string, string>() { { "object_uuid", uuid }, { "workspace_uuid", workspace } };

        FendaTo.Services.APIService.BackgroundProcessAPIRequest(RestService.CAPINA.BuildWebRequest(endPoint, RestService.Method.GET,
RestIntegration.UserData.User.id, parameters, BuildData.GetClientInfo), "RefreshDescendantsCallback");
    }

    private static async Task<LoadImageResult> LoadIntoImageCache(string imageURL, string uuid)
    {
        RestService.SimpleWebResult textureResult = await RestIntegration.REST.GetURLImage(imageURL);
        // Empty data counts as failure even when the request itself succeeded.
        if (textureResult.RawData == null || textureResult.RawData.Length == 0 || textureResult.isSuccess == false)
        {
            return new LoadImageResult() { sprite = null, resultCode = textureResult.Code, success = false };
        }

        // The image is written to the texture cache and then read back, so the sprite returned is
        // the cached one.
        TextureManager.Write(uuid, textureResult.RawData);
        return new LoadImageResult() { sprite = TextureManager.Read(uuid), resultCode = textureResult.Code, success = true };
    }

    /// <summary>
    /// True for empty URLs and for any URL that does not start with "s3", compared
    /// case-insensitively.
    /// </summary>
    private static bool ImageUrlIsValid(string url)
    {
        return string.IsNullOrEmpty(url) || string.Compare(url, 0, "s3", 0, 2, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase) != 0;
    }

    /// <summary>
    /// Takes the first "medium" dupe; if that dupe's URL is rejected, the search stops and uuid and
    /// url stay unchanged.
    /// </summary>
    public static bool SearchFileDupesForThumbnail(RestIntegration.ImageEntity image, ref string uuid, ref string url)
    {
        // Back when the exporter was still generating thumbnails, we could count on the image names ending in
        // _floorplan_ and _thumb_.  Now they just end in a coded number, so we check the file dupes where
        // they're keeping track of them.  These dupe entries also have different textures, generated from
        // the webp image.
        string thumbPurpose = "medium";
        if (image?.fileDupes != null)
        {
            foreach (var fileDupe in image.fileDupes)
            {
                if (fileDupe.ImagePurpose == thumbPurpose)
                {
                    if (ImageUrlIsValid(fileDupe.ImageURL))
                    {
                        uuid = fileDupe.ImageUUID;
                        url = fileDupe.ImageURL;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        Debug.LogWarning("Thumbnail was requested for " + uuid + ", but was not found");
        return false;
    }

    // Passes out the original uuid and URL if it doesn't find what you want.
    private static void SearchOtherImages(System.Collections.Generic.List<RestIntegration.ImageEntity> OtherImages,
        BurnInType type, bool isThumbnail, ref string uuid, ref string url)
    {
        if (OtherImages == null)
        {
            return;
        }

        string typeName = BurnIn.TypeNames[type];
        if (OtherImages != null)
        {
            foreach (RestIntegration.ImageEntity image in OtherImages)
            {
                // Only the first image whose purpose matches the burn-in type is used.
                if (image.ImagePurpose == typeName)
                {
                    uuid = image.ImageUUID;
                    // If it's not a valid URL, leave it empty to force finding it in the cache.
                    if (ImageUrlIsValid(image.ImageURL))
                    {
                        url = image.ImageURL;
                    }
                    else
                    {
                        url = "";
                    }

                    // Back when the exporter was still generating thumbnails, we could count on the image names ending in
                    // _floorplan_ and _thumb_.  Now they just end in a coded number, so we check the file dupes where
                    // they're keeping track of them.  These dupe entries also have different textures, generated from
                    // the webp image.
                    if (isThumbnail)
                    {
                        SearchFileDupesForThumbnail(image, ref uuid, ref url);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Cache first, by uuid; the network is used only on a miss with a usable URL. Failures report
    /// 404, and cache hits report code 0.
    /// </summary>
    private static async Task<LoadImageResult> LoadImage(string uuid, string url)
    {
        Sprite sprite = TextureManager.Read(uuid);
        if (sprite == null)
        {
            if (!string.IsNullOrEmpty(url) && ImageUrlIsValid(url))
            {
                return await LoadIntoImageCache(url, uuid);
            }
            else
            {
                Debug.LogError("Error:: tried to load image at invalid URL: " + (string.IsNullOrEmpty(url) ? "NULL" : url));
                return new LoadImageResult() { sprite = null, resultCode = 404, success = false };
            }
        }

        return new LoadImageResult() { sprite = sprite, resultCode = 0, success = true };
    }

    public static async Task<Sprite> FindFloorThumbnail(RestIntegration.NodeModel floorModel, bool isThumbnail, ImageLoadCallback f)
    {
        // Only the floor can return a thumbnail here.  MyImageEntity.ImageURL is for the original image.
        if (floorModel.MyImageEntity != null)
        {
            string uuid = floorModel?.MyImageEntity?.ImageUUID;
            Sprite sprite = TextureManager.Read(uuid);
            if (sprite == null)
            {
                string url = floorModel?.MyImageEntity?.ImageURL;
                if (isThumbnail)
                {
                    SearchFileDupesForThumbnail(floorModel.MyImageEntity, ref uuid, ref url);
                }

                Task<LoadImageResult> loader = LoadImage(uuid, url);
                var found = await loader;
                sprite = found.sprite;
            }
            // The callback receives null when loading fails.
            if (f != null)
            {
                f(sprite);
            }
            return sprite;
        }

        return null;
    }

    public static async Task<Sprite> FindSpriteOfType(RestIntegration.NodeModel floorplan, BurnInType type, bool isThumbnail, ImageLoadCallback f = null)
    {
        if (floorplan.Type == RestIntegration.NodeType.FloorPlan)
        {
            string uuid = floorplan?.MyImageEntity?.ImageUUID;
            string url = floorplan?.ImageURL;

            SearchOtherImages(floorplan?.MyOtherImages, type, isThumbnail, ref uuid, ref url);

            var result = await LoadImage(uuid, url);

            if (f != null) { f(result.sprite); }
            return result.sprite;
        }
        else
        {
            Debug.LogError(string.Format("Can't find floorplan sprite on node model type {0}", floorplan.Type));
        }
        return null;
    }
}
