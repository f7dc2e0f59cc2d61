/*
 * Once the slider reaches exactly 1, the current bubble is deleted and the popup is hidden through
 * context messages.
 */
using DraraVel.Context;
using UnityEngine;
using UnityEngine.UI;

public class PopupDeleteBubble : MonoBehaviour
{
  public void SliderValueChange(Slider slider)
  {
    if (slider.value == 1)
    {
      BasicContext.SendMessage("DELETE_CURRENT_BUBBLE"); // delete current bubble from the designboard
      PopupHide();
    }
  }

  public void PopupHide()
  {
    BasicContext.SendMessage("HidePopup");
  }
}
