using Bubbles_ME;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fixes an issue where a bubble can accidently be dropped while the cost calculator is open. This causes it to place the bubble on the cost calculator and consume the current
/// state as the single bubble. Also disables the ability to still see the ghost bubble that precedes the single tap dropping a bubble.
/// </summary>
public class BubbleHacks : MyMonoBehaviour
{
  public Button METoolbarBackgroundButton;

  private void Start()
  {
    METoolbarBackgroundButton.GetComponent<Button>().onClick.AddListener(Do_bubble_propegate);
  }

  /// <summary>
  /// Set info_is_successful to true that was set false by the cost calculator UI.
  /// </summary>
  public void Do_bubble_propegate()
  {
    Debug.Log("10: WallTracing.Instance.Curr_Mode = " + WallTracing.Instance.Curr_Mode);
    // Only the world bubble-placing mode is affected; in every other mode the tap result is left
    // as it is.
    if (WallTracing.Instance.Curr_Mode == (int)eME_Modes.ePlacingBubbleWorld)
    {
      // Marks the pending single tap as successful again, so the background button lets the
      // placement go ahead.
      TouchManager.Instance.SingleTapInfo.Info_IsSuccessful = true;

      string msg = string.Format("{0},{1}", WallTracing.Instance.SingleBubble, WallTracing.Instance.Curr_Mode);
    }
  }
}
