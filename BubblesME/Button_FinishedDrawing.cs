/*
 * Enables or disables the button and tints its title with colors[1] when enabled or colors[0] when
 * disabled.
 */
using DraraVel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Button_FinishedDrawing : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI TMPTitle;
    public Color[] colors;
    public void EnableMe(bool enable)
    {
        Button.interactable = enable;
        TMPTitle.color = enable ? colors[1] : colors[0];
    }
}
