using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// Use this class to automate Aspect Ratio Resizing for images inside the Application.
/// This can be used as a regular script since it doesn't subscribe to ODDEventListener as a ScriptableObject,
/// Or it can be statically called by its Manager at the right time to function
/// </summary>
public class AspectRatioHelper : MonoBehaviour
{
    [SerializeField, Tooltip("If true, will envelope parent. False is Shrink to Fit.")]
    private bool envelopeParent = true;

    /// <summary>
    /// Records the value envelopeParent had before the first override, so RevertOverride can
    /// restore it.
    /// </summary>
    private bool desiredEnvelopeParentSet = false;
    private bool desiredEnvelopeParent = false;

    private AspectRatioFitter fitter;

    /// <summary>
    /// Override the next Image Ratio Sizing to Envelope Parent. This will apply to all future changes to the image.
    /// </summary>
    /// <param name="target"></param>
    public static void SetDefaultImageAspectRatio(GameObject target)
    {
        if (target.TryGetComponent<AspectRatioHelper>(out AspectRatioHelper arh))
        {
            arh.OverrideEnvelopeParent(true); // Envelope parent by default
        }
    }
    
    /// <summary>
    /// Use this to manage when the image gameobject is set to active.
    /// </summary>
    /// <param name="target"></param>
    public static void SetAspectRatioHelper(GameObject target)
    {
        if (target.TryGetComponent<AspectRatioHelper>(out AspectRatioHelper arh))
        {
            arh.SetRatio();
        }
    }

    /// <summary>
    /// Every time the object is activated, the ratio is refreshed from whatever image is assigned
    /// at that moment.
    /// </summary>
    private void OnEnable()
    {
        SetRatio();
    }

    /// <summary>
    /// Override the envelope parent setting - overwriting base envelopeParent
    /// </summary>
    /// <param name="envelopeParentOverride">True - image will envelope the parent. False - image will shrink to fit</param>
    public void OverrideEnvelopeParent(bool envelopeParentOverride)
    {
        // Only the first override saves the original. Repeated overrides still revert to the
        // pre-override value, and the flag is never cleared.
        if (!desiredEnvelopeParentSet)
        {
            desiredEnvelopeParent = envelopeParent;
            desiredEnvelopeParentSet = true;
        }
        
        envelopeParent = envelopeParentOverride;
        SetRatio();
    }
    
    /// <summary>
    /// Ends the override and sets it to what it had previously been
    /// </summary>
    public void RevertOverride()
    {
        if (desiredEnvelopeParentSet)
        {
            envelopeParent = desiredEnvelopeParent;
            SetRatio();
        }
    }

    /// <summary>
    /// Manually called to update Image Ratio
    /// </summary>
    public void SetRatio()
    {
        // The fitter is cached and created on demand, so this component works on objects that have
        // no AspectRatioFitter.
        if (fitter == null)
        {
            if (!TryGetComponent<AspectRatioFitter>(out fitter))
            {
                fitter = gameObject.AddComponent<AspectRatioFitter>() as AspectRatioFitter;
            }
        }

        // An Image takes precedence. A RawImage is only checked when there is no Image component.
        if (TryGetComponent<Image>(out Image img))
        {
            if (img?.sprite == null)
            {
                // If this image doesn't have a sprite, just return
                return;
            }
            
            float sizeX = img.sprite.rect.width;
            float sizeY = img.sprite.rect.height;
            // For example, a 1920x1080 sprite gives 1.78. A zero height gives a non-finite ratio.
            float ratio = sizeX / sizeY;
            fitter.aspectRatio = ratio;
        }
        else if (TryGetComponent<RawImage>(out RawImage rawImage)) //- used for Design file thumbnails
        {
            // Only applies if this has an image
            if(rawImage?.mainTexture == null)
            {
                return;
            }
            float sizeX = (float) rawImage.mainTexture.width;
            float sizeY = (float) rawImage.mainTexture.height;
            float ratio = sizeX / sizeY;
            fitter.aspectRatio = ratio; 
        }
        
        // Used to determine if the image will fill completely or shrink to fit, if this is true,
        // The image will envelope the parent
        if (envelopeParent)
        {
            fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        }
        else
        {
            // Shrink to fit: the width controls the height
            fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
        }
    }

    /// <summary>
    /// Use this to explicitly set the aspect ratio if the aspect ratio calculation happens before we want it
    /// </summary>
    /// <param name="aspect"></param>
    public void SetAspectRatio(float aspect)
    {
        // Does nothing until SetRatio has created the fitter. The next SetRatio call with an image
        // overwrites this value.
        if (fitter != null)
        {
            fitter.aspectRatio = aspect;   
        }
        
    }
}
