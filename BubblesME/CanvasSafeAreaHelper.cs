/*
 * Fits this canvas's RectTransform anchors to the screen's safe area on phones. Start caches the
 * components, registers for ORIENTATION_CHANGE and starts a coroutine that does the first fit
 * after two end-of-frame waits. Each orientation message refits the anchors, and OnDestroy tears
 * down the messenger. Portrait uses Screen.safeArea and landscape uses the full canvas rect.
 */
using Bubbles;
using DraraVel.Eventing;
using System.Collections;
using UnityEngine;

public class CanvasSafeAreaHelper : MonoBehaviour
{
    protected ODD_Messenger Messenger = new ODD_Messenger();

    private ScreenOrientation screenOrientation;
    private Canvas canvas;
    private RectTransform rectTransform;
    private RectTransform safeAreaTransform;

    void Start()
    {
        canvas = GetComponent<Canvas>();
        rectTransform = GetComponent<RectTransform>();
        safeAreaTransform = rectTransform;
        screenOrientation = BubblesAppManager.CurrentOrientation;
        StartCoroutine(apply());

        Messenger.AddMessageListener(OnOrientationChange, "ORIENTATION_CHANGE");
    }

    void OnDestroy()
    {
        Messenger.Destroy();
    }

    public void OnOrientationChange(string eventFilter = null, params object[] eventParams)
    {
        screenOrientation = (ScreenOrientation)Messenger.ParseParam<int>(eventParams, 0);
        // Portrait is judged from the current screen width and height, not from the orientation
        // carried in the message.
        ApplySafeArea(Screen.width < Screen.height);
    }

    IEnumerator apply()
    {
        //Needed for the first frame because safeArea works only on iOS 
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ApplySafeArea(Screen.width < Screen.height);
        yield return null;
    }

    private void ApplySafeArea(bool isPortait)
    {
        if (safeAreaTransform == null) { return; }
        if (BubblesAppManager.Instance == null) { return; }
        // Tablets keep whatever anchors they already have.
        if (BubblesAppManager.Instance.DeviceIsTablet) { return; }

        Rect safeAreaRect = Screen.safeArea;
        if(!isPortait)
        {
            safeAreaRect = canvas.pixelRect;
        }

        Vector2 anchorMin = safeAreaRect.position;
        Vector2 anchorMax = safeAreaRect.position + safeAreaRect.size;
        anchorMin.x /= canvas.pixelRect.width;
        // The bottom anchor is pinned to 0, so only the sides and top follow the safe area. For
        // example, a 1170x2532 canvas with a safe area at (0,102) sized 1170x2328 gives anchorMin
        // (0,0) and anchorMax (1, 2430/2532 ≈ 0.96).
        anchorMin.y = 0;
        anchorMax.x /= canvas.pixelRect.width;
        anchorMax.y /= canvas.pixelRect.height;

        safeAreaTransform.anchorMin = anchorMin;
        safeAreaTransform.anchorMax = anchorMax;
    }
}
