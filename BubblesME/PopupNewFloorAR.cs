/*
 * Offers AR and LiDAR starts for a new floor, hiding the LiDAR button on devices without mesh
 * subsystem support. Both starts set ExperienceHandler.LiDarMode first, then hide the popup and
 * send LoadScene_AR.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Bubbles_UI;
using DraraVel.L10N;

public class PopupNewFloorAR : MyMonoBehaviour
{
    public ButtonConditional ButtonConditional;
    public ButtonConditional ButtonConditionalLidar;

    public GameObject LidarButton;

    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        ButtonConditional.SetLabel("AR");

        //LiDAR
        ButtonConditionalLidar.SetLabel("LiDAR");
        if (!PlaneController.IsMeshSubsystemSupported()) {
            LidarButton.SetActive(false);
        }
    }

    public void SetFloorName(TextMeshProUGUI name)
    {
        int nameLength = name.textInfo.characterCount;
        // Both buttons are shown on any call, whatever the name's length.
        ButtonConditional.ShowWithCondition(true);
        ButtonConditionalLidar.ShowWithCondition(true);
    }

    public void LoadLiDAR() {
        ExperienceHandler.LiDarMode = true;
        StartAR();
    }

    public void LoadAR()
    {
        ExperienceHandler.LiDarMode = false;
        StartAR();
    }

    private void StartAR()
    {
        PopupHide();
        aja.SendMessage("LoadScene_AR");
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
