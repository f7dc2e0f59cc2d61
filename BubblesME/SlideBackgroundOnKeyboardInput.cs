using Bubbles;
using Bubbles.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class SlideBackgroundOnKeyboardInput : MonoBehaviour
    {
    [SerializeField]
    float ScreenPositionHorizontal = 0.3f;
    [SerializeField]
    float ScreenPositionPortrait = 0.75f;

    /// <summary>
    /// Smoothing animation speed
    /// </summary>
    public int animSpeed = 7;
    /// <summary>
    /// Start and target positions for the animation
    /// </summary>
    Vector2 startPos;
    /// <summary>
    /// Static, so it is shared by every instance and by SelectedTextLocation. In orientations other
    /// than LandscapeLeft and Portrait, the last value set stays.
    /// </summary>
    public static Vector2 endPos;

    /// <summary>
    /// Device screen height
    /// </summary>
    float screenHeight;
    /// <summary>
    /// Rect transform component
    /// </summary>
    RectTransform rectTransform;

    // Start is called before the first frame update
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        startPos = rectTransform.localPosition;
        // Captured once, so a later rotation keeps the height read at start.
        screenHeight = Screen.height;
    }

    /// <summary>
    /// Runs per physics step: animSpeed units per step, so 7 at the default 0.02 s step is 350
    /// units per second.
    /// </summary>
    void FixedUpdate()
    {
        MoveUI();
    }

    void MoveUI()
    {
        //Check for keyboard input and target position
        if (TouchScreenKeyboard.visible)
        {
            if (BubblesAppManager.CurrentOrientation == ScreenOrientation.LandscapeLeft)
            {
                // With screenHeight 1920, 0.3 raises the panel 1344 above its start, and portrait
                // 0.75 gives 480.
                float posY = screenHeight - (screenHeight * ScreenPositionHorizontal);
                endPos = new Vector2(startPos.x, startPos.y + posY);
            }
            else if (BubblesAppManager.CurrentOrientation == ScreenOrientation.Portrait)
            {
                float posY = screenHeight - (screenHeight * ScreenPositionPortrait);
                endPos = new Vector2(startPos.x, startPos.y + posY);
            }
        
            //Execute the animation
            rectTransform.localPosition = Vector3.MoveTowards(rectTransform.localPosition, endPos, animSpeed);
        }
        else
        {
            rectTransform.localPosition = Vector3.MoveTowards(rectTransform.localPosition, startPos, animSpeed);
        }
    }

}
