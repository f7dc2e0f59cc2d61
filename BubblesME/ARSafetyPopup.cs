/*
 * Closes the AR safety popup when the player presses Return, keypad Enter or Escape, or when
 * ClosePopup is called directly.
 */
using UnityEngine;

public class ARSafetyPopup : MyMonoBehaviour
{
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
        {
            ClosePopup();
        }
    }

    public void ClosePopup()
    {
        sendMessage.SendMessage("HidePopup", "ARSafety");
    }
}
