/*
 * Swaps the sprites of registered UI and scene objects for product-specific versions loaded from
 * Resources. RegisterSkinnableObject stores each SpriteRenderer, Image or METoggle found on a
 * GameObject in a static list and skins it at once with the build's default product key; an
 * "UpdateSkin" message or a direct Skin call later reskins every stored object with a given key.
 * Each lookup takes the name of the texture behind the current sprite, loads "{productKey}/{name}"
 * and caches the result under "productKey:name", so a sprite is loaded once per key.
 */
using System;
using System.Collections.Generic;
using Bubbles.UI.ME;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;

public static class SkinManager
{

    /// <summary>
    /// Loaded sprites keyed "productKey:textureName"; failed loads are not stored, so they are
    /// retried on each skinning pass.
    /// </summary>
    private static Dictionary<string, Sprite> ImageSkinCache =
        new Dictionary<string, Sprite>();

    /// <summary>
    /// Every registered component; entries are never removed here. An METoggle is added twice, once
    /// per sprite, so it is reskinned twice per pass.
    /// </summary>
    private static List<UnityEngine.Object> ObjectCache = new();

    private static ODD_Messenger Messenger = new ODD_Messenger();
    /// <summary>
    /// Guards the one-time listener registration in RegisterSkinnableObject.
    /// </summary>
    private static bool MessageHandlerRegistered = false;

    /// <summary>
    /// Stores the component and skins it right away with the default product key.
    /// </summary>
    private static void AddSkinnableObject(string ObjectName, UnityEngine.Object skinObject)
    {
        ObjectCache.Add(skinObject);
        SkinObject("", skinObject);
    }

    public static void RegisterSkinnableObject(GameObject skinObject)
    {
        if (skinObject != null)
        {
            // Register a message handler for the "Update Skin" message if we haven't already done
            // so. Handling this here ensures we do not attempt to respond to "Update Skin" messages
            // until after a skinnable object has been registered.
            if (!MessageHandlerRegistered)
            {
                Messenger.AddMessageListener(OnUpdateSkin, "UpdateSkin");
                MessageHandlerRegistered = true;
            }

            // A GameObject can carry several of these components and each is registered; each
            // needs a sprite assigned, as its texture name is read here.
            if (skinObject.TryGetComponent(out SpriteRenderer SR))
            {
                AddSkinnableObject(SR.sprite.texture.name, SR);
            }

            if (skinObject.TryGetComponent(out Image img))
            {
                AddSkinnableObject(img.sprite.texture.name, img);
            }

            if (skinObject.TryGetComponent(out METoggle ToggleSprite))
            {
                AddSkinnableObject(ToggleSprite.SpriteOff.texture.name, ToggleSprite);
                AddSkinnableObject(ToggleSprite.SpriteOn.texture.name, ToggleSprite);
            }
        }
    }

    /// <summary>
    /// Parameter 0 is the product key; an empty key falls back to the build default in Skin.
    /// </summary>
    private static void OnUpdateSkin(string eventFilter, object[] p)
    {
        string productKey = Messenger.ParseParam<string>(p, 0);
        Skin(productKey);
    }

    /// <summary>
    /// Does nothing while no object is registered; otherwise resolves an empty key once and reskins
    /// every stored object.
    /// </summary>
    public static void Skin(string productKey = "")
    {
        if (ObjectCache.Count > 0)
        {
            if (productKey == "")
            {
                productKey = BuildData.ProductKeyProduct;
            }

            foreach (var skinObject in ObjectCache)
            {
                SkinObject(productKey, skinObject);
            }
        }
    }

    /// <summary>
    /// Dispatches on the runtime type; objects of any other type are ignored.
    /// </summary>
    public static void SkinObject(string productKey, UnityEngine.Object skinObject)
    {
        if (productKey == "")
        {
            productKey = BuildData.ProductKeyProduct;
        }

        if (skinObject is Sprite)
        {
            SkinSprite(productKey, skinObject as Sprite);
        }

        if (skinObject is SpriteRenderer)
        {
            SkinSpriteRenderer(productKey, skinObject as SpriteRenderer);
        }

        if (skinObject is Image)
        {
            SkinImage(productKey, skinObject as Image);
        }

        if (skinObject is METoggle)
        {
            SkinToggle(productKey, skinObject as METoggle);
        }
    }

