/*
 * Every frame in which the source rect reports a change, copies the source rect's height onto the
 * target rect's vertical size.
 */
using UnityEngine;

public class RectSizeHelper : MonoBehaviour
{
    [SerializeField] private RectTransform RectToBeSized;
    [SerializeField] private RectTransform RectSource;

    private void Update()
    {
        if(RectToBeSized != null && RectSource != null)
        {
            if (RectSource.hasChanged)
            {
                RectToBeSized.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, RectSource.rect.height);
            }
        }
    }
}
