/*
 * Confirmation popup for the current floor: Awake shows its title, and pushing the slider fully to
 * 1 sends FLOOR_CARD_DELETE and hides the popup.
 */
using DraraVel.Context;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupDeleteFloor : MonoBehaviour
{

    private NodeModel Node;
    [SerializeField] private TextMeshProUGUI FloorName;
    void Awake()
    {
        Node = RestIntegration.UserData.CurrentFloorNode;
        FloorName.text = Node.Title;
    }
    public void SliderValueChange(Slider slider)
    {
        // Any value below exactly 1f does nothing.
        if (slider.value == 1f)
        {
            Debug.Log("Delete Project");

			BasicContext.SendMessage("FLOOR_CARD_DELETE");
            PopupHide();
        }
    }

    public void DeleteFloor()
    {
        PopupHide();
    }

    public void PopupHide()
    {
        BasicContext.SendMessage("HidePopup");
    }
}
