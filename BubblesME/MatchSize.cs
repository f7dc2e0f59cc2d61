/*
 * Makes this RectTransform cover another one sent with the SetYourSizeToMe message. It either
 * copies the other's anchors, size and scale, or sizes itself from the other's world rect so the
 * match holds across canvases with different scales.
 */
using RestIntegration;
using UnityEngine;

public class MatchSize : MyMonoBehaviour
{
    [SerializeField] private bool matchAnchors = true;

    public override void Awake()
    {
        base.Awake();
        aja.AddMessageListener(SetSizeAndPosition, "SetYourSizeToMe", "", "");
    }

    private void SetSizeAndPosition(string filter, object[] parameters)
    {
        // Objects without a RectTransform ignore the message; the first parameter must be a
        // RectTransform or the cast throws.
        if (!TryGetComponent(out RectTransform thisRT))
            return;

        RectTransform thatRT = (RectTransform)parameters[0];

        if (matchAnchors)
        {
            thisRT.sizeDelta = thatRT.sizeDelta;
            thisRT.anchorMin = thatRT.anchorMin;
            thisRT.anchorMax = thatRT.anchorMax;

            thisRT.localScale = thatRT.localScale;
        }
        else
        {
            thisRT.anchorMin = new Vector2(0.5f, 0.5f);
            thisRT.anchorMax = new Vector2(0.5f, 0.5f);
            thisRT.localScale = new Vector3(1, 1);
            Rect worldRect = CropUI.GetWorldRect(thatRT, 0f, 0f);
            // Dividing the world size by this object's lossy scale gives the local size, e.g. a
            // world width of 400 at scale 2 gives a sizeDelta width of 200.
            thisRT.sizeDelta = worldRect.size / thisRT.lossyScale;
        }
        thisRT.position = thatRT.position;      //matches size between canvases
        thisRT.pivot = thatRT.pivot;
    }
}
