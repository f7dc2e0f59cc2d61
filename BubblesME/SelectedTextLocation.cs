/*
 * Records its starting Y, then publishes an end position to SlideBackgroundOnKeyboardInput.endPos,
 * with that Y mirrored against screen height.
 */
using UnityEngine;

public class SelectedTextLocation : MonoBehaviour
{
    private float StartYposition;
    void Start()
    {
        StartYposition = transform.position.y;
    }

    public void ShareEndLocation()
    {
        // Screen height 1920 and a start Y of 400 give 1520.
        float posY = Screen.height - StartYposition;
        SlideBackgroundOnKeyboardInput.endPos = new Vector2(transform.position.x, posY);
    }
}