    /// <summary>
    /// Applies the same cached lookup to both the off and the on sprite, each by the name of its
    /// own texture.
    /// </summary>
    private static void SkinToggle(string productKey, METoggle skinObject)
    {
        if (skinObject != null)
        {
            var objectName = skinObject.SpriteOff.texture.name;
            if (!ImageSkinCache.ContainsKey(productKey + ":" + objectName))
            {
                // Not in cache, read sprite from resources and add to cache
                Sprite toggleSprite = Resources.Load<Sprite>($"{productKey}/{objectName}");
                if (toggleSprite != null)
                {
                    ImageSkinCache[productKey + ":" + objectName] = toggleSprite;
                    skinObject.SpriteOff = toggleSprite;
                }
            }
            else
            {
                // Found in cache, use cache
                skinObject.SpriteOff = ImageSkinCache[productKey + ":" + objectName];
            }


            objectName = skinObject.SpriteOn.texture.name;
            if (!ImageSkinCache.ContainsKey(productKey + ":" + objectName))
            {
                // Not in cache, read sprite from resources and add to cache

                Sprite toggleSprite = Resources.Load<Sprite>($"{productKey}/{objectName}");
                if (toggleSprite != null)
                {
                    ImageSkinCache[productKey + ":" + objectName] = toggleSprite;
                    skinObject.SpriteOn = toggleSprite;
                }
            }
            else
            {
                // Found in cache, use cache
                skinObject.SpriteOn = ImageSkinCache[productKey + ":" + objectName];
            }
        }
    }

    /// <summary>
    /// Example: key "P" and a sprite whose texture is "icon" loads Resources "P/icon" and caches it
    /// as "P:icon"; if nothing is found the image keeps its sprite. Later lookups use the new
    /// sprite's texture name.
    /// </summary>
    private static void SkinImage(string productKey, Image skinObject)
    {
        if (skinObject != null)
        {
            var objectName = skinObject.sprite.texture.name;
            if (!ImageSkinCache.ContainsKey(productKey + ":" + objectName))
            {
                // Not in cache, read sprite from resources and add to cache
                Sprite newSprite = Resources.Load<Sprite>($"{productKey}/{objectName}");
                if (newSprite != null)
                {
                    ImageSkinCache[productKey + ":" + objectName] = newSprite;
                    skinObject.sprite = newSprite;
                }
            }
            else
            {
                // Found in cache, use cache
                skinObject.sprite = ImageSkinCache[productKey + ":" + objectName];
            }
        }
    }

    private static void SkinSprite(string productKey, Sprite skinObject)
    {
        if (skinObject != null)
        {
            var objectName = skinObject.texture.name;
            if (!ImageSkinCache.ContainsKey(productKey + ":" + objectName))
            {
                // Not in cache, read sprite from resources and add to cache
                Sprite spr = Resources.Load<Sprite>($"{productKey}/{objectName}");
                if (spr != null)
                {
                    ImageSkinCache[productKey + ":" + objectName] = spr;
                    skinObject = spr;
                }
            }
            else
            {
                // Found in cache, use cache
                skinObject = ImageSkinCache[productKey + ":" + objectName];
            }
        }
    }

    /// <summary>
    /// Same lookup as SkinImage, applied to the renderer's sprite. A destroyed renderer fails the
    /// null check because UnityEngine.Object overrides equality.
    /// </summary>
    private static void SkinSpriteRenderer(string productKey, SpriteRenderer skinObject)
    {
        if (skinObject != null)
        {
            var objectName = skinObject.sprite.texture.name;
            if (!ImageSkinCache.ContainsKey(productKey + ":" + objectName))
            {
                // Not in cache, read sprite from resources and add to cache
                Sprite spr = Resources.Load<Sprite>($"{productKey}/{objectName}");
                if (spr != null)
                {
                    ImageSkinCache[productKey + ":" + objectName] = spr;
                    skinObject.sprite = spr;
                }
            }
            else
            {
                // Found in cache, use cache
                skinObject.sprite = ImageSkinCache[productKey + ":" + objectName];
            }
        }
    }

    private static void SkinTexture(Texture2D skinObject)
    {
    }

}
